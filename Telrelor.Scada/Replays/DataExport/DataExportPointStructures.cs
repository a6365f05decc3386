/*
 * Declares structures and enumerations for export settings. IBMR_CONFIG mixes single-byte and
 * 32-bit settings with fixed-size inline arrays marked ByValArray. PERIOD_CONFIG describes one
 * named time span, and formatItems is a six-byte inline block. None has a StructLayout attribute,
 * so the C# default of sequential layout with default packing decides the marshaled offsets. The
 * enumerations pin explicit numbers to export choices such as file type, time base, filtering and
 * header flags.
 */
using System;
using System.Runtime.InteropServices;

namespace Telrelor.Scada.Replays.DataExport
{
    public struct formatItems
    {
        /// <summary>
        /// SizeConst=6 embeds exactly six bytes in the unmanaged form. Marshaling back to managed
        /// memory creates a six-element array.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] format;
    };
    public struct IBMR_CONFIG
    {
        // user defined values
        public byte start_on;
        public byte stop_on;
        public byte append_on;
        /// <summary>
        /// start_on, stop_on and append_on take offsets 0 to 2, so one padding byte aligns
        /// start_time to offset 4 and stop_time to offset 8.
        /// </summary>
        public Int32 start_time;
        public Int32 stop_time;
        public byte replay_sel;
        public byte title_type;

        /// <summary>
        /// Stores sixteen Common.Common.CHAN_RANGE elements inline rather than as a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (16), ArraySubType = UnmanagedType.LPStruct)]
        public Common.Common.CHAN_RANGE[] rep_chan;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (2049))]	/* custom title                                    */
        public byte[] title;

        public byte header_on;
        public byte time_base;
        public byte time_unit;
        public byte file_type;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (256))]
        public byte[] chanlist;

        public UInt32 replay_speed;
        public UInt32 nLongDateFormat;
        public UInt32 value_width;
        public UInt32 value_precision;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (3))]
        public byte[] eolstring;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (3))]
        public byte[] sepstring;

        public byte index_on;
        public byte text_on;
        public byte replay_type;
        public byte split_files;

        public byte date_display;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (3216))]
        public byte[] expresions;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (3456))]
        public byte[] expr_channel;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (16), ArraySubType = UnmanagedType.I4)]
        public Int32[] nValueType;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (1284))]
        public byte[] file_name;

        public byte shell_open;

        /// <summary>
        /// Typed as a byte array, so the marshaler copies 96 raw bytes here without interpreting
        /// them as structures.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (96), ArraySubType = UnmanagedType.LPStruct)]
        public byte[] format;

        public byte datetime_cols;
        public byte skip_type;
        public byte ms_col;
        public byte text_header_worksheet;

        public byte excel_template;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (260))]
        public byte[] template_name;

        public byte hw_longdateformat;
        public byte thw_date_display;
        public byte data_logs_col_hdr_units;

        //--------------------------------------------//
        //--- NEW FOR MULTIPLE PERIODS ---//
        public Int32 bMultPeriod;  // boolean is usually expressed numerically in C here the OCX had it as a long, so it must work that way here
        /// <summary>
        /// Kept as a 3968-byte raw buffer, so the marshaler copies it unchanged.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (3968))]
        public byte[] periods;
        public Int32 bMultPeriodCopy;        // Used on Monitor only
        public Int32 bMultPeriodDelete;      // Used on Monitor only
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (164))]
        public byte[] period_name;
        public byte bReportNegValuesAsZero;

    };
    /// <summary>
    /// Under default packing, start_period_name fills 0 to 81 and two padding bytes put start_time
    /// at 84. end_period_name runs 88 to 169, end_time sits at 172 and chanlist covers 176 to 207.
    /// The two bytes take 208 and 209, replay_speed is at 212, enabled at 216 and filler at 217 to
    /// 247, for 248 bytes in all.
    /// </summary>
    public struct PERIOD_CONFIG
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (82))]
        public byte[] start_period_name;

        public Int32 start_time;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (82))]
        public byte[] end_period_name;

        public Int32 end_time;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (32))]
        public byte[] chanlist;

        public byte replay_sel;
        public byte skip_type;

        public UInt32 replay_speed;

        public byte enabled;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (31))]
        public byte[] filler;

    };
    //--------------------------------------------//
    #region Enumerations
    /// <summary>
    /// Data Export Header Type Enumerations
    /// </summary>
    public enum DataExportHeaderTypes
    {
        /// <summary>
        /// Values are explicit, so inserting or reordering members in any of these enumerations
        /// leaves stored numbers meaning the same.
        /// </summary>
        None = 0,
        Logged = 1,
        Custom = 2
    };
    /// <summary>
    /// Date Format Enumerations
    /// </summary>
    public enum DateFormats
    {
        shortdate = 0,
        longdate = 1,
        ddMMyyyy = 2,
        ddMMyy = 3,
        MMddyyyy = 4,
        MMddyy = 5,
        yyMMdd = 6,
        yyyyMMdd = 7,
        yyyy_MM_dd = 8,
        yy_MM_dd = 9,
        dd_MMM_yyyy = 10,
        dd_MMM_yy = 11
    };
    public enum ExportSelection
    {
        AllChannels = 0,
        SelectedChannels = 1,
        ChannelList = 2
    };
    public enum ExportTimeUnits
    {
        Seconds = 0,
        Minutes = 1,
        Hours = 2
    };
    public enum FileTypes
    {
        CSV = 0,
        TXT = 1,
        DIF = 2,
        TAB = 3,
        XLS = 4
    };
    public enum FilterTypes
    {
        ExportAll = 0,
        SkipEvery = 1,
        SkipTimeFrequency = 2,
        SkipDuplicates = 3
    };
    /// <summary>
    /// Values are single bits, so options combine with OR. For example, ORT_DATA, ORT_TEXT and
    /// ORT_COLUMN_HEADER give 0x15. All eight bits of the byte are used, so no further flag fits.
    /// </summary>
    [FlagsAttribute]
    public enum Flags : byte
    {
        ORT_DATA = 0x01,	/* Export Data or Statistics.       */
        ORT_STATS = 0x02,	/* If data used for something else. */
        ORT_TEXT = 0x04,	/* Create a text header             */
        ORT_TEXT_NL = 0x08,	/* Use a new line in the text header*/

        ORT_COLUMN_HEADER = 0x10,	/* Create the column headers        */
        ORT_TAGS_HEADER = 0x20,	/* Put tags in the column header    */
        ORT_LOG_HEADER = 0x40,	/* Data Logging header info         */
        ORT_CHANS_HEADER = 0x80,	/* Export channels header info      */
    };
    public enum TimeBaseTypes
    {
        Elapsed = 0,
        Differential = 1,
        Absolute = 2
    };
    #endregion
}
