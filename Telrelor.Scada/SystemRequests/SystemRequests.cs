using System;
using System.Runtime.InteropServices;
using Telrelor.Scada.Common;

namespace Telrelor.Scada.SystemRequests
{
    /// <summary>
    /// Static pass-through wrappers over the system calls of ms_scada_native.dll. The host string
    /// goes in unchanged and the native Int32 comes back unchanged, so callers must read the codes
    /// as each method's header describes.
    /// </summary>
    public class SystemRequests
    {
        #region PInvoke Functions

        /// <summary>
        /// SetLastError = true lets a caller read Marshal.GetLastWin32Error right after a failing
        /// call. Any other P/Invoke made in between may overwrite that value.
        /// </summary>
        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Enable_System([MarshalAs(UnmanagedType.LPStr)]String Host);

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Disable_System([MarshalAs(UnmanagedType.LPStr)]String Host);

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Get_System_Status([MarshalAs(UnmanagedType.LPStr)]String Host);

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 System_Opened([MarshalAs(UnmanagedType.LPStr)]String Host);

        /// <summary>
        /// The marshaling attributes on lpTime decide in which direction a non-blittable struct is
        /// copied. [In] alone copies it only into the native call.
        /// </summary>
        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Get_System_Time([MarshalAs(UnmanagedType.LPStr)]String Host, [In] ref Common.Common.time_et lpTime);

        /// <summary>
        /// Both structs are [In, Out], so they are copied into the native call and back out again.
        /// The native results then reach the caller's variables.
        /// </summary>
        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 Get_System_Time_And_TimeZone_Info([MarshalAs(UnmanagedType.LPStr)]String Host, [In, Out] ref Common.Common.time_et lpTime, [In, Out] ref Common.Common.TIME_ZONE_INFORMATION lpTimeZoneBias);
        #endregion

        //*******************************************************************
        //Method: EnableSystem
        //
        //Parameters:	(in) server: The Host name or ip address of the server 
        //
        //Description: Enables the system
        //
        //Return Value: Nonzero if successful.  Zero otherwise.
        //
        //*******************************************************************
        public static Int32 EnableSystem(String server)
        {
            // Nonzero means success; zero means failure.
            return Enable_System(server);
        }

        //*******************************************************************
        //Method: DisableSystem
        //
        //Parameters:	(in) server: The Host name or ip address of the server 
        //
        //Description: Disables the system
        //
        //Return Value: Nonzero if successful.  Zero otherwise.
        //
        //*******************************************************************
        public static Int32 DisableSystem(String server)
        {
            return Disable_System(server);
        }

        //*******************************************************************
        //Method: GetSystemStatus
        //
        //Parameters:	(in) server: The Host name or ip address of the server 
        //
        //Description: Gets the status of the system
        //
        //Return Value: Returns the system status value if successful.
        //				: -1 if an error occurred.
        //
        //*******************************************************************
        public static Int32 GetSystemStatus(String server)
        {
            // This is a status value, not a success flag. Zero can be a valid status, and only -1
            // signals an error.
            return Get_System_Status(server);
        }

        //*******************************************************************
        //Method: SystemOpened
        //
        //Parameters:	(in) server: The Host name or ip address of the server 
        //
        //Description: Gets the open status of the system
        //
        //Return Value: Nonzero if the system opened. Zero otherwise
        //*******************************************************************
        public static Int32 SystemOpened(String server)
        {
            // Nonzero means the system is open.
            return System_Opened(server);
        }

        //*******************************************************************
        //Method: GetSystemTime
        //
        //Parameters:	(in) server: The Host name or ip address of the server 
        //				(in) lpTime: the system time
        //
        //Description: Get the time information of the system
        //
        //Return Value: Nonzero if successful. Zero otherwise
        //
        //*******************************************************************
        public static Int32 GetSystemTime(String server, ref Common.Common.time_et lpTime)
        {
            // The caller's struct is passed by reference for the native call to fill. Check the
            // return value before using it.
            return Get_System_Time(server, ref lpTime);
        }

        //*******************************************************************
        //Method: GetSystemTimeAndTimeZoneInfo
        //
        //Parameters:	(in) server: The Host name or ip address of the server 
        //				(in) lpTime: the system time
        //				(in) lpTimeZoneInfo: the time zone information
        //
        //Description: Get the time information of the system and the time
        //				zone information of the system
        //
        //Return Value: Nonzero if successful.  Zero otherwise.
        //
        //*******************************************************************
        public static Int32 GetSystemTimeAndTimeZoneInfo(String server, ref Common.Common.time_et lpTime, ref Common.Common.TIME_ZONE_INFORMATION lpTimeZoneInfo)
        {
            // Both structs are filled through the caller's references. Read them only when the
            // call returns nonzero.
            return Get_System_Time_And_TimeZone_Info(server, ref lpTime, ref lpTimeZoneInfo);
        }

    }
}
