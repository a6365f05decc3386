/*
 * Marks a live channel as analog by fixing IsAnalog to true.
 */
using Telrelor.BusinessObjects.UI;


namespace Telrelor.BusinessObjects.Entities
{
    public class AnalogChannelData : LiveChannelData
    {
        public override bool IsAnalog { get { return true; } }
    }
}
