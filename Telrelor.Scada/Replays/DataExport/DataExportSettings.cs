/*
 * Holds export settings as a tree of plain property objects: DataExportSettings owns the source,
 * content, destination and legacy parts. The constructors of DataExportSettings, ContentSettings
 * and DataSheetSettings create their nested objects, so a new instance can be walked down to
 * DataSheet.Misc without null checks. Export.ReadDataExportSettingsFromFile builds an instance
 * from a .mec file, and Export.CreateMecFileFromSettings writes one back. Nothing here checks
 * values, and every part has a setter, so any part can be replaced, also by null.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Telrelor.Scada.Replays.DataExport
{
    /// <summary>
    /// Data export settings as the native exporter (IBMR_CONFIG, .mec file) holds them
    /// </summary>
    public class DataExportSettings
    {
        public SourceSettings Source { get; set; }
        public ContentSettings Content { get; set; }
        public DestinationSettings Destination { get; set; }
        public LegacySettings Legacy { get; set; }

        /// <summary>
        /// Creates all four parts so callers can set nested values at once. SourceSettings and
        /// DestinationSettings have no constructors of their own, so their strings stay null and
        /// their dates stay DateTime.MinValue until set.
        /// </summary>
        public DataExportSettings()
        {
            this.Source = new SourceSettings();
            this.Content = new ContentSettings();
            this.Destination = new DestinationSettings();
            this.Legacy = new LegacySettings();
        }
    }

    public class SourceSettings
    {
        public ExportSelection ExportChannelSelection { get; set; }
        public string ChannelListSource { get; set; }
        public bool UseStartDate { get; set; }
        public bool UseStopDate { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
    }

    public class ContentSettings
    {
        public DataExportHeaderTypes HeaderType { get; set; }
        public string CustomHeader { get; set; }
        public List<ChannelRange> ChannelsToExport { get; set; }
        public LoggerHeaderSheetSettings LoggerHeaderSheet { get; set; }
        public bool ExportChannelHeaderSheet { get; set; }
        public TextLogHeaderSheetSettings TextLogHeaderSheet { get; set; }
        public DataSheetSettings DataSheet { get; set; }

        public ContentSettings()
        {
            // Starts the content with an empty channel list and new sheet objects; HeaderType and
            // the flags keep their default values.
            this.ChannelsToExport = new List<ChannelRange>();
            this.LoggerHeaderSheet = new LoggerHeaderSheetSettings();
            this.TextLogHeaderSheet = new TextLogHeaderSheetSettings();
            this.DataSheet = new DataSheetSettings();
        }
    }

    public class ChannelRange
    {
        public string ChannelPrefix { get; set; }
        public int From { get; set; }
        public int To { get; set; }
    }

    public class LoggerHeaderSheetSettings
    {
        public bool Export { get; set; }
    }

    public class TextLogHeaderSheetSettings
    {
        public bool Export { get; set; }
        public bool ExportTextLogsDateTime { get; set; }
        public int DateTimeFormat { get; set; }
    }

    public class DataSheetSettings
    {
        public bool Export { get; set; }
        public ColumnHeadersSettings ColumnHeaders { get; set; }
        public DateTimeColumnSettings DateTimeColumn { get; set; }
        public FilterSettings Filter { get; set; }
        public TextLogsSettings TextLogs { get; set; }
        public MiscSettings Misc { get; set; }

        public DataSheetSettings()
        {
            // Creates the five sections so that DataSheet.Filter, DataSheet.Misc and the others
            // can be set without null checks.
            this.ColumnHeaders = new ColumnHeadersSettings();
            this.DateTimeColumn = new DateTimeColumnSettings();
            this.Filter = new FilterSettings();
            this.TextLogs = new TextLogsSettings();
            this.Misc = new MiscSettings();
        }
    }

    public class ColumnHeadersSettings
    {
        public bool Export { get; set; }
        public bool ExportTags { get; set; }
        public bool ExportUnits { get; set; }
    }

    public class DateTimeColumnSettings
    {
        public bool Export { get; set; }
        public TimeBaseTypes TimeBaseType { get; set; }
        public int DateTimeFormat { get; set; }
        public bool DisplayDate { get; set; }
        public ExportTimeUnits TimeUnit { get; set; }
        public bool MSCol { get; set; }
    }

    public class FilterSettings
    {
        public FilterTypes FilterType { get; set; }
        /// <summary>
        /// Nullable, so having no skip value is kept apart from a skip value of zero.
        /// </summary>
        public int? SkipValue { get; set; }
    }

    public class TextLogsSettings
    {
        public bool Export { get; set; }
        public bool UserSeparateRow { get; set; }
    }

    public class MiscSettings
    {
        public bool Statistics { get; set; }
        public bool VEAsZero { get; set; }
    }

    public class DestinationSettings
    {
        public string FileName { get; set; }
        public FileTypes FileType { get; set; }
        public string Delimiter { get; set; }
        public string EndLine { get; set; }
        public int ValueWidth { get; set; }
        public int ValuePrecision { get; set; }
        public bool MultipleExcelFiles { get; set; }
        public string Template { get; set; }

        /// <summary>
        /// The file that the exporter writes: unless one is set, a new file in the temp folder named for the file type
        /// </summary>
        public string TemporaryFilePath
        {
            // Built on first read and then cached. It is a 32-digit hex GUID (format "N", no
            // hyphens), then ".", then the FileType member name in lower case. The first read
            // fixes the name, so changing FileType afterwards leaves the extension as it was.
            // Setting null makes the next read build a fresh name.
            get { return temporaryFilePath ?? (temporaryFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "." + FileType.ToString().ToLower())); }
            set { temporaryFilePath = value; }
        }

        /// <summary>
        /// Backing field; null until the getter or the setter fills it.
        /// </summary>
        private string temporaryFilePath;
    }

    /// <summary>
    /// IBMR_CONFIG fields that the web settings do not show, kept so that a .mec file is written back whole
    /// </summary>
    public class LegacySettings
    {
        public byte AppendOn { get; set; }
        public byte TitleType { get; set; }
        public Int32 MultiplePeriods { get; set; }
        public Int32 CopyMultiplePeriods { get; set; }
        public Int32 DeleteMultiplePeriods { get; set; }
        /// <summary>
        /// These buffers start zero-filled at the lengths given here, so a new instance has arrays
        /// of these sizes before any file is read; the setters accept arrays of any length.
        /// </summary>
        public byte[] Expresions { get; set; } = new byte[3216];
        public byte[] ExpressionChannel { get; set; } = new byte[3456];
        public Int32[] ValueTypes { get; set; } = new Int32[16];
        public byte[] Formats { get; set; } = new byte[96];
        public byte[] Periods { get; set; } = new byte[3968];
        public byte[] PeriodName { get; set; } = new byte[164];
        public byte ShellOpen { get; set; }
    }
}
