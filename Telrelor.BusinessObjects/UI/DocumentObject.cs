/*
 * A UI object with flags to extend rightward and downward.
 */
namespace Telrelor.BusinessObjects.UI
{
    public class DocumentObject : BaseUIObject
    {
        public bool ExtendRight { get; set; }
        public bool ExtendDown { get; set; }
    }
}
