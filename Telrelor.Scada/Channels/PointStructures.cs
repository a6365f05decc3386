/*
 * Declares structures whose field order, attributes and Pack=4 setting fix the byte layout of
 * channel configuration and status records, so they can be marshaled to and from unmanaged memory.
 * CHAN_CONFIG is the outer record. It holds a tag, a description and a type value, followed by a
 * CHAN that carries an AN_CONFIG and then a DIG_CONFIG back to back. A_STATUS and D_STATUS are
 * separate blocks of eight integers each. Reordering fields or changing any SizeConst shifts every
 * later offset that the unmanaged side reads.
 */
using System;
using System.Runtime.InteropServices;

// DO NOT MODIFY THIS FILE
namespace Telrelor.Scada.Channels
{
    // ALL STRCUTURES MUST USE PACK=4 and no doubles!

    // all sizes must be aligned to 4 bytes otherwise with the pack(4) it does not 
    // get consecutive memory reserved and the structure will be misaligned in memory
    // byte arrays may need a 3 extra bytes after the size to use the memmove capabilities 
    // as they can append a null terminator.


    #region PointConfigurationss
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct CHANNEL
    {
        /// <summary>
        /// With CharSet.Ansi, ByValTStr reserves six single-byte characters inline, and that count
        /// includes the terminating null. At most five characters survive marshaling, and longer
        /// strings are truncated.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
        public string prefix;
        /// <summary>
        /// Pack=4 aligns this integer to offset 8 after the 6-byte prefix, so two padding bytes
        /// follow prefix and the struct is 12 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public int no;
    };

    /// <summary>
    /// The analog and digital configurations sit one after the other rather than overlapping. Both
    /// are present in every CHAN, and its size is the sum of the two padded structs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct CHAN
    {
        public AN_CONFIG an;
        public DIG_CONFIG dig;

    };

    /// <summary>
    /// The sixteen Int32 switches fill the first 64 bytes. That puts units at offset 64, and since
    /// 64 + 12 = 76 is already 4-aligned, scale starts at offset 76 with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct AN_CONFIG
    {
        [MarshalAs(UnmanagedType.I4)]
        public Int32 enabled;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 ev_on;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 al_hi_on;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 hs_hi_on;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 common_hi;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 al_lo_on;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 hs_lo_on;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 common_lo;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 sig_on;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 ref_on;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 scale_on;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 wn_hi_on;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 wn_lo_on;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 al_er_on;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 common_er;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 dummy1;
        /// <summary>
        /// Holds up to 11 characters plus the null in 12 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (12))]
        public string units;
        [MarshalAs(UnmanagedType.R4)]
        public Single scale;
        [MarshalAs(UnmanagedType.R4)]
        public Single offset;
        [MarshalAs(UnmanagedType.R4)]
        public Single ev_high;
        [MarshalAs(UnmanagedType.R4)]
        public Single ev_low;
        [MarshalAs(UnmanagedType.R4)]
        public Single al_high;
        [MarshalAs(UnmanagedType.R4)]
        public Single hs_high;
        [MarshalAs(UnmanagedType.R4)]
        public Single al_low;
        [MarshalAs(UnmanagedType.R4)]
        public Single hs_low;
        [MarshalAs(UnmanagedType.R4)]
        public Single sig_change;
        /// <summary>
        /// Each alarm message buffer is 32 bytes, so up to 31 characters are kept, and anything
        /// longer is cut off when marshaled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (32))]
        public string al_hi_message;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (32))]
        public string al_lo_message;
        [MarshalAs(UnmanagedType.U2)]
        public Int32 al_hi_priority;
        [MarshalAs(UnmanagedType.U2)]
        public Int32 al_lo_priority;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (4))]
        public string extra_tag1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (16))]
        public string extra_desc;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (3))]
        public string extra_tag2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (4))]
        public string extra_units;
        [MarshalAs(UnmanagedType.U2)]
        public Int32 al_er_priority;
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 al_er_delay;
        [MarshalAs(UnmanagedType.R4)]
        public Single sc_high;
        [MarshalAs(UnmanagedType.R4)]
        public Single sc_low;
        [MarshalAs(UnmanagedType.R4)]
        public Single wn_high;
        [MarshalAs(UnmanagedType.R4)]
        public Single wn_low;
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 al_hi_delay;
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 al_lo_delay;
    };


    /// <summary>
    /// Eight Int32 switches occupy bytes 0 to 31, so on_desc starts at offset 32, off_desc at 64
    /// and al_priority at 96.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct DIG_CONFIG
    {
        [MarshalAs(UnmanagedType.I4)]
        public Int32 enabled;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 common;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 ev_on;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 al_on;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 ev_stat;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 al_stat;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 al_er_on;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 common_er;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (32))]
        public string on_desc;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (32))]
        public string off_desc;
        [MarshalAs(UnmanagedType.U2)]
        public Int32 al_priority;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (32))]
        public string al_message;
        [MarshalAs(UnmanagedType.U2)]
        public Int32 al_er_priority;
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 al_er_delay;
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 al_delay;
    };
    /// <summary>
    /// Eight 4-byte integers make 32 bytes. The layout matches D_STATUS field for field, except
    /// that the third field is named sig here and status there.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct A_STATUS
    {
        [MarshalAs(UnmanagedType.I4)]
        public Int32 an_dig;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 error_status;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 sig;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 ev_tog;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 event_status;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 al_tog;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 alarm;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 unack;
    };

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct D_STATUS
    {
        [MarshalAs(UnmanagedType.I4)]
        public Int32 an_dig;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 error_status;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 status;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 ev_tog;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 event_status;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 al_tog;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 alarm;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 unack;
    };
    /// <summary>
    /// tag takes bytes 0 to 18 and desc bytes 19 to 54. Character buffers need no alignment but
    /// type does, so one padding byte moves it to offset 56 and chan follows at 60.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct CHAN_CONFIG
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (19))]
        public string tag;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (36))]
        public string desc;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 type;
        /// <summary>
        /// Carries both the analog and the digital settings whatever value type holds.
        /// </summary>
        public CHAN chan;
    };
    #endregion
}
