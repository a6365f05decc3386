/*
 * One open, high, low and close group of float values with its open and close LogTime; the
 * constructor takes them in that order, sets every property, and checks nothing, such as High
 * being at least Low.
 */
namespace Telrelor.BusinessObjects.Entities {
    public class OHLCValue {
        public OHLCValue(LogTime openTime, LogTime closeTime, float open, float high, float low, float close) {
            this.OpenTime = openTime;
            this.CloseTime = closeTime;
            this.Open = open;
            this.High = high;
            this.Low = low;
            this.Close = close;
        }
        public LogTime OpenTime { get; set; }
        public LogTime CloseTime { get; set; }
        public float Open { get; set; }
        public float High { get; set; }
        public float Low { get; set; }
        public float Close { get; set; }
    }
}
