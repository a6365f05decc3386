/*
 * A plain rectangle shape that adds nothing to the base object.
 */
namespace Telrelor.BusinessObjects.UI
{
    public class RectangleObject : BaseUIObject
    {
    }
}
