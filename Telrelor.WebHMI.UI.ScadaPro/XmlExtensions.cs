/*
 * Reads display settings from configuration XML. Colors stored either as '#' strings or as packed
 * integers become CSS hex colors, and font options are gathered into a FontProperties with
 * fallbacks.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Telrelor.Common;
using Telrelor.BusinessObjects.Configuration;
using Telrelor.DataAccess.ScadaPro;

namespace Telrelor.WebHMI.UI.ScadaPro
{
    public static class XmlExtensions
    {
        public static string ReadColor(this XElement xe, string option)
        {
            // With -1 as the fallback, a missing option yields null.
            return xe.ReadColor(option, -1);
        }

        public static string ReadColor(this XElement xe, string option, int defaultValue)
        {
            // Takes the first descendant with this name at any depth below xe, not only a direct
            // child.
            string s = xe.Descendants(option).DefaultIfEmpty(new XElement(option, defaultValue)).First().Value;

            if (s.Contains("#"))
                return s;

            // Text without '#' must be an integer, or int.Parse throws.
            int i = int.Parse(s);

            // Negative numbers mean no color.
            if (i < 0) return null;

            string hex = i.ToString("X");
            while (hex.Length < 6) hex = "0" + hex;

            // The low byte becomes the first CSS pair, so the byte order is reversed: 255 pads to
            // 0000FF and returns #FF0000.
            return string.Format("#{0}{1}{2}", hex.Substring(4, 2), hex.Substring(2, 2), hex.Substring(0, 2));
        }

        public static BusinessObjects.UI.FontProperties ReadFont(this XElement xe)
        {
            return new BusinessObjects.UI.FontProperties()
            {
                Name = xe.Read("font", "Arial"),
                Size = xe.Read("fontSize", 10M),
                IsItalic = xe.Read("fontItalic", false),
                IsBold = xe.Read("fontBold", false),
                IsStrikeout = xe.Read("fontStrikeout", false),
                IsUnderline = xe.Read("fontUnderline", false)
            };
        }
    }
}
