/*
 * Converts export settings between the native IBMR_CONFIG struct and the DataExportSettings object
 * model, in both directions. ToExportSettings reads the struct and ToConfigStruct builds it back,
 * so the two mappings mirror each other field for field. The struct's fixed-size character arrays
 * pass through ToASCIIString and ToArrayOfBytes, which handle zero termination and truncation.
 * GetBytes marshals a finished struct into its raw byte layout.
 */
using Telrelor.Scada.Common;
using Telrelor.Scada.Infrastructure.DataPoint;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using static Telrelor.Scada.Common.Common;
namespace Telrelor.Scada.Replays.DataExport
{
	public static class Extensions
	{
		/// <summary>
		/// Reads the struct field by field. Byte flags become bools through Convert.ToBoolean, so
		/// any nonzero value is true. Numeric codes are cast to their enums with no range check.
		/// Character arrays are cut at their first zero byte.
		/// </summary>
		public static DataExportSettings ToExportSettings(this IBMR_CONFIG config)
		{
			var settings = new DataExportSettings();

			settings.Source.ExportChannelSelection = (ExportSelection)config.replay_sel;
			settings.Source.ChannelListSource = ToASCIIString(config.chanlist);
			settings.Source.UseStartDate = Convert.ToBoolean(config.start_on);
			settings.Source.UseStopDate = Convert.ToBoolean(config.stop_on);
			settings.Legacy.AppendOn = config.append_on;
			settings.Source.FromDate = config.start_time.TimeetToDateTime();
			settings.Source.ToDate = config.stop_time.TimeetToDateTime();

			// Every CHAN_RANGE slot becomes a ChannelRange, including all-zero ones. The prefix is
			// trimmed at its first zero before decoding, so a prefix of {0x41, 0} yields "A".
			settings.Content.ChannelsToExport = config.rep_chan.Select(ch => new ChannelRange()
			{
				ChannelPrefix = ToASCIIString(ch.prefix.TakeWhile(b => !b.Equals((byte)0)).ToArray()),
				From = ch.from,
				To = ch.to
			}).ToList();

			settings.Content.CustomHeader = ToASCIIString(config.title);
			settings.Content.DataSheet.DateTimeColumn.DisplayDate = Convert.ToBoolean(config.date_display);
			settings.Content.TextLogHeaderSheet.DateTimeFormat = Convert.ToInt32(config.hw_longdateformat);
			settings.Content.TextLogHeaderSheet.ExportTextLogsDateTime = Convert.ToBoolean(config.thw_date_display);
			settings.Content.DataSheet.ColumnHeaders.ExportUnits = Convert.ToBoolean(config.data_logs_col_hdr_units);
			settings.Content.DataSheet.DateTimeColumn.DateTimeFormat = Convert.ToInt32(config.nLongDateFormat);
			settings.Content.DataSheet.DateTimeColumn.Export = Convert.ToBoolean(config.datetime_cols);
			settings.Content.DataSheet.DateTimeColumn.MSCol = Convert.ToBoolean(config.ms_col);
			settings.Content.DataSheet.DateTimeColumn.TimeBaseType = (TimeBaseTypes)Convert.ToInt32(config.time_base);
			settings.Content.DataSheet.DateTimeColumn.TimeUnit = (ExportTimeUnits)Convert.ToInt32(config.time_unit);
			settings.Content.DataSheet.Filter.FilterType = (FilterTypes)Convert.ToInt32(config.skip_type);
			settings.Content.DataSheet.Filter.SkipValue = Convert.ToInt32(config.replay_speed);

			// replay_type is a bit set. Each Flags member is tested on its own and maps to one
			// bool, so several sheets can be enabled at once. ToConfigStruct rebuilds the same
			// byte by OR-ing these bools back together.
			var flags = (Flags)(config.replay_type);
			settings.Content.DataSheet.Export = flags.HasFlag(Flags.ORT_DATA);
			settings.Content.DataSheet.Misc.Statistics = flags.HasFlag(Flags.ORT_STATS);
			settings.Content.DataSheet.TextLogs.Export = flags.HasFlag(Flags.ORT_TEXT);
			settings.Content.DataSheet.TextLogs.UserSeparateRow = flags.HasFlag(Flags.ORT_TEXT_NL);
			settings.Content.DataSheet.ColumnHeaders.Export = flags.HasFlag(Flags.ORT_COLUMN_HEADER);
			settings.Content.DataSheet.ColumnHeaders.ExportTags = flags.HasFlag(Flags.ORT_TAGS_HEADER);
			settings.Content.TextLogHeaderSheet.Export = flags.HasFlag(Flags.ORT_LOG_HEADER);
			settings.Content.ExportChannelHeaderSheet = flags.HasFlag(Flags.ORT_CHANS_HEADER);

			settings.Content.DataSheet.Misc.VEAsZero = Convert.ToBoolean(config.bReportNegValuesAsZero);
			settings.Content.HeaderType = (DataExportHeaderTypes)Convert.ToInt32(config.header_on);
			settings.Content.LoggerHeaderSheet.Export = Convert.ToBoolean(config.text_header_worksheet);

			settings.Destination.Delimiter = ToASCIIString(config.sepstring);
			settings.Destination.EndLine = ToASCIIString(config.eolstring);
			settings.Destination.FileName = ToASCIIString(config.file_name);
			settings.Destination.FileType = (FileTypes)Convert.ToInt32(config.file_type);
			settings.Destination.MultipleExcelFiles = Convert.ToBoolean(config.split_files);
			// The template name is kept only when excel_template is nonzero; otherwise Template is
			// null, which ToConfigStruct turns back into a zero flag.
			settings.Destination.Template = Convert.ToBoolean(config.excel_template) ? ToASCIIString(config.template_name) : null;
			settings.Destination.ValueWidth = Convert.ToInt32(config.value_width);
			settings.Destination.ValuePrecision = Convert.ToInt32(config.value_precision);

			// Legacy values are copied unchanged in both directions, so a round trip keeps fields
			// that the settings model does not interpret.
			settings.Legacy.TitleType = config.title_type;
			settings.Legacy.MultiplePeriods = config.bMultPeriod;
			settings.Legacy.CopyMultiplePeriods = config.bMultPeriodCopy;
			settings.Legacy.DeleteMultiplePeriods = config.bMultPeriodDelete;
			settings.Legacy.Expresions = config.expresions;
			settings.Legacy.ExpressionChannel = config.expr_channel;
			settings.Legacy.ValueTypes = config.nValueType;
			settings.Legacy.Formats = config.format;
			settings.Legacy.Periods = config.periods;
			settings.Legacy.PeriodName = config.period_name;
			settings.Legacy.ShellOpen = config.shell_open;

			return settings;
		}

		/// <summary>
		/// Returns the struct's marshalled layout as a managed array of Marshal.SizeOf(config)
		/// bytes, using a temporary unmanaged block as the staging area.
		/// </summary>
		public static byte[] GetBytes(this IBMR_CONFIG config)
		{
			int size = Marshal.SizeOf(config);
			IntPtr ptr = Marshal.AllocHGlobal(size);
			byte[] structBytes = new byte[size];

			// The unmanaged block is zeroed before StructureToPtr runs with fDeleteOld set to
			// true. That call frees any substructures it finds at ptr, so on uninitialised memory
			// it would try to free garbage pointers.
			Marshal.Copy(structBytes, 0, ptr, size);
			Marshal.StructureToPtr(config, ptr, true);
			Marshal.Copy(ptr, structBytes, 0, size);
			Marshal.FreeHGlobal(ptr);

			return structBytes;
		}

		/// <summary>
		/// Builds the struct from the settings. Bools become 0 or 1 through Convert.ToByte, and
		/// strings are padded or truncated into buffers of fixed sizes.
		/// </summary>
		public static IBMR_CONFIG ToConfigStruct(this DataExportSettings settings)
		{
			IBMR_CONFIG config = new IBMR_CONFIG();

			config.replay_sel = (byte)settings.Source.ExportChannelSelection;
			config.chanlist = settings.Source.ChannelListSource.ToArrayOfBytes(256);
			config.start_time = Convert.ToInt32(settings.Source.FromDate.DateTimeToTimeet());
			config.stop_time = Convert.ToInt32(settings.Source.ToDate.DateTimeToTimeet());
			config.start_on = Convert.ToByte(settings.Source.UseStartDate);
			config.stop_on = Convert.ToByte(settings.Source.UseStopDate);
			config.append_on = settings.Legacy.AppendOn;

			// rep_chan always has 16 slots, and slots past ChannelsToExport.Count stay default
			// (all zero). Each prefix is cut to 2 bytes, so "ABC" is stored as "AB" with no
			// terminating zero. Convert.ToUInt16 throws OverflowException for From or To outside 0
			// to 65535.
			config.rep_chan = new CHAN_RANGE[16];
			for (int i = 0; i < settings.Content.ChannelsToExport.Count; i++)
			{
				CHAN_RANGE channelRange = new CHAN_RANGE();
				channelRange.prefix = settings.Content.ChannelsToExport.ElementAt(i).ChannelPrefix.ToArrayOfBytes(2);
				channelRange.from = Convert.ToUInt16(settings.Content.ChannelsToExport.ElementAt(i).From);
				channelRange.to = Convert.ToUInt16(settings.Content.ChannelsToExport.ElementAt(i).To);
				config.rep_chan[i] = channelRange;
			}

			config.title = settings.Content.CustomHeader.ToArrayOfBytes(2049);
			config.date_display = Convert.ToByte(settings.Content.DataSheet.DateTimeColumn.DisplayDate);

			config.nLongDateFormat = Convert.ToUInt32(settings.Content.DataSheet.DateTimeColumn.DateTimeFormat);
			config.thw_date_display = Convert.ToByte(settings.Content.TextLogHeaderSheet.ExportTextLogsDateTime);
			config.data_logs_col_hdr_units = Convert.ToByte(settings.Content.DataSheet.ColumnHeaders.ExportUnits);

			// ToExportSettings reads this format as an int, but here Convert.ToByte throws
			// OverflowException for any value above 255.
			config.hw_longdateformat = Convert.ToByte(settings.Content.TextLogHeaderSheet.DateTimeFormat);
			config.datetime_cols = Convert.ToByte(settings.Content.DataSheet.DateTimeColumn.Export);
			config.ms_col = Convert.ToByte(settings.Content.DataSheet.DateTimeColumn.MSCol);
			config.time_base = Convert.ToByte(settings.Content.DataSheet.DateTimeColumn.TimeBaseType);
			config.time_unit = Convert.ToByte(settings.Content.DataSheet.DateTimeColumn.TimeUnit);
			config.skip_type = Convert.ToByte(settings.Content.DataSheet.Filter.FilterType);
			config.replay_speed = Convert.ToUInt32(settings.Content.DataSheet.Filter.SkipValue);

			// Each bool contributes either its flag's bit or zero. In C#, byte | byte yields an
			// int, which is why the outer Convert.ToByte is there.
			config.replay_type = Convert.ToByte(
				(settings.Content.DataSheet.Export ? (byte)Flags.ORT_DATA : (byte)0) |
				(settings.Content.DataSheet.Misc.Statistics ? (byte)Flags.ORT_STATS : (byte)0) |
				(settings.Content.DataSheet.TextLogs.Export ? (byte)Flags.ORT_TEXT : (byte)0) |
				(settings.Content.DataSheet.TextLogs.UserSeparateRow ? (byte)Flags.ORT_TEXT_NL : (byte)0) |
				(settings.Content.DataSheet.ColumnHeaders.Export ? (byte)Flags.ORT_COLUMN_HEADER : (byte)0) |
				(settings.Content.DataSheet.ColumnHeaders.ExportTags ? (byte)Flags.ORT_TAGS_HEADER : (byte)0) |
				(settings.Content.TextLogHeaderSheet.Export ? (byte)Flags.ORT_LOG_HEADER : (byte)0) |
				(settings.Content.ExportChannelHeaderSheet ? (byte)Flags.ORT_CHANS_HEADER : (byte)0)
			);

			config.bReportNegValuesAsZero = Convert.ToByte(settings.Content.DataSheet.Misc.VEAsZero);
			config.header_on = Convert.ToByte(settings.Content.HeaderType);
			config.text_header_worksheet = Convert.ToByte(settings.Content.LoggerHeaderSheet.Export);
			// shell_open is always written as zero, whatever Legacy.ShellOpen holds.
			config.shell_open = 0;

			// TAB is stored as TXT, and the caller's Delimiter is overwritten with a tab. This
			// step must run before sepstring is encoded below; otherwise the old delimiter would
			// be written.
			if (settings.Destination.FileType == FileTypes.TAB)
			{
				config.file_type = Convert.ToByte(FileTypes.TXT);
				settings.Destination.Delimiter = "\t"; // MEC requires either .TXT or .CSV FileType so Tab is not valid
			}
			else
			{
				config.file_type = Convert.ToByte(settings.Destination.FileType);
			}

			// The separator and end-of-line buffers hold 3 bytes. "\r\n" becomes {0x0D, 0x0A, 0},
			// while a 3-character string fills all three bytes and leaves no zero.
			config.sepstring = settings.Destination.Delimiter.ToArrayOfBytes(0x03);
			config.eolstring = settings.Destination.EndLine.ToArrayOfBytes(0x03);
			// The file name comes from TemporaryFilePath, not FileName, whereas ToExportSettings
			// reads file_name back into FileName.
			config.file_name = settings.Destination.TemporaryFilePath.ToArrayOfBytes(1284);
			config.split_files = Convert.ToByte(settings.Destination.MultipleExcelFiles ? 1 : 0);
			// A null Template gives a zero flag and an all-zero template_name, because
			// ToArrayOfBytes returns an empty buffer for null.
			config.excel_template = Convert.ToByte(settings.Destination.Template != null);
			config.template_name = settings.Destination.Template.ToArrayOfBytes(260);
			config.value_width = Convert.ToUInt32(settings.Destination.ValueWidth);
			config.value_precision = Convert.ToUInt32(settings.Destination.ValuePrecision);

			config.title_type = settings.Legacy.TitleType;
			config.bMultPeriod = settings.Legacy.MultiplePeriods;
			config.bMultPeriodCopy = settings.Legacy.CopyMultiplePeriods;
			config.bMultPeriodDelete = settings.Legacy.DeleteMultiplePeriods;
			config.expresions = settings.Legacy.Expresions;
			config.expr_channel = settings.Legacy.ExpressionChannel;
			config.nValueType = settings.Legacy.ValueTypes;
			config.format = settings.Legacy.Formats;
			config.periods = settings.Legacy.Periods;
			config.period_name = settings.Legacy.PeriodName;

			return config;
		}

		/// <summary>
		/// Always returns exactly arraySize bytes, zero-filled. Encoding.ASCII replaces non-ASCII
		/// characters with '?'. It copies the shorter of the two lengths, so "hello" with size 3
		/// gives "hel" with no terminator, and a null text gives all zeros.
		/// </summary>
		public static byte[] ToArrayOfBytes(this string text, int arraySize)
		{
			byte[] buffer = new byte[arraySize];
			if (text != null)
			{
				Byte[] bytes = Encoding.ASCII.GetBytes(text);
				if (bytes.Length < arraySize)
					Buffer.BlockCopy(bytes, 0, buffer, 0, bytes.Length);
				else
					Buffer.BlockCopy(bytes, 0, buffer, 0, arraySize);
			}

			return buffer;
		}

		/// <summary>
		/// ASCII decoding maps one byte to one character, so the byte index of the first zero is
		/// also the cut position in the string. For example, [0x41, 0x42, 0, 0x43] gives "AB". An
		/// array with no zero is decoded whole, and a null array throws from Array.IndexOf.
		/// </summary>
		public static string ToASCIIString(this byte[] text)
		{
			int cutAt = Array.IndexOf(text, (byte)0);
			if (cutAt != -1)
				return Encoding.ASCII.GetString(text).Substring(0, cutAt);
			else
				return Encoding.ASCII.GetString(text);
		}
	}
}
