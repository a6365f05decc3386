/*
 * Plain settable fields for a digital channel, named in snake_case: the strings off_desc, on_desc
 * and al_message, the ushort delays al_er_delay and al_delay (0 to 65535), and int fields for the
 * rest. Only enabled, ev_on and al_er_delay come from IChannelProperties; the others are reachable
 * only through this type. No member validates or converts values.
 */
namespace Telrelor.BusinessObjects.Entities {
    public class DigitalChannelProperties : IChannelProperties {
        public int enabled {
            get;
            set;
        }

        public string off_desc {
            get;
            set;
        }

        public string on_desc {
            get;
            set;
        }

        public int ev_on {
            get;
            set;
        }

        public int ev_stat {
            get;
            set;
        }

        public int al_er_on {
            get;
            set;
        }

        public int common_er {
            get;
            set;
        }

        public int al_er_priority {
            get;
            set;
        }

        public ushort al_er_delay {
            get;
            set;
        }

        public int al_on {
            get;
            set;
        }

        public int al_stat {
            get;
            set;
        }

        public int al_priority {
            get;
            set;
        }

        public ushort al_delay {
            get;
            set;
        }

        public int common {
            get;
            set;
        }

        public string al_message {
            get;
            set;
        }
    }
}
