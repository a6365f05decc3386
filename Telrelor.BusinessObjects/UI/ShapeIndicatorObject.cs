/*
 * Dashboard indicator bound to one data point, drawn as a shape with borders, gradients, a caption
 * and separate on and off colours. The shape type, gradient, text position, alignment and back
 * style are kept as plain ints and are not interpreted here. Scale changes the position, the size
 * and the font, but not IndicatorWidth or IndicatorHeight.
 */
using System.Collections.Generic;

namespace Telrelor.BusinessObjects.UI
{
    /// <summary>
    /// A shape lit in its on or off colours as its channel's state says
    /// </summary>
    public class ShapeIndicatorObject : BaseUIObject, IUIDataBindable
    {
        public DataPoint DataPoint { get; set; }
        public string Caption { get; set; }
        public int Type { get; set; }
        public int IndicatorWidth { get; set; }
        public int IndicatorHeight { get; set; }
        public int OuterBorder { get; set; }
        public int InnerBorder { get; set; }
        public int GradientType { get; set; }
        public int BorderGradientType { get; set; }
        public decimal GradientRate { get; set; }
        public decimal GradientFocusRate { get; set; }
        public bool IsTextVisible { get; set; }
        public int RoundRadius { get; set; }
        public int TextPosition { get; set; }
        public int TextAlignment { get; set; }
        public int BackStyle { get; set; }
        /// <summary>
        /// Starts as a fresh instance so colours can be set at once. It is kept apart from the
        /// inherited Colors, and each carries its own background, border and fore colours.
        /// </summary>
        public ShapeIndicatorColors ShapeIndicatorColors { get; set; } = new ShapeIndicatorColors();
        public FontProperties Font { get; set; }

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

    public class ShapeIndicatorColors : BaseUIColors
    {
        public string BorderDarkColor { get; set; }
        public string BorderLightColor { get; set; }
        public string OffColor { get; set; }
        public string OffGradientColor { get; set; }
        public string OnColor { get; set; }
        public string OnGradientColor { get; set; }
    }
}
