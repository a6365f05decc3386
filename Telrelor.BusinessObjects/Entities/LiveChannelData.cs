namespace Telrelor.BusinessObjects.Entities {
    /// <summary>
    /// A base class for Live data, this needs to be extended for analog or binary values
    /// </summary>
    public abstract class LiveChannelData {
        public int DataSourceId {
            get;
            set;
        }

        public bool IsInAlarm {
            get;
            set;
        }

        public string AlarmMessage {
            get;
            set;
        }

        public string AlertState {
            get;
            set;
        }

        public bool IsInError {
            get;
            set;
        }

        public bool IsInWarning {
            get;
            set;
        }

        public bool HasEventAssociated {
            get;
            set;
        }

        public bool EventHasBeenToggled {
            get;
            set;
        }

        public bool Status {
            get;
            set;
        }

        public bool IsUnacknowledged {
            get;
            set;
        }

        /// <summary>
        /// Held as object so a single base class can carry both analog and on/off values. Check
        /// IsAnalog before choosing how to read it.
        /// </summary>
        public object Value {
            get;
            set;
        }

        public bool IsAlarmToggled {
            get;
            set;
        }

        /// <summary>
        /// Each subclass fixes this value, letting consumers tell channel kinds apart without type
        /// tests.
        /// </summary>
        public abstract bool IsAnalog {
            get;
        }
    }

    /// <summary>
    /// Class representing a binary value
    /// This is your on/off data source
    /// </summary>
    public class DigitalChannelData : LiveChannelData {
        /// <summary>
        /// Always false, because a digital channel holds a binary on/off value.
        /// </summary>
        public override bool IsAnalog {
            get {
                return false;
            }
        }
    }
}
