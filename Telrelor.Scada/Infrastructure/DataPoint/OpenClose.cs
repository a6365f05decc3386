using System;
using System.Runtime.InteropServices;
using static Telrelor.Scada.Common.Common;

namespace Telrelor.Scada.Infrastructure.DataPoint
{
    /// <summary>
    /// Times of the first and the last log of one time bucket
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct time_et_open_close
    {
        /// <summary>
        /// Field order and Pack = 4 fix the native layout. Store reads arrays of this struct
        /// straight from unmanaged memory.
        /// </summary>
        public time_et open;
        public time_et close;
    };

    /// <summary>
    /// Open, high, low and close values of one channel in one time bucket
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct fvalue_open_close
    {
        /// <summary>
        /// Four Singles give a 16-byte entry. Store steps through native memory by that size.
        /// </summary>
        public Single open;
        public Single high;
        public Single low;
        public Single close;
    };
}
