/*
 * Keeps a dashboard's UI objects and their data points, numbers each one by type, and polls live
 * values on a timer to raise events with them. Each tick reads channel values grouped by server
 * through cached live-data readers, adds computed time values, then, if trends are subscribed,
 * reads the newest trend samples through cached log readers. Trend requests return header data at
 * once, while navigator data is pushed in week-sized blocks from a background task. SetServer
 * repoints every source, Scale and the size properties lay objects out, and Clone makes a deep
 * copy. Polling starts in the constructor, but nothing is read until LiveChannelDataReceived has a
 * subscriber.
 */
using Telrelor.BusinessObjects.DataAccess;
using Telrelor.BusinessObjects.Entities;
using Telrelor.BusinessObjects.Logging;
using MoreLinq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Telrelor.BusinessObjects.UI
{
    /// <summary>
    /// Subclasses supply the concrete readers through CreateLogDataAccess and CreateLiveDataAccess
    /// and may remap paths in GetTrendLogFilePath.
    /// </summary>
    public abstract class Dashboard : IDisposable, ICloneable
    {
        /// <summary>
        /// Created with due time 0, so the first tick runs at once on a thread-pool thread;
        /// changing PollingTime later does not change this timer.
        /// </summary>
        private Timer timer;
        private string code;
        private string source;
        /// <summary>
        /// Caches keyed by "LogDataAccess" or "LiveDataAccess" plus a path, so each path gets one
        /// reader for the life of the dashboard.
        /// </summary>
        private Dictionary<string, ILogDataAccess> logDataAccessList;
        private Dictionary<string, ILiveDataAccess> liveDataAccessList;
        /// <summary>
        /// Used with Monitor.TryEnter, so a tick that starts while the previous one still runs is
        /// skipped rather than queued.
        /// </summary>
        private object timerLockObject = new object();
        /// <summary>
        /// Log readers are requested from both the timer thread and the navigator task, so the
        /// cache is only touched under this lock.
        /// </summary>
        private object logDataAccessLockObject = new object();
        /// <summary>
        /// Stored so Clone can replay SetServer with the same url and scope.
        /// </summary>
        private string scope;

        public Dashboard(int pollingTime, string userName, string locale)
        {
            PollingTime = pollingTime;
            UserName = userName;
            Locale = locale;
            // The callback ignores the state argument. A period of 0 makes the callback run once
            // only, and negative periods other than -1 throw.
            timer = new Timer(LiveDataTimerRefreshCallback, userName, 0, PollingTime);
            Margins = new Dimensions();
        }

        public delegate void ChannelDataReceivedDelegate(Dashboard sender, List<DataPointValue> data);

        public delegate void DashboardChannelConfigChangedDelegate(Dashboard sender, List<DataPointConfig> configs);

        /// <summary>
        /// Outer key is the trend Id, inner key the channel identifier, matching what
        /// ReadFreshTrendsValues builds.
        /// </summary>
        public delegate void TrendDataReceivedDelegate(Dashboard sender, Dictionary<string, Dictionary<string, IEnumerable<OHLCValue>>> data);

        public delegate void TrendNavigatorDataReceivedDelegate(Dashboard sender, string trendId, Dictionary<LogTime, float> data);

        public string CssClass { get; set; }

        public ScalingModes ScalingMode { get; set; }

        public string Locale { get; set; }

        public event TrendNavigatorDataReceivedDelegate TrendNavigatorDataReceived;

        public event ChannelDataReceivedDelegate LiveChannelDataReceived;

        public event TrendDataReceivedDelegate TrendLiveDataReceived;

        public event DashboardChannelConfigChangedDelegate ChannelConfigChanged;

        public string Id
        {
            // For Source "srv" and code "main" this gives "srv_main"; before SetServer Source is
            // null, which String.Format writes as empty, giving "_main".
            get { return GetDashboardId(Source, code); }
        }

        public static string GetDashboardId(string sourcePath, string dashboardCode)
        {
            return String.Format("{0}_{1}", sourcePath, dashboardCode);
        }

        public string UserName { get; set; }

        public int PollingTime { get; set; }

        public string DashCode
        {
            get { return code; }
            set { code = value; }
        }

        public string Source
        {
            get { return source; }
        }

        public string Title { get; set; }

        public bool IsDefault { get; set; }

        public bool ShowInMenu { get; set; }

        public string Icon { get; set; }

        public Dimensions Margins { get; set; }
        /// <summary>
        /// Set by SetServer and passed to GetChannelValues, then cleared after the next successful
        /// read, so configuration is requested once per server change.
        /// </summary>
        public bool ResendConfig { get; set; }

        /// <summary>
        /// Exposed only as IEnumerable, but Clone casts it back to List to refill it.
        /// </summary>
        protected List<BaseUIObject> _UIObjects = new List<BaseUIObject>();
        public IEnumerable<BaseUIObject> UIObjects
        {
            get { return _UIObjects; }
        }

        protected List<DataPoint> dataPoints = new List<DataPoint>();
        public IEnumerable<DataPoint> DataPoints
        {
            get { return dataPoints; }
        }

        private Dictionary<string, ILogDataAccess> LogDataAccessList
        {
            get 
            {
                if (logDataAccessList == null)
                {
                    logDataAccessList = new Dictionary<string, ILogDataAccess>();
                }

                return logDataAccessList;
            }
        }

        /// <summary>
        /// Returns the same reader for repeated calls with one path. The factory runs inside the
        /// lock, so a slow CreateLogDataAccess holds up other callers until it returns.
        /// </summary>
        public ILogDataAccess GetLogDataAccess(string logFilePath)
        {
            string logDataAccessName = "LogDataAccess" + logFilePath;

            lock (logDataAccessLockObject)
            {
                if (!LogDataAccessList.ContainsKey(logDataAccessName))
                {
                    LogDataAccessList.Add(logDataAccessName, CreateLogDataAccess(logFilePath));
                }

                return LogDataAccessList[logDataAccessName];
            }
        }

        /// <summary>
        /// The server name is first mapped through GetTrendLogFilePath, and that mapped path, not
        /// the raw name, is handed to CreateLiveDataAccess. The config-changed handler is attached
        /// only when the reader is created, so each reader is subscribed once.
        /// </summary>
        private ILiveDataAccess GetLiveDataAccess(string serverName)
        {
            string logFilePath = GetTrendLogFilePath(serverName);
            string liveDataAccessName = "LiveDataAccess" + logFilePath;

            if (!LiveDataAccessList.ContainsKey(liveDataAccessName))
            {
                ILiveDataAccess liveDataAccess = CreateLiveDataAccess(logFilePath);
                liveDataAccess.ChannelConfigChanged += LiveDataAccessChannelConfigChanged;
                LiveDataAccessList.Add(liveDataAccessName, liveDataAccess);
            }

            return LiveDataAccessList[liveDataAccessName];
        }

        private Dictionary<string, ILiveDataAccess> LiveDataAccessList
        {
            get
            {
                if (liveDataAccessList == null)
                {
                    liveDataAccessList = new Dictionary<string, ILiveDataAccess>();
                }

                return liveDataAccessList;
            }
        }

        /// <summary>
        /// Only data points whose DataSourceId appears in the changed configs are reported, each
        /// converted with its own Id; with no subscriber nothing is converted.
        /// </summary>
        private void LiveDataAccessChannelConfigChanged(ILiveDataAccess da, List<ChannelConfig> channelConfigs)
        {
            if (ChannelConfigChanged != null)
            {
                var uiConfigs = dataPoints.Where(dp => LiveDataAccessSupport.FindByDataSourceId(channelConfigs, dp.DataSource.DataSourceId) != null)
                    .Select(dp => Converters.ToUIConfig(LiveDataAccessSupport.FindByDataSourceId(channelConfigs, dp.DataSource.DataSourceId), dp.Id)).ToList();
                ChannelConfigChanged(this, uiConfigs);
            }
        }

        #region LiveDataTimerRefreshCallback

        private void LiveDataTimerRefreshCallback(object state)
        {
            //need to add lock object to avoid trigger multiple callbacks
            if (Monitor.TryEnter(timerLockObject))
            {
                try
                {
                    // Trend reading is nested inside this check, so trend subscribers alone get no
                    // updates until a live-data subscriber also exists.
                    if (LiveChannelDataReceived != null)
                    {
                        List<DataPointValue> data = ReadChannelData();
                        // Cleared only after ReadChannelData returns; if it throws, the flag stays
                        // set and the next tick asks for configuration again.
                        ResendConfig = false;

                        if (data.Count > 0 && LiveChannelDataReceived != null)
                        {
                            LiveChannelDataReceived(this, data);
                        }

                        if (TrendLiveDataReceived != null)
                        {
                            // Fresh trend values are always read with user id 0.
                            int userId = 0;
                            var trendData = ReadFreshTrendsValues(userId);
                            if (trendData.Count > 0 && TrendLiveDataReceived != null)
                            {
                                TrendLiveDataReceived(this, trendData);                             
                            }
                        }
                    }                    
                }
                catch (Exception ex)
                {
                    // Any failure in the tick is logged with its message only; the lock is still
                    // released and the next tick runs normally.
                    Trace.TraceError("LiveDataTimerRefreshCallback error: " + ex.Message);
                }
                finally
                {
                    Monitor.Exit(timerLockObject);
                }    
            }            
        }

        /// <summary>
        /// For each trend, reads samples from LiveStartTime to LiveEndTime and moves LiveStartTime
        /// forward to the newest sample, so later ticks only fetch newer data.
        /// </summary>
        private Dictionary<string, Dictionary<string, IEnumerable<OHLCValue>>> ReadFreshTrendsValues(int userId)
        {
            var channelDataByDashboard = new Dictionary<string, Dictionary<string, IEnumerable<OHLCValue>>>();
            foreach (var trend in UIObjects.OfType<TrendObject>())
            {
                string trendLogFilePath = GetTrendLogFilePath(trend.DataSource);

                ILogDataAccess logDataAccess = this.GetLogDataAccess(trendLogFilePath);
                Dictionary<string, IEnumerable<OHLCValue>> channelData = new Dictionary<string, IEnumerable<OHLCValue>>();
                LogDataResults<IEnumerable<OHLCValue>> results = logDataAccess.GetLastFilteredChannelValue(userId, trend.DataPoints.Select(dp => dp.DataSource).ToList(),
                                                                                                           trend.LiveStartTime, trend.LiveEndTime, trend.ClientSideDataResolution);
                if (results != null)
                {
                    // Takes the latest CloseTime over all channels; empty channels give null,
                    // which Max skips, and if every channel is empty the trend is skipped.
                    var lastTime = results.ChannelValues.Select(val => { if (val.Value.Count() <= 0) return null; return val.Value.Last().CloseTime; }).Max();
                    if (lastTime == null)
                    {
                        continue;
                    }

                    // Number of pixels the data has advanced: with the newest sample 10,000 ms
                    // after LiveStartTime and 500 ms per pixel, diff is 20.
                    var diff = (Converters.ToUnixTimestampMiliseconds(lastTime) - Converters.ToUnixTimestampMiliseconds(trend.LiveStartTime)) / trend.GetMsBetweenPixels();

                    if (diff > 0)
                    {
                        trend.LiveStartTime = lastTime;
                        foreach (KeyValuePair<DataSourceProperties, IEnumerable<OHLCValue>> channelKeyValue in results.ChannelValues)
                        {
                            channelData.Add(channelKeyValue.Key.ChannelIdentifier, channelKeyValue.Value);
                        }

                        // Keyed by trend Id; two trends with the same Id make Add throw, and the
                        // timer callback then logs and drops the whole tick.
                        channelDataByDashboard.Add(trend.Id, channelData);
                                                
                        // The remaining resolution shrinks by the pixels just consumed; in the
                        // example above it falls by 20.
                        trend.ClientSideDataResolution -= (int)diff;
                    }

                    // Once the next pixel would land past LiveEndTime the trend has reached the
                    // right edge, so its live start is cleared.
                    if (lastTime.DateTime.AddMilliseconds(trend.GetMsBetweenPixels()) > trend.LiveEndTime.DateTime) //this trend is out of screen.
                    {
                        trend.LiveStartTime = null;
                    }
                }
            }

            return channelDataByDashboard;
        }

        /// <summary>
        /// Reads each server once and fans every returned value out to all data points that share
        /// its DataSourceId, then adds or overwrites the time data points with the server clock.
        /// </summary>
        public List<DataPointValue> ReadChannelData()
        {
            List<DataPointValue> result = new List<DataPointValue>();

            // Points with prefix "TIME" are left out here and filled below. For example, two
            // points on server "a" with the same Prefix and Number plus one on server "b" give one
            // channel for "a" and one for "b".
            IEnumerable<KeyValuePair<string, List<DataSourceProperties>>> channelsByLog =
                dataPoints.Where(dp => dp.DataSource.Prefix != "TIME").Select(d => d.DataSource).GroupBy(c => c.Server)
                          .Select(g => new KeyValuePair<string, List<DataSourceProperties>>(g.Key, g.Select(c => c).DistinctBy(c => new { c.Prefix, c.Number }).ToList()));
            
            
            foreach (var kv in channelsByLog)
            {
                try
                {
                    var liveDataAccess = GetLiveDataAccess(kv.Key);
                    foreach (LiveChannelData data in liveDataAccess.GetChannelValues(kv.Value, ResendConfig))
                    {
                        foreach (DataPoint dp in dataPoints.Where(c => c.DataSource.DataSourceId == data.DataSourceId))
                        {
                            result.Add(dp.GetDataPointValue(data, LiveDataAccessSupport.FindByDataSourceId(liveDataAccess.ChannelConfigs, data.DataSourceId), Locale));
                        }
                    }
                }
                catch (System.Runtime.InteropServices.SEHException)
                { 
                }
            }

            // Collects the date-time points of DateTimeObjects and trends and each trend's
            // log-time point; these are read outside the try, so a failure here propagates.
            List<DataPoint> timeDataPoints = new List<DataPoint>();

            timeDataPoints.AddRange(UIObjects.OfType<DateTimeObject>().Select(dt => dt.DataPoint));
            timeDataPoints.AddRange(UIObjects.OfType<TrendObject>().Select(dt => dt.TrendDateTimeObject.DataPoint));
            timeDataPoints.AddRange(UIObjects.OfType<TrendObject>().Select(dt => dt.LogTimeDataPoint));

            foreach (DataPoint dataPoint in timeDataPoints)
            {
                ILiveDataAccess liveDataAccess = GetLiveDataAccess(dataPoint.DataSource.Server);
                DataPointValue currentDateTimeDataPoint = result.Where(d => d.DataPointId == dataPoint.Id).FirstOrDefault();

                // The server clock is wrapped as digital channel data with an enabled config so
                // the data point formats it like any other value.
                DataPointValue dpValue = dataPoint.GetDataPointValue(new DigitalChannelData { Value = liveDataAccess.GetSystemDateTime(1) }, new ChannelConfig { Disabled = false }, Locale);

                // A value already produced for this data point Id is overwritten in place, so each
                // Id appears once in the result.
                if (currentDateTimeDataPoint != null)
                {
                    currentDateTimeDataPoint.value = dpValue.value;
                }
                else
                {
                    result.Add(dpValue);
                }
            }

            return result;
        }

        #endregion

        #region Trend Methods

        /// <summary>
        /// Throws InvalidOperationException from First when no trend has this Id. The navigator is
        /// seeded with only the log's start and end times at 0 and the call returns before the
        /// background task delivers the real data.
        /// </summary>
        public TrendInitialData ReadTrendInitialData(int userId, string trendId, uint noOfSamples)
        {
            TrendObject trend = UIObjects.OfType<TrendObject>().First(t => t.Id == trendId);
            string trendLogFilePath = GetTrendLogFilePath(trend.DataSource);
            ILogDataAccess logDataAccess = this.GetLogDataAccess(trendLogFilePath);
            List<DataSourceProperties> channels = new List<DataSourceProperties>() { trend.MainChannel };
            TrendInitialData trendInitialData = new TrendInitialData();
            trendInitialData.NavigatorData = new Dictionary<LogTime, float>();
            LogFileInfo logInfo = logDataAccess.GetLogFileInfo(userId);
            trendInitialData.IsLive = logInfo.IsLive;
            trendInitialData.HeaderText = logInfo.Header;

            trendInitialData.NavigatorData.Add(logInfo.StartTime, 0);
            trendInitialData.NavigatorData.Add(logInfo.EndTime, 0);

            // The task is not awaited, so its results reach callers only through
            // TrendNavigatorDataReceived.
            Task.Run(() => GetTrendNavigatorData(trendLogFilePath, logInfo, channels, userId, trendId, noOfSamples));

            return trendInitialData;
        }

        /// <summary>
        /// Walks backwards from the log's end in blocks of 604800 seconds (7 × 24 × 3600), raising
        /// one event per block.
        /// </summary>
        private void GetTrendNavigatorData(string trendLogFilePath, LogFileInfo logFileInfo, List<DataSourceProperties> channels, int userId, string trendId, uint noOfSamples)
        {
            ILogDataAccess logDataAccess = this.GetLogDataAccess(trendLogFilePath);
            
            try
            {
                long endTime = logFileInfo.EndTime.UnixTimeSeconds;
                //get one week before
                long blockTimeLength = 604800;
                long startTime = endTime;
                long progressBase = logFileInfo.EndTime.UnixTimeSeconds - logFileInfo.StartTime.UnixTimeSeconds;

                // If the log's start and end are equal the loop never runs, so progressBase of 0
                // is never divided by.
                while (endTime > logFileInfo.StartTime.UnixTimeSeconds)
                {
                    startTime = endTime - blockTimeLength;

                    if (startTime < logFileInfo.StartTime.UnixTimeSeconds)
                    {
                        startTime = logFileInfo.StartTime.UnixTimeSeconds;
                    }

                    // Spreads the requested samples in proportion to block length: a 14-day log
                    // with 1000 samples gives ceil(1000 × 604800 / 1209600) = 500 per full week.
                    uint noOfSamplesInBlock = (uint)Math.Ceiling((decimal)noOfSamples * (decimal)(endTime - startTime) / (decimal)progressBase);
                    LogDataResults<IEnumerable<OHLCValue>> data = logDataAccess.GetFilteredChannelValues(userId, channels, new LogTime { UnixTimeSeconds = startTime }, new LogTime { UnixTimeSeconds = endTime }, noOfSamplesInBlock, false);

                    Dictionary<LogTime, float> navigatorData = new Dictionary<LogTime, float>();
                    
                    if (data.ChannelValues.Count > 0)
                    {
                        // Only the first channel, the trend's main channel, feeds the navigator,
                        // keyed by each sample's OpenTime.
                        foreach (OHLCValue ohlc in data.ChannelValues[channels[0]])
                        {
                            navigatorData.Add(ohlc.OpenTime, ohlc.Open);
                        }
                    }

                    // With no subscriber left the walk stops early instead of reading the rest of
                    // the log.
                    if (TrendNavigatorDataReceived != null)
                    {
                        TrendNavigatorDataReceived(this, trendId, navigatorData);
                    }
                    else
                    {
                        //The Dashboard is no longer in use no need to keep going.
                        return;
                    }

                    endTime = endTime - blockTimeLength;
                }
            }
            finally
            { 
            
            }
        }

        /// <summary>
        /// By default the path is used as given; subclasses can map a server or source to a
        /// different log path.
        /// </summary>
        public virtual string GetTrendLogFilePath(string path)
        {
            return path;
        }

        /// <summary>
        /// Unlike the navigator, this reads every data point of the trend over the caller's time
        /// range; it also throws from First for an unknown trend Id.
        /// </summary>
        public LogDataResults<IEnumerable<OHLCValue>> ReadTrendFilteredLogData(int userId, string trendId, LogTime startTime, LogTime endTime, uint noOfSamples, bool getLogTextEntries)
        {
            TrendObject trend = UIObjects.OfType<TrendObject>().First(t => t.Id == trendId);
            string trendLogFilePath = GetTrendLogFilePath(trend.DataSource);
            ILogDataAccess logDataAccess = this.GetLogDataAccess(trendLogFilePath);
            return logDataAccess.GetFilteredChannelValues(userId, trend.DataPoints.Select(dp => dp.DataSource).ToList(),
                                                           startTime, endTime, noOfSamples, getLogTextEntries);
        }

        #endregion

        /// <summary>
        /// Numbers objects per TypeName, so the first two of one type get 1 and 2. UI objects and
        /// data points share one counter table, and counters never go down when objects are
        /// removed.
        /// </summary>
        public void AddUIObject(BaseUIObject o)
        {
            //set ui object number
            lock (UIObjectNumbersLock)
            {
                if (UIObjectNumbers.ContainsKey(o.TypeName))
                {
                    UIObjectNumbers[o.TypeName] += 1;
                    o.Number = UIObjectNumbers[o.TypeName];
                }
                else
                {
                    UIObjectNumbers.Add(o.TypeName, 1);
                    o.Number = 1;
                }
            }
            _UIObjects.Add(o);
            var dpo = o as IUIDataBindable;
            if (dpo != null)
            {
                AddDatapoints(dpo.DataPoints);
            }

            TrendObject trend = o as TrendObject;
            if (trend != null)
            {
                // The trend's log-time point is registered too, so it is numbered and appears in
                // DataPoints.
                AddDatapoints(new List<DataPoint>() { trend.LogTimeDataPoint });
            }
        }

        protected object UIObjectNumbersLock = new object();
        protected Dictionary<string, int> UIObjectNumbers = new Dictionary<string, int>();

        private void AddDatapoints(IEnumerable<DataPoint> dataPoints)
        {
            foreach (DataPoint dp in dataPoints)
            {
                //set ui object number
                lock (UIObjectNumbersLock)
                {
                    if (UIObjectNumbers.ContainsKey(dp.TypeName))
                    {
                        UIObjectNumbers[dp.TypeName] += 1;
                        dp.Number = UIObjectNumbers[dp.TypeName];
                    }
                    else
                    {
                        UIObjectNumbers.Add(dp.TypeName, 1);
                        dp.Number = 1;
                    }
                }
                this.dataPoints.Add(dp);
            }
        }

        /// <summary>
        /// Counters are left unchanged, so numbers already handed out are not reused.
        /// </summary>
        public void RemoveUIObject(BaseUIObject o)
        {
            _UIObjects.Remove(o);

            if (o is IUIDataBindable)
            {
                foreach (var dp in ((IUIDataBindable)o).DataPoints)
                {
                    dataPoints.Remove(dp);
                }
            }

            var trend = o as TrendObject;
            if (trend != null)
            {
                dataPoints.Remove(trend.LogTimeDataPoint);
            }
        }

        public abstract ILogDataAccess CreateLogDataAccess(string logFilePath);

        public abstract ILiveDataAccess CreateLiveDataAccess(string serverName);

        /// <summary>
        /// Trends are rebound only when the url is a log directory, while buttons always take the
        /// url as their Source.
        /// </summary>
        public virtual void SetServer(string url, string scope)
        {
            source = url;
            this.scope = scope;

            if (LogDataSupport.IsLogDirectory(url))
            {
                foreach (var trend in UIObjects.OfType<TrendObject>())
                {
                    trend.SetServer(GetTrendLogFilePath(url), LogFileSources.Directory);
                }
            }

            foreach (var button in UIObjects.OfType<ButtonObject>())
            {
                button.Source = url;
            }

            foreach (var dataSource in DataPoints.Select(dp => dp.DataSource))
            {
                // Equivalent to not user-defined or scope "All": with any other scope,
                // user-defined servers are kept.
                if (!dataSource.IsServerUserDefined || dataSource.IsServerUserDefined && scope == "All")
                {
                    dataSource.Server = url;
                }
            }
            // Makes the next poll request channel configuration from the new server.
            ResendConfig = true;
        }

        /// <summary>
        /// Height is taken once, before adding, so every copied object is shifted by the same
        /// amount. With content ending at Y 400 and a margin of 20, Height is 420 and objects move
        /// down 400.
        /// </summary>
        public void MergeDashboards(Dashboard dashboard, UITargets target)
        {
            int height = this.Height - this.Margins.Height;

            foreach (var o in dashboard.UIObjects.Select(u => (BaseUIObject)u.Clone()))
            {
                o.UITarget = target;
                o.position.Y += height;
                this.AddUIObject(o);
            }
        }

        public void Scale(int containerWidth, int containerHeight)
        {
            // Width matching the container's aspect ratio at the current height: a 1600 × 900
            // container and Height 450 give 800.
            int width = (int)Math.Round((float)containerWidth / (float)containerHeight * Height);

            var scalableObjects = UIObjects.Where(o => o is DocumentObject && o.Anchor.HasFlag(AnchorStyles.Bottom));
            var scalableObjectsX = UIObjects.Where(o => o is DocumentObject && o.Anchor.HasFlag(AnchorStyles.Right));

            foreach (var o in scalableObjects)
            {
                // Bottom-anchored documents are stretched to reach the dashboard's height, and
                // right-anchored ones to reach the computed width.
                o.size.Height = this.Height - o.position.Y;
            }
            foreach (var o in scalableObjectsX)
            {
                 o.size.Width = width - o.position.X;
            }
            // rx is the vertical ratio and ry the horizontal one; Width is read after the
            // right-anchored resize, so it includes that stretch.
            float rx = (float)containerHeight / (float)Height;
            float ry = (float)containerWidth / (float)Width;
            float scl = new[] { rx, ry }.Min();
            float sclX = scl;
            // AllVisible always scales uniformly by the smaller ratio; UpOnly does so only when
            // that ratio is above 1, because && binds before ||.
            if (ScalingMode == ScalingModes.AllVisible || ScalingMode == ScalingModes.UpOnly && (scl > 1))
            {
                foreach (var o in UIObjects)
                {
                    o.Scale(scl, scl, sclX);
                }
            }
            // Stretch scales each axis by its own ratio, which can distort proportions.
            if (ScalingMode == ScalingModes.Stretch)
            {
                foreach (var o in UIObjects)
                {
                    o.Scale(ry, rx, sclX);
                }
            }
        }

        /// <summary>
        /// Rightmost object edge plus one margin; with no objects it is two margins.
        /// </summary>
        public int Width
        {
            get
            {
                if (UIObjects == null || UIObjects.Count() == 0)
                {
                    return Margins.Width * 2;
                }
                else
                {
                    return UIObjects.Select(o => o.position.X + o.size.Width).Max() + Margins.Width;
                }
            }
        }

        /// <summary>
        /// Lowest object edge plus one margin; with no objects it is two margins.
        /// </summary>
        public int Height
        {
            get
            {
                if (UIObjects == null || UIObjects.Count() == 0)
                {
                    return Margins.Height * 2;
                }
                else
                {
                    return UIObjects.Select(o => o.position.Y + o.size.Height).Max() + Margins.Height;
                }
            }
        }

        public object Clone()
        {
            Type t = this.GetType();
            // A JSON round trip of the public state; the copy is still built through Dashboard's
            // only constructor, so it starts its own timer.
            var result = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(this), t) as Dashboard;
            var UIObjects = result.UIObjects as List<BaseUIObject>;
            if (UIObjects != null)
            {
                UIObjects.Clear();
                // Replaces the copied lists with per-object clones, so the copy shares no UI
                // objects or data points with this dashboard.
                UIObjects.AddRange(_UIObjects.Select(o => o.Clone() as BaseUIObject));
            }
            var dataPoints = result.DataPoints as List<DataPoint>;
            if (dataPoints != null)
            {
                dataPoints.Clear();
                dataPoints.AddRange(this.dataPoints.Select(d => d.Clone() as DataPoint));
            }
            // Private fields are not carried by the JSON copy, so server and scope are applied
            // again, which also rebinds sources and sets ResendConfig.
            result.SetServer(source, scope);
            return result;
        }

        /// <summary>
        /// Stops further ticks; a tick already running may still finish and raise events.
        /// </summary>
        public void Dispose()
        {
            Trace.TraceInformation("Dashboard[{0}].Dispose", Id);
            timer.Dispose();
        }

        /// <summary>
        /// Logs and disposes the timer when the dashboard is collected; finalization is not
        /// suppressed, so this also runs after an explicit Dispose.
        /// </summary>
        ~Dashboard()
        {
            Trace.TraceInformation("Dashboard[{0}].Destructor", Id);
            Dispose();
        }
    }
}
