/*
 * Extension lookup that returns the first channel config in the list whose DataSourceId matches,
 * or null when none does.
 */
using Telrelor.BusinessObjects.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Telrelor.BusinessObjects.DataAccess {
    public static class LiveDataAccessSupport {
        public static ChannelConfig FindByDataSourceId(this List<ChannelConfig> configs, int dataSourceId) {
            return configs.FirstOrDefault(cf => cf.DataSourceId == dataSourceId);
        }
    }
}
