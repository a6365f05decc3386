using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Telrelor.Scada.Replays.DataExport
{
    /// <summary>
    /// Reads and writes export settings files (.mec) and runs the product's exporter on a log
    /// </summary>
    public static class Export
    {
        /// <summary>
        /// Paths go as ANSI strings. A false result is turned into an IOException by
        /// GenerateExportFile.
        /// </summary>
        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool Generate_Export_File([In] string mecFile, [In] string logFilePath);

        /// <summary>
        /// Reads the export settings held by a .mec file (an IBMR_CONFIG)
        /// </summary>
        public static DataExportSettings ReadDataExportSettingsFromFile(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            int size = Marshal.SizeOf(typeof(IBMR_CONFIG));
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                // A short file is zero-padded to the struct size and a longer one is cut, so a
                // file of any length can be read.
                byte[] structBytes = new byte[size];
                Buffer.BlockCopy(bytes, 0, structBytes, 0, Math.Min(size, bytes.Length));
                Marshal.Copy(structBytes, 0, ptr, size);
                return ((IBMR_CONFIG)Marshal.PtrToStructure(ptr, typeof(IBMR_CONFIG))).ToExportSettings();
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Writes the settings to a new .mec file
        /// </summary>
        /// <returns>the path of the file</returns>
        public static string CreateMecFileFromSettings(DataExportSettings settings)
        {
            // A fresh name on each call keeps concurrent exports from sharing a settings file.
            // ExportData deletes it after use.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".webhmi.mec");
            // ToConfigStruct reads TemporaryFilePath, which fixes the output path at this point.
            File.WriteAllBytes(path, settings.ToConfigStruct().GetBytes());
            return path;
        }

        /// <summary>
        /// Exports the log with the settings of the .mec file, to the file the settings name
        /// </summary>
        public static void GenerateExportFile(string mecFile, string logFilePath)
        {
            if (!Generate_Export_File(mecFile, logFilePath))
            {
                throw new IOException(string.Format("Export of log {0} with settings {1} failed", logFilePath, mecFile));
            }
        }
    }
}
