/*
 * A text element with an alignment and one font, which it adds to the base font list.
 */
using System.Collections.Generic;

namespace Telrelor.BusinessObjects.UI
{
    public class TextObject : BaseUIObject
    {
        public string text { get; set; }
        public Alignment align { get; set; }
        public FontProperties Font { get; set; }

        public override IEnumerable<FontProperties> Fonts
        {
            get
            {
                var fonts = (List<FontProperties>)base.Fonts;
                // Added even when null, so consumers of Fonts may see null entries.
                fonts.Add(Font);
                return fonts;
            }
        }

    }
}
