/*
 * Configures a trend chart: where its log data comes from, which series it plots, its layout and
 * fonts, and how many points to request for the live part of the view. LogFileSource selects which
 * of four source strings DataSource returns, and SetServer records a source and then pushes the
 * resolved value into every series, the log-time point and the date-time object. Several members
 * are created on first read, so their getters never return null. GetMsBetweenPixels divides the
 * live window that SetNumberOfPointsToRequest fills, unless the live times were set directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrelor.BusinessObjects.Entities;

namespace Telrelor.BusinessObjects.UI
{

    public class TrendObject : DocumentObject, IUIDataBindable
    {

        public bool IsChannelBased = false;

        /// <summary>
        /// Zero means not yet set; the property below reads it as 1.
        /// </summary>
        private int clientSideDataResolution; // Number of datapoints to load from server
        /// <summary>
        /// The setter ignores values below 1, but SetNumberOfPointsToRequest writes the field
        /// directly.
        /// </summary>
        public int ClientSideDataResolution { get { if (clientSideDataResolution != 0) { return clientSideDataResolution; } else { return 1; } } set { if (value >= 1) { clientSideDataResolution = value; } } }
        public LogTime LiveStartTime { get; set; }
        public LogTime LiveEndTime { get; set; }

        public ToolbarOptions ToolbarOptions { get; set; }

        public TimeBasedOptions TimeBasedOptions { get; set; }
        public ChannelBasedOptions ChannelBasedOptions { get; set; }
        public TrendDisplayOptions DisplayOptions { get; set; }
        public TrendOrientation Orientation { get; set; }
        public TrendAdvancedOptions AdvancedOptions { get; set; }
        public TrendValueBarProperties TrendValueBar { get; set; }
        
        DateTimeObject trendDateTimeObject;
        /// <summary>
        /// Created on first read with a null server, prefix TIME and number 0, so its code reads
        /// "_TIME_0" until SetServer fills the server; assigning null is ignored.
        /// </summary>
        public DateTimeObject TrendDateTimeObject { get { if (trendDateTimeObject == null) { trendDateTimeObject = new DateTimeObject() { DataPoint = new DateTimeDataPoint() { DataSource = new DataSourceProperties() { Server = null, IsServerUserDefined = true, Prefix = "TIME", Number = 0 } } }; } return trendDateTimeObject; } set { if (value != null) { trendDateTimeObject = value; } } }

        private LogTextList logTextList;
        /// <summary>
        /// Created on first read with an empty TextEntries list; assigning null makes the next read
        /// create a fresh one.
        /// </summary>
        public LogTextList LogTextList { get { if (logTextList == null) { logTextList = new LogTextList() { TextEntries = new List<LogTextEntry>() }; } return logTextList; } set { logTextList = value; } }

        public GridTicks VerticalGrid { get; set; }
        public GridTicks HorizontalGrid { get; set; }
        public string GridColor { get; set; }
        public string BackgroundColor { get; set; }
        public string BackgroundPrintColor { get; set; }
        public string ChartBackgroundColor { get; set; }
        public string ChartBackgroundPrintColor { get; set; }

        //Fonts
        public FontProperties LogBarFont { get; set; }
        public FontProperties HeaderTextFont { get; set; }
        public FontProperties LastReadTimeFont { get; set; }
        public FontProperties AxisFont { get; set; }
        public FontProperties LoggedTextFont { get; set; }
        public FontProperties LegendMenuFont { get; set; }
        public FontProperties TimeSpanFont { get; set; }

        public LogFileSources LogFileSource { get; set; }
        public string LogManualSource { get; set; }
        public string LogDirectory { get; set; }
        public string LogFilePath { get; set; }
        public string LogDBConnectionString { get; set; }
        /// <summary>
        /// Resolves the active source string from LogFileSource; DB and DBLog share the connection
        /// string, and any other value throws NotImplementedException, which also surfaces through
        /// SetServer and LogTimeDataPoint.
        /// </summary>
        public string DataSource
        {
            get
            {
                switch (LogFileSource)
                {
                    case LogFileSources.Manual: return LogManualSource;
                    case LogFileSources.LogFile: return LogFilePath;
                    case LogFileSources.Directory: return LogDirectory;
                    case LogFileSources.DB:
                    case LogFileSources.DBLog: return LogDBConnectionString;
                    default: throw new NotImplementedException(string.Format("Log File Source '{0}' not supported", LogFileSource.ToString()));
                }
            }
        }

        private DataPoint logTimeDataPoint;
        /// <summary>
        /// Built on first read with the DataSource value current at that moment; later source
        /// changes reach it only through SetServer.
        /// </summary>
        public DataPoint LogTimeDataPoint { get { if (logTimeDataPoint == null) { logTimeDataPoint = new TrendDataPoint() { DataSource = new DataSourceProperties() { Server = DataSource, IsServerUserDefined = true, Prefix = "TIME", Number = 0 } }; } return logTimeDataPoint; } }

        /// <summary>
        /// Stored as TrendDataPoint but exposed as IEnumerable&lt;DataPoint&gt;; the getter creates
        /// an empty list, so DataPoints is never null.
        /// </summary>
        protected List<TrendDataPoint> datapoints;
        public IEnumerable<DataPoint> DataPoints { get { if (datapoints == null) { datapoints = new List<TrendDataPoint>(); } return datapoints; } }

        DataSourceProperties mainChannel = null;
        public DataSourceProperties MainChannel
        {
            get
            {
                // Because DataPoints is never null, this reduces to a check on the cache; with no
                // points the result stays null and is retried on the next read, while a channel
                // once found is kept even if the points change later.
                if ((mainChannel == null) && DataPoints != null)
                {
                    mainChannel = DataPoints.Select(dp => dp.DataSource).FirstOrDefault();
                }
                return mainChannel;
            }
            set
            {
                mainChannel = value;
            }
        }
        
        /// <summary>
        /// Set TrendObject's server url and logFileSource
        /// </summary>
        public void SetServer(string url, LogFileSources logFileSource = LogFileSources.Directory)
        {
            // Only the field matching logFileSource receives url; the other source fields keep
            // their old values.
            switch (logFileSource)
            {
                case LogFileSources.Manual: LogManualSource = url; break;
                case LogFileSources.Directory: LogDirectory = url; break;
                case LogFileSources.LogFile: LogFilePath = url; break;
                case LogFileSources.DB:
                case LogFileSources.DBLog:
                    LogDBConnectionString = url;
                    break;
            }

            // Must be assigned before the propagation below, since DataSource reads it; for a
            // value outside the switch, the next DataSource read throws after this assignment has
            // already taken effect.
            LogFileSource = logFileSource;

            foreach (var dataPoint in DataPoints)
            {
                // Each point's DataSource must be non-null here.
                dataPoint.DataSource.Server = DataSource;
            }
            // Reading these two getters creates the objects if they are absent, so both always end
            // up carrying the new server.
            LogTimeDataPoint.DataSource.Server = DataSource;
            TrendDateTimeObject.DataPoint.DataSource.Server = DataSource;
        }

        public override IEnumerable<FontProperties> Fonts
        {
            get
            {
                // The cast requires base.Fonts to return a List<FontProperties>; entries are
                // appended in a fixed order, and unset font properties are added as null.
                var fonts = (List<FontProperties>)base.Fonts;
                fonts.Add(LogBarFont);
                fonts.Add(HeaderTextFont);
                fonts.Add(LastReadTimeFont);
                fonts.Add(AxisFont);
                fonts.Add(LoggedTextFont);
                fonts.Add(LegendMenuFont);
                fonts.Add(TimeSpanFont);
                // Reading LogTextList here creates it if absent, which contributes its two default
                // fonts.
                fonts.AddRange(LogTextList.Fonts);
                if (TrendValueBar != null)
                {
                    fonts.Add(TrendValueBar.Font);
                }
                foreach (var datapoint in DataPoints)
                {
                    fonts.AddRange(datapoint.Fonts);
                }
                return fonts;
            }
        }

        public override void Scale(float widthRatio, float heightRatio, float fontSizeScaleRatio)
        {
            base.Scale(widthRatio, heightRatio, fontSizeScaleRatio);
            // The date-time object is created if absent and scaled with the same ratios.
            TrendDateTimeObject.Scale(widthRatio, heightRatio, fontSizeScaleRatio);
        }

        public void SetNumberOfPointsToRequest(LogTime startTime, LogTime endTime, LogTime lastPointTime, int trendResolution)
        {
            // Only a last point strictly before endTime starts a partial load; otherwise the
            // resolution drops to 1, and LiveStartTime and LiveEndTime keep their previous values.
            if (lastPointTime != null && lastPointTime.DateTime < endTime.DateTime)
            {
                // Some points will be loaded
                decimal totalMiliseconds = Converters.ToUnixTimestampMiliseconds(endTime) - Converters.ToUnixTimestampMiliseconds(startTime);
                decimal loadedMiliseconds = Converters.ToUnixTimestampMiliseconds(lastPointTime) - Converters.ToUnixTimestampMiliseconds(startTime);
                // Fraction of the window still to load: with start 0, end 1000 ms and last point
                // 250 ms, this gives 1 - 250/1000 = 0.75, and trendResolution 800 yields 600
                // points; startTime equal to endTime would divide a decimal by zero and throw.
                decimal rightSide = 1 - loadedMiliseconds / totalMiliseconds;
                // A fraction of 1 or more, meaning the last point is at or before startTime, falls
                // back to 1; Convert.ToInt32 rounds to nearest with ties to even, and a result of
                // 0 later reads as 1.
                clientSideDataResolution = rightSide < 1 && rightSide > 0 ? Convert.ToInt32(rightSide * trendResolution) : 1;
                LiveStartTime = lastPointTime;
                LiveEndTime = endTime;
            }
            else
            {
                clientSideDataResolution = 1;
            }
        }

        /// <summary>
        /// Gets ms between 2 consecutive pixels
        /// </summary>
        public long GetMsBetweenPixels()
        {
            // Integer division of the live window length by the resolution; continuing the
            // example, (1000 - 250) / 600 gives 1 ms.
            return (Converters.ToUnixTimestampMiliseconds(LiveEndTime) - Converters.ToUnixTimestampMiliseconds(LiveStartTime)) / ClientSideDataResolution;
        }
    }

    /// <summary>
    /// Initial payload for a trend: header lines, navigator values keyed by log time, and whether
    /// the view is live.
    /// </summary>
    public class TrendInitialData
    {
        public List<string> HeaderText { get; set; }
        public Dictionary<LogTime, float> NavigatorData { get; set; }
        public bool IsLive { get; set; }
    }

    /// <summary>
    /// Display toggles for a trend, plus how many text logs to show.
    /// </summary>
    public class TrendDisplayOptions
    {
        public bool LogBar { get; set; }
        public bool HeaderText { get; set; }
        public bool LoggedTextOutsideGraph { get; set; }
        public bool DigitalAxis { get; set; }
        public bool LegendMenu { get; set; }
        public bool HeaderLogo { get; set; }
        public bool ShowTextLogs { get; set; }
        public int NumberOfVisibleTextLogs { get; set; }
    }

    /// <summary>
    /// Numeric limits and logo settings for a trend's scan buffer, text, legend and cursor.
    /// </summary>
    public class TrendAdvancedOptions
    {
        public int ScanBufferSize { get; set; }
        public int NoLoggedTextChars { get; set; }
        public int NoVisibleLegendLines { get; set; }
        public int NoHeaderTextLines { get; set; }
        public string LeftHeaderLogo { get; set; }
        public string RightHeaderLogo { get; set; }
        public int CursorWidth { get; set; }
    }

    /// <summary>
    /// Time-axis settings; InitialTimeFrame is a count that is read together with
    /// InitialTimeFrameUnits.
    /// </summary>
    public class TimeBasedOptions
    {
        public bool DisplayAxis { get; set; }
        public bool DisplayTimeScrollBar { get; set; }

        public int InitialTimeFrame { get; set; }
        public TimeUnits InitialTimeFrameUnits { get; set; }

        public TimeDisplayTypes TimeDisplayType { get; set; }

        public bool SkipMultipleSamples { get; set; }
    }

    /// <summary>
    /// Channel-axis settings for a trend, naming the X-axis channel by a string.
    /// </summary>
    public class ChannelBasedOptions
    {
        public bool DisplayAxis { get; set; }
        public string XAxisChannelIdentifier { get; set; }
        public bool ReadXAxisInitialRangeFromFile { get; set; }
    }

    /// <summary>
    /// Value bar settings; TrendObject.Fonts adds this Font only when the bar object itself is set.
    /// </summary>
    public class TrendValueBarProperties
    {
        public bool Display { get; set; }

        public bool DisplayLastReadTime { get; set; }
        public bool LongDateFormat { get; set; }
        public bool DisplayTimezoneOffset { get; set; }

        public bool DisplayTimeDiff { get; set; }
        public int TimeDiffWidth { get; set; }
        public int TimeDiffPrecision { get; set; }
        public TimeUnits TimeDiffUnit { get; set; }

        public int ValueWidth { get; set; }
        public int ValuePrecision { get; set; }

        public bool DisplayStatsBetweenCursors { get; set; }
        public bool DisplayIdentifier { get; set; }
        public bool DisplayTag { get; set; }
        public bool DisplayDescription { get; set; }
        public bool DisplayUnits { get; set; }

        public FontProperties Font { get; set; }
    }

    /// <summary>
    /// Per-series settings of a trend: scale range, axis, ticks, five control limit lines, line
    /// style, value bar options and markers.
    /// </summary>
    public class TrendDataPoint : DataPoint
    {
        public int ScaleType { get; set; }

        public float ScaleMin { get; set; }
        public float ScaleMax { get; set; }
        public bool AutoScale { get; set; }

        public bool ShowAxis { get; set; }
        public int AxisPosition { get; set; }

        public bool DisplayMajorTicks { get; set; }
        public float MajorTickValue { get; set; }
        public bool DisplayMinorTicks { get; set; }
        public float MinorTickValue { get; set; }

        public ControlLimitLine UpperControl { get; set; }
        public ControlLimitLine UpperWarning { get; set; }
        public ControlLimitLine Center { get; set; }
        public ControlLimitLine LowerWarning { get; set; }
        public ControlLimitLine LowerControl { get; set; }

        public bool DisplayLine { get; set; }
        public TrendLineOptions LineOptions { get; set; }

        public bool PlotErrorsLine { get; set; }
        public int PlotErrorsLineTrackNo { get; set; }

        //ValueBar
        public bool DisplayInValueBar { get; set; }
        public bool OverridePrecision { get; set; }
        public int OverridePrecisionValue { get; set; }
        public bool AllowEntry { get; set; }

        public bool DisplayMarkers { get; set; }
        public int MarkerType { get; set; }
        public string MarkerColor { get; set; }
    }

    /// <summary>
    /// One limit line with its own label, value and line style.
    /// </summary>
    public class ControlLimitLine
    {
        public bool Display { get; set; }
        public string Description { get; set; }
        public float Value { get; set; }
        public TrendLineOptions LineOptions { get; set; }
    }

    /// <summary>
    /// Line style shared by series and limit lines; Type is a plain int with no range checked here.
    /// </summary>
    public class TrendLineOptions
    {
        public string Color { get; set; }
        public int Thickness { get; set; }
        public int Type { get; set; }
    }

    public class ToolbarOptions
    {
        public decimal ButtonFontSize { get; set; }
    }
}
