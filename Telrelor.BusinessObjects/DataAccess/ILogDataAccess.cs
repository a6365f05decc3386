using Telrelor.BusinessObjects.Entities;
using Telrelor.BusinessObjects.Entities.DataExport;
using System.Collections.Generic;

namespace Telrelor.BusinessObjects.DataAccess {
    /// <summary>
    /// An interface whose sole purpose is to read data out of a log
    /// </summary>
    public interface ILogDataAccess {
        /// <summary>
        /// Gets information about the log file between the two LogTimes
        /// </summary>
        /// <param name="connectionID">The dataSource that we're connecting to</param>
        /// <param name="start">The LogTime representing the start time</param>
        /// <param name="end">The LogTime representing the end time</param>
        LogFileInfo GetLogFileInfo(int connectionID, LogTime start, LogTime end);

        /// <summary>
        /// Gets information about the log file
        /// </summary>
        /// <param name="connectionID">The dataSource that we're connecting to</param>
        LogFileInfo GetLogFileInfo(int connectionID);

        /// <summary>
        /// Takes no connection or time range, so it describes the logger as a whole.
        /// </summary>
        LoggerInfo GetLoggerInfo();

        /// <summary>
        /// Get Channel values from a certain time range in the log file
        /// </summary>
        /// <param name="connectionId">The dataSource that we're connecting to</param>
        /// <param name="requestCollection">The channels to request</param>
        /// <param name="start">The log time that we should start at</param>
        /// <param name="end">The log time that we should end at</param>
        /// <returns>The results containing the values of the requested channels</returns>
        LogDataResults<Dictionary<LogTime, float>> GetChannelValues(int connectionId, IEnumerable<DataSourceProperties> requestCollection, LogTime start, LogTime end);

        /// <summary>
        /// Gets the filtered channel values from a certain time span
        /// </summary>
        /// <param name="connectionId">The dataSource that we're connecting to</param>
        /// <param name="requestCollection">The channels to request</param>
        /// <param name="start">The time to start</param>
        /// <param name="end">The time to end</param>
        /// <param name="noOfSamples">The number of samples</param>
        /// <param name="getLogTextEntries">If true, get Text Entries in addition to the channel data</param>
        /// <returns>The results containing the values of the requested channels</returns>
        LogDataResults<IEnumerable<OHLCValue>> GetFilteredChannelValues(int connectionId, IEnumerable<DataSourceProperties> requestCollection, LogTime start, LogTime end, uint noOfSamples, bool getLogTextEntries);

        /// <summary>
        /// Channel values between the two times at the given resolution. The dashboard calls this
        /// on every timer tick with a trend's live window and takes the latest close time over all
        /// channels. It may return null; the dashboard then skips that trend for the tick.
        /// </summary>
        LogDataResults<IEnumerable<OHLCValue>> GetLastFilteredChannelValue(int connectionId, IEnumerable<DataSourceProperties> requestCollection, LogTime startTime, LogTime endTime, int resolution);

        /// <summary>
        /// Default settings for exporting data, looked up by the user's id.
        /// </summary>
        Settings GetDefaultDataExportSettings(int userId);
    }
}
