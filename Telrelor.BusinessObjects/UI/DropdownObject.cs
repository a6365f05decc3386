/*
 * Dashboard dropdown bound to one data point, with optional fixed choices and value-entry flags.
 * Fonts yields the object's font followed by the data point's text and value fonts, so Scale
 * resizes all three.
 */
using System.Collections.Generic;

namespace Telrelor.BusinessObjects.UI
{
    /// <summary>
    /// A channel value chosen from a list
    /// </summary>
    public class DropdownObject : BaseUIObject, IUIDataBindable
    {
        public DataPoint DataPoint { get; set; }
        public FontProperties Font { get; set; }
        public bool ValueEntry { get; set; }
        public bool DigitalValueEntry { get; set; }
        public List<string> ListContent { get; set; }

        public IEnumerable<DataPoint> DataPoints { get { return new List<DataPoint>() { DataPoint }; } }

        public override IEnumerable<FontProperties> Fonts
        {
            get
            {
                var fonts = (List<FontProperties>)base.Fonts;
                fonts.Add(Font);
                fonts.AddRange(DataPoint.Fonts);
                return fonts;
            }
        }
    }
}
