using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Telrelor.Scada.Common;
using Telrelor.Scada.Infrastructure.DataPoint;
using Telrelor.Scada.Replays.DataExport;
using Telrelor.Scada.Replication;
using static Telrelor.Scada.Common.Common;

namespace Telrelor.Scada.Replays
{
	/// <summary>
	/// Wrapper class for all the SCADA Archiver functions
	/// </summary>
	public class Store
	{
		#region NativeMethods

		/// <summary>
		/// All entry points use Cdecl, and host names pass as ANSI strings.
		/// </summary>
		[DllImport("ms_scada_native.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		static extern Int32 Store_Get_First_Time([MarshalAs(UnmanagedType.LPStr)] string host);

		[DllImport("ms_scada_native.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		static extern Int32 Store_Get_Last_Time([MarshalAs(UnmanagedType.LPStr)] string host);

		[DllImport("ms_scada_native.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.Bool)]
		static extern bool Store_Get_Info([In] int connectionID, [MarshalAs(UnmanagedType.LPStr)] string serverName, [In] bool bStartTime, [In, Out] ref time_et startTime, [In] bool bStopTime, [In, Out] ref time_et stopTime, [In, Out] ref UInt32 logs, [In, Out] ref UInt32 textSize, [In, Out] ref bool bLive);

		[DllImport("ms_scada_native.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.Bool)]
		static extern bool Store_Get_TextSection([In] int connectionID, [MarshalAs(UnmanagedType.LPStr)] string serverName, [MarshalAs(UnmanagedType.LPStr)] string sectionName, [In, Out] System.Text.StringBuilder textBuffer, [In, Out] ref UInt32 textSize);

		/// <summary>
		/// times and values are caller-allocated buffers that the native side fills. It is given no
		/// length for them, so they must be large enough for every log returned.
		/// </summary>
		[DllImport("ms_scada_native.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.Bool)]
		static extern bool Store_Get_Channel_Series([In] int connectionID, [MarshalAs(UnmanagedType.LPStr)] string serverName, [In, Out] bool bStartTime, [In, Out] ref time_et startTime, [In, Out] bool bStopTime, [In, Out] ref time_et stopTime, [MarshalAs(UnmanagedType.LPStr)] string channelsList, [In, Out] ref UInt32 noLogs, [Out] IntPtr times, [Out] IntPtr values, [In, Out] System.Text.StringBuilder textBuffer, [In, Out] ref UInt32 textSize, [In, Out] ref bool bLive);

		/// <summary>
		/// Same buffer rule as Store_Get_Channel_Series. Each entry holds one time bucket at the
		/// given pixel resolution.
		/// </summary>
		[DllImport("ms_scada_native.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.Bool)]
		static extern bool Store_Get_GraphFiltered_Channel_Series([In] int connectionID, [MarshalAs(UnmanagedType.LPStr)] string serverName, [In, Out] bool bStartTime, [In, Out] ref time_et startTime, [In, Out] bool bStopTime, [In, Out] ref time_et stopTime, [MarshalAs(UnmanagedType.LPStr)] string channelsList, [In] UInt32 lpdwGraphTimePixelResolution, [In, Out] ref UInt32 noLogs, [In, Out] IntPtr times, [In, Out] IntPtr values, [In, Out] System.Text.StringBuilder textBuffer, [In, Out] ref UInt32 textSize, [In, Out] ref bool bLive);

		[DllImport("ms_scada_native.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.Bool)]
		static extern bool Store_Disconnect([In] int connectionID, [MarshalAs(UnmanagedType.LPStr)] string host);

		/// <summary>
		/// Gets the system time from remote host
		/// </summary>
		[DllImport("ms_scada_native.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.Bool)]
		static extern bool Store_Get_System_Time([In] int connectionID, [MarshalAs(UnmanagedType.LPStr)] string host, [In, Out] ref time_et lpTime);

		/// <summary>
		/// Gets a combined system time and time zone from remote host
		/// </summary>
		[DllImport("ms_scada_native.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
		static extern Int32 Store_Get_System_Time_And_TimeZone_Info([In] int connectionID, [MarshalAs(UnmanagedType.LPStr)] string host, [In, Out] ref time_et lpTime, [In, Out] ref TIME_ZONE_INFORMATION lpTimeZoneBias);

		#endregion NativeMethods

		#region NativeMethodsWrappers

		/// <summary>
		/// Get the record information between start and stop.
		/// Updates the startTime and stopTime variables (dates) and returns the total number of logs.
		/// </summary>
		/// <param name="connectionID">Connection ID; used for replays of records to reduce the number of connections</param>
		/// <param name="serverName">Host to connect to</param>
		/// <param name="bStartTime">If true, start time is used; set to false to force connection</param>
		/// <param name="startTime">Start time of the logs</param>
		/// <param name="bStopTime">If true, stop time is used; set to false to force connection</param>
		/// <param name="stopTime">Stop time of the logs</param>
		/// <param name="logs">Total number of logs</param>
		/// <param name="textSize">Size of section text</param>
		/// <param name="bLive">Is live</param>
		/// <returns>Record information was retrieved successfully</returns>
		public static bool StoreGetInfo(int connectionID, string serverName, bool bStartTime, ref time_et startTime, bool bStopTime, ref time_et stopTime, ref UInt32 logs, ref UInt32 textSize, ref bool bLive)
		{
			return Store_Get_Info(connectionID, serverName, bStartTime, ref startTime, bStopTime, ref stopTime, ref logs, ref textSize, ref bLive);
		}

		/// <summary>
		/// Get the text for a specific section of metadata (e.g., currently loaded CFG file)
		/// </summary>
		/// <param name="serverName">Host to connect to</param>
		/// <param name="sectionName">Name of section to get text for</param>
		/// <param name="textBuffer">Text for the specific metadata</param>
		/// <param name="textSize">Length of the returned text</param>
		/// <returns>Text was retrieved successfully</returns>
		public static bool StoreGetTextSection(int connectionID, string serverName, string sectionName, ref string textBuffer, ref UInt32 textSize)
		{
			// Room for textSize characters plus a terminator. textSize goes in as the capacity and
			// comes back as the length the native side reports.
			int maxSize = Convert.ToInt32(textSize) + 1;
			StringBuilder textBufferSb = new StringBuilder(maxSize);

			bool b = Store_Get_TextSection(connectionID, serverName, sectionName, textBufferSb, ref textSize);

			textBuffer = textBufferSb.ToString();

			return b;
		}

		/// <summary>
		/// Gets an array of channel series for the specified channels
		/// </summary>
		/// <param name="serverName">Host to connect to</param>
		/// <param name="bStartTime">If true, start time is used; set to false to force connection</param>
		/// <param name="startTime">Start time of the logs</param>
		/// <param name="bStopTime">If true, stop time is used; set to false to force connection</param>
		/// <param name="stopTime">Stop time of the logs</param>
		/// <param name="channelsList">List of channels to get values for as a string</param>
		/// <param name="noLogs">Total number of logs</param>
		/// <param name="times">Times (timestamps) of each log</param>
		/// <param name="values">Values of each channel as an array</param>
		/// <param name="textBuffer">Text of logs</param>
		/// <param name="textSize">Size of text buffer</param>
		/// <param name="bLive">Is live</param>
		/// <returns>Channel series were retrieved successfully</returns>
		public static bool StoreGetChannelSeries(int connectionID, string serverName, bool bStartTime, ref time_et startTime, bool bStopTime, ref time_et stopTime, string channelsList, ref uint noLogs, ref time_et[] times, ref float[] values, ref string textBuffer, ref uint textSize, ref bool bLive)
		{
			// values must hold noLogs × channel count floats, and times must hold noLogs entries.
			IntPtr valuesPtr = Marshal.AllocHGlobal(values.Length * Marshal.SizeOf(typeof(float)));
			IntPtr timesPtr = Marshal.AllocHGlobal(times.Length * Marshal.SizeOf(typeof(Int64)));

			StringBuilder textBufferSb = new StringBuilder(Convert.ToInt32(textSize) + 1);
			bool b = Store_Get_Channel_Series(connectionID, serverName, bStartTime, ref startTime, bStopTime, ref stopTime, channelsList, ref noLogs, timesPtr, valuesPtr, textBufferSb, ref textSize, ref bLive);

			// The count comes from the list string itself. It has to match the channels the native
			// side returned values for.
			int cntChannels = CountChannels(channelsList);
			// Values are laid out as noLogs × channels floats. For example, 10 logs of 3 channels
			// copy 30 floats, so values.Length must be at least 30.
			Marshal.Copy(valuesPtr, values, 0, Convert.ToInt32(noLogs) * cntChannels);

			for (int i = 0; i < Convert.ToInt32(noLogs); i++)
			{
				// Each time is read at i times the marshaled size of time_et.
				IntPtr timePtr = new IntPtr(timesPtr.ToInt64() + i * Marshal.SizeOf(typeof(time_et)));
				times[i] = (time_et)Marshal.PtrToStructure(timePtr, typeof(time_et));
			}

			Marshal.FreeHGlobal(valuesPtr);
			Marshal.FreeHGlobal(timesPtr);

			textBuffer = textBufferSb.ToString();

			return b;
		}

		/// <summary>
		/// Gets an array of channel series for the specified channels
		/// </summary>
		public static bool StoreGetGraphFilteredChannelValues(int connectionID, string serverName, bool bStartTime, ref time_et startTime, bool bStopTime, ref time_et stopTime, ref string channelsList, UInt32 graphTimePixelResolution, ref UInt32 noLogs, ref time_et_open_close[] times, ref fvalue_open_close[] values, ref string textBuffer, ref UInt32 textSize, ref bool bLive)
		{
			IntPtr valuesPtr = Marshal.AllocHGlobal(values.Length * Marshal.SizeOf(typeof(Single)) * Marshal.SizeOf(typeof(fvalue_open_close)));

			IntPtr timesPtr = Marshal.AllocHGlobal(times.Length * Marshal.SizeOf(typeof(Int64)) * Marshal.SizeOf(typeof(time_et_open_close)));

			StringBuilder textBufferSb = new StringBuilder(Convert.ToInt32(textSize) + 1);

			bool b = Store_Get_GraphFiltered_Channel_Series(connectionID, serverName, bStartTime, ref startTime, bStopTime, ref stopTime, channelsList, graphTimePixelResolution, ref noLogs, timesPtr, valuesPtr, textBufferSb, ref textSize, ref bLive);

			int cntChannels = CountChannels(channelsList);
			// values must hold at least noLogs × channel count entries, or the loop throws
			// IndexOutOfRangeException. For example, 5 buckets of 2 channels read 10 entries.
			for (int i = 0; i < Convert.ToInt32(noLogs) * cntChannels; i++)
			{
				// Entries lie 16 bytes apart, the marshaled size of four Singles.
				IntPtr valuePtr = new IntPtr(valuesPtr.ToInt64() + i * Marshal.SizeOf(typeof(fvalue_open_close)));
				values[i] = (fvalue_open_close)Marshal.PtrToStructure(valuePtr, typeof(fvalue_open_close));
			}

			for (int i = 0; i < Convert.ToInt32(noLogs); i++)
			{
				// Each entry is the open and close time of one bucket.
				IntPtr timePtr = new IntPtr(timesPtr.ToInt64() + i * Marshal.SizeOf(typeof(time_et_open_close)));
				times[i] = (time_et_open_close)Marshal.PtrToStructure(timePtr, typeof(time_et_open_close));
			}

			Marshal.FreeHGlobal(valuesPtr);
			Marshal.FreeHGlobal(timesPtr);

			textBuffer = textBufferSb.ToString();

			return b;
		}

		/// <summary>
		/// a Combined Time And TimeZone Information from remote host
		/// </summary>
		public static Int32 StoreGetSystemTimeAndTimeZoneInfo(int connectionID, string server, ref time_et lpTime, ref TIME_ZONE_INFORMATION lpTimeZoneInfo)
		{
			// The raw native result is returned unchanged.
			return Store_Get_System_Time_And_TimeZone_Info(connectionID, server, ref lpTime, ref lpTimeZoneInfo);
		}

		/// <summary>
		/// Counts the number of channels in the given channel list
		/// </summary>
		private static int CountChannels(string channels)
		{
			int cntChannels = 0;
			channels = channels.TrimEnd(',');
			string[] splitChannelList = channels.Split(',');
			if (splitChannelList.Length > 0)
			{
				foreach (string ch in splitChannelList)
				{
					char[] chArray = ch.ToCharArray();
					if (chArray.Length > 0 && Char.IsNumber(chArray[0]))
					{
						cntChannels++;
					}
				}
				return cntChannels;
			}
			else
			{
				return 0;
			}
		}

		#endregion NativeMethodsWrappers

		#region ReadExportSettingsMethods

		/// <summary>
		/// Finds an existing .webhmi.mec within the replay options folder of the log file and reads its export settings.
		/// </summary>
		/// <param name="logFilePath"></param>
		/// <returns>returns the data export settings read from the first .webhmi.mec file found</returns>
		public static DataExportSettings ReadDataExportSettingsRelativeToLog(string logFilePath)
		{
			// Looks first in the replay-options folder of this log, then in DEFAULT\EXPORT
			// SETTINGS under the ORC_WEBHMI folder.
			string settingsFolder = Replication.Replication.GetDirectory(logFilePath, "ORC_REPLAY_OPTIONS");
			// A missing folder throws DirectoryNotFoundException instead of falling back.
			string[] exportFiles = Directory.GetFiles(settingsFolder, "*.webhmi.mec");

			// If none found, use the default export settings folder
			if (exportFiles.Length == 0)
			{
				string backupSettingsFolder = Replication.Replication.GetDirectory(".", "ORC_WEBHMI") + @"\DEFAULT\EXPORT SETTINGS";
				exportFiles = Directory.GetFiles(backupSettingsFolder, "*.webhmi.mec");

				if (exportFiles.Length == 0)
				{
					throw new FileNotFoundException(string.Format("No export file (.webhmi.mec) was found in folder {0} or {1}", settingsFolder, backupSettingsFolder));
				}
			}

			// When several files match, the first in Directory.GetFiles order is used, and that
			// order is not guaranteed.
			return Export.ReadDataExportSettingsFromFile(exportFiles.FirstOrDefault());
		}

		/// <summary>
		/// Exports the logfile to the given settings
		/// </summary>
		/// <param name="logFilePath"></param>
		/// <returns></returns>
		public static string DefaultDataExport(string logFilePath)
		{
			var dataExportSettings = ReadDataExportSettingsRelativeToLog(logFilePath);

			return ExportData(dataExportSettings, logFilePath);
		}

		/// <summary>
		/// Exports the logfile to desired formation
		/// </summary>
		/// <param name="settings">Filetype settings for export</param>
		/// <param name="logFilePath">Log File Path</param>
		/// <returns></returns>
		public static string ExportData(DataExportSettings settings, string logFilePath)
		{
			// The .mec file exists only for the native call. If the export throws, the file is
			// left in the temp folder.
			var exportMecFile = Export.CreateMecFileFromSettings(settings);
			Export.GenerateExportFile(exportMecFile, logFilePath);
			File.Delete(exportMecFile);

			// This is the same path written into the .mec, because TemporaryFilePath keeps its
			// first value. Nothing here deletes the exported file.
			return settings.Destination.TemporaryFilePath;
		}

		/// <summary>
		/// Gets the Channel list files nearby
		/// </summary>
		/// <param name="logFilePath"></param>
		/// <returns></returns>
		public static List<string> GetChannelLists(string logFilePath)
		{
			// Falls back to the CHANLIST folder of the current directory's replay options when
			// this one has no .chl files. A missing folder throws instead.
			string filePath = Replication.Replication.GetDirectory(logFilePath, "ORC_REPLAY_OPTIONS") + "\\CHANLIST";
			string[] chanLists = Directory.GetFiles(filePath, "*.chl");

			if (chanLists.Length <= 0)
			{
				filePath = Replication.Replication.GetDirectory(".", "ORC_REPLAY_OPTIONS") + "\\CHANLIST";
				chanLists = Directory.GetFiles(filePath, "*.chl");
			}

			// Names only, without folder or extension.
			return chanLists.Select(ch => Path.GetFileNameWithoutExtension(ch)).ToList();
		}
		#endregion ReadExportSettingsMethods
	}
}
