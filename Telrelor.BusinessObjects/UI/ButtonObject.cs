using System.Collections.Generic;

namespace Telrelor.BusinessObjects.UI
{
    /// <summary>
    /// A navigation button: opens another dashboard
    /// </summary>
    public class ButtonObject : BaseUIObject
    {
        public NavigationType navigationType { get; set; }
        public string Tooltip { get; set; }
        public string Caption { get; set; }
        public FontProperties Font { get; set; }
        public string MonitorLinkPath { get; set; }
        public string DashboardCode { get; set; }
        public bool RunInNewWindow { get; set; }

        /// <summary>
        /// The source of the dashboard that the button opens
        /// </summary>
        public string Source { get; set; }

        public override IEnumerable<FontProperties> Fonts
        {
            get
            {
                // The cast holds because the base returns a new List on every read. Font is added
                // even when it is null; Scale skips nulls.
                var fonts = (List<FontProperties>)base.Fonts;
                fonts.Add(Font);
                return fonts;
            }
        }
    }
}
