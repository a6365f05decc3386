/*
 * Wraps a native SCADA library (ms_scada_native.dll) so a server's channels can be read and
 * written, with two styles of call. The GetChannelValues and GetChannelConfigs parsing overloads
 * send a comma-separated argument list and get back one flat byte buffer. They walk that buffer
 * with a running offset, in the same order as the list: an entry starting with a letter takes a
 * 6-byte timestamp, and an entry starting with a digit takes a channel record. The rem_* wrappers
 * pass a prefix and a first..last range and marshal D_STATUS, CHAN_CONFIG or float data directly.
 * Flag words are decoded bit by bit by the private CopyByteTo* helpers.
 */
using System;
using System.Runtime.InteropServices;
using Telrelor.Scada.Common;
using System.Collections.Generic;
using System.Text;
using System.Collections;

namespace Telrelor.Scada.Channels
{
    /// <summary>
    /// Stateless: every member is static, and each call goes straight to the native library, so no
    /// state is shared between calls.
    /// </summary>
    public class Channels
    {
        public const int PREFIX_SIZE = 2;
        /// <summary>
        /// Full field widths that the config parser can reach by joining an old-layout field with
        /// its extension bytes: a tag is at most 8 + 4 + 3 = 15 characters, a description 16 + 16 =
        /// 32, and units 4 + 4 = 8.
        /// </summary>
        public const int TAG_SIZE = 15;
        public const int DESC_SIZE = 32;
        public const int DIG_DESC_SIZE = 32;
        public const int MSG_SIZE = 32;
        public const int UNITS_SIZE = 8;

        /// <summary>
        /// Widths of the first part of each text field in a channel config record; the parser reads
        /// an extension only when this first part is full.
        /// </summary>
        public const int OLD_TAG_SIZE = 8;
        public const int OLD_DESC_SIZE = 16;
        public const int OLD_UNITS_SIZE = 4;

        #region GetChannelDir

        /// <summary>
        /// Returns a pointer to an ANSI string owned by the native side; the managed wrapper only
        /// copies it.
        /// </summary>
        [DllImport(@"ms_scada_native.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GetDir
            ([MarshalAs(UnmanagedType.LPStr)] string pszServer, [MarshalAs(UnmanagedType.LPStr)] string pszDir);

        public static string GetChannelDir(string server, string directory)
        {
            // PtrToStringAnsi copies characters up to the first null byte, and returns null if the
            // native call returned a zero pointer.
            return Marshal.PtrToStringAnsi(GetDir(server, directory));
        }

        #endregion

        #region GetChannelValues

        /// <summary>
        /// The native side gets no buffer length, so the caller's array must be big enough for the
        /// whole reply.
        /// </summary>
        [DllImport(@"ms_scada_native.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int MSGetChannelValues
            ([MarshalAs(UnmanagedType.LPStr)] string Host, [MarshalAs(UnmanagedType.LPStr)] string Args,
                                                             [Out][In]byte[] result);

        /// <summary>
        /// MSGetChannelValues
        /// </summary>
        public static int GetChannelValues(string server, string channels, ref byte[] result)
        {
            // Replaces whatever array the caller passed with a fresh 32768-byte buffer; the native
            // return code is passed back unchanged.
            result = new byte[32768];
            return MSGetChannelValues(server, channels, result);
        }

        /// <summary>
        /// Parses the byte array that MSGetChannelValues returns into the fields of the structures
        /// </summary>
        /// <param name="timestamp">Timestamp of each requested channel</param>
        /// <param name="status">Status of each requested channel</param>
        /// <param name="values">Value of each requested channel</param>
        public static int GetChannelValues(string server, string channels,
            ref List<Common.Common.time_et> timestamp, ref List<D_STATUS> status, ref List<float> values)
        {
            // Same native call as the raw overload, but the reply is parsed into the three lists.
            // The lists are appended to, never cleared, so they must be non-null on entry.
            byte[] result = new byte[32768];
            int ret;
            int offset = 0;

            ret = MSGetChannelValues(server, channels, result);

            // Byte 0 of the reply must be the ASCII character '1'; otherwise the method returns -1
            // and leaves the lists untouched.
            if (Encoding.UTF8.GetString(result, offset, 1)!= "1") return (-1);

            // Removing trailing commas keeps Split from producing an empty last entry, whose
            // ch_str[0] lookup would throw.
            channels = channels.TrimEnd(',');
            string[] ent_rec = channels.Split(',');
            if (ent_rec.Length <= 0) return (-1);
            // Two-byte scratch buffer that holds each channel's status word before it is decoded.
            byte[] buf16 = new byte[2];
            
            D_STATUS stat = new D_STATUS();
            Common.Common.time_et t = new Common.Common.time_et();
            float val = 0.0F;
            // Records start after a two-byte header, of which only byte 0 is checked.
            offset = 2;

            foreach (string str in ent_rec)
            {
                

                char[] ch_str = str.ToCharArray();
                // The first character of an entry decides how many bytes it consumes. An entry
                // that starts with neither a letter nor a digit is skipped without moving the
                // offset, so it takes no bytes.
                if (char.IsLetter(ch_str[0]))
                {
                    //at a timestamp

                    t = new Common.Common.time_et();
                    // A timestamp is a 4-byte time followed by a 2-byte ms field, read in the
                    // host's byte order by BitConverter, 6 bytes in all.
                    t.time = BitConverter.ToInt32(result, offset);
                    t.ms = BitConverter.ToInt16(result, offset + 4);

                    timestamp.Add(t);

                    offset += 6;
 

                }
                else if (char.IsNumber(ch_str[0]))
                {
                    val = 0.0F;
                    //at a channel

                    buf16[0] = result[offset];
                    buf16[1] = result[offset + 1];

                    CopyByteToDSTATUS(buf16, ref stat);
                    status.Add(stat);
  
                    // Record size depends on the decoded flags. An error record or a digital
                    // record takes 4 bytes, and an analog record takes 8 bytes, with its float at
                    // +4. Example with "P,5,6", where 5 is analog and 6 is digital: the timestamp
                    // is at 2..7, channel 5 starts at 8 with its float at 12, channel 6 starts at
                    // 16, and parsing ends at 20.
                    if (stat.error_status == 1)
                    {
                        //error
                        val = float.NaN;

                        //move on by size(D_STATUS)
                        offset += 2 + 2;
                    }
                    else if (stat.an_dig == 1)
                    {
                        //analog

                        val = BitConverter.ToSingle(result, offset + 4);

                        //move on by size(D_STATUS) + size(float)
                        offset += 2 + 2 + 4;
 
                    }
                    else
                    {
                        //digital
                        val = (float)stat.status;

                        //move on by size(D_STATUS)
                        offset += 2 + 2;
                    }

                    // Each digit entry adds exactly one status and one value, so those two lists
                    // stay parallel; timestamps get one item per letter entry.
                    values.Add(val);
                    
                }


            }


            // The native return code comes back only when parsing runs; -1 means the reply was
            // rejected.
            return ret;
        }

        #endregion

        #region GetChannelSources

        /// <summary>
        /// The native side writes a null-terminated ANSI string into the StringBuilder's buffer.
        /// </summary>
        [DllImport(@"ms_scada_native.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int MSGetSources
            ([MarshalAs(UnmanagedType.LPStr)] string host, [Out][In]StringBuilder result);

        public static int GetChannelSources(string server, ref string result)
        {
            // A capacity of 32768 sets how much room the native side has for the source list.
            StringBuilder temp = new StringBuilder(32768);

            int ret = MSGetSources(server, temp);

            result = temp.ToString();

            return ret;
        }

        #endregion

        #region GetChannelConfigs

        /// <summary>
        /// Like MSGetChannelValues, but each channel record is a fixed 216 bytes.
        /// </summary>
        [DllImport(@"ms_scada_native.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int MSGetChannelConfigs
            ([MarshalAs(UnmanagedType.LPStr)] string Host, [MarshalAs(UnmanagedType.LPStr)] string Args,
                                                                 [Out][In]byte[] result);

        /// <summary>
        /// MSGetChannelConfigs
        /// </summary>
        public static int GetChannelConfigs(string server, string channels, ref byte[] result)
        {
            // Sized by ConfigsBufferSize so that long channel lists still fit; the caller's array
            // is replaced.
            result = new byte[ConfigsBufferSize(channels)];

            return MSGetChannelConfigs(server, channels, result);
        }

        /// <summary>
        /// Parses the byte array that MSGetChannelConfigs returns into the fields of the structures
        /// </summary>
        /// <param name="timestamp">Timestamp of each requested channel</param>
        /// <param name="configs">Configuration of each requested channel</param>
        public static int GetChannelConfigs(string server, string channels,
            ref List<Common.Common.time_et> timestamp, ref List<CHAN_CONFIG> configs)
        {
            // Parsing follows the same scheme as GetChannelValues: a '1' in byte 0, a two-byte
            // header, 6-byte timestamps for letter entries and 216-byte records for digit entries.
            byte[] result = new byte[ConfigsBufferSize(channels)];
            int ret;
            int offset = 0;

            ret = MSGetChannelConfigs(server, channels, result);

            if (Encoding.UTF8.GetString(result, offset, 1) != "1") return (-1);


            channels = channels.TrimEnd(',');
            string[] ent_rec = channels.Split(',');
            if (ent_rec.Length <= 0) return (-1);
            byte[] buf16 = new byte[2];

            CHAN_CONFIG config = new CHAN_CONFIG();
            Common.Common.time_et t = new Common.Common.time_et();
            offset = 2;
            foreach (string str in ent_rec)
            {
                char[] ch_str = str.ToCharArray();
                if (char.IsLetter(ch_str[0]))
                {
                    //at a timestamp

                    t = new Common.Common.time_et();
                    t.time = BitConverter.ToInt32(result, offset);
                    t.ms = BitConverter.ToInt16(result, offset + 4);

                    timestamp.Add(t);

                    offset += 6;


                }
                else if (char.IsNumber(ch_str[0]))
                {
                    // The tag starts at record byte 0 with 8 bytes. If all 8 are non-null, 4 more
                    // come from +138, and if that reaches 12 characters, 3 more come from +158,
                    // for at most 15. Replace removes nulls anywhere in the text, not just at the
                    // end.
                    config.tag = Encoding.Default.GetString(result, offset, OLD_TAG_SIZE).Replace("\0", "");
                    if (config.tag.Length == OLD_TAG_SIZE)
                    {
                        config.tag += Encoding.Default.GetString(result, offset + 138, 4).Replace("\0", "");
                        if (config.tag.Length == 12)
                        {
                            config.tag += Encoding.Default.GetString(result, offset + 158, 3).Replace("\0", "");
                        }
                    }


                    // The description is 16 bytes at +8; if all 16 are non-null, 16 more come from
                    // +142, for at most 32.
                    config.desc = Encoding.Default.GetString(result, offset + OLD_TAG_SIZE, OLD_DESC_SIZE).Replace("\0", "");
                    if (config.desc.Length == OLD_DESC_SIZE)
                    {
                        config.desc += Encoding.Default.GetString(result, offset + 142, OLD_DESC_SIZE).Replace("\0", "");
                    }

                    // The type field is an Int32 at +24, and the two-byte flag word follows it at
                    // +28 and +29.
                    config.type = BitConverter.ToInt32(result, offset + OLD_TAG_SIZE + OLD_DESC_SIZE);

                    buf16[0] = result[offset + OLD_TAG_SIZE + OLD_DESC_SIZE + 4];
                    buf16[1] = result[offset + OLD_TAG_SIZE + OLD_DESC_SIZE + 5];

                    // Bit 0 of type picks the layout: clear means an analog record, set means a
                    // digital record.
                    if ((config.type & 0x01) == 0)
                    {
                        //analog
                        CopyByteToANCHAN(buf16, ref config);
                        // Units are 4 bytes at +32, plus 4 more from +161 when the first four are
                        // all non-null.
                        config.chan.an.units = Encoding.Default.GetString(result, offset + 32, OLD_UNITS_SIZE).Replace("\0", "");
                        if (config.chan.an.units.Length == OLD_UNITS_SIZE)
                            config.chan.an.units += Encoding.Default.GetString(result, offset + 161, OLD_UNITS_SIZE).Replace("\0", "");

                        // Nine consecutive floats fill bytes +36 to +71.
                        config.chan.an.scale = BitConverter.ToSingle(result, offset + 36);
                        config.chan.an.offset = BitConverter.ToSingle(result, offset + 40);
                        config.chan.an.ev_high = BitConverter.ToSingle(result, offset + 44);
                        config.chan.an.ev_low = BitConverter.ToSingle(result, offset + 48);
                        config.chan.an.al_high = BitConverter.ToSingle(result, offset + 52);
                        config.chan.an.hs_high = BitConverter.ToSingle(result, offset + 56);
                        config.chan.an.al_low = BitConverter.ToSingle(result, offset + 60);
                        config.chan.an.hs_low = BitConverter.ToSingle(result, offset + 64);
                        config.chan.an.sig_change = BitConverter.ToSingle(result, offset + 68);

                        // The high-alarm message is 23 bytes (97 - 74) at +74, and the low-alarm
                        // message is 32 bytes at +97.
                        config.chan.an.al_hi_message = Encoding.Default.GetString(result, offset + 74, 97 - 74).Replace("\0", "");
                        config.chan.an.al_lo_message = Encoding.Default.GetString(result, offset + 97, MSG_SIZE).Replace("\0", "");

                        // Each priority is a single byte. Reading 16 bits and taking % 256 keeps
                        // the low byte, which on little-endian hosts is the byte at the given
                        // offset. Example: bytes 5 at +72 and 9 at +73 read as 0x0905 = 2309, and
                        // 2309 % 256 = 5.
                        config.chan.an.al_hi_priority = (UInt16)(BitConverter.ToUInt16(result, offset + 72) % 256);
                        config.chan.an.al_lo_priority = (UInt16)(BitConverter.ToUInt16(result, offset + 73) % 256);

                        // The error priority is one byte at +165, followed by a 16-bit delay at
                        // +166.
                        config.chan.an.al_er_priority = (UInt16)(BitConverter.ToUInt16(result, offset + 165) % 256);
                        config.chan.an.al_er_delay = BitConverter.ToUInt16(result, offset + 166);

                        config.chan.an.wn_high = BitConverter.ToSingle(result, offset + 176);
                        config.chan.an.wn_low = BitConverter.ToSingle(result, offset + 180);

                        // The delays are read as signed values and then cast, so a stored -1 comes
                        // out as 65535.
                        config.chan.an.al_hi_delay = (UInt16)(BitConverter.ToInt16(result, offset + 184));
                        config.chan.an.al_lo_delay = (UInt16)(BitConverter.ToInt16(result, offset + 186));
                    }
                    else
                    {
                        //digital
                        CopyByteToDIGCHAN(buf16, ref config);


                        // The on and off descriptions are two 32-byte fields at +32 and +64.
                        config.chan.dig.on_desc = Encoding.Default.GetString(result, offset + 32, MSG_SIZE).Replace("\0", "");
                        config.chan.dig.off_desc = Encoding.Default.GetString(result, offset + 32 + MSG_SIZE, MSG_SIZE).Replace("\0", "");

                        // The priority is one byte at +96; the alarm message starts right after it
                        // at +97.
                        config.chan.dig.al_priority = (UInt16)(BitConverter.ToUInt16(result, offset + 96) % 256);
                        config.chan.dig.al_message = Encoding.Default.GetString(result, offset + 97, MSG_SIZE).Replace("\0", "");
                        
                        // The digital error priority, error delay and alarm delay sit at +186,
                        // +188 and +190, so the furthest byte read is +191.
                        config.chan.dig.al_er_priority = (UInt16)(BitConverter.ToUInt16(result, offset + 186) % 256);
                        config.chan.dig.al_er_delay = BitConverter.ToUInt16(result, offset + 188);

                        config.chan.dig.al_delay = BitConverter.ToUInt16(result, offset + 190);
                        
                    }

                    configs.Add(config);

                    // The step is the same 216 bytes for analog and digital records; neither
                    // branch reads past +191.
                    offset += 216;

                }




            }

            return ret;
        }

        #endregion

        /// <summary>
        /// Size of the buffer that MSGetChannelConfigs fills for the channels: at most 216 bytes for each prefix or channel
        /// </summary>
        private static int ConfigsBufferSize(string channels)
        {
            // Two header bytes plus 216 bytes per comma-separated entry, with 32768 as the
            // minimum. For example, 200 entries need 2 + 43200 = 43202 bytes, while 10 entries
            // need 2162 and get 32768. A trailing comma counts as one more entry here.
            return Math.Max(32768, 2 + channels.Split(',').Length * 216);
        }

        #region Copy byte[] to structures

        /// <summary>
        /// BitArray numbers bits from the least significant bit of byteArray[0]; indexes 8 to 15
        /// come from byteArray[1]. Digital configs use bits 0 to 7 only.
        /// </summary>
        private static bool CopyByteToDIGCHAN(byte[] byteArray, ref CHAN_CONFIG config)
        {
            BitArray bit_array = new BitArray(new byte[] { byteArray[0], byteArray[1] });

            // Convert.ToUInt16 turns each bit into 1 or 0.
            config.chan.dig.enabled = Convert.ToUInt16(bit_array[0]);
            config.chan.dig.common = Convert.ToUInt16(bit_array[1]);
            config.chan.dig.ev_on = Convert.ToUInt16(bit_array[2]);
            config.chan.dig.al_on = Convert.ToUInt16(bit_array[3]);
            config.chan.dig.ev_stat = Convert.ToUInt16(bit_array[4]);
            config.chan.dig.al_stat = Convert.ToUInt16(bit_array[5]);
            config.chan.dig.al_er_on = Convert.ToUInt16(bit_array[6]);
            config.chan.dig.common_er = Convert.ToUInt16(bit_array[7]);
             

            return true;
        }

        /// <summary>
        /// Analog configs use bits 0 to 14 of the flag word; bit 15 is ignored.
        /// </summary>
        private static bool CopyByteToANCHAN(byte[] byteArray, ref CHAN_CONFIG config)
        {
            BitArray bit_array = new BitArray(new byte[] { byteArray[0], byteArray[1] });

            config.chan.an.enabled = Convert.ToUInt16(bit_array[0]);
            config.chan.an.ev_on = Convert.ToUInt16(bit_array[1]);
            config.chan.an.al_hi_on = Convert.ToUInt16(bit_array[2]);
            config.chan.an.hs_hi_on = Convert.ToUInt16(bit_array[3]);
            config.chan.an.common_hi = Convert.ToUInt16(bit_array[4]);
            config.chan.an.al_lo_on = Convert.ToUInt16(bit_array[5]);
            config.chan.an.hs_lo_on = Convert.ToUInt16(bit_array[6]);
            config.chan.an.common_lo = Convert.ToUInt16(bit_array[7]);
            config.chan.an.sig_on = Convert.ToUInt16(bit_array[8]);
            config.chan.an.ref_on = Convert.ToUInt16(bit_array[9]);
            config.chan.an.scale_on = Convert.ToUInt16(bit_array[10]);
            config.chan.an.wn_hi_on = Convert.ToUInt16(bit_array[11]);
            config.chan.an.wn_lo_on = Convert.ToUInt16(bit_array[12]);
            config.chan.an.al_er_on = Convert.ToUInt16(bit_array[13]);
            config.chan.an.common_er = Convert.ToUInt16(bit_array[14]);
            return true;
        }

        /// <summary>
        /// Only the low byte of the status word is decoded: bit 0 is the state, bit 5 marks an
        /// error and bit 7 marks an analog channel.
        /// </summary>
        private static bool CopyByteToDSTATUS(byte[] byteArray, ref D_STATUS status)
        {
            BitArray bit_array = new BitArray(new byte[] { byteArray[0], byteArray[1] });

            status.status = Convert.ToUInt16(bit_array[0]);
            status.alarm = Convert.ToUInt16(bit_array[1]);
            status.al_tog = Convert.ToUInt16(bit_array[2]);
            status.event_status = Convert.ToUInt16(bit_array[3]);
            status.ev_tog = Convert.ToUInt16(bit_array[4]);
            status.error_status = Convert.ToUInt16(bit_array[5]);
            status.unack = Convert.ToUInt16(bit_array[6]);
            status.an_dig = Convert.ToUInt16(bit_array[7]);
    
            return true;
        }

        #endregion

        #region RemReadAn

        /// <summary>
        /// This overload passes the address of a single float, so the native side writes through
        /// that one location.
        /// </summary>
        [DllImport(@"ms_scada_native.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern int rem_read_an
            ([MarshalAs(UnmanagedType.LPStr)] string server,[MarshalAs(UnmanagedType.LPStr)] string prefix,
            [MarshalAs(UnmanagedType.U4)] int first, [MarshalAs(UnmanagedType.U4)] int last,
            ref float lpValues);

        /// <summary>
        /// This overload shares the native entry point with the one above; C# overload resolution
        /// picks between them by the last parameter's type.
        /// </summary>
        [DllImport(@"ms_scada_native.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int rem_read_an
            ([MarshalAs(UnmanagedType.LPStr)] string server,[MarshalAs(UnmanagedType.LPStr)] string prefix,
            [MarshalAs(UnmanagedType.U4)] int first, [MarshalAs(UnmanagedType.U4)] int last,
            [In][Out][MarshalAs(UnmanagedType.LPArray)]  float[] lpValues);

        /// <summary>
        /// A value-type float passed by ref lets the native result come back in the caller's
        /// variable.
        /// </summary>
        public static int RemReadAn(string server, string prefix, int first, int last, ref float values)
        {
            return rem_read_an(server, prefix, first, last, ref values);
        }

        /// <summary>
        /// The array is passed as is and filled in place; this wrapper never allocates or resizes
        /// it, so the caller must size it for first..last.
        /// </summary>
        public static int RemReadAn(string server, string prefix, int first, int last, ref float[] values)
        {
            return rem_read_an(server, prefix, first, last, values);
        }
        

        #endregion

        #region RemReadStat

        /// <summary>
        /// Array form of the status read: one D_STATUS element per channel in the range, filled in
        /// place.
        /// </summary>
        [DllImport(@"ms_scada_native.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int rem_read_stat
            ([MarshalAs(UnmanagedType.LPStr)] string server,[MarshalAs(UnmanagedType.LPStr)] string prefix,
            [MarshalAs(UnmanagedType.U4)] Int32 first, [MarshalAs(UnmanagedType.U4)] Int32 last,
            [In][Out][MarshalAs(UnmanagedType.LPArray)] D_STATUS[] vb_dig);

        [DllImport(@"ms_scada_native.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int rem_read_stat
            ([MarshalAs(UnmanagedType.LPStr)] string server, [MarshalAs(UnmanagedType.LPStr)] string prefix,
            [MarshalAs(UnmanagedType.U4)] Int32 first, [MarshalAs(UnmanagedType.U4)] Int32 last,
            [In][Out] ref D_STATUS vb_dig);

        /// <summary>
        /// Single-struct form, where the native side writes into the caller's D_STATUS.
        /// </summary>
        public static int RemReadStat(string server, string prefix, int first, int last, ref D_STATUS status)
        {
            return rem_read_stat(server, prefix, first, last, ref status);
        }

        public static int RemReadStat(string server, string prefix, int first, int last, ref D_STATUS[] status)
        {
            return rem_read_stat(server, prefix, first, last, status);
        }


        #endregion

        #region RemReadConfig

        /// <summary>
        /// Reads CHAN_CONFIG records straight into marshalled structures, unlike the byte-buffer
        /// parsing of GetChannelConfigs.
        /// </summary>
        [DllImport(@"ms_scada_native.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 rem_read_config
            ([MarshalAs(UnmanagedType.LPStr)] string server, [MarshalAs(UnmanagedType.LPStr)] string prefix,
            [MarshalAs(UnmanagedType.U4)] Int32 first, [MarshalAs(UnmanagedType.U4)] Int32 last,
            [In][Out][MarshalAs(UnmanagedType.LPArray)]  CHAN_CONFIG[] vb_bconf);

        [DllImport(@"ms_scada_native.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 rem_read_config(
            [MarshalAs(UnmanagedType.LPStr)] String server, [MarshalAs(UnmanagedType.LPStr)] String prefix,
            [MarshalAs(UnmanagedType.U4)] Int32 first, [MarshalAs(UnmanagedType.U4)] Int32 last,
            [In][Out] ref CHAN_CONFIG vb_bconf);

        public static int RemReadConfig(string server, string prefix, int first, int last, ref CHAN_CONFIG conf)
        {
            return rem_read_config(server, prefix, first, last, ref conf);
        }

        /// <summary>
        /// The caller's array is marshalled in and out unchanged in length, so it must already hold
        /// the range.
        /// </summary>
        public static int RemReadConfig(string server, string prefix, int first, int last, ref CHAN_CONFIG[] conf)
        {
            return rem_read_config(server, prefix, first, last, conf);
        }

        #endregion

        #region RemWriteAn

        /// <summary>
        /// Values flow from the caller to the server, but [In][Out] also copies back whatever the
        /// native side leaves in the array.
        /// </summary>
        [DllImport(@"ms_scada_native.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int rem_write_an
            ([MarshalAs(UnmanagedType.LPStr)] string server ,[MarshalAs(UnmanagedType.LPStr)] string prefix,
            [MarshalAs(UnmanagedType.U4)] int first, [MarshalAs(UnmanagedType.U4)] int last,
            [In][Out][MarshalAs(UnmanagedType.LPArray)] float[] values);

        [DllImport(@"ms_scada_native.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int rem_write_an
            ([MarshalAs(UnmanagedType.LPStr)] string server, [MarshalAs(UnmanagedType.LPStr)] string prefix,
            [MarshalAs(UnmanagedType.U4)] int first, [MarshalAs(UnmanagedType.U4)] int last,
            [In][Out] ref float values);

        /// <summary>
        /// Writes a single float taken from the caller's variable.
        /// </summary>
        public static int RemWriteAn(string server, string prefix, int first, int last, ref float values)
        {
            return rem_write_an(server, prefix, first, last, ref values);
        }

        public static int RemWriteAn(string server, string prefix, int first, int last, ref float[] values)
        {
            return rem_write_an(server, prefix, first, last, values);
        }

        #endregion

        #region RemWriteDig

        /// <summary>
        /// Digital writes send D_STATUS records, not plain values.
        /// </summary>
        [DllImport(@"ms_scada_native.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int rem_write_dig
            ([MarshalAs(UnmanagedType.LPStr)] string server, [MarshalAs(UnmanagedType.LPStr)] string prefix,
            [MarshalAs(UnmanagedType.U4)] int first, [MarshalAs(UnmanagedType.U4)] int last,
            [In][Out][MarshalAs(UnmanagedType.LPArray)] D_STATUS[] vb_stat);

        [DllImport(@"ms_scada_native.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int rem_write_dig
            ([MarshalAs(UnmanagedType.LPStr)] string server, [MarshalAs(UnmanagedType.LPStr)] string prefix,
            [MarshalAs(UnmanagedType.U4)] int first, [MarshalAs(UnmanagedType.U4)] int last,
            [In][Out] ref D_STATUS vb_stat);

        public static int RemWriteDig(string server, string prefix, int first, int last, ref D_STATUS status)
        {
            return rem_write_dig(server, prefix, first, last, ref status);
        }

        /// <summary>
        /// The array is passed as is; the wrapper does not check its length against first..last.
        /// </summary>
        public static int RemWriteDig(string server, string prefix, int first, int last, ref D_STATUS[] status)
        {
            return rem_write_dig(server, prefix, first, last, status);
        }

        #endregion

        #region RemWriteConfig

        /// <summary>
        /// The config write mirrors rem_read_config, with the same array and single-struct forms.
        /// </summary>
        [DllImport(@"ms_scada_native.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int rem_write_config
            ([MarshalAs(UnmanagedType.LPStr)] string server, [MarshalAs(UnmanagedType.LPStr)] string prefix,
            [MarshalAs(UnmanagedType.U4)] int first, [MarshalAs(UnmanagedType.U4)] int last,
            [In][Out][MarshalAs(UnmanagedType.LPArray)] CHAN_CONFIG[] vb_conf);

        [DllImport(@"ms_scada_native.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern int rem_write_config
            ([MarshalAs(UnmanagedType.LPStr)] string server, [MarshalAs(UnmanagedType.LPStr)] string prefix,
            [MarshalAs(UnmanagedType.U4)] int first, [MarshalAs(UnmanagedType.U4)] int last,
            [In][Out] ref CHAN_CONFIG vb_conf);

        public static int RemWriteConfig(string server, string prefix, int first, int last, ref CHAN_CONFIG conf)
        {
            return rem_write_config(server, prefix, first, last, ref conf);
        }

        /// <summary>
        /// The array form passes the caller's existing array straight through, as the other array
        /// wrappers do.
        /// </summary>
        public static int RemWriteConfig(string server, string prefix, int first, int last, ref CHAN_CONFIG[] conf)
        {
            return rem_write_config(server, prefix, first, last, conf);
        }

        #endregion

    }
}
