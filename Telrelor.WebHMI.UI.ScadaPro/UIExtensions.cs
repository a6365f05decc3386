/*
 * Turns alignment enum values into flex-layout CSS class strings. Each string is picked from a
 * fixed list by the enum's integer value, so the list order must match the enum's declaration
 * order.
 */
using Telrelor.BusinessObjects.UI;
using System.Collections.Generic;

namespace Telrelor.WebHMI.UI.ScadaPro
{
	public static class UIExtensions
	{
        public static string ToCSSClass(this Alignment align)
        {
            // Rows run top, center, bottom, and each row runs left to right; for example,
            // (int)align 5 gives right-center. A value outside 0–8 makes the indexer throw
            // ArgumentOutOfRangeException.
            return new List<string>() 
            { 
                "flex flex-horiz-left flex-vert-top",
                "flex flex-horiz-center flex-vert-top",
                "flex flex-horiz-right flex-vert-top",
                "flex flex-horiz-left flex-vert-center",
                "flex flex-horiz-center flex-vert-center",
                "flex flex-horiz-right flex-vert-center",
                "flex flex-horiz-left flex-vert-bottom",
                "flex flex-horiz-center flex-vert-bottom",
                "flex flex-horiz-right flex-vert-bottom",
            }[(int)align];
        }

        /// <summary>
        /// Only three entries, all vertically centered; values 0–2 give left, center and right.
        /// </summary>
        public static string ToCSSClass(this SimpleAlignment align)
        {
            return new List<string>()
            {
                "flex flex-horiz-left flex-vert-center",
                "flex flex-horiz-center flex-vert-center",
                "flex flex-horiz-right flex-vert-center",
            }[(int)align];
        }
    }
}
