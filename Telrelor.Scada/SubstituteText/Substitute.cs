using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Telrelor.Scada.SubstituteText
{
    /// <summary>
    /// Wraps the text-substitution exports of ms_scada_native.dll. Each wrapper allocates the
    /// output buffer, tells the native code its capacity, and hands the result back as a managed
    /// string.
    /// </summary>
    public class Substitute
    {
        #region PInvoke Functions
        /// <summary>
        /// CharSet.Ansi marshals the strings as narrow ANSI text. Cdecl must match how the native
        /// export is declared, or the stack is left unbalanced after each call.
        /// </summary>
        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static void Substitute_Text
        (
            [In] string server,
            [Out] StringBuilder destination,
            [In] string source,
            [In, MarshalAs(UnmanagedType.I4)] Int32 size
        );

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static void Substitute_Delimited_Text
        (
            [In] string server,
            [Out] StringBuilder destination,
            [In] string source,
            [In, MarshalAs(UnmanagedType.I4)] Int32 size
        );

        [DllImport("ms_scada_native.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private extern static void Substitute_Text_Path
        (
            [In] string server,
            [Out] StringBuilder destination,
            [In] string source,
            [In, MarshalAs(UnmanagedType.I4)] Int32 size
        );
        #endregion

        //*******************************************************************
        //Method: SubstituteText
        //
        //Parameters:	(in) server: the server name
        //				(in) destination : receives the substituted text
        //				(in) source : the text to substitute
        //				(in) size : the size of the destination buffer
        //
        //Description: Substitutes text
        //
        //*******************************************************************
        public static void SubstituteText(String server, ref String destination, String source, int size)
        {
            // The builder's capacity becomes the native output buffer, and the same size is passed
            // to the native call. Keep both values the same, so the native side never writes past
            // the room it was given.
            StringBuilder buffer = new StringBuilder(size);
            Substitute_Text(server, buffer, source, size);
            // destination is replaced on every call, whatever it held before.
            destination = buffer.ToString();
        }

        //*******************************************************************
        //Method: SubstituteDelimitedText
        //
        //Parameters:	(in) server: the server name
        //				(in) destination : receives the substituted text
        //				(in) source : the text to substitute
        //				(in) size : the size of the destination buffer
        //
        //Description: Substitutes delimited text
        //
        //*******************************************************************
        public static void SubstituteDelimitedText(String server, ref String destination, String source, int size)
        {
            StringBuilder buffer = new StringBuilder(size);
            Substitute_Delimited_Text(server, buffer, source, size);
            destination = buffer.ToString();
        }


        //*******************************************************************
        //Method: SubstituteTextPath
        //
        //Parameters:	(in) server: the server name
        //				(in) destination : receives the substituted text
        //				(in) source : the text to substitute
        //				(in) size : the size of the destination buffer
        //
        //Description: Substitutes Text
        //
        //*******************************************************************
        public static void SubstituteTextPath(String server, ref String destination, String source, int size)
        {
            StringBuilder buffer = new StringBuilder(size);
            Substitute_Text_Path(server, buffer, source, size);
            destination = buffer.ToString();
        }

    }
}
