/*
 * A document object that also holds a list of logged events.
 */
namespace Telrelor.BusinessObjects.UI
{
    public class SequenceOfEventsObject : DocumentObject
    {
        public LogTextList LogTextEvents { get; set; }
    }
}
