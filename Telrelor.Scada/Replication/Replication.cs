using System;
using System.Runtime.InteropServices;
using Telrelor.Scada.Common;

namespace Telrelor.Scada.Replication
{
    /// <summary>
    /// Static wrappers over the exports of ms_scada_native.dll. Each one forwards its arguments
    /// unchanged and adds no validation. Every string crosses as ANSI, so characters outside the
    /// system code page may be replaced before native code sees them. A null .NET string arrives as
    /// a NULL pointer.
    /// </summary>
    public class Replication
    {
        #region PInvoke Functions

        /// <summary>
        /// Native functions that return char* are declared as IntPtr rather than string. Declared
        /// as string, the marshaller would try to free the buffer with CoTaskMemFree. The wrappers
        /// copy it with PtrToStringAnsi and never release it, so the memory stays owned by the
        /// native library. The calling convention on each declaration must match its export.
        /// Declarations that omit it use the platform default, which on 32-bit Windows is StdCall
        /// rather than Cdecl.
        /// </summary>
        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr Get_Subscriber_Logger_Key
        (
            [In] string pszServer,
            [In] string pszDir,
            [In] string pszDatabase,
            [In, MarshalAs(UnmanagedType.I4)] ref int pbStatus
        );

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr Orc_Get_Product_Name();

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr Get_Replication_Product_Name();

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi)]
        private extern static Int32 Get_Number_Of_Loggers([In] string host);

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi)]
        private extern static Int32 Get_Logger_Status([In] string host, [In] string loggerName);

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr Get_Replication_Product_Root([In] string pszServer);

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi)]
        private extern static Int32 Get_Replication_Number_Asset_Terms([In] string pszServer);

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr Get_Replication_Asset_Term
        (
            [In] string pszServer,
            [In] Int32 nAssetTerm
        );

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr Create_Subscriber_Logger_Key
        (
            [In] string pszServer,
            [In] string pszDir,
            [In] string pszDatabase,
            [In, MarshalAs(UnmanagedType.Bool)] bool bExpiryTime,
            [In] ref Common.Common.SYSTEMTIME pExpiryDate
        );

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr Get_Next_Subscriber_Logger_Key
        (
            [In] string pszServer,
            [In] string pszDir,
            [In] string pszDatabase,
            [In] string Previous_Key,
            [In, MarshalAs(UnmanagedType.I4)] ref Int32 pbExpire,
            [In, Out] ref Common.Common.SYSTEMTIME pExpiryDate,
            [In, MarshalAs(UnmanagedType.I4)] ref Int32 pbStatus
        );

        /// <summary>
        /// With no MarshalAs, the bool result is read as a 4-byte Win32 BOOL, and any nonzero value
        /// becomes true. The same applies to every other bool-returning import here.
        /// </summary>
        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static bool Extend_Subscriber_Logger_Key
        (
            [In] string pszServer,
            [In] string pszKey,
            [In] ref Common.Common.SYSTEMTIME pExpiryDate
        );

        /// <summary>
        /// The explicit I4 matches the default marshalling of Int32, so the 4-byte native int is
        /// passed through unchanged.
        /// </summary>
        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.I4)]
        private extern static Int32 Delete_Subscriber_Logger_Key
        (
            [In] string pszServer,
            [In] string pszKey
        );

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr Get_Replication_Logger_Dir
        (
            [In] string pszServer,
            [In] Int32 nLogger
        );

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi)]
        private extern static Int32 Get_Replication_Number_Loggers([In] string pszServer);

        /// <summary>
        /// The coordinates are blittable floats passed by reference. They are pinned and passed by
        /// address, so native writes reach the caller.
        /// </summary>
        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static bool Get_Replication_Position
        (
            [In] string pszServer,
            [In] string pszDir,
            [In] string pszDatabase,
            [In, Out] ref float pfLatitude,
            [In, Out] ref float pfLongitude
        );

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi)]
        private extern static bool Set_Replication_Position
        (
            [In] string pszServer,
            [In] string pszDir,
            [In] string pszDatabase,
            [In] float fLatitude,
            [In] float fLongitude
        );

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr Get_Replication_Logger_Header
        (
            [In] string pszServer,
            [In] string pszDir,
            [In] string pszDatabase,
            [In, MarshalAs(UnmanagedType.I4)] ref int pbStatus,
            [In] ref Common.Common.SYSTEMTIME LastUpdateTime
        );

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr GetDir([In] string pszServer, [In] string pszDir);

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi)]
        private extern static int Get_Logger_Number([In] string pszServer, [In] string pszLoggerName);

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi)]
        private extern static Int32 Get_Replication_UserLimit
        (
            [In] string pszServer,
            [In] string pszDir,
            [In] string pszDatabase
        );

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi)]
        private extern static bool Set_Replication_UserLimit
        (
            [In] string pszServer,
            [In] string pszDir,
            [In] string pszDatabase,
            [In] Int32 nLimit
        );

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr Get_Replication_BccEmails
        (
            [In] string pszServer,
            [In] string pszDir,
            [In] string pszDatabase
        );

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static bool Set_Replication_BccEmails
        (
            [In] string pszServer,
            [In] string pszDir,
            [In] string pszDatabase,
            [In] string bccEmails
        );

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static bool Get_Replication_UserExpiryDetails
        (
            [In] string pszServer,
            [In] string pszDir,
            [In] string pszDatabase,
            [In, MarshalAs(UnmanagedType.I4)] ref int pWarning,
            [In, MarshalAs(UnmanagedType.I4)] ref int pExpiry,
            [In, MarshalAs(UnmanagedType.I4)] ref int pWarningColour,
            [In, MarshalAs(UnmanagedType.I4)] ref int pExpiryColour
        );

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static bool Set_Replication_UserExpiryDetails
        (
            [In] string pszServer,
            [In] string pszDir,
            [In] string pszDatabase,
            [In] Int32 pWarning,
            [In] Int32 pExpiry,
            [In] Int32 pWarningColour,
            [In] Int32 pExpiryColour
        );

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static bool Get_Replication_KeyExpiryDetails
        (
            [In] string pszServer,
            [In] string pszDir,
            [In] string pszDatabase,
            [In, MarshalAs(UnmanagedType.I4)] ref int pWarning,
            [In, MarshalAs(UnmanagedType.I4)] ref int pExpiry,
            [In, MarshalAs(UnmanagedType.I4)] ref int pWarningColour,
            [In, MarshalAs(UnmanagedType.I4)] ref int pExpiryColour
        );

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static bool Set_Replication_KeyExpiryDetails
        (
            [In] string pszServer,
            [In] string pszDir,
            [In] string pszDatabase,
            [In] Int32 pWarning,
            [In] Int32 pExpiry,
            [In] Int32 pWarningColour,
            [In] Int32 pExpiryColour
        );

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static Int32 Is_Replication_ProductInstalled();
        #endregion

        //*******************************************************************
        //Method: GetReplicationProductRoot
        //
        //Parameters:	server - server name
        //
        //Description: Gets the replication product root.  
        //
        //Return Value: Return the replication product root.
        //*******************************************************************
        public static String GetReplicationProductRoot(String server)
        {
            // PtrToStringAnsi returns null when native code returns a null pointer. Callers of
            // this and every other string getter in this class must therefore allow for a null
            // result, not only an empty string.
            return Marshal.PtrToStringAnsi(Get_Replication_Product_Root(server));
        }

        //*******************************************************************
        //Method: GetReplicationProductName
        //
        //Parameters:	void
        //
        //Description: Gets the Replication Product Name.  
        //
        //Return Value: Returns the replication product name.
        //*******************************************************************
        public static String GetReplicationProductName()
        {
            return Marshal.PtrToStringAnsi(Get_Replication_Product_Name());
        }

        //*******************************************************************
        //Method: GetProductName
        //
        //Parameters:	void
        //
        //Description: Gets the Product Name.  
        //
        //Return Value: Returns the product name.
        //*******************************************************************
        public static String GetProductName()
        {
            // This reads the product name through a separate native export from the one used by
            // GetReplicationProductName, and it can also be null.
            return Marshal.PtrToStringAnsi(Orc_Get_Product_Name());
        }

        //*******************************************************************
        //Method: IsReplicationProductInstalled
        //
        //Parameters:	void
        //
        //Description: Checks to see if the Replication product is installed.  
        //
        //Return Value: returns true if installed
        //*******************************************************************
        public static Boolean IsReplicationProductInstalled()
        {
            Int32 Result = Is_Replication_ProductInstalled();
            // Native code reports "installed" as 0, the reverse of a C truth value. Every nonzero
            // result, including any error code it might return, reads here as not installed.
            if (Result == 0)
                return true;
            else
                return false;
        }

        //*******************************************************************
        //Method: GetDirectory
        //
        //Parameters:	(in) server: a string of the server name
        //				(in) folder: the folder name
        //
        //Description: Set the directory and return the directory
        //
        //Return Value  : Returns a string result
        //
        //*******************************************************************
        public static String GetDirectory(String server, String folder)
        {
            // The directory string is copied from native memory, and it is null if native code
            // returns a null pointer.
            return Marshal.PtrToStringAnsi(GetDir(server, folder));
        }

        //*******************************************************************
        //Method: GetSubscriberLoggerKey
        //
        //Parameters:	(in) server			: a string of the server name 
        //				(in) directory		: the product directory
        //				(in) database		: the database name
        //				(in) status			: the current status
        //
        //Description: Gets the subscriber key.
        //
        //Return Value  : Returns a string result
        //
        //*******************************************************************
        public static String GetSubscriberLoggerKey(String server, String directory, String database, ref int status)
        {
            // status is a blittable int passed by reference. It is pinned for the call, so
            // whatever native code writes reaches the caller's variable even though only [In] is
            // declared. The key is copied before return and does not depend on the native buffer
            // afterwards.
            return Marshal.PtrToStringAnsi(Get_Subscriber_Logger_Key(server, directory, database, ref status));
        }

        //*******************************************************************
        //Method: GetNextSubscriberLoggerKey
        //
        //Parameters:	(in) server			: a string of the server name 
        //				(in) directory		: the product directory
        //				(in) database		: the database name
        //				(in) previousKey	: the previous key
        //				(in) expire			: the expiry flag
        //				(in) expiryDate		: the expiration time
        //				(in) status			: the current status
        //
        //Description: Gets the next subscriber key.
        //
        //Return Value  : Returns the key
        //
        //*******************************************************************
        public static String GetNextSubscriberLoggerKey(String server, String directory, String database, String previousKey, ref int expire, ref Common.Common.SYSTEMTIME expiryDate, ref int status)
        {
            // expire and status are blittable ints passed by reference, so they are pinned and
            // native writes reach the caller directly. expiryDate is [In, Out], so its value is
            // sent in and copied back after the call. The returned key is copied into a managed
            // string before this method returns. It therefore stays usable, for example as the
            // next previousKey, even if native code later reuses its buffer.
            return Marshal.PtrToStringAnsi(Get_Next_Subscriber_Logger_Key(server, directory, database, previousKey, ref expire, ref expiryDate, ref status));
        }

        //*******************************************************************
        //Method: DeleteSubscriberLoggerKey
        //
        //Parameters:	(in) server			: a string of the server name 
        //				(in) keySelected	: the current selected key
        //
        //Description: Deletes the selected subscriber key.
        //
        //Return Value  : Returns the number of rows deleted, -1 on error 
        //				: or if server code is newer than database code
        //
        //*******************************************************************
        public static Int32 DeleteSubscriberLoggerKey(String server, String keySelected)
        {
            // The native count is returned unchanged. Callers must test for -1 to detect failure,
            // because 0 rows deleted is an ordinary result, not an error.
            return Delete_Subscriber_Logger_Key(server, keySelected);
        }

        //*******************************************************************
        //Method: ExtendSubscriberLoggerKey
        //
        //Parameters:	(in) server			: a string of the server name 
        //				(in) keySelected	: the current selected key
        //				(in) expiryDate		: the expiration time
        //
        //Description: The logger-key supplied as input is extended to have an
        //				expiry time equal to the expiry time supplied as input.
        //
		//Return Value  : True if successful, false otherwise.
        //
        //*******************************************************************
        public static bool ExtendSubscriberLoggerKey(String server, String keySelected, ref Common.Common.SYSTEMTIME expiryTime)
        {
            // The bool result is a 4-byte Win32 BOOL from native code, and any nonzero value
            // becomes true. expiryTime is declared [In], so this wrapper makes no promise that
            // native changes to it come back.
            return Extend_Subscriber_Logger_Key(server, keySelected, ref expiryTime);
        }

        //*******************************************************************
        //Method: CreateSubscriberLoggerKey
        //
        //Parameters:	(in) server			: a string of the server name 
        //				(in) directory		: the product directory
        //				(in) database		: the database name
        //				(in) expiry			: indicates whether the key expires
        //				(in) expiryDate		: the expiration time
        //
        //Description: Generates a unique key
        //
        //Return Value  : Returns the created key
        //
        //*******************************************************************
        public static String CreateSubscriberLoggerKey(String server, String directory, String database, bool expiry, ref Common.Common.SYSTEMTIME expiryTime)
        {
            // expiry is marshalled as a 4-byte Win32 BOOL. expiryTime is passed to native code
            // even when expiry is false, so it always needs a value the native side can read.
            return Marshal.PtrToStringAnsi(Create_Subscriber_Logger_Key(server, directory, database, expiry, ref expiryTime));
        }

        //*******************************************************************
        //Method: GetReplicationAssetTerm
        //
        //Parameters:	(in) server			: a string of the server name 
        //				(in) termNumber		: the asset term number
        //
        //Description: Makes a call from C# into native c for getting the 
        //             replication asset term.
        //
        //Return Value  : Returns the replication asset term
        //
        //*******************************************************************
        public static String GetReplicationAssetTerm(String server, int termNumber)
        {
            // termNumber is not checked against GetReplicationNumberAssetTerms here. Callers must
            // keep it within the range that count implies, and a null result is possible if native
            // code has no term to return.
            return Marshal.PtrToStringAnsi(Get_Replication_Asset_Term(server, termNumber));
        }

        //*******************************************************************
        //Method: GetReplicationNumberAssetTerms
        //
        //Parameters:	(in) server : a string of the server name
        //
        //Description: Makes a call from C# into native c for getting the 
        //             number of replication asset terms.
        //
        //Return Value  : Returns the number of replication asset terms
        //
        //*******************************************************************
        public static int GetReplicationNumberAssetTerms(String server)
        {
            // The count is returned as native code reports it. Callers indexing terms rely on it
            // for their range.
            return Get_Replication_Number_Asset_Terms(server);
        }

        //*******************************************************************
        //Method: GetReplicationLoggerHeader
        //
        //Parameters:	(in) server			: a string of the server name 
        //				(in) directory		: the product directory
        //				(in) database		: the database name
        //				(in) liveStatus		: indicates if a logger is active of not
        //				(in) lastUpdateTIme	: the last update time
        //
        //Description: Gets the header for the logger
        //
        //Return Value  : Returns the replication logger header
        //
        //*******************************************************************
        public static String GetReplicationLoggerHeader(String server, String directory, String database, ref int liveStatus, ref Common.Common.SYSTEMTIME lastUpdateTime)
        {
            // liveStatus is a pinned int, so native writes reach the caller. lastUpdateTime is
            // declared [In] only, so any native update to it is visible only if SYSTEMTIME
            // marshals without a copy.
            return Marshal.PtrToStringAnsi(Get_Replication_Logger_Header(server, directory, database, ref liveStatus, ref lastUpdateTime));
        }

        //*******************************************************************
        //Method: GetLoggerNumber
        //
        //Parameters:	(in) server			: a string of the server name 
        //				(in) loggerKeyName	: the logger key as a string name
        //
        //Description: Gets the logger number
        //
        //Return Value  : Returns the logger number
        //
        //*******************************************************************
        public static int GetLoggerNumber(String server, String loggerKeyName)
        {
            // The native int is returned unchanged. This class gives no special meaning to a
            // not-found result.
            return Get_Logger_Number(server, loggerKeyName);
        }

        //*******************************************************************
        //Method: GetReplicationLoggerDir
        //
        //Parameters:	(in) server			: a string of the server name 
        //				(in) logger			: the logger
        //
        //Description: Gets the product directory for a specific logger
        //
        //Return Value  : Returns the product directory
        //
        //*******************************************************************
        public static String GetReplicationLoggerDir(String server, int logger)
        {
            // logger is not checked against GetReplicationNumberLoggers here. Callers must keep it
            // within the range that count implies, and a null result is possible.
            return Marshal.PtrToStringAnsi(Get_Replication_Logger_Dir(server, logger));
        }

        //*******************************************************************
        //Method: GetReplicationNumberLoggers
        //
        //Parameters:	(in) server			: a string of the server name 
        //
        //Description: Gets the number of loggers 
        //
        //Return Value  : Returns the number of loggers
        //
        //*******************************************************************
        public static int GetReplicationNumberLoggers(String server)
        {
            // The count is returned as native code reports it. Callers indexing loggers rely on it
            // for their range.
            return Get_Replication_Number_Loggers(server);
        }

        //*******************************************************************
        //Method: GetReplicationPosition
        //
        //Parameters:	(in) server			: Name of server
        //				(in) directory		: directory name
        //				(in) database		: database to be connected to
        //				(in) latitude		: the Latitude Position
        //				(in) longitude		: the Longitude Position
        //
        //Description: Gets the server's position i.e. Longitude and Latitude
        //
        //Return Value  : Returns True if function succeeds and False otherwise
        //
        //*******************************************************************
        public static bool GetReplicationPosition(String server, String directory, String database, ref float latitude, ref float longitude)
        {
            // Both coordinates are [In, Out]. The caller's current values are sent to native code
            // and then replaced by whatever it writes. When false is returned, their contents are
            // whatever native code left there, which may be the values passed in.
            return Get_Replication_Position(server, directory, database, ref latitude, ref longitude);
        }

        //*******************************************************************
        //Method: SetReplicationPosition
        //
        //Parameters:	(in) server			: Name of server
        //				(in) directory		: directory name
        //				(in) database		: database to be connected to
        //				(in) latitude		: the Latitude Position
        //				(in) longitude		: the Longitude Position
        //
        //Description: Sets the server's position i.e. Longitude and Latitude
        //
        //Return Value  : Returns True if function succeeds and False otherwise
        //
        //*******************************************************************
        public static bool SetReplicationPosition(String server, String directory, String database, float latitude, float longitude)
        {
            // Latitude and longitude travel as single-precision floats. Between 128 and 256
            // degrees adjacent float values are 2^-16, about 0.000015 degrees, apart. That is
            // roughly 1.7 m at the equator, so finer positions are rounded before they reach
            // native code.
            return Set_Replication_Position(server, directory, database, latitude, longitude);
        }

        //*******************************************************************
        //Method: GetReplicationUserLimit
        //
        //Parameters:	(in) server			: a string of the server name 
        //				(in) directory		: the product directory
        //				(in) database		: the database name
        //
        //Description: Gets the user limit
        //
        //Return Value  : Returns the value
        //
        //*******************************************************************
        public static int GetReplicationUserLimit(String server, String directory, String database)
        {
            // The native result is returned as-is. This class gives no special meaning to zero or
            // negative values.
            return Get_Replication_UserLimit(server, directory, database);
        }

        //*******************************************************************
        //Method: SetReplicationUserLimit
        //
        //Parameters:	(in) server			: a string of the server name 
        //				(in) directory		: the product directory
        //				(in) database		: the database name
        //				(in) userLimit		: the user limit
        //
        //Description: Sets the user limit
        //
        //Return Value  : Returns true if the function succeeds, false otherwise
        //
        //*******************************************************************
        public static bool SetReplicationUserLimit(String server, String directory, String database, int userLimit)
        {
            // userLimit is forwarded unchanged. Any check on negative or zero limits is left to
            // native code.
            return Set_Replication_UserLimit(server, directory, database, userLimit);
        }

        //*******************************************************************
        //Method: GetReplicationBccEmails
        //
        //Parameters:	(in) server			: a string of the server name 
        //				(in) directory		: the product directory
        //				(in) database		: the database name
        //
        //Description: Gets the BCC e-mail addresses
        //
        //Return Value  : Returns the addresses
        //
        //*******************************************************************
        public static String GetReplicationBccEmails(String server, String directory, String database)
        {
            // The address list is copied from the native buffer. It is null if native code returns
            // a null pointer.
            return Marshal.PtrToStringAnsi(Get_Replication_BccEmails(server, directory, database));
        }

        //*******************************************************************
        //Method: SetReplicationBccEmails
        //
        //Parameters:	(in) server			: a string of the server name 
        //				(in) directory		: the product directory
        //				(in) database		: the database name
        //				(in) bccEmails		: the addresses to be set
        //
        //Description: Sets the BCC e-mail addresses
        //
        //Return Value  : Returns true if the function succeeds, false otherwise
        //
        //*******************************************************************
        public static bool SetReplicationBccEmails(String server, String directory, String database, String bccEmails)
        {
            // The whole address list is sent as one ANSI string. Addresses containing characters
            // outside the system code page may not arrive intact. Any separator format is defined
            // by native code, not here.
            return Set_Replication_BccEmails(server, directory, database, bccEmails);
        }

        //*******************************************************************
        //Method: GetReplicationUserExpiryDetails
        //
        //Parameters:	(in) server			: a string of the server name 
        //				(in) directory		: the product directory
        //				(in) database		: the database name
        //				(in) warning		: indicates the expiry date of the username
        //				(in) expiry			: indicates the expiry date of the user
        //				(in) warningColour	: user colour indicating the user expiry date
        //				(in) expiryColour	: user colour indicating the user expiry
        //
        //Description: Gets the details on the userexpire
        //
        //Return Value  : Returns True if the function succeeds, false otherwise
        //
        //*******************************************************************
        public static bool GetReplicationUserExpiryDetails(String server, String directory, String database, ref int warning, ref int expiry, ref int warningColour, ref int expiryColour)
        {
            // All four values come back through pinned ints passed by reference. On a false return
            // they hold whatever native code left, which may be the caller's original values.
            return Get_Replication_UserExpiryDetails(server, directory, database, ref warning, ref expiry, ref warningColour, ref expiryColour);
        }

        //*******************************************************************
        //Method: SetReplicationUserExpiryDetails
        //
        //Parameters:	(in) server			: a string of the server name 
        //				(in) directory		: the product directory
        //				(in) database		: the database name
        //				(in) warning		: indicates the expiry date of the username
        //				(in) expiry			: indicates the expiry date of the user
        //				(in) warningColour	: user colour indicating the user expiry date
        //				(in) expiryColour	: user colour indicating the user expiry
        //
        //Description: Sets the details on the userexpire
        //
        //Return Value  : Returns True if the function succeeds, false otherwise
        //
        //*******************************************************************
        public static bool SetReplicationUserExpiryDetails(String server, String directory, String database, int warning, int expiry, int warningColour, int expiryColour)
        {
            // The colours are passed through as raw Int32 values. This class does not interpret
            // their encoding, so the caller and native code must agree on it.
            return Set_Replication_UserExpiryDetails(server, directory, database, warning, expiry, warningColour, expiryColour);
        }

        //*******************************************************************
        //Method: GetReplicationKeyExpiryDetails
        //
        //Parameters:	(in) server			: a string of the server name 
        //				(in) directory		: the product directory
        //				(in) database		: the database name
        //				(in) warning		: indicates the expiry date of the username's Key
        //				(in) expiry			: indicates the expiry date of the user's Key
        //				(in) warningColour	: user colour indicating the user's Key expiry date
        //				(in) expiryColour	: user colour indicating the user's Key expiry
        //
        //Description: Gets the details on the keyexpire
        //
        //Return Value  : Returns True if the function succeeds, false otherwise
        //
        //*******************************************************************
        public static bool GetReplicationKeyExpiryDetails(String server, String directory, String database, ref int warning, ref int expiry, ref int warningColour, ref int expiryColour)
        {
            // Same pattern as the user expiry getter. The four values are written back through
            // pinned ints, and on false they may be unchanged.
            return Get_Replication_KeyExpiryDetails(server, directory, database, ref warning, ref expiry, ref warningColour, ref expiryColour);
        }

        //*******************************************************************
        //Method: SetReplicationKeyExpiryDetails
        //
        //Parameters:	(in) server			: a string of the server name 
        //				(in) directory		: the product directory
        //				(in) database		: the database name
        //				(in) warning		: indicates the expiry date of the username's Key
        //				(in) expiry			: indicates the expiry date of the user's Key
        //				(in) warningColour	: user colour indicating the user's Key expiry date
        //				(in) expiryColour	: user colour indicating the user's Key expiry
        //
        //Description: Sets the details on the keyexpire
        //
        //Return Value  : Returns True if the function succeeds, false otherwise
        //
        //*******************************************************************
        public static bool SetReplicationKeyExpiryDetails(String server, String directory, String database, int warning, int expiry, int warningColour, int expiryColour)
        {
            // Same as the user expiry setter. The warning and expiry values and both colours go to
            // native code unchanged, with no range checks here.
            return Set_Replication_KeyExpiryDetails(server, directory, database, warning, expiry, warningColour, expiryColour);
        }

    }
}
