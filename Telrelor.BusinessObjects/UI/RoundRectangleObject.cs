/*
 * A rectangle shape that carries horizontal and vertical corner radii.
 */
namespace Telrelor.BusinessObjects.UI
{
    public class RoundRectangleObject : BaseUIObject
    {
        public int BorderRadiusX { get; set; }
        public int BorderRadiusY { get; set; }
    }
}
