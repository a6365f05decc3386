/*
 * An ellipse shape that adds nothing to the base UI object.
 */
namespace Telrelor.BusinessObjects.UI
{
    public class EllipseObject : BaseUIObject
    {
    }
}
