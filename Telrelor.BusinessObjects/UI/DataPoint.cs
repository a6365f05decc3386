using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Telrelor.BusinessObjects.Entities;

namespace Telrelor.BusinessObjects.UI
{
    /// <summary>
    /// A channel value shown on a dashboard: where it comes from, what of it is shown and how
    /// </summary>
    public class DataPoint : ICloneable
    {
        public DataSourceProperties DataSource { get; set; } = new DataSourceProperties();
        public DataDisplayProperties DisplayProperties;
        public DataVisualProperties VisualProperties;
        public DataConversionProperties DataConversionProperties;

        /// <summary>
        /// Number of the data point among the dashboard's data points of its type
        /// </summary>
        public int Number { get; set; }

        public string TypeName { get { return GetType().Name; } }

        /// <summary>
        /// Built from the runtime type name, so subclasses numbered alike still get distinct ids;
        /// e.g. a TrendDataPoint numbered 3 gets "TrendDataPoint3".
        /// </summary>
        public string Id { get { return TypeName + Number; } }

        public IEnumerable<FontProperties> Fonts
        {
            // A new list on each read, so callers may add to it. VisualProperties must be set, or
            // this throws.
            get { return new List<FontProperties>() { VisualProperties.TextFont, VisualProperties.ValueFont }; }
        }

        /// <summary>
        /// The value to show: converted as the conversion properties say, formatted as the display properties say
        /// </summary>
        public virtual DataPointValue GetDataPointValue(LiveChannelData data, ChannelConfig config, string locale)
        {
            var result = new DataPointValue
            {
                DataPointId = Id,
                AlertState = data.AlertState,
                AlarmMessage = data.AlarmMessage,
                IsInAlarm = data.IsInAlarm,
                IsInWarning = data.IsInWarning,
                IsInError = data.IsInError,
                IsUnacknowledged = data.IsUnacknowledged,
                Status = data.Status
            };
            // A missing or disabled config skips conversion and formatting, but the alarm and
            // status fields above are still filled.
            if (config == null || config.Disabled)
            {
                result.value = "DISABLED";
                return result;
            }
            object value = data.Value;
            // DataConversionProperties must be set. Conversion types without a case here leave the
            // raw value.
            if (DataConversionProperties.Enabled)
            {
                switch (DataConversionProperties.ConversionType)
                {
                    case ConversionType.DigitalToAnalog:
                        // Reads the channel's Status, not its Value: true maps to the end of the
                        // range, false to the start.
                        value = data.Status ? DataConversionProperties.DigitalToAnalogEndRange : DataConversionProperties.DigitalToAnalogStartRange;
                        break;
                    case ConversionType.AnalogScaling:
                        // Value 10, scaling 2 and offset 5 give 25. A null value counts as 0; a
                        // non-numeric string throws.
                        value = Convert.ToDouble(value) * DataConversionProperties.AnalogScaling + DataConversionProperties.AnalogOffset;
                        break;
                }
            }
            // A null value is formatted as an empty string.
            result.value = new DataFormatter(DisplayProperties).ApplyFormat(value ?? string.Empty, locale);
            return result;
        }

        public object Clone()
        {
            // Deep copy by a JSON round trip. Passing GetType() keeps the subclass, and only what
            // Json.NET serializes is copied.
            return JsonConvert.DeserializeObject(JsonConvert.SerializeObject(this), GetType());
        }
    }

    /// <summary>
    /// A data point's formatted value and alarm state, as the page shows them
    /// </summary>
    public class DataPointValue
    {
        public string DataPointId { get; set; }
        public string value { get; set; }
        public string AlertState { get; set; }
        public string AlarmMessage { get; set; }
        public bool IsInAlarm { get; set; }
        public bool IsInWarning { get; set; }
        public bool IsInError { get; set; }
        public bool IsUnacknowledged { get; set; }
        public bool Status { get; set; }
    }

    /// <summary>
    /// The channel configuration that a data point shows
    /// </summary>
    public class DataPointConfig
    {
        public string DataPointId { get; set; }
        public string Identifier { get; set; }
        public string Tag { get; set; }
        public string Description { get; set; }
        public string Units { get; set; }
        public string OnText { get; set; }
        public string OffText { get; set; }
        public bool IsAnalog { get; set; }
        public bool Disabled { get; set; }
    }
}
