/*
 * Holds data-export options as a tree: Settings groups the source (channel selection and date
 * window), the content (header, header sheets and data sheet options) and the destination (file
 * name, type and number layout). The Settings constructor builds every nested settings object, so
 * a new instance can be walked as far as Content.DataSheet.Filter without null checks; the list
 * properties and strings stay null. The enums give the choices, and because the constructor
 * assigns none of them, each starts at its zero member.
 */
using System;
using System.Collections.Generic;

namespace Telrelor.BusinessObjects.Entities.DataExport {
    /// <summary>
    /// Values are given explicitly as 0, 1 and 2, so stored numbers keep their meaning even if
    /// members are reordered; a new ContentSettings has HeaderType None.
    /// </summary>
    public enum DataExportHeaderTypes {
        None = 0x0,
        Logged = 0x1,
        Custom = 0x2
    }

    /// <summary>
    /// Read through SourceSettings.ExportChannelSelection; a new Settings starts at AllChannels,
    /// the zero member.
    /// </summary>
    public enum ExportSelection {
        AllChannels,
        SelectedChannels,
        ChannelList
    }

    /// <summary>
    /// Used by DateTimeColumnSettings.TimeUnit, which starts at Seconds.
    /// </summary>
    public enum ExportTimeUnits {
        Seconds,
        Minutes,
        Hours
    }

    /// <summary>
    /// Member names are lowercase, so ToString yields "csv", "xls" and so on;
    /// DestinationSettings.FileType starts at csv.
    /// </summary>
    public enum FileTypes {
        csv,
        txt,
        dif,
        tab,
        xls
    }

    /// <summary>
    /// A new FilterSettings starts at ExportAll with SkipValue null.
    /// </summary>
    public enum FilterTypes {
        ExportAll,
        SkipEvery,
        SkipTimeFrequency,
        SkipDuplicates
    }

    /// <summary>
    /// DateTimeColumnSettings.TimeBaseType starts at Elapsed.
    /// </summary>
    public enum TimeBaseTypes {
        Elapsed,
        Differential,
        Absolute
    }

    public class Settings {
        public SourceSettings Source {
            get;
            set;
        }

        public ContentSettings Content {
            get;
            set;
        }

        public DestinationSettings Destination {
            get;
            set;
        }

        /// <summary>
        /// ContentSettings and DataSheetSettings have no constructors of their own, so the whole
        /// chain is built here; assigning a fresh ContentSettings or DataSheetSettings later leaves
        /// its nested objects null.
        /// </summary>
        public Settings() {
            this.Source = new SourceSettings();
            this.Destination = new DestinationSettings();
            this.Content = new ContentSettings();
            this.Content.LoggerHeaderSheet = new LoggerHeaderSheetSettings();
            this.Content.TextLogHeaderSheet = new TextLogHeaderSheetSettings();
            this.Content.DataSheet = new DataSheetSettings();
            this.Content.DataSheet.ColumnHeaders = new ColumnHeadersSettings();
            this.Content.DataSheet.DateTimeColumn = new DateTimeColumnSettings();
            this.Content.DataSheet.Filter = new FilterSettings();
            this.Content.DataSheet.TextLogs = new TextLogsSettings();
            this.Content.DataSheet.Misc = new MiscSettings();
        }
    }

    /// <summary>
    /// Each date has its own Use flag, so FromDate and ToDate stay non-nullable; by default both
    /// flags are false and both dates are DateTime.MinValue.
    /// </summary>
    public class SourceSettings {
        public ExportSelection ExportChannelSelection {
            get;
            set;
        }

        public string ChannelListSource {
            get;
            set;
        }

        /// <summary>
        /// Not created by the Settings constructor; null until assigned.
        /// </summary>
        public List<string> AvailableChannelLists {
            get;
            set;
        }

        public bool UseStartDate {
            get;
            set;
        }

        public bool UseStopDate {
            get;
            set;
        }

        public DateTime FromDate {
            get;
            set;
        }

        public DateTime ToDate {
            get;
            set;
        }
    }

    public class ContentSettings {
        public DataExportHeaderTypes HeaderType {
            get;
            set;
        }

        public string CustomHeader {
            get;
            set;
        }

        /// <summary>
        /// Null by default; nothing here fills it.
        /// </summary>
        public List<ChannelRange> ChannelsToExport {
            get;
            set;
        }

        public LoggerHeaderSheetSettings LoggerHeaderSheet {
            get;
            set;
        }

        public bool ExportChannelHeaderSheet {
            get;
            set;
        }

        public TextLogHeaderSheetSettings TextLogHeaderSheet {
            get;
            set;
        }

        public DataSheetSettings DataSheet {
            get;
            set;
        }
    }

    /// <summary>
    /// A channel name prefix with an integer From and To; nothing in this class checks that From is
    /// not greater than To.
    /// </summary>
    public class ChannelRange {
        public string ChannelPrefix {
            get;
            set;
        }

        public int From {
            get;
            set;
        }

        public int To {
            get;
            set;
        }
    }

    public class LoggerHeaderSheetSettings {
        public bool Export {
            get;
            set;
        }
    }

    public class TextLogHeaderSheetSettings {
        public bool Export {
            get;
            set;
        }

        public bool ExportTextLogsDateTime {
            get;
            set;
        }

        public int DateTimeFormat {
            get;
            set;
        }
    }

    /// <summary>
    /// Export and the nested settings objects are independent of each other; the nested ones come
    /// from the Settings constructor.
    /// </summary>
    public class DataSheetSettings {
        public bool Export {
            get;
            set;
        }

        public ColumnHeadersSettings ColumnHeaders {
            get;
            set;
        }

        public DateTimeColumnSettings DateTimeColumn {
            get;
            set;
        }

        public FilterSettings Filter {
            get;
            set;
        }

        public TextLogsSettings TextLogs {
            get;
            set;
        }

        public MiscSettings Misc {
            get;
            set;
        }
    }

    public class ColumnHeadersSettings {
        public bool Export {
            get;
            set;
        }

        public bool ExportTags {
            get;
            set;
        }

        public bool ExportUnits {
            get;
            set;
        }
    }

    public class DateTimeColumnSettings {
        public bool Export {
            get;
            set;
        }

        public TimeBaseTypes TimeBaseType {
            get;
            set;
        }

        public int DateTimeFormat {
            get;
            set;
        }

        public bool DisplayDate {
            get;
            set;
        }

        public ExportTimeUnits TimeUnit {
            get;
            set;
        }

        public bool MSCol {
            get;
            set;
        }
    }

    public class FilterSettings {
        public FilterTypes FilterType {
            get;
            set;
        }

        /// <summary>
        /// Nullable so an unset skip amount (null) differs from zero.
        /// </summary>
        public int? SkipValue {
            get;
            set;
        }
    }

    public class TextLogsSettings {
        public bool Export {
            get;
            set;
        }

        public bool UserSeparateRow {
            get;
            set;
        }
    }

    public class MiscSettings {
        public bool Statistics {
            get;
            set;
        }

        public bool VEAsZero {
            get;
            set;
        }
    }

    /// <summary>
    /// Delimiter and EndLine are free strings, and ValueWidth and ValuePrecision start at 0; no
    /// member validates them.
    /// </summary>
    public class DestinationSettings {
        public string FileName {
            get;
            set;
        }

        public FileTypes FileType {
            get;
            set;
        }

        public string Delimiter {
            get;
            set;
        }

        public string EndLine {
            get;
            set;
        }

        public int ValueWidth {
            get;
            set;
        }

        public int ValuePrecision {
            get;
            set;
        }

        public bool MultipleExcelFiles {
            get;
            set;
        }

        public string Template {
            get;
            set;
        }

        public bool UseZipArchive {
            get;
            set;
        }
    }
}
