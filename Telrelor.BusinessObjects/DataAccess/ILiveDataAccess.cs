using System.Collections.Generic;
using Telrelor.BusinessObjects.Entities;

namespace Telrelor.BusinessObjects.DataAccess {
    /// <summary>
    /// Handlers receive the data access that raised the change along with its channel config list.
    /// </summary>
    public delegate void ChannelConfigChangedDelegate(ILiveDataAccess da, List<ChannelConfig> channels);

    /// <summary>
    /// Is responsible for interacting with a live logger
    /// </summary>
    public interface ILiveDataAccess {
        /// <summary>
        /// An event to let us know that something changed with the channel config
        /// </summary>
        event ChannelConfigChangedDelegate ChannelConfigChanged;

        List<LiveChannelData> GetChannelValues(List<DataSourceProperties> channels, bool resendConfig);

        /// <summary>
        /// A single entry can be picked out by data source id with FindByDataSourceId.
        /// </summary>
        List<ChannelConfig> ChannelConfigs {
            get;
        }

        DateTimeAndTimeZone GetSystemDateTime(int connectionId);
    }
}
