/*
 * Struct of display switches for a data field; a default instance has every flag false and every
 * length, width and precision zero.
 */
namespace Telrelor.BusinessObjects.UI
{
    public struct DataDisplayProperties
    {
        public bool Identifier { get; set; }
        public bool Tag { get; set; }
        /// <summary>
        /// Length values sit beside the Tag and Description switches; nothing here ties them
        /// together or checks their range.
        /// </summary>
        public int TagLength { get; set; }
        public bool Description { get; set; }
        public int DescriptionLength { get; set; }
        public bool Value { get; set; }
        public bool Units { get; set; }
        public bool SigChange { get; set; }
        public bool EventStatus { get; set; }
        public bool AlarmMessage { get; set; }
        public bool AlarmStatus { get; set; }
        public bool AckAlarm { get; set; }
        public bool ValueEntry { get; set; }
        public int ValueWidth { get; set; }
        public int ValuePrecision { get; set; }
        public bool EngineeringNotation { get; set; }
        public bool InPlaceEdit { get; set; }
    }
}
