/*
 * Adapts the base dashboard by supplying log and live data access objects from the ScadaPro data
 * access namespace, and by filling placeholders in trend log paths.
 */
using System;

using Telrelor.BusinessObjects;
using Telrelor.BusinessObjects.DataAccess;
using Telrelor.BusinessObjects.UI;

using Telrelor.DataAccess.ScadaPro;

namespace Telrelor.WebHMI.UI.ScadaPro {
    public class ScadaProDashboard : Dashboard {

        public ScadaProDashboard(int pollingTime, string userName, string locale) : base(pollingTime, userName, locale) { }

        public override ILogDataAccess CreateLogDataAccess(string logFilePath) {
            return new LogDataAccess(logFilePath);
        }

        public override ILiveDataAccess CreateLiveDataAccess(string serverName) {
            return new LiveDataAccess(serverName);
        }

        public override string GetTrendLogFilePath(string path) {
            // Replaces every %s with LOCALHOST and every %p with the product name, so "%p\%s.log"
            // becomes "<product>\LOCALHOST.log"; a null path throws.
            return path.Replace("%s", "LOCALHOST").Replace("%p", SystemSupport.GetProductName());
        }
    }
}
