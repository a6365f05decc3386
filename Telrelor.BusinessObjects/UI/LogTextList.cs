/*
 * A list of logged text entries whose header and body fonts default lazily to Arial size 9; both
 * fonts are reported through Fonts.
 */
using Telrelor.BusinessObjects.Entities;
using System.Collections.Generic;

namespace Telrelor.BusinessObjects.UI
{
    public class LogTextList : BaseUIObject
    {
        public bool LoadDataOnInit { get; set; }
        public string LogFilePath { get; set; }
        public List<LogTextEntry> TextEntries { get; set; }

        /// <summary>
        /// Private backing properties; the public getters fill them on first read, so HeaderFont
        /// and BodyFont never return null.
        /// </summary>
        FontProperties headerFont { get; set; }
        public FontProperties HeaderFont { get { if (headerFont == null) { headerFont = new FontProperties() { Name = "Arial, sans serif", Size = 9 } ; } return headerFont; } set { headerFont = value; } }

        FontProperties bodyFont { get; set; }
        public FontProperties BodyFont { get { if (bodyFont == null) { bodyFont = new FontProperties() { Name = "Arial, sans serif", Size = 9 }; } return bodyFont; } set { bodyFont = value; } }

        public override IEnumerable<FontProperties> Fonts
        {
            get
            {
                // The header font is added before the body font, after the base list's fonts.
                var fonts = (List<FontProperties>)base.Fonts;
                fonts.Add(HeaderFont);
                fonts.Add(BodyFont);
                return fonts;
            }
        }
    }
}
