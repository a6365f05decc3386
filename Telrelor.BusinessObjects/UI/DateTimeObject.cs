/*
 * Dashboard date and time display that holds one DateTimeDataPoint, which says which parts to
 * show, plus the object's font. DataPoints wraps that point in a one-item list for binding, and
 * Fonts adds the font so Scale resizes it.
 */
using System.Collections.Generic;

namespace Telrelor.BusinessObjects.UI
{
    /// <summary>
    /// Shows the server's date and time
    /// </summary>
    public class DateTimeObject : BaseUIObject, IUIDataBindable
    {
        public DateTimeDataPoint DataPoint { get; set; }
        public FontProperties Font { get; set; }

        /// <summary>
        /// A null DataPoint comes through as a null item in the list.
        /// </summary>
        public IEnumerable<DataPoint> DataPoints { get { return new List<DataPoint>() { DataPoint }; } }

        public override IEnumerable<FontProperties> Fonts
        {
            get
            {
                var fonts = (List<FontProperties>)base.Fonts;
                fonts.Add(Font);
                return fonts;
            }
        }
    }

    public class DateTimeDataPoint : DataPoint
    {
        public string Caption { get; set; }
        public SimpleAlignment Alignment { get; set; }
        public bool IsDateOn { get; set; }
        public bool IsLongDate { get; set; }
        public bool IsTimeOn { get; set; }
        public bool IsTimeZoneOn { get; set; }
        public bool IsOffsetOn { get; set; }
        public int OffsetValue { get; set; }
    }
}
