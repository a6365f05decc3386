/*
 * Maps numeric date format choices to .NET date format strings.
 */
using System.Collections.Generic;
using System.Threading;

namespace Telrelor.BusinessObjects.UI
{
    public static class Dictionaries
    {
        /// <summary>
        /// Builds a fresh dictionary on every read, so keys 0 and 1 reflect the calling thread's
        /// current culture at that moment, and callers may change the result freely.
        /// </summary>
        public static Dictionary<int, string> DateTimeFormats { get { return new Dictionary<int, string>() {
                { 0, Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern },
                { 1, Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongDatePattern },
                { 2, "dd/MM/yyyy" },
                { 3, "dd/MM/yy" },
                { 4, "MM/dd/yyyy" },
                { 5, "MM/dd/yy" },
                { 6, "yy/MM/dd" },
                { 7, "yyyy/MM/dd" },
                { 8, "yyyy-MM-dd" },
                { 9, "yy-MM-dd" },
                { 10, "dd-MMM-yyyy" },
                { 11, "dd-MMM-yy" }
            }; } }
    }
}
