using Telrelor.BusinessObjects.UI;

namespace Telrelor.BusinessObjects.Configuration
{
    /// <summary>
    /// How a dashboard is fitted to the screen: the cut-off margins of its drawing and its scaling mode
    /// </summary>
    public class DashboardConfiguration
    {
        /// <summary>
        /// Cut-off margins of the drawing, one for each axis, kept with the mode used to fit it.
        /// </summary>
        public int VerticalCutOff { get; set; }
        public int HorizontalCutOff { get; set; }
        public ScalingModes ScalingMode { get; set; }
    }
}
