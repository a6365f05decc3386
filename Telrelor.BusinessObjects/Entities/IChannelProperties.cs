/*
 * Shared contract of three settable channel fields, enabled, ev_on and al_er_delay, implemented by
 * DigitalChannelProperties.
 */
namespace Telrelor.BusinessObjects.Entities {
    public interface IChannelProperties {
        ushort al_er_delay {
            get;
            set;
        }

        int enabled {
            get;
            set;
        }

        int ev_on {
            get;
            set;
        }
    }
}
