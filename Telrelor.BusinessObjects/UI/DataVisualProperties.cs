/*
 * Struct of text, value, background and indication styling; colors are held as strings that no
 * code here parses.
 */
namespace Telrelor.BusinessObjects.UI
{
    public struct DataVisualProperties
    {
        public FontProperties TextFont { get; set; }
        public string TextColor { get; set; }
        public int TextAlignment { get; set; }
        public FontProperties ValueFont { get; set; }
        public string ValueColor { get; set; }
        public bool HasBackground { get; set; }
        public string BackgroundColor { get; set; }
        /// <summary>
        /// Alarm, warning and error each get the same trio: indication type, style and color
        /// string.
        /// </summary>
        public IndicationType AlarmIndicationType { get; set; }
        public IndicationStyle AlarmIndicationStyle { get; set; }
        public string AlarmIndicationColor { get; set; }
        public IndicationType WarningIndicationType { get; set; }
        public IndicationStyle WarningIndicationStyle { get; set; }
        public string WarningIndicationColor { get; set; }
        public IndicationType ErrorIndicationType { get; set; }
        public IndicationStyle ErrorIndicationStyle { get; set; }
        public string ErrorIndicationColor { get; set; }
    }
}
