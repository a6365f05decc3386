/*
 * A UI element bound to a single data point; it exposes that point as a one-item DataPoints
 * sequence and adds the point's fonts to the base list.
 */
using System.Collections.Generic;

namespace Telrelor.BusinessObjects.UI
{
    public class ChannelObject : BaseUIObject, IUIDataBindable
    {
        public DataPoint DataPoint { get; set; }
        /// <summary>
        /// Always returns a one-element list, which holds null when DataPoint is unset.
        /// </summary>
        public IEnumerable<DataPoint> DataPoints { get { return new List<DataPoint>() { DataPoint }; } }

        public override IEnumerable<FontProperties> Fonts
        {
            get
            {
                var fonts = (List<FontProperties>)base.Fonts;
                if (DataPoint != null)
                {
                    foreach (var datapoint in DataPoints)
                    {
                        fonts.AddRange(datapoint.Fonts);
                    }
                }
                return fonts;
            }
        }
    }
}
