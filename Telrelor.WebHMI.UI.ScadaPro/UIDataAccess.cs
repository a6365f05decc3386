/*
 * Builds web HMI dashboard models from XML files on disk, and a site tree with log-file details,
 * for one user and locale. menu.xml under the root path lists dashboard files and may hold default
 * settings. GetDashboards copies those settings into DefaultConfig, then loads each listed file
 * through the GetDashboard overloads, which all end in the four-argument form. That form maps each
 * recognized control element to a UI object through the matching Read method and numbers them in
 * document order. It then applies cut-off and margin adjustments and merges the lazily loaded
 * header and footer dashboards. Tree data comes from STODataAccess; ReadNode turns it into
 * TreeNode objects and PopulateLogData adds the log details.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Globalization;

using Telrelor.Common;
using Telrelor.DataAccess.ScadaPro;
using Telrelor.BusinessObjects;
using Telrelor.BusinessObjects.Configuration;
using Telrelor.DataAccess.ScadaPro.SiteToOffice;
using Telrelor.BusinessObjects.UI;
using Telrelor.BusinessObjects.Entities;
using Telrelor.BusinessObjects.DataAccess;

using System.Diagnostics;

using Path = System.IO.Path;

namespace Telrelor.WebHMI.UI.ScadaPro
{
    /// <summary>
    /// Holds per-user state: the root path, user name and locale given at construction, the cached
    /// header and footer dashboards, and the shared DefaultConfig. Reusing one instance means the
    /// header and footer are read from disk once after their files first exist, instead of on every
    /// dashboard load.
    /// </summary>
    public class UIDataAccess : IUIDataAccess
    {
        /// <summary>
        /// Stores the values unchanged and checks no path, so a wrong webHMIPath only shows up when
        /// menu.xml or a dashboard file is loaded. The locale is handed to every ScadaProDashboard
        /// that GetDashboard builds.
        /// </summary>
        public UIDataAccess(string webHMIPath, string userName, string locale)
        {
            this.webHMIPath = webHMIPath;
            this.userName = userName;
            Locale = locale;
        }

        public string Locale { get; set; }
        /// <summary>
        /// Recomputed on each access from WebHMIPath, so menu.xml and the DASHBOARDS folder are
        /// looked up directly under the root path held in webHMIPath.
        /// </summary>
        public string MenuFilePath { get { return Path.Combine(WebHMIPath, "menu.xml"); } }
        public string DashboardsPath { get { return Path.Combine(WebHMIPath, "DASHBOARDS"); } }

        /// <summary>
        /// Protected, so derived classes can reach them; WebHMIPath and UserName expose them
        /// read-only.
        /// </summary>
        protected string webHMIPath, userName;
        /// <summary>
        /// Set once a load of header.xml has been tried, whether it succeeded or not, so a file
        /// that fails to parse is not re-read on every access.
        /// </summary>
        private bool headerLoaded;
        private Dashboard header;
        public Dashboard Header
        {
            get
            {
                // A missing header.xml leaves the flag clear, so the file check repeats on each
                // access and a file added later is picked up. The header is loaded without screen
                // adjustments and with mergeDashboards false. Merging would read Header again
                // while the flag is still clear, and that would recurse without end.
                if (!headerLoaded && File.Exists(Path.Combine(DashboardsPath, "header.xml")))
                {
                    try { header = GetDashboard(DashboardsPath, "header.xml", false, mergeDashboards: false); }
                    catch (Exception ex) { Trace.TraceError("Failed to load 'header.xml'. Error: {0}", ex.Message); }
                    // Set even after a failure, which leaves header null, so later accesses return
                    // null without retrying the load.
                    headerLoaded = true;
                }
                return header;
            }
        }

        private bool footerLoaded;
        private Dashboard footer;
        /// <summary>
        /// Follows the same lazy, load-once rules as Header, applied to footer.xml. The footer is
        /// likewise read unmerged, so loading it cannot pull itself in.
        /// </summary>
        public Dashboard Footer
        {
            get
            {
                if (!footerLoaded && File.Exists(Path.Combine(DashboardsPath, "footer.xml")))
                {
                    try { footer = GetDashboard(DashboardsPath, "footer.xml", false, mergeDashboards: false); }
                    catch (Exception ex) { Trace.TraceError("Failed to load 'footer.xml'. Error: {0}", ex.Message); }
                    footerLoaded = true;
                }
                return footer;
            }
        }

        public string WebHMIPath { get { return webHMIPath; } }

        public string UserName { get { return userName; } }

        private DashboardConfiguration defaultConfig;
        /// <summary>
        /// Created on first read when nothing has been assigned. GetDashboards overwrites its
        /// cut-offs and scaling mode from menu.xml. GetDashboard uses it as the fallback for
        /// missing cut-offs, and as the whole configuration when a file has no Configuration
        /// element; in that case it shares this same instance.
        /// </summary>
        public DashboardConfiguration DefaultConfig
        {
            get
            {
                if (defaultConfig == null) defaultConfig = new DashboardConfiguration();
                return defaultConfig;
            }

            set { defaultConfig = value; }
        }

        /// <summary>
        /// Loads menu.xml on each call and picks the first Item whose default attribute converts to
        /// true through the XAttribute bool cast; that cast also accepts "1" and throws on text
        /// that is not a boolean. Without such an item, the first Item's text is used. The result
        /// is that text's file name without extension, so "Overview.xml" gives "Overview". With no
        /// Item at all, the null passes through and null is returned.
        /// </summary>
        public string GetDefaultDashboardCode()
        {
            var returnValue = "";
            XDocument document = XDocument.Load(MenuFilePath);
            var defaultItem = document.Root.Descendants("Item").Where(i => i.Attribute("default") != null && (bool)i.Attribute("default")).FirstOrDefault();
            if (defaultItem != null)
            {
                returnValue = defaultItem.Value;
            }
            else
            {
                returnValue = document.Root.Descendants("Item").Select(d => d.Value).FirstOrDefault();
            }
            return Path.GetFileNameWithoutExtension(returnValue);
        }

        /// <summary>
        /// Reads menu.xml afresh on each call. The menu-level Configuration values go into
        /// DefaultConfig before any dashboard is loaded, because each GetDashboard call falls back
        /// on DefaultConfig; this order is what lets menu settings reach every dashboard file that
        /// leaves them out. Each Item's text is a file name under DashboardsPath, and the files are
        /// loaded in menu order.
        /// </summary>
        public List<Dashboard> GetDashboards()
        {
            List<Dashboard> dashboards = new List<Dashboard>();
            XDocument document = XDocument.Load(MenuFilePath);
            // FirstOrDefault takes only the first Configuration element found anywhere under the
            // root. When there is none, DefaultConfig keeps whatever values it already held.
            var configuration = document.Root.Descendants("Configuration").FirstOrDefault();
            if (configuration != null)
            {
                // Missing cut-offs default to 0. With 0, ApplyCutOff removes only objects lying
                // wholly at negative coordinates and shifts nothing.
                DefaultConfig.VerticalCutOff = configuration.Read("VerticalCutOff", 0);
                DefaultConfig.HorizontalCutOff = configuration.Read("HorizontalCutOff", 0);
                // The two DefaultIfEmpty calls make the expression yield "all visible" when there
                // is no Scaling element or no mode attribute. With several Scaling elements, the
                // first mode attribute found wins.
                string mode = configuration.Descendants("Scaling").DefaultIfEmpty(new XElement("Scaling")).Attributes("mode").DefaultIfEmpty(new XAttribute("mode", "all visible")).First().Value;

                if (mode != null)
                {
                    if (mode != "")
                    {
                        // Matching ignores case through ToLower: "None", "up only" and "STRETCH"
                        // map to their modes. Any other text, such as "fit", falls to AllVisible.
                        switch (mode.ToLower())
                        {
                            case "none":
                                DefaultConfig.ScalingMode = ScalingModes.None;
                                break;

                            case "up only":
                                DefaultConfig.ScalingMode = ScalingModes.UpOnly;
                                break;

                            case "stretch":
                                DefaultConfig.ScalingMode = ScalingModes.Stretch;
                                break;

                            default:
                                DefaultConfig.ScalingMode = ScalingModes.AllVisible;
                                break;
                        }
                    }
                    else
                    {
                        DefaultConfig.ScalingMode = ScalingModes.AllVisible;
                    }
                }
                else
                {
                    DefaultConfig.ScalingMode = ScalingModes.AllVisible;
                }
            }

            // A failure in one item is traced and that dashboard is left out; examples are a
            // missing file, malformed XML, or a control lacking a child element its reader needs.
            // The rest of the menu still loads, so the returned list can be shorter than the
            // number of Items.
            foreach (var item in document.Root.Descendants("Item"))
            {
                try
                {
                    // Only the exact text "true" marks an item as default here, unlike the bool
                    // cast in GetDefaultDashboardCode. A missing show-in-menu attribute means the
                    // item is shown, and any value other than "true" hides it. Title and icon stay
                    // null when their attributes are absent.
                    var dashboard = GetDashboard(DashboardsPath, item.Value,
                        (string)item.Attribute("title"), Path.GetFileNameWithoutExtension(item.Value), (string)item.Attribute("icon"),
                        item.Attribute("default") != null && item.Attribute("default").Value == "true",
                        item.Attribute("show-in-menu") == null || item.Attribute("show-in-menu").Value == "true");
                    dashboards.Add(dashboard);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Failed to read Dashboard '{0}' XML. Error: '{1}'", item.Value, ex.Message);
                }
            }
            return dashboards;
        }

        /// <summary>
        /// Loads the file with full adjustments and merging, then overwrites the menu-derived
        /// fields. The dashboard XML itself supplies none of these five values.
        /// </summary>
        public Dashboard GetDashboard(string dashboardsPath, string XMLfile, string title, string code, string icon, bool isDefault, bool showInMenu)
        {
            var dashboard = GetDashboard(dashboardsPath, XMLfile);
            dashboard.Title = title;
            dashboard.DashCode = code;
            dashboard.Icon = icon;
            dashboard.IsDefault = isDefault;
            dashboard.ShowInMenu = showInMenu;

            return dashboard;
        }
        /// <summary>
        /// Resolves the file name against DashboardsPath. Passing false skips the cut-off and
        /// margin changes but still merges the header and footer.
        /// </summary>
        public Dashboard GetDashboard(string XMLfile, bool applyDashboardScreenAdjustments = true)
        {
            return GetDashboard(DashboardsPath, XMLfile, applyDashboardScreenAdjustments);
        }
        /// <summary>
        /// Here the first parameter is a folder that shadows the WebHMIPath property inside these
        /// overloads, so the file is read from whatever folder the caller passes.
        /// </summary>
        public Dashboard GetDashboard(string WebHMIPath, string XMLfile)
        {
            return GetDashboard(WebHMIPath, XMLfile, applyDashboardScreenAdjustments: true);
        }
        public Dashboard GetDashboard(string WebHMIPath, string XMLfile, bool applyDashboardScreenAdjustments)
        {
            return GetDashboard(WebHMIPath, XMLfile, applyDashboardScreenAdjustments, mergeDashboards: true);
        }
        /// <summary>
        /// Builds a dashboard in a fixed order: configuration, UI objects, dashboard class, screen
        /// adjustments, then header, footer and live indicator. XDocument.Load throws when the file
        /// is missing or malformed, and nothing here catches it. Callers such as GetDashboards and
        /// the Header getter do their own handling.
        /// </summary>
        public Dashboard GetDashboard(string WebHMIPath, string XMLfile, bool applyDashboardScreenAdjustments, bool mergeDashboards)
        {
            XDocument document = XDocument.Load(Path.Combine(WebHMIPath, XMLfile));
            DashboardConfiguration config = new DashboardConfiguration();

            var configuration = document.Root.Descendants("Configuration").FirstOrDefault();

            // A Configuration element gives a fresh configuration whose missing cut-offs fall back
            // to DefaultConfig; without one, the dashboard uses DefaultConfig itself. Example:
            // after GetDashboards has read a menu.xml setting VerticalCutOff 20, a file whose
            // Configuration sets only HorizontalCutOff 10 ends with horizontal 10 and vertical 20.
            if (configuration != null)
            {
                config.VerticalCutOff = configuration.Read("VerticalCutOff", DefaultConfig.VerticalCutOff);
                config.HorizontalCutOff = configuration.Read("HorizontalCutOff", DefaultConfig.HorizontalCutOff);
                // A mode missing inside a present Configuration gives AllVisible, not the menu's
                // scaling mode. Only the cut-offs inherit from DefaultConfig.
                string mode = configuration.Descendants("Scaling").DefaultIfEmpty(new XElement("Scaling")).Attributes("mode").DefaultIfEmpty(new XAttribute("mode", "all visible")).First().Value;

                if (mode != null)
                {
                    if (mode != "")
                    {
                        switch (mode.ToLower())
                        {
                            case "none":
                                config.ScalingMode = ScalingModes.None;
                                break;

                            case "up only":
                                config.ScalingMode = ScalingModes.UpOnly;
                                break;

                            case "stretch":
                                config.ScalingMode = ScalingModes.Stretch;
                                break;

                            default:
                                config.ScalingMode = ScalingModes.AllVisible;
                                break;
                        }
                    }
                    else
                    {
                        config.ScalingMode = ScalingModes.AllVisible;
                    }
                }
                else
                {
                    config.ScalingMode = ScalingModes.AllVisible;
                }
            }
            else
            {
                config = DefaultConfig;
            }
            List<BaseUIObject> dashboardUIObjects = new List<BaseUIObject>();

            // Numbering starts at 1 and advances only when a control element produced an object,
            // so zIndex follows document order over recognized controls. The first such control
            // gets 1 and the second gets 2; unrecognized elements and null results are skipped
            // without using a number.
            int i = 1;
            // Descendants walks every element at any depth in document order, so a control nested
            // inside another element is still picked up.
            foreach (XElement node in document.Root.Descendants())
            {
                BaseUIObject uiObject = null;
                // Element names are matched exactly and case-sensitively. Elements with any other
                // name yield null and are ignored here.
                switch (node.Name.LocalName)
                {
                    case "ChannelObjectControl":
                        uiObject = ReadChannel(node, id: i);
                        break;
                    case "DropdownObjectControl":
                        uiObject = ReadDropdown(node, id: i);
                        break;
                    case "DocumentObjectControl":
                        uiObject = ReadDocumentObject(node, id: i);
                        break;
                    case "TextObjectControl":
                        uiObject = ReadText(node, id: i);
                        break;
                    case "CalloutObjectControl":
                        uiObject = ReadCallout(node, id: i);
                        break;
                    case "ShapeObjectControl":
                        uiObject = ReadShape(node, id: i);
                        break;
                    case "DFNavigationButtonObjectControl":
                        uiObject = ReadButton(node, id: i);
                        break;
                    case "BitMapObjectControl":
                        uiObject = ReadImage(node, id: i);
                        break;
                    case "DFShapeIndicatorObjectControl":
                        uiObject = ReadShapeIndicator(node, id: i);
                        break;
                    case "TimeDateObjectControl":
                        uiObject = ReadDateTime(node, id: i);
                        break;
                    case "WellboreObjectControl":
                        uiObject = ReadWellbore(node, id: i);
                        break;
                }

                // The optional class attribute goes to CssClass for every object type. Every
                // object read from this file is placed in the content area; the header and footer
                // objects are merged below with their own target values.
                if (uiObject != null)
                {
                    if (node.Attribute("class") != null)
                        uiObject.CssClass = node.Attribute("class").Value;

                    uiObject.UITarget = UITargets.Content;
                    dashboardUIObjects.Add(uiObject);
                    i++;
                }
            }
            // The polling time is fixed at 1000 for every dashboard. Only the scaling mode is
            // copied from the configuration; the cut-offs are used only by
            // ApplyDashboardScreenAdjustments.
            ScadaProDashboard dashboard = new ScadaProDashboard(pollingTime: 1000, userName: UserName, locale: Locale);
            dashboard.ScalingMode = config.ScalingMode;
            // add the objects to the dashboard stating their target
            foreach (BaseUIObject uiObject in dashboardUIObjects)
            {
                dashboard.AddUIObject(uiObject);
            }

            if (document.Root.Attribute("class") != null)
                dashboard.CssClass = document.Root.Attribute("class").Value;

            // Adjustments run before merging. As a result, cut-off removal, shifting and margin
            // calculation see only this file's own objects, never the header, footer or live
            // indicator.
            if (applyDashboardScreenAdjustments)
                ApplyDashboardScreenAdjustments(dashboard, config);

            // Header and Footer trigger their lazy load here on first use. Because they are built
            // with mergeDashboards false, they reach this block without merging themselves or
            // gaining a live indicator.
            if (mergeDashboards)
            {
                if (Header != null)
                    dashboard.MergeDashboards(Header, UITargets.Header);
                if (Footer != null)
                    dashboard.MergeDashboards(Footer, UITargets.Footer);
            }

            if (mergeDashboards)
                // add the 'live/not live' indicator
                dashboard.AddUIObject(new DashboardLiveIndicator());

            return dashboard;
        }

        /// <summary>
        /// Cut-off must come first, because RecalculateMargins measures the positions left after
        /// removal and shifting. Any negative margin is then replaced by 5. Example: with a
        /// horizontal cut-off of 100, a kept object at X 80 moves to -20, the width margin becomes
        /// -20, and it is then set to 5.
        /// </summary>
        public void ApplyDashboardScreenAdjustments(Dashboard dashboard, DashboardConfiguration config)
        {
            // apply the cut off margins
            ApplyCutOff(dashboard, config);
            // calculate current dashboard margins
            RecalculateMargins(dashboard);

            dashboard.Margins.Height = dashboard.Margins.Height < 0 ? 5 : dashboard.Margins.Height;
            dashboard.Margins.Width = dashboard.Margins.Width < 0 ? 5 : dashboard.Margins.Width;
        }
        /// <summary>
        /// Margins become the smallest X and the smallest Y over all objects, which need not come
        /// from the same object: objects at (30,90) and (60,10) give Width 30 and Height 10. With
        /// no objects, the previous margins stay as they were.
        /// </summary>
        public void RecalculateMargins(Dashboard dashboard)
        {
            if (dashboard.UIObjects.Count() > 0)
            {
                dashboard.Margins.Width = dashboard.UIObjects.Min(i => i.position.X);
                dashboard.Margins.Height = dashboard.UIObjects.Min(i => i.position.Y);
            }
        }
        /// <summary>
        /// Removes objects lying wholly to the left of or above the cut-off lines, shifts the rest
        /// by the cut-off amounts, and returns the removed objects. Example with HorizontalCutOff
        /// 100: an object at X 40 with width 50 ends at 90 and is removed. One at X 80 with width
        /// 50 ends at 130, so it is kept and moves to X -20. Partially cut objects can therefore
        /// end up at negative positions.
        /// </summary>
        public List<BaseUIObject> ApplyCutOff(Dashboard dashboard, DashboardConfiguration config)
        {
            // remove objects that are outside the cut off margins
            List<BaseUIObject> removalList = dashboard.UIObjects.
                Where(o => o.position.X + o.size.Width < config.HorizontalCutOff || o.position.Y + o.size.Height < config.VerticalCutOff).ToList();
            // ToList collects the objects before any is removed, so UIObjects is not changed while
            // it is being enumerated.
            foreach (var uiObject in removalList)
            {
                dashboard.RemoveUIObject(uiObject);
            }

            // adjust all remaining objects
            bool applyHorizontal = config.HorizontalCutOff > 0;
            // Zero or negative cut-offs shift nothing, so only positive values move objects. A
            // negative value still takes part in the removal test above.
            bool applyVertical = config.VerticalCutOff > 0;
            foreach (BaseUIObject uiObject in dashboard.UIObjects)
            {
                if (applyHorizontal) uiObject.position.X -= config.HorizontalCutOff;
                if (applyVertical) uiObject.position.Y -= config.VerticalCutOff;
            }

            return removalList;
        }

        // reads the channel node from the MenuXML
        public ChannelObject ReadChannel(XElement node, int id)
        {
            // Builds a data-bound channel display. The ObjectText and ObjectValue child elements
            // are required: First throws when either is missing, and the exception fails the whole
            // dashboard load.
            ChannelObject channel = new ChannelObject();
            channel.GroupID = node.Read("GroupID", 0);
            // The caller's running number becomes the stacking order.
            channel.zIndex = id;
            channel.DataPoint = new DataPoint();
            // Without these attributes, the data source is channel 0 of prefix "X" on server ".".
            channel.DataPoint.DataSource.IsServerUserDefined = node.Read("UserDefined", false);
            channel.DataPoint.DataSource.Number = node.Read("SourceChannel", 0);
            channel.DataPoint.DataSource.Prefix = node.Read("SourceName", "X");
            channel.DataPoint.DataSource.Server = node.Read("ServerName", ".");
            channel.position.X = node.Read("left", 0);
            channel.position.Y = node.Read("top", 0);
            // Size is the right and bottom attributes minus left and top, so left 10 and right 110
            // give width 100. If right or bottom is missing it reads as 0, and the size turns
            // negative.
            channel.size.Width = node.Read("right", 0) - channel.position.X;
            channel.size.Height = node.Read("bottom", 0) - channel.position.Y;

            channel.DataPoint.DisplayProperties.AckAlarm = node.Read("ackAlarm", false);
            channel.DataPoint.DisplayProperties.AlarmMessage = node.Read("alarmMsg", false);
            channel.DataPoint.DisplayProperties.AlarmStatus = node.Read("alarmStatus", false);
            channel.DataPoint.DisplayProperties.Description = node.Read("description", false);
            // Defaults when attributes are absent: description length 15, tag length 8, value
            // width 4 and precision 2. Identifier, tag, units and value are shown by default; the
            // other flags are off.
            channel.DataPoint.DisplayProperties.DescriptionLength = node.Read("descLength", 15);
            channel.DataPoint.DisplayProperties.EngineeringNotation = node.Read("engineeringNotation", false);
            channel.DataPoint.DisplayProperties.EventStatus = node.Read("eventStatus", false);
            channel.DataPoint.DisplayProperties.Identifier = node.Read("identifier", true);
            channel.DataPoint.DisplayProperties.SigChange = node.Read("sigChange", false);
            channel.DataPoint.DisplayProperties.Tag = node.Read("tag", true);
            channel.DataPoint.DisplayProperties.TagLength = node.Read("tagLength", 8);
            channel.DataPoint.DisplayProperties.Units = node.Read("units", true);
            channel.DataPoint.DisplayProperties.Value = node.Read("value", true);
            channel.DataPoint.DisplayProperties.ValueEntry = node.Read("valueEntry", false);
            channel.DataPoint.DisplayProperties.ValuePrecision = node.Read("precision", 2);
            channel.DataPoint.DisplayProperties.ValueWidth = node.Read("width", 4);
            channel.DataPoint.DisplayProperties.InPlaceEdit = node.Read("inPlaceEdit", false);

            var textFontNode = node.Descendants("ObjectText").First();
            channel.DataPoint.VisualProperties.TextFont = XmlExtensions.ReadFont(textFontNode);
            channel.DataPoint.VisualProperties.TextColor = XmlExtensions.ReadColor(textFontNode, "fontColour", 0x0);
            channel.DataPoint.VisualProperties.TextAlignment = textFontNode.Read("alignment", 0);
            // Only 0 through 8 are kept. Any larger alignment resets to 0, while a negative value
            // passes through unchanged.
            if (channel.DataPoint.VisualProperties.TextAlignment > 8) channel.DataPoint.VisualProperties.TextAlignment = 0;

            var valueFontNode = node.Descendants("ObjectValue").First();
            channel.DataPoint.VisualProperties.ValueFont = XmlExtensions.ReadFont(valueFontNode);
            // BorderThickness and BorderColor are read twice, and the later reads win. A missing
            // borderThickness therefore ends as 0, not 2.
            channel.BorderThickness = node.Read("borderThickness", 2);
            channel.Colors.BorderColor = XmlExtensions.ReadColor(node, "borderColour", 0x0);
            channel.DataPoint.VisualProperties.ValueColor = XmlExtensions.ReadColor(valueFontNode, "fontColour", 0x0);

            channel.DataPoint.VisualProperties.HasBackground = node.Read("backgroundFill", false);
            channel.DataPoint.VisualProperties.BackgroundColor = XmlExtensions.ReadColor(node, "backgroundColour", 0x6699);
            channel.Colors.BorderColor = XmlExtensions.ReadColor(node, "borderColour", 0x0);
            channel.BorderThickness = node.Read("borderThickness", 0);
            // The indication types and styles, like the conversion settings below, are integers in
            // the XML cast straight to their enums. C# accepts any integer in such a cast, so a
            // number outside the defined members is kept as it is.
            channel.DataPoint.VisualProperties.AlarmIndicationType = (IndicationType)node.Read("alarmIndicationType", 1);
            channel.DataPoint.VisualProperties.AlarmIndicationStyle = (IndicationStyle)node.Read("alarmIndicationStyle", 0);
            channel.DataPoint.VisualProperties.AlarmIndicationColor = XmlExtensions.ReadColor(node, "alarmIndicationColour", 0xff);
            channel.DataPoint.VisualProperties.WarningIndicationType = (IndicationType)node.Read("warningIndicationType", 1);
            channel.DataPoint.VisualProperties.WarningIndicationStyle = (IndicationStyle)node.Read("warningIndicationStyle", 0);
            channel.DataPoint.VisualProperties.WarningIndicationColor = XmlExtensions.ReadColor(node, "warningIndicationColour", 0xff);
            channel.DataPoint.VisualProperties.ErrorIndicationType = (IndicationType)node.Read("errorIndicationType", 1);
            channel.DataPoint.VisualProperties.ErrorIndicationStyle = (IndicationStyle)node.Read("errorIndicationStyle", 0);
            channel.DataPoint.VisualProperties.ErrorIndicationColor = XmlExtensions.ReadColor(node, "errorIndicationColour", 0xff);

            // Conversion attributes are read from the control element itself. When absent,
            // ConversionType defaults to -1 and the digital-to-analog range to 0 through 100.
            channel.DataPoint.DataConversionProperties.Enabled = node.Read("enabled", false);
            channel.DataPoint.DataConversionProperties.ConversionType = (ConversionType)node.Read("conversionType", -1);
            channel.DataPoint.DataConversionProperties.DigitalToAnalogStartRange = node.Read("rangeStartAt", decimal.Zero);
            channel.DataPoint.DataConversionProperties.DigitalToAnalogEndRange = node.Read("rangeEndAt", 100.0m);
            channel.DataPoint.DataConversionProperties.DigitalToAnalogStepValue = node.Read("stepValue", 0);
            channel.DataPoint.DataConversionProperties.DigitalToAnalogRateOfChange = node.Read("rateOfChange", 0);
            channel.DataPoint.DataConversionProperties.AnalogScaling = node.Read("scale", 0);
            channel.DataPoint.DataConversionProperties.AnalogOffset = node.Read("offset", 0);
            channel.DataPoint.DataConversionProperties.StatisticalProcessControl = (StatisticalProcessControl)node.Read("StatisticalProcessControl", 0);

            return channel;
        }

        // reads the dropdown node from the MenuXML
        public DropdownObject ReadDropdown(XElement node, int id)
        {
            // Reads the same data source, position, colour and indication attributes as
            // ReadChannel, plus the option list. ObjectText and ObjectValue are required, and
            // their absence makes First throw.
            DropdownObject dropdown = new DropdownObject();
            dropdown.GroupID = node.Read("GroupID", 0);
            dropdown.zIndex = id;

            var descFontNode = node.Descendants("ObjectText").First();
            dropdown.Font = XmlExtensions.ReadFont(descFontNode);
            dropdown.DataPoint = new DataPoint();
            dropdown.DataPoint.DataSource.IsServerUserDefined = node.Read("UserDefined", false);
            dropdown.DataPoint.DataSource.Number = node.Read("SourceChannel", 0);
            dropdown.DataPoint.DataSource.Prefix = node.Read("SourceName", "X");
            dropdown.DataPoint.DataSource.Server = node.Read("ServerName", ".");
            dropdown.position.X = node.Read("left", 0);
            dropdown.position.Y = node.Read("top", 0);
            dropdown.size.Width = node.Read("right", 0) - dropdown.position.X;
            dropdown.size.Height = node.Read("bottom", 0) - dropdown.position.Y;
            dropdown.ValueEntry = node.Read("valueEntry", false);
            dropdown.DigitalValueEntry = node.Read("digitalValueEntry", false);
            
            List<string> listContent = new List<string>();
            // Every element under ContentList, at any depth, adds its text in document order.
            // Duplicates are kept, and an empty ContentList gives an empty list. A nested
            // element's text is counted both inside its parent's Value and on its own.
            foreach (XElement e in node.Descendants("ContentList").Descendants())
            {
                if (e != null)
                {
                    listContent.Add(e.Value);
                }
            }     
            dropdown.ListContent = listContent;

            dropdown.DataPoint.VisualProperties.TextFont = XmlExtensions.ReadFont(descFontNode);
            dropdown.DataPoint.VisualProperties.TextColor = XmlExtensions.ReadColor(descFontNode, "fontColour", 0x0);
            dropdown.DataPoint.VisualProperties.TextAlignment = descFontNode.Read("alignment", 0);
            if (dropdown.DataPoint.VisualProperties.TextAlignment > 8) dropdown.DataPoint.VisualProperties.TextAlignment = 0;

            var valueFontNode = node.Descendants("ObjectValue").First();
            dropdown.DataPoint.VisualProperties.ValueFont = XmlExtensions.ReadFont(valueFontNode);
            dropdown.BorderThickness = node.Read("borderThickness", 2);
            dropdown.Colors.BorderColor = XmlExtensions.ReadColor(node, "borderColour", 0x0);
            dropdown.DataPoint.VisualProperties.ValueColor = XmlExtensions.ReadColor(valueFontNode, "fontColour", 0x0);

            dropdown.DataPoint.VisualProperties.HasBackground = node.Read("backgroundFill", false);
            dropdown.DataPoint.VisualProperties.BackgroundColor = XmlExtensions.ReadColor(node, "backgroundColour", 0x6699);
            dropdown.Colors.BorderColor = XmlExtensions.ReadColor(node, "borderColour", 0x0);
            // As in ReadChannel, this later read replaces the one above, so the thickness defaults
            // to 0.
            dropdown.BorderThickness = node.Read("borderThickness", 0);
            dropdown.DataPoint.VisualProperties.AlarmIndicationType = (IndicationType)node.Read("alarmIndicationType", 1);
            dropdown.DataPoint.VisualProperties.AlarmIndicationStyle = (IndicationStyle)node.Read("alarmIndicationStyle", 0);
            dropdown.DataPoint.VisualProperties.AlarmIndicationColor = XmlExtensions.ReadColor(node, "alarmIndicationColour", 0xff);
            dropdown.DataPoint.VisualProperties.WarningIndicationType = (IndicationType)node.Read("warningIndicationType", 1);
            dropdown.DataPoint.VisualProperties.WarningIndicationStyle = (IndicationStyle)node.Read("warningIndicationStyle", 0);
            dropdown.DataPoint.VisualProperties.WarningIndicationColor = XmlExtensions.ReadColor(node, "warningIndicationColour", 0xff);
            dropdown.DataPoint.VisualProperties.ErrorIndicationType = (IndicationType)node.Read("errorIndicationType", 1);
            dropdown.DataPoint.VisualProperties.ErrorIndicationStyle = (IndicationStyle)node.Read("errorIndicationStyle", 0);
            dropdown.DataPoint.VisualProperties.ErrorIndicationColor = XmlExtensions.ReadColor(node, "errorIndicationColour", 0xff);

            // overwriting the value width and setting it to 100 to make sure the selected item appears
            dropdown.DataPoint.DisplayProperties.ValueWidth = 100;
            return dropdown;
        }

        // reads the wellbore node from the MenuXML
        public WellboreObject ReadWellbore(XElement node, int id)
        {
            // Derives every channel from one SourceChannel number N: N for the stage count, N+1
            // for total volume, and N+10, N+11 and N+12 for the three stages. Example: N 5 gives
            // 5, 6 and stages 15, 16 and 17, stored as 17, 16, 15 after the reverse.
            WellboreObject wellbore = new WellboreObject();
            wellbore.GroupID = node.Read("GroupID", 0);
            wellbore.zIndex = id;

            wellbore.NoOfStagesDataPoint = new DataPoint();
            wellbore.NoOfStagesDataPoint.DataSource.IsServerUserDefined = node.Read("UserDefined", false);
            wellbore.NoOfStagesDataPoint.DataSource.Number = node.Read("SourceChannel", 0);
            wellbore.NoOfStagesDataPoint.DataSource.Prefix = node.Read("SourceName", "X");
            wellbore.NoOfStagesDataPoint.DataSource.Server = node.Read("ServerName", ".");

            // The JSON round trip yields an independent copy, so raising its Number to N+1 leaves
            // the stage-count point at N.
            wellbore.TotalVolumeDataPoint = JsonConvert.DeserializeObject<DataPoint>(JsonConvert.SerializeObject(wellbore.NoOfStagesDataPoint));
            wellbore.TotalVolumeDataPoint.DataSource.Number += 1;

            wellbore.position.X = node.Read("left", 0);
            wellbore.position.Y = node.Read("top", 0);
            wellbore.size.Width = node.Read("right", 0) - wellbore.position.X;
            wellbore.size.Height = node.Read("bottom", 0) - wellbore.position.Y;
            wellbore.BorderThickness = node.Read("borderThickness", 2);
            wellbore.Colors.BorderColor = XmlExtensions.ReadColor(node, "borderColour", 0x0);
            // The background is null unless fillOn is true.
            wellbore.Colors.BackgroundColor = node.Read("fillOn", false) ? XmlExtensions.ReadColor(node, "fillColour", 0x6699) : null;

            // One conversion object is built and assigned to all three stages, so they share a
            // single instance; a change made through one stage shows in all three.
            var conversion = new DataConversionProperties();
            conversion.Enabled = node.Read("enabled", false);
            conversion.ConversionType = (ConversionType)node.Read("conversionType", -1);
            conversion.DigitalToAnalogStartRange = node.Read("rangeStartAt", decimal.Zero);
            conversion.DigitalToAnalogEndRange = node.Read("rangeEndAt", 100.0m);
            conversion.DigitalToAnalogStepValue = node.Read("stepValue", 0);
            conversion.DigitalToAnalogRateOfChange = node.Read("rateOfChange", 0);
            conversion.AnalogScaling = node.Read("scale", 0);
            conversion.AnalogOffset = node.Read("offset", 0);
            conversion.StatisticalProcessControl = (StatisticalProcessControl)node.Read("StatisticalProcessControl", 0);

            wellbore.StageDataPoints = new List<DataPoint>();
            for (int i = 0; i < 3; i++)
            {
                // Each stage copies the stage-count data source by JSON round trip, so its Number
                // starts at N and then gains 10 + i.
                DataPoint stage = new DataPoint()
                {
                    DataSource = JsonConvert.DeserializeObject<DataSourceProperties>(JsonConvert.SerializeObject(wellbore.NoOfStagesDataPoint.DataSource)),
                    DataConversionProperties = conversion
                };
                stage.DisplayProperties = new DataDisplayProperties()
                {
                    Tag = true,
                    Value = true,
                    ValueWidth = 10,
                    ValuePrecision = 2
                };
                stage.VisualProperties = new DataVisualProperties()
                {
                    TextFont = new FontProperties(),
                    ValueFont = new FontProperties(),
                    HasBackground = true,
                    BackgroundColor = String.Format("#00{0:X2}FF", 127 * i)
                };
                stage.DataSource.Number += 10 + i;
                wellbore.StageDataPoints.Add(stage);
            }
            // Reverse puts the highest channel first. The list order becomes N+12, N+11, N+10,
            // with colours "#00FEFF", "#007FFF" and "#0000FF".
            wellbore.StageDataPoints.Reverse();

            return wellbore;
        }

        // reads the document node from the MenuXML
        public DocumentObject ReadDocumentObject(XElement node, int id)
        {
            // Scans all descendants and keeps the last TrendXML, CustomObjectXML or ChannelListXML
            // found, since each match overwrites the one before. With none, the method returns
            // null and GetDashboard skips the element without using up a zIndex number. The inner
            // reader gets the element it matched; position, anchoring, border and fill come from
            // the outer control element.
            DocumentObject document = null;
            foreach (XElement documentContent in node.Descendants())
            {
                switch (documentContent.Name.LocalName)
                {
                    case "TrendXML":
                        document = ReadTrend(documentContent, id);
                        break;
                    case "CustomObjectXML":
                        document = ReadCustomObject(documentContent, id);
                        break;
                    case "ChannelListXML":
                        document = ReadChannelList(documentContent, id);
                        break;
                }
            }
            if (document == null) return null;

            //document channel node attributes
            document.ExtendRight = node.Read("extendRight", false);
            // extendRight and extendDown add Right and Bottom to whatever Anchor the inner object
            // already carries.
            if (document.ExtendRight)
            {
                document.Anchor = document.Anchor | AnchorStyles.Right;
            }

            document.ExtendDown = node.Read("extendDown", false);
            if (document.ExtendDown)
            {
                document.Anchor = document.Anchor | AnchorStyles.Bottom;
            }

            document.position.X = node.Read("left", 0);
            document.position.Y = node.Read("top", 0);
            // An anchored document gets a fixed size of 322 by 200 instead of one from the right
            // and bottom attributes. A Right or Bottom flag counts even if the object held it
            // before these attributes were read.
            if (document.Anchor.HasFlag(AnchorStyles.Bottom) || document.Anchor.HasFlag(AnchorStyles.Right))
            {
                document.size.Width = 322;
                document.size.Height = 200;
            }
            else
            {
                document.size.Width = node.Read("right", 0) - document.position.X;
                document.size.Height = node.Read("bottom", 0) - document.position.Y;
            }

            document.BorderThickness = node.Read("borderThickness", 0);
            document.Colors.BorderColor = XmlExtensions.ReadColor(node, "borderColour", 0x0);
            document.ApplyBackgroundColor = node.Read("fillOn", false);
            // The background colour is null when fillOn is false, matching ApplyBackgroundColor.
            document.Colors.BackgroundColor = document.ApplyBackgroundColor ? XmlExtensions.ReadColor(node, "fillColour", 0x6699) : null;

            return document;
        }
        // reads the customObject node from the MenuXML 
        public CustomObject ReadCustomObject(XElement node, int id)
        {
            // Each Channels element, at any depth, becomes one data point with its own source,
            // display flags and blank fonts, in document order. The value width defaults to 8
            // here, not 4 as in ReadChannel.
            CustomObject customObject = new CustomObject();
            customObject.GroupID = node.Read("GroupID", 0);
            customObject.Type = node.Read("Type", "CustomObjectType");
            customObject.DataPoints = new List<DataPoint>();
            foreach (XElement channel in node.Descendants("Channels"))
            {
                DataPoint channelObject = new DataPoint();
                channelObject.DataSource = new DataSourceProperties();
                channelObject.DataSource.IsServerUserDefined = channel.Read("UserDefined", false);
                channelObject.DataSource.Number = channel.Read("SourceChannel", 0);
                channelObject.DataSource.Prefix = channel.Read("SourceName", "X");
                channelObject.DataSource.Server = channel.Read("ServerName", ".");

                channelObject.DisplayProperties = new DataDisplayProperties();
                channelObject.DisplayProperties.AckAlarm = channel.Read("ackAlarm", false);
                channelObject.DisplayProperties.AlarmMessage = channel.Read("alarmMsg", false);
                channelObject.DisplayProperties.AlarmStatus = channel.Read("alarmStatus", false);
                channelObject.DisplayProperties.Description = channel.Read("description", false);
                channelObject.DisplayProperties.EngineeringNotation = channel.Read("engineeringNotation", false);
                channelObject.DisplayProperties.EventStatus = channel.Read("eventStatus", false);
                channelObject.DisplayProperties.Identifier = channel.Read("identifier", true);
                channelObject.DisplayProperties.SigChange = channel.Read("sigChange", false);
                channelObject.DisplayProperties.Tag = channel.Read("tag", true);
                channelObject.DisplayProperties.Units = channel.Read("units", true);
                channelObject.DisplayProperties.Value = channel.Read("value", true);
                channelObject.DisplayProperties.ValueEntry = channel.Read("valueEntry", false);
                channelObject.DisplayProperties.ValuePrecision = channel.Read("precision", 2);
                channelObject.DisplayProperties.ValueWidth = channel.Read("width", 8);
                channelObject.DisplayProperties.InPlaceEdit = channel.Read("inPlaceEdit", false);

                channelObject.VisualProperties = new DataVisualProperties();
                channelObject.VisualProperties.TextFont = new FontProperties();
                channelObject.VisualProperties.ValueFont = new FontProperties();
                ((List<DataPoint>)customObject.DataPoints).Add(channelObject);
            }
            customObject.Properties = new Dictionary<string, string>();
            // Properties are read only when exactly one Properties element exists; zero or several
            // leave the dictionary empty. Each descendant's local name becomes a key with its text
            // as the value. A repeated name makes Dictionary.Add throw ArgumentException, which
            // fails the load.
            if (node.Descendants("Properties").Count() == 1)
            {
                foreach (XElement property in node.Descendants("Properties").Descendants())
                {
                    customObject.Properties.Add(property.Name.LocalName, property.Value);
                }
            }
            // GroupID and zIndex apply to this inner element's object, not to the
            // DocumentObjectControl wrapper it came from.
            customObject.zIndex = id;

            return customObject;
        }

        // reads the trend node from the MenuXML
        public TrendObject ReadTrend(XElement node, int id)
        {
            // TrendsOptions is required, and First throws without it. nGraphType 1 selects a
            // channel-based trend and any other value a time-based one. Only the chosen options
            // object is filled from the file; the other keeps its defaults.
            TrendObject trend = new TrendObject();

            trend.GroupID = node.Read("GroupID", 0);
            var trendOptionsNode = node.Descendants("TrendsOptions").First();
            trend.TimeBasedOptions = new TimeBasedOptions();
            trend.ChannelBasedOptions = new ChannelBasedOptions();
            trend.IsChannelBased = trendOptionsNode.Read("nGraphType", 0) == 1;
            // if we have Channel based trend then we read for X Channel otherwise we read for Timer based trend
            if (trend.IsChannelBased)
            {
                // The X axis channel is the identifier of the first XChannel element, built from
                // its Prefix and Number with defaults "X" and 0. With no XChannel, the identifier
                // is its type's default.
                trend.ChannelBasedOptions.XAxisChannelIdentifier = node.Descendants("XChannel").Select(n =>
                    new DataSourceProperties()
                    {
                        Prefix = n.Read("Prefix", "X"),
                        Number = n.Read("Number", 0)
                    }.ChannelIdentifier).FirstOrDefault();
                trend.ChannelBasedOptions.DisplayAxis = trendOptionsNode.Read("bXAxisChecked", true);
                trend.ChannelBasedOptions.ReadXAxisInitialRangeFromFile = trendOptionsNode.Read("bReadXAxisInitialRangeFromFile", false);
            }
            else
            {
                // Time-based trends always start in minutes; the unit is not read from the file.
                trend.TimeBasedOptions.InitialTimeFrameUnits = TimeUnits.Minutes;
            }

            // Text logs are hidden and the number of visible text logs is 4, whatever the file
            // holds.
            trend.DisplayOptions = new TrendDisplayOptions
            {
                HeaderText = trendOptionsNode.Read("bHeaderTextChecked", false),
                DigitalAxis = trendOptionsNode.Read("bDigitalAxisChecked", false),
                LogBar = trendOptionsNode.Read("bLogFileBarChecked", false),
                LegendMenu = trendOptionsNode.Read("bLegendChecked", true),
                HeaderLogo = trendOptionsNode.Read("bHeaderLogoChecked", false),
                ShowTextLogs = false,
                NumberOfVisibleTextLogs = 4
            };
            trend.Orientation = trendOptionsNode.Read("bVertical", false) ? TrendOrientation.Vertical : TrendOrientation.Horizontal;
            if (trend.IsChannelBased)
            {
                // The channel options are rebuilt keeping the X channel and the range flag.
                // DisplayAxis now comes from bTimeAxisChecked, which replaces the bXAxisChecked
                // value read above.
                trend.ChannelBasedOptions = new ChannelBasedOptions
                {
                    XAxisChannelIdentifier = trend.ChannelBasedOptions.XAxisChannelIdentifier,
                    ReadXAxisInitialRangeFromFile = trend.ChannelBasedOptions.ReadXAxisInitialRangeFromFile,
                    DisplayAxis = trendOptionsNode.Read("bTimeAxisChecked", false)
                };
            }
            else
            {
                // Rebuilt the same way, keeping the minutes unit. The initial time frame defaults
                // to 17.
                trend.TimeBasedOptions = new TimeBasedOptions
                {
                    InitialTimeFrameUnits = trend.TimeBasedOptions.InitialTimeFrameUnits,
                    DisplayTimeScrollBar = trendOptionsNode.Read("bTimeScrollBarChecked", false),
                    InitialTimeFrame = trendOptionsNode.Read("nInitialTimeFrame", 17),
                    TimeDisplayType = (TimeDisplayTypes)trendOptionsNode.Read("nTimeDisplayType", 0),
                    SkipMultipleSamples = trendOptionsNode.Read("bSampleSkip", false),
                    DisplayAxis = trendOptionsNode.Read("bTimeAxisChecked", false)
                };
            }
            trend.AdvancedOptions = new TrendAdvancedOptions
            {
                ScanBufferSize = trendOptionsNode.Read("nNoScans", 0),
                NoVisibleLegendLines = trendOptionsNode.Read("nNoLegendLines", 0),
                NoLoggedTextChars = trendOptionsNode.Read("nMaxNoChars", 0),
                NoHeaderTextLines = trendOptionsNode.Read("nMaxNoHeaderLines", 0),
                LeftHeaderLogo = trendOptionsNode.Read("szHeaderLogoPath", (String)null),
                RightHeaderLogo = trendOptionsNode.Read("szHeaderLogoPath2", (String)null),
                CursorWidth = trendOptionsNode.Read("nCursorWidth", 1)
            };
            // Cursor widths of 2 or less become 0 and larger ones stay: 1 or 2 gives 0, and 3
            // gives 3. The default of 1 therefore also ends as 0.
            trend.AdvancedOptions.CursorWidth = trend.AdvancedOptions.CursorWidth <= 2 ? 0 : trend.AdvancedOptions.CursorWidth;
            // The file stores the time-difference unit zero-based, and it is shifted by one into
            // TimeUnits, so a stored 0 becomes (TimeUnits)1. LogFileSource below is shifted the
            // same way.
            trend.TrendValueBar = new TrendValueBarProperties
            {
                Display = trendOptionsNode.Read("bValuesChecked", false),
                DisplayLastReadTime = trendOptionsNode.Read("bDisplayLastReadTime", false),
                LongDateFormat = trendOptionsNode.Read("bLongDateFormat", false),
                DisplayTimezoneOffset = trendOptionsNode.Read("bDisplayTimezoneOffset", false),
                DisplayTimeDiff = trendOptionsNode.Read("bDisplayTimeDiff", false),
                TimeDiffWidth = trendOptionsNode.Read("nTimeDiffWidth", 8),
                TimeDiffPrecision = trendOptionsNode.Read("nTimeDiffPrecision", 0),
                TimeDiffUnit = (TimeUnits)(trendOptionsNode.Read("nTimeDiffUnit", 0) + 1),
                ValueWidth = trendOptionsNode.Read("value_width", 8),
                ValuePrecision = trendOptionsNode.Read("value_precision", 2),
                DisplayStatsBetweenCursors = trendOptionsNode.Read("bDisplayStatistics", false),
                DisplayIdentifier = trendOptionsNode.Read("bValueBarDisplayId", true),
                DisplayTag = trendOptionsNode.Read("bValueBarDisplayTag", false),
                DisplayDescription = trendOptionsNode.Read("bValueBarDisplayDesc", false),
                DisplayUnits = trendOptionsNode.Read("bValueBarDisplayUnits", false)
            };
            trend.VerticalGrid = new GridTicks
            {
                Type = (GridTicksType)trendOptionsNode.Read("nVertGridType", 0),
                NumberLines = trendOptionsNode.Read("nNumVertGridMarks", 0)
            };
            trend.HorizontalGrid = new GridTicks
            {
                Type = (GridTicksType)trendOptionsNode.Read("nHorzGridType", 0),
                NumberLines = trendOptionsNode.Read("nNumHorzGridMarks", 0)
            };

            // All five trend colours use 0x0 as their fallback when the attribute is missing.
            trend.GridColor = XmlExtensions.ReadColor(trendOptionsNode, "crGridColor", 0x0);
            trend.BackgroundColor = XmlExtensions.ReadColor(trendOptionsNode, "crBkColor", 0x0);
            trend.BackgroundPrintColor = XmlExtensions.ReadColor(trendOptionsNode, "crPrntBkColor", 0x0);
            trend.ChartBackgroundColor = XmlExtensions.ReadColor(trendOptionsNode, "crGraphScreenBkColor", 0x0);
            trend.ChartBackgroundPrintColor = XmlExtensions.ReadColor(trendOptionsNode, "crGraphColor", 0x0);
            trend.LogBarFont = new FontProperties();
            trend.HeaderTextFont = new FontProperties();
            trend.LastReadTimeFont = new FontProperties();
            trend.AxisFont = new FontProperties();
            trend.LoggedTextFont = new FontProperties();
            trend.LegendMenuFont = new FontProperties();
            // Every trend font starts as a blank FontProperties, except the time span font, which
            // is set to size 10.
            trend.TimeSpanFont = new FontProperties {Size = 10.0m};
            // ucLogFileSelectSettings is shifted by one into LogFileSources. The log directory,
            // file name and connection string default to empty text.
            trend.LogFileSource = (LogFileSources)(trendOptionsNode.Read("ucLogFileSelectSettings", 0) + 1);
            trend.LogDirectory = trendOptionsNode.Read("szLogFileDirectory", "");
            trend.LogFilePath = trendOptionsNode.Read("szLogFileName", "");
            trend.LogDBConnectionString = trendOptionsNode.Read("szLogDBConnectionString", "");

            List<TrendDataPoint> lines = new List<TrendDataPoint>();

            // The value-bar settings are read once here and copied into every line, so all lines
            // share the same width, precision and shown fields. The per-line value_precision only
            // feeds OverridePrecisionValue.
            var valueWidth = trendOptionsNode.Read("value_width", 8);
            var valuePrecision = trendOptionsNode.Read("value_precision", 2);
            var disTag = trendOptionsNode.Read("bValueBarDisplayTag", false);
            var disDesc = trendOptionsNode.Read("bValueBarDisplayDesc", false);
            var disUnits = trendOptionsNode.Read("bValueBarDisplayUnits", false);
            var disId = trendOptionsNode.Read("bValueBarDisplayId", true);

            // Each LinesOptions element, at any depth, becomes one line, in document order.
            foreach (XElement lineOption in node.Descendants("LinesOptions"))
            {
                TrendDataPoint line = new TrendDataPoint();
                line.DataSource = new DataSourceProperties();
                // Lines take the trend's DataSource value as their server and are marked
                // user-defined. Prefix and Number accept capitalized or lower-case attribute
                // names, capitalized first. Prefix falls back to prefix and then "X"; Number falls
                // back to no and then 0.
                line.DataSource.Server = trend.DataSource;
                line.DataSource.IsServerUserDefined = true;
                line.DataSource.Prefix = lineOption.Read("Prefix", lineOption.Read("prefix", "X"));
                line.DataSource.Number = lineOption.Read("Number", lineOption.Read("no", 0));

                line.DisplayProperties = new DataDisplayProperties();

                line.DisplayProperties.Identifier = disId;
                line.DisplayProperties.Tag = disTag;
                line.DisplayProperties.Description = disDesc;
                line.DisplayProperties.Units = disUnits;
                line.DisplayProperties.Value = true;
                line.DisplayProperties.ValueWidth = valueWidth;
                line.DisplayProperties.ValuePrecision = valuePrecision;

                line.VisualProperties = new DataVisualProperties();
                // Line fonts are fixed at size 9 Lucida Console, with the value font bold,
                // whatever the file holds.
                line.VisualProperties.TextFont = new FontProperties() { Size = 9, Name = "Lucida Console" };
                line.VisualProperties.ValueFont = new FontProperties() { Size = 9, IsBold = true, Name = "Lucida Console" };
                line.AutoScale = true;

                line.ScaleType = lineOption.Read("nValueType", 0);
                line.ScaleMin = lineOption.Read("min_scale", 0f);
                line.ScaleMax = lineOption.Read("max_scale", 0f);
                line.ShowAxis = lineOption.Read("bAxisChecked", false);
                line.DisplayMajorTicks = lineOption.Read("bMajorTicksChecked", false);
                line.MajorTickValue = lineOption.Read("major_tick_value", 0f);
                line.DisplayMinorTicks = lineOption.Read("bMinorTicksChecked", false);
                line.MinorTickValue = lineOption.Read("minor_tick_value", 0f);
                line.DisplayLine = lineOption.Read("bLineOn", false);

                // lineOption visual attributes
                var lineVisual = lineOption.Descendants("Visual").First();
                // Each line needs a Visual child element; the First call above throws without one.
                // Thickness and style default to 1.
                line.LineOptions = new TrendLineOptions();
                line.LineOptions.Color = XmlExtensions.ReadColor(lineVisual, "crColor", 0x0);
                line.LineOptions.Thickness = lineVisual.Read("nWidth", 1);
                line.LineOptions.Type = lineVisual.Read("nStyle", 1);

                // Reads the five statistical control limit lines, each from its own name-based
                // attributes.
                line.UpperControl = this.ReadControlLimitLine(lineOption, "UpperControl");
                line.UpperWarning = this.ReadControlLimitLine(lineOption, "UpperWarning");
                line.Center = this.ReadControlLimitLine(lineOption, "Center");
                line.LowerWarning = this.ReadControlLimitLine(lineOption, "LowerWarning");
                line.LowerControl = this.ReadControlLimitLine(lineOption, "LowerControl");

                line.PlotErrorsLine = lineOption.Read("bPlotErrorsLineChecked", false);
                line.PlotErrorsLineTrackNo = lineOption.Read("nTrack", 1);
                line.DisplayInValueBar = lineOption.Read("bValueChecked", false);
                line.OverridePrecision = lineOption.Read("bPrecisionChecked", false);
                line.OverridePrecisionValue = lineOption.Read("value_precision", 0);
                line.AllowEntry = lineOption.Read("bValueEntry", false);
                line.DisplayMarkers = lineOption.Read("bMarkersOn", false);
                line.MarkerType = lineOption.Read("nMarkerIndex", 0);
                line.MarkerColor = XmlExtensions.ReadColor(lineOption, "crMarkerColor", 0x0);
                lines.Add(line);
            }

            // The trend's time display is built in code, not read from the file. It is a fixed 250
            // by 20 box at the origin, bound to TIME channel 0 on the trend's own server. Its
            // long-date and time-zone display follow the value bar settings read above.
            trend.TrendDateTimeObject = new DateTimeObject
            {
                Colors = new BaseUIColors
                {
                    BackgroundColor = "#FFF",
                    BorderColor = "#C0C0C0",
                    ForeColor = "#444"
                },
                ApplyBackgroundColor = true,
                BorderThickness = 0,
                position = { X = 0, Y = 0 },
                Font = new FontProperties() { Name = "Lucida Console", Size = 10 },
                size = { Width = 250, Height = 20 },
                DataPoint = new DateTimeDataPoint
                {
                    Caption = "",
                    Alignment = SimpleAlignment.Left,
                    IsDateOn = true,
                    IsLongDate = trend.TrendValueBar.LongDateFormat,
                    IsTimeOn = true,
                    IsTimeZoneOn = trend.TrendValueBar.DisplayTimezoneOffset,
                    DataSource = new DataSourceProperties { Server = trend.DataSource, IsServerUserDefined = true, Prefix = "TIME", Number = 0 },
                    DisplayProperties = new DataDisplayProperties { Tag = false, Value = true, ValueWidth = 50, ValuePrecision = 0 }
                }
            };

            // The lines are appended to DataPoints through a cast to List<TrendDataPoint>, so the
            // object's DataPoints must already hold such a list.
            trend.ToolbarOptions = new ToolbarOptions { ButtonFontSize = 12 };
            ((List<TrendDataPoint>)trend.DataPoints).AddRange(lines);
            trend.zIndex = id;

            return trend;
        }
        /// <summary>
        /// For a name such as "UpperControl", it reads the child element "UpperControlVisual" for
        /// colour, width and style. It reads the attributes "bUpperControlLimitLine" and
        /// "fUpperControlLimitValue" from the line itself. A missing visual element is replaced by
        /// an empty one, so width and style fall back to 1 and colour to 0x0. The limit line stays
        /// hidden unless its flag is set.
        /// </summary>
        private ControlLimitLine ReadControlLimitLine(XElement lineOption, string name)
        {
            var nodata = new XElement(name + "Visual");
            var limitElement = lineOption.Descendants(name + "Visual").DefaultIfEmpty(nodata).First();
            var lineVisual = lineOption.Descendants("Visual").First();
            var limitLine = new ControlLimitLine
            {
                Description = name,
                Display = lineOption.Read("b" + name + "LimitLine", false),
                LineOptions = new TrendLineOptions
                {
                    Color = XmlExtensions.ReadColor(limitElement, "crColor", 0x0),
                    Thickness = limitElement.Read("nWidth", 1),
                    Type = limitElement.Read("nStyle", 1)
                },
                Value = lineOption.Read("f" + name + "LimitValue", 0.0f)
            };
            return limitLine;
        }
        // read channelList node from the MenuXML
        public ChannelListObject ReadChannelList(XElement node, int id)
        {
            // The server defaults to "LOCALHOST" here, unlike "." for single channels.
            // PopulateDataPoints runs after the source and every display flag have been set, and
            // zIndex is set afterwards.
            ChannelListObject channelListObject = new ChannelListObject();
            channelListObject.GroupID = node.Read("GroupID", 0);
            channelListObject.DataSource = new ChannelListDatasource()
            {
                IsServerUserDefined = node.Read("UserDefined", false),
                Server = node.Read("ServerName", "LOCALHOST"),
                Prefix = node.Read("SourceName", "X"),
                NumberOfChannels = node.Read<int>("NumberOfChannels", 0),
            };
            // Both colours stay null when their attributes are absent.
            channelListObject.BackgroundColor = node.Read<string>("BackgroundColor", null);
            channelListObject.ForegroundColor = node.Read<string>("ForegroundColor", null);
            channelListObject.DisplayTag = node.Read<bool>("DisplayTag", false);
            channelListObject.DisplayDescription = node.Read<bool>("DisplayDescription", false);
            channelListObject.DisplayValue = node.Read<bool>("DisplayValue", false);
            channelListObject.ValuePrecision = node.Read<int>("ValuePrecision", 0);
            channelListObject.DisplayUnits = node.Read<bool>("DisplayUnits", false);
            channelListObject.DisplaySignificantChange = node.Read<bool>("DisplaySignificantChange", false);
            channelListObject.DisplayEventStatus = node.Read<bool>("DisplayEventStatus", false);
            channelListObject.DisplayAlarm = node.Read<bool>("DisplayAlarm", false);
            channelListObject.DisplayAcknowledgeAlarm = node.Read<bool>("DisplayAcknowledgeAlarm", false);
            channelListObject.DisplayDeviceSpecificAttributes = node.Read<bool>("DisplayDeviceSpecificAttributes", false);
            channelListObject.PopulateDataPoints();
            channelListObject.zIndex = id;
            return channelListObject;
        }

        // read text node from the MenuXML
        public TextObject ReadText(XElement node, int id)
        {
            // Reads a plain label from a single element: caption text, alignment (default 1, cast
            // without checks), font and colours. The background colour is always read;
            // ApplyBackgroundColor records whether fillOn asked for it.
            TextObject text = new TextObject();
            text.zIndex = id;
            text.GroupID = node.Read("GroupID", 0);
            text.text = node.Read("caption", "");
            text.align = (Alignment)node.Read("alignment", 1);
            text.Font = XmlExtensions.ReadFont(node);
            text.Colors.ForeColor = XmlExtensions.ReadColor(node, "fontColour", 0x0);
            text.Colors.BorderColor = XmlExtensions.ReadColor(node, "borderColour", 0x0);
            text.Colors.BackgroundColor = XmlExtensions.ReadColor(node, "fillColour", 0x0);
            text.ApplyBackgroundColor = node.Read("fillOn", false);
            text.BorderThickness = node.Read("borderThickness", 0);
            text.position.X = node.Read("left", 0);
            text.position.Y = node.Read("top", 0);
            text.size.Width = node.Read("right", 0) - text.position.X;
            text.size.Height = node.Read("bottom", 0) - text.position.Y;

            return text;
        }

        // read callout node from the MenuXML
        public CalloutObject ReadCallout(XElement node, int id)
        {
            // Converts absolute file coordinates into ones relative to the callout's top-left
            // corner. Example: left 100, top 50, tipPositionX 90 and tipPositionY 200 give a tail
            // tip at (-10, 150).
            CalloutObject callout = new CalloutObject();
            callout.zIndex = id;
            callout.GroupID = node.Read("GroupID", 0);
            callout.Colors.BackgroundColor = XmlExtensions.ReadColor(node, "fillColour", 0x0);
            callout.Colors.BorderColor = XmlExtensions.ReadColor(node, "borderColour", 0x0);
            callout.BorderThickness = node.Read("borderThickness", 1);

            callout.position.X = node.Read("left", 0);
            callout.position.Y = node.Read("top", 0);
            callout.size.Width = node.Read("right", 0) - callout.position.X;
            callout.size.Height = node.Read("bottom", 0) - callout.position.Y;

            callout.TailTipPosition = new Coordinates(
                node.Read("tipPositionX", 0) - callout.position.X,
                node.Read("tipPositionY", 0) - callout.position.Y);

            // The innerRect values are absolute too: with the callout at X 100, left 110 and right
            // 190 give InnerPosition.X 10 and InnerSize.Width 80. The size is taken from the raw
            // values, so the shift below does not change it.
            callout.InnerPosition = new Coordinates()
            {
                X = node.Read("innerRectLeft", 0),
                Y = node.Read("innerRectTop", 0)
            };

            callout.InnerPosition.X -= callout.position.X;
            callout.InnerPosition.Y -= callout.position.Y;

            callout.InnerSize = new Dimensions()
            {
                Width = node.Read("innerRectRight", 0) - node.Read("innerRectLeft", 0),
                Height = node.Read("innerRectBottom", 0) - node.Read("innerRectTop", 0),
            };

            // The radii are half the stored innerRect corner sizes, using integer division: the
            // default 16 gives 8, and 15 gives 7.
            callout.BorderRadiusX = node.Read("innerRectX", 16) / 2;
            callout.BorderRadiusY = node.Read("innerRectY", 16) / 2;

            // Tail base points are computed only when the tip lies outside the inner rectangle,
            // with the edges counting as inside. Otherwise they keep the values a new
            // CalloutObject starts with. Callouts read by ReadShape never go through this step.
            if (callout.TailTipPosition.X < callout.InnerPosition.X ||
                callout.TailTipPosition.X > callout.InnerPosition.X + callout.InnerSize.Width ||
                callout.TailTipPosition.Y < callout.InnerPosition.Y ||
                callout.TailTipPosition.Y > callout.InnerPosition.Y + callout.InnerSize.Height)
            {
                CalculateCalloutTailBasePositions(callout);
            }
            return callout;
        }
        /// <summary>
        /// Picks the side the tail leaves from by the octant of the tip around the inner
        /// rectangle's centre. Each base runs from the end of the rounded corner to the middle of
        /// that side. Example: for TopLowerLeft, on a 100 by 60 rectangle at (10,10) with radius Y
        /// 8, the base runs from (10,18) to (10,40).
        /// </summary>
        private void CalculateCalloutTailBasePositions(CalloutObject callout)
        {
            int cx = callout.TailTipPosition.X;
            int cy = callout.TailTipPosition.Y;

            int rectangleX = callout.InnerPosition.X;
            int rectangleY = callout.InnerPosition.Y;
            int width = callout.InnerSize.Width;
            int height = callout.InnerSize.Height;

            int roundingWidth = callout.BorderRadiusX;
            int roundingHeight = callout.BorderRadiusY;

            int halfWidth = width / 2;
            int halfHeight = height / 2;

            var octant = GetOctant(rectangleX, rectangleY, width, height, cx, cy);
            switch (octant)
            {
                case Octants.TopLowerLeft:
                    callout.TailBasePosition1 = new Coordinates(rectangleX, rectangleY + roundingHeight);
                    callout.TailBasePosition2 = new Coordinates(rectangleX, rectangleY + halfHeight);
                    break;
                case Octants.TopUpperLeft:
                    callout.TailBasePosition1 = new Coordinates(rectangleX + roundingWidth, rectangleY);
                    callout.TailBasePosition2 = new Coordinates(rectangleX + halfWidth, rectangleY);
                    break;
                case Octants.TopUpperRight:
                    callout.TailBasePosition1 = new Coordinates(rectangleX + halfWidth, rectangleY);
                    callout.TailBasePosition2 = new Coordinates(rectangleX + width - roundingWidth, rectangleY);
                    break;
                case Octants.TopLowerRight:
                    callout.TailBasePosition1 = new Coordinates(rectangleX + width, rectangleY + roundingHeight);
                    callout.TailBasePosition2 = new Coordinates(rectangleX + width, rectangleY + halfHeight);
                    break;
                case Octants.BottomUpperRight:
                    callout.TailBasePosition1 = new Coordinates(rectangleX + width, rectangleY + halfHeight);
                    callout.TailBasePosition2 = new Coordinates(rectangleX + width, rectangleY + height - roundingHeight);
                    break;
                case Octants.BottomLowerRight:
                    callout.TailBasePosition1 = new Coordinates(rectangleX + halfWidth, rectangleY + height);
                    callout.TailBasePosition2 = new Coordinates(rectangleX + width - roundingWidth, rectangleY + height);
                    break;
                case Octants.BottomLowerLeft:
                    callout.TailBasePosition1 = new Coordinates(rectangleX + roundingWidth, rectangleY + height);
                    callout.TailBasePosition2 = new Coordinates(rectangleX + halfWidth, rectangleY + height);
                    break;
                case Octants.BottomUpperLeft:
                    callout.TailBasePosition1 = new Coordinates(rectangleX, rectangleY + halfHeight);
                    callout.TailBasePosition2 = new Coordinates(rectangleX, rectangleY + height - roundingHeight);
                    break;
                default:
                    // This throw covers Unknown, the one member that GetOctant starts from and
                    // then replaces on every branch.
                    throw new ArgumentException("octant");
            }
        }

        /// <summary>
        /// Names the eight sectors around the centre of the inner rectangle, split by the centre
        /// lines and by the lines to the four corners. Unknown is the starting value before a
        /// sector is chosen.
        /// </summary>
        public enum Octants
        {
            Unknown = 0x0,
            TopLowerRight = 0x1,
            TopUpperRight = 0x2,
            TopUpperLeft = 0x3,
            TopLowerLeft = 0x4,
            BottomUpperLeft = 0x5,
            BottomLowerLeft = 0x6,
            BottomLowerRight = 0x7,
            BottomUpperRight = 0x8
        }

        /// <summary>
        /// Splits the plane at the centre into quadrants, then compares the tip's angle with the
        /// angle to that quadrant's corner to tell which side of the diagonal the tip lies on. With
        /// Y growing downward, as the top and bottom positions here do, angles grow clockwise on
        /// screen. A tip exactly at the centre has angle 0 and lands in BottomUpperRight.
        /// </summary>
        public static Octants GetOctant(int posX, int posY, int width, int height, int tipX, int tipY)
        {
            int midX = posX + width / 2;
            int midY = posY + height / 2;

            var returnValue = Octants.Unknown;

            if (tipX < midX)
            {
                if (tipY < midY)
                {
                    double angle = getAngleBetweenPoints(midX, midY, posX, posY);
                    double tipAngle = getAngleBetweenPoints(midX, midY, tipX, tipY);
                    // Example: a rectangle (0,0,100,50) has centre (50,25), and its top-left
                    // corner angle is about 206.6°. A tip at (-20,20) has about 184.1°, which is
                    // below that, giving TopLowerLeft with the tail on the left side. A tip at
                    // (10,-30) has about 233.9°, giving TopUpperLeft with the tail on the top
                    // edge.
                    returnValue = tipAngle < angle ? Octants.TopLowerLeft : Octants.TopUpperLeft;
                }
                else  //tipY >= midY
                {
                    // In the lower-left quadrant, angles run from 90° (straight down) to 180°
                    // (straight left). A tip angle below the bottom-left corner's angle means the
                    // tip sits nearer the bottom edge.
                    double angle = getAngleBetweenPoints(midX, midY, posX, posY + height);
                    double tipAngle = getAngleBetweenPoints(midX, midY, tipX, tipY);
                    returnValue = tipAngle < angle ? Octants.BottomLowerLeft : Octants.BottomUpperLeft;
                }
            }
            else // tipX >= midX
            {
                if (tipY < midY)
                {
                    // In the upper-right quadrant, angles run from 270° (straight up) to just
                    // under 360°. Below the corner angle means nearer straight up, so the tail
                    // leaves the top edge.
                    double angle = getAngleBetweenPoints(midX, midY, posX + width, posY);
                    double tipAngle = getAngleBetweenPoints(midX, midY, tipX, tipY);
                    returnValue = tipAngle < angle ? Octants.TopUpperRight : Octants.TopLowerRight;
                }
                else  //tipY >= midY
                {
                    // In the lower-right quadrant, angles run from 0° (straight right) to 90°
                    // (straight down). Below the corner angle means nearer the right side, giving
                    // BottomUpperRight with the tail on the right edge.
                    double angle = getAngleBetweenPoints(midX, midY, posX + width, posY + height);
                    double tipAngle = getAngleBetweenPoints(midX, midY, tipX, tipY);
                    returnValue = tipAngle < angle ? Octants.BottomUpperRight : Octants.BottomLowerRight;
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Returns the direction from the first point to the second in degrees, mapped from Atan2's
        /// -180 to 180 range into 0 up to 360. Example: (0,0) to (0,-10) gives -90, returned as
        /// 270. Equal points give 0.
        /// </summary>
        public static double getAngleBetweenPoints(int x1, int y1, int x2, int y2)
        {
            int deltaY = y2 - y1;
            int deltaX = x2 - x1;
            double angleInDegrees = Math.Atan2(deltaY, deltaX) * 180 / Math.PI;
            if (angleInDegrees < 0)
            {
                return angleInDegrees + 360;
            }
            return angleInDegrees;
        }

        // reads the shape node from the MenuXML
        public BaseUIObject ReadShape(XElement node, int id)
        {
            // shapeType picks the object: 0 rectangle, 1 rounded rectangle, 2 ellipse, 3 line, and
            // 4 or a missing attribute a callout; anything else becomes a plain BaseUIObject.
            // Rounded rectangles and callouts take their radii straight from roundnessX and
            // roundnessY, default 8, unlike the halved innerRect values in ReadCallout.
            BaseUIObject shape;
            switch (node.Read("shapeType", 4))
            {
                case 0:
                    shape = new RectangleObject();
                    break;
                case 1:
                    shape = new RoundRectangleObject();
                    (shape as RoundRectangleObject).BorderRadiusX = node.Read("roundnessX", 8);
                    (shape as RoundRectangleObject).BorderRadiusY = node.Read("roundnessY", 8);
                    break;
                case 2:
                    shape = new EllipseObject();
                    break;
                case 3:
                    shape = new LineObject();
                    break;
                case 4:
                    shape = new CalloutObject();
                    (shape as CalloutObject).BorderRadiusX = node.Read("roundnessX", 8);
                    (shape as CalloutObject).BorderRadiusY = node.Read("roundnessY", 8);
                    break;
                default:
                    shape = new BaseUIObject();
                    break;
            }
            shape.zIndex = id;
            shape.GroupID = node.Read("GroupID", 0);

            // fillOn defaults to true here, so a shape without it is filled. When it is false, the
            // background colour keeps the object's initial value.
            if (node.Read("fillOn", true))
            {
                shape.Colors.BackgroundColor = XmlExtensions.ReadColor(node, "fillColour", 0x6699);
            }
            shape.Colors.BorderColor = XmlExtensions.ReadColor(node, "borderColour", 0x0);
            shape.BorderThickness = node.Read("borderThickness", 0);

            shape.position.X = node.Read("left", 0);
            shape.position.Y = node.Read("top", 0);
            shape.size.Width = node.Read("right", 0) - shape.position.X;
            shape.size.Height = node.Read("bottom", 0) - shape.position.Y;

            // Lines replace the box read above with one fitted to their two end points.
            LineObject line = shape as LineObject;

            if (line != null)
            {
                // The topPoint and bottomPoint children give absolute end points. Each point is
                // shifted by one: x to the left and y downward.
                var topPoint = node.Descendants("topPoint").FirstOrDefault();
                var bottomPoint = node.Descendants("bottomPoint").FirstOrDefault();

                var offset = 1;
                var topPointPosition = new Coordinates()
                {
                    X = topPoint.Read("x", 0) - offset,
                    Y = topPoint.Read("y", 0) + offset
                };

                var bottomPointPosition = new Coordinates()
                {
                    X = bottomPoint.Read("x", 0) - offset,
                    Y = bottomPoint.Read("y", 0) + offset
                };

                // The box starts at the smaller X minus the border thickness. Its Y always comes
                // from the top point, so the top point is taken as the upper end.
                if (topPointPosition.X > bottomPointPosition.X)
                {
                    line.position.X = bottomPointPosition.X - line.BorderThickness;
                    line.position.Y = topPointPosition.Y - line.BorderThickness;
                }
                else
                {
                    line.position.X = topPointPosition.X - line.BorderThickness;
                    line.position.Y = topPointPosition.Y - line.BorderThickness;
                }

                // Example: top (11,20) and bottom (51,60) become (10,21) and (50,61). With
                // thickness 2, the box is at (8,19) and is 44 by 44, and the end points relative
                // to it are (2,2) and (42,42). That leaves a thickness-wide margin on every side.
                line.size.Width = Math.Abs(bottomPointPosition.X - topPointPosition.X) + 2 * line.BorderThickness;
                line.size.Height = Math.Abs(bottomPointPosition.Y - topPointPosition.Y) + 2 * line.BorderThickness;

                line.TopPoint = new Coordinates() { X = topPointPosition.X - line.position.X, Y = topPointPosition.Y - line.position.Y };
                line.BottomPoint = new Coordinates() { X = bottomPointPosition.X - line.position.X, Y = bottomPointPosition.Y - line.position.Y };

            }

            return shape;
        }

        // reads the button node from the MenuXML
        public BaseUIObject ReadButton(XElement node, int id)
        {
            // navigationType defaults to 1. A Logout button keeps every other property at its
            // initial value, with no position, size or caption read; every other type reads the
            // full set.
            ButtonObject button = new ButtonObject();
            button.zIndex = id;
            button.navigationType = (NavigationType)node.Read("navigationType", 1);
            button.GroupID = node.Read("GroupID", 0);

            switch (button.navigationType)
            {
                case NavigationType.Logout:
                    break;
                default:
                    button.Tooltip = node.Read("onToolTip", "");
                    button.Colors.BackgroundColor = XmlExtensions.ReadColor(node, "fillColour", 0x0);
                    button.ApplyBackgroundColor = node.Read("fillOn", false);
                    button.Colors.BorderColor = XmlExtensions.ReadColor(node, "borderColour", 0x0);
                    button.BorderThickness = node.Read("borderThickness", 0);
                    button.position.X = node.Read("left", 0);
                    button.position.Y = node.Read("top", 0);
                    button.size.Width = node.Read("right", 0) - button.position.X;
                    button.size.Height = node.Read("bottom", 0) - button.position.Y;
                    button.MonitorLinkPath = node.Read("monitorPath", "");
                    // A non-blank monitorPath also gives the target dashboard code as its file
                    // name without extension, so "Tanks.xml" gives "Tanks". This matches the codes
                    // that GetDashboards assigns from menu items.
                    if (!string.IsNullOrWhiteSpace(button.MonitorLinkPath))
                    {
                        button.DashboardCode = Path.GetFileNameWithoutExtension(button.MonitorLinkPath);
                    }
                    button.RunInNewWindow = node.Read("RunInNewWindow", false);
                    button.Caption = node.Read("caption", "Button");
                    button.Font = XmlExtensions.ReadFont(node);
                    break;
            }

            return button;
        }

        // reads the datetime node from the MenuXML
        public BaseUIObject ReadDateTime(XElement node, int id)
        {
            // ApplyBackgroundColor is always true here, whatever the element holds. The data point
            // is fixed to TIME channel 0 on LOCALHOST. dateFormat 1 selects the long date and any
            // other value leaves IsLongDate false; offsetOn and offset control the offset.
            DateTimeObject dateTime = new DateTimeObject();
            dateTime.zIndex = id;
            dateTime.GroupID = node.Read("GroupID", 0);
            dateTime.Colors.ForeColor = XmlExtensions.ReadColor(node, "fontColour", 0x0);
            dateTime.Colors.BackgroundColor = XmlExtensions.ReadColor(node, "fillColour", 0x0);
            dateTime.ApplyBackgroundColor = true;
            dateTime.Colors.BorderColor = XmlExtensions.ReadColor(node, "borderColour", 0x0);
            dateTime.BorderThickness = node.Read("borderThickness", 0);
            dateTime.position.X = node.Read("left", 0);
            dateTime.position.Y = node.Read("top", 0);
            dateTime.size.Width = node.Read("right", 0) - dateTime.position.X;
            dateTime.size.Height = node.Read("bottom", 0) - dateTime.position.Y;
            dateTime.Font = XmlExtensions.ReadFont(node);
            dateTime.DataPoint = new DateTimeDataPoint()
            {
                IsDateOn = node.Read("dateOn", false),
                IsLongDate = node.Read("dateFormat", 0) == 1,
                IsTimeOn = node.Read("timeOn", false),
                IsTimeZoneOn = node.Read("timeZoneOffsetOn", false),
                IsOffsetOn = node.Read("offsetOn", false),
                OffsetValue = node.Read("offset", 0),
                Caption = node.Read("caption", ""),
                Alignment = (SimpleAlignment)node.Read("alignment", 1),
                DataSource = new DataSourceProperties() { Server = "LOCALHOST", Prefix = "TIME", Number = 0, IsServerUserDefined = false },
                DisplayProperties = new DataDisplayProperties() { Tag = false, Value = true, ValueWidth = 50, ValuePrecision = 0 },
                VisualProperties = new DataVisualProperties() { TextFont = XmlExtensions.ReadFont(node), ValueFont = XmlExtensions.ReadFont(node) },
            };

            return dateTime;
        }

        // reads the shapeIndicator node from the MenuXML
        public BaseUIObject ReadShapeIndicator(XElement node, int id)
        {
            // Bound to one channel as in ReadChannel, but its display properties are replaced by a
            // fresh object in which only the value width of 100 is set. Most colours are read
            // without a fallback argument; only the text colour passes 0x0.
            ShapeIndicatorObject shapeIndicator = new ShapeIndicatorObject();
            shapeIndicator.zIndex = id;
            shapeIndicator.GroupID = node.Read("GroupID", 0);

            shapeIndicator.position.X = node.Read("left", 0);
            shapeIndicator.position.Y = node.Read("top", 0);
            shapeIndicator.size.Width = node.Read("right", 0) - shapeIndicator.position.X;
            shapeIndicator.size.Height = node.Read("bottom", 0) - shapeIndicator.position.Y;

            shapeIndicator.DataPoint = new DataPoint();
            shapeIndicator.DataPoint.DataSource.IsServerUserDefined = node.Read("UserDefined", false);
            shapeIndicator.DataPoint.DataSource.Number = node.Read("SourceChannel", 0);
            shapeIndicator.DataPoint.DataSource.Prefix = node.Read("SourceName", "X");
            shapeIndicator.DataPoint.DataSource.Server = node.Read("ServerName", ".");
            shapeIndicator.DataPoint.DisplayProperties = new DataDisplayProperties() { ValueWidth = 100 };

            shapeIndicator.Caption = node.Read("caption", "");
            shapeIndicator.Type = node.Read("shapeType", 0);
            shapeIndicator.IndicatorWidth = node.Read("indicatorWidth", 0);
            shapeIndicator.IndicatorHeight = node.Read("indicatorHeight", 0);
            shapeIndicator.OuterBorder = node.Read("outerBorderLength", 0);
            shapeIndicator.InnerBorder = node.Read("innerBorderLength", 0);
            shapeIndicator.GradientType = node.Read("gradientType", 0);
            shapeIndicator.BorderGradientType = node.Read("borderGradientType", 0);
            shapeIndicator.GradientRate = node.Read("gradientRate", 0m);
            shapeIndicator.GradientFocusRate = node.Read("gradientFocusRate", 0m);
            shapeIndicator.IsTextVisible = node.Read("textVisible", false);
            shapeIndicator.RoundRadius = node.Read("roundRadius", 0);
            shapeIndicator.TextPosition = node.Read("textPosition", 0);
            shapeIndicator.TextAlignment = node.Read("textAlignment", 0);
            shapeIndicator.BackStyle = node.Read("backStyle", 0);

            shapeIndicator.ShapeIndicatorColors.BackgroundColor = XmlExtensions.ReadColor(node, "bkColour"); ;
            shapeIndicator.ShapeIndicatorColors.ForeColor = XmlExtensions.ReadColor(node, "textColour", 0x0);
            shapeIndicator.ShapeIndicatorColors.BorderDarkColor = XmlExtensions.ReadColor(node, "borderDarkColour");
            shapeIndicator.ShapeIndicatorColors.BorderLightColor = XmlExtensions.ReadColor(node, "borderLightColour");
            shapeIndicator.ShapeIndicatorColors.OffColor = XmlExtensions.ReadColor(node, "offColour");
            shapeIndicator.ShapeIndicatorColors.OffGradientColor = XmlExtensions.ReadColor(node, "offGradientColour");
            shapeIndicator.ShapeIndicatorColors.OnColor = XmlExtensions.ReadColor(node, "onColour");
            shapeIndicator.ShapeIndicatorColors.OnGradientColor = XmlExtensions.ReadColor(node, "onGradientColour");
            shapeIndicator.BorderThickness = node.Read("borderThickness", 0);
            shapeIndicator.ShapeIndicatorColors.BorderColor = XmlExtensions.ReadColor(node, "borderColour");
            shapeIndicator.Font = XmlExtensions.ReadFont(node);
            return shapeIndicator;
        }

        // reads the image node from the MenuXML
        public ImageObject ReadImage(XElement node, int id)
        {
            // Source takes the ImageData value unchanged and is empty when it is absent. Unlike
            // the other readers, this one reads no GroupID, so images keep their initial group.
            ImageObject image = new ImageObject();
            image.zIndex = id;
            image.position.X = node.Read("left", 0);
            image.position.Y = node.Read("top", 0);
            image.size.Width = node.Read("right", 0) - image.position.X;
            image.size.Height = node.Read("bottom", 0) - image.position.Y;
            image.Source = node.Read("ImageData", "");
            image.BorderThickness = node.Read("borderThickness", 0);
            image.Colors.BorderColor = XmlExtensions.ReadColor(node, "borderColour", 0x0);
            image.Colors.BackgroundColor = XmlExtensions.ReadColor(node, "fillColour", 0x0);
            image.ApplyBackgroundColor = node.Read("fillOn", false);

            return image;
        }

        // reads the Telrelor.DataAccess.ScadaPro.SiteToOffice.STODataAccess.GetTreeData XML
        public TreeNode GetTreeData(int connectionId, string userName)
        {
            // Uses the userName argument, not the instance's user. A null document is traced and
            // returns null; otherwise every data node gets its log details filled in.
            XDocument document = STODataAccess.GetTreeData(userName);
            if (document != null)
            {
                return ReadTreeData(connectionId, document, populateLogData: true);
            }
            else
            {
                Trace.TraceError("No data received from 'STODataAccess.GetTreeData' for the User '{0}' Tree Data", userName);
                return null;
            }
        }

        public TreeNode ReadTreeData(int connectionId, XDocument treeXML, bool populateLogData)
        {
            // The whole tree is built first, so parent links exist before PopulateLogData calls
            // GetParent on each node.
            TreeNode rootTreeNode = ReadNode(treeXML.Root);
            if (populateLogData)
            {
                foreach (var node in rootTreeNode.DataDescendants)
                {
                    PopulateLogData(connectionId, node);
                }
            }
            return rootTreeNode;
        }
        /// <summary>
        /// Tries the node's path first, then the same path with "\LOGGED_DATA" appended; if the
        /// second one answers, the node's Path is updated to it. Any exception is traced as a
        /// warning and treated as no log data. The node's name and logger name are still set
        /// afterwards.
        /// </summary>
        public void PopulateLogData(int connectionId, TreeNode treeNode)
        {
            LoggerInfo loggerInfo = null;
            try
            {
                loggerInfo = new LogDataAccess(treeNode.Path).GetLoggerInfo();
                if (loggerInfo == null)
                {
                    var newPath = treeNode.Path + "\\LOGGED_DATA";
                    loggerInfo = new LogDataAccess(newPath).GetLoggerInfo();
                    if (loggerInfo != null)
                    {
                        //log file was moved and tree node record was updated
                        treeNode.Path = newPath;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Error Getting Log File '{0}' Info. Error: '{1}'", treeNode.Path, ex.Message);
            }

            // The logger name comes from the node that GetParent returns for the types Data, WELL
            // or FIELD. Otherwise it is the third path segment from the end:
            // "C:\Site\Well1\Logger\file" splits into five parts and gives "Well1". Fewer than
            // three parts leave the name unset.
            var parentNode = treeNode.GetParent(new[] { "Data", "WELL", "FIELD" });
            if (parentNode != null)
            {
                treeNode.LoggerName = parentNode.Name;
            }
            else
            {
                string[] path = treeNode.Path.Split(System.IO.Path.DirectorySeparatorChar);
                if (path.Length >= 3) treeNode.LoggerName = path[path.Length - 3];
            }

            var textInfo = new CultureInfo("en-GB", false).TextInfo;
            // Names are reformatted for display: "PUMP_STATION_2" becomes "pump station 2" and
            // then "Pump Station 2". Title-casing uses a fixed en-GB culture, so this step does
            // not depend on the server's current culture.
            treeNode.Name = textInfo.ToTitleCase(treeNode.Name.Replace("_", " ").ToLower());
            if (loggerInfo != null)
            {
                treeNode.HasData = true;
                // Each header line has its newlines turned into "<br/>". TrimEnd then removes any
                // trailing run made of the characters <, b, r, / and >, which drops a final break.
                treeNode.Header = loggerInfo.Header.Select(h => h.Replace("\n", "<br/>").TrimEnd("<br/>".ToArray())).ToList();
                treeNode.EndDate = loggerInfo.LastUpdated;
                // A log with no last-updated time gets DateTime.MinValue, the same value used when
                // there is no log at all, so EndDate holds a value after this method in both
                // branches.
                if (!treeNode.EndDate.HasValue)
                {
                    Trace.TraceWarning("Log File Info has no value. Using MinDate instead");
                    treeNode.EndDate = DateTime.MinValue;
                }

                treeNode.IsLive = loggerInfo.IsLive;
            }
            else
            {
                treeNode.EndDate = DateTime.MinValue;
                treeNode.HasData = false;
            }
        }

        /// <summary>
        /// Recursively turns an element into a TreeNode: the element's local name becomes the node
        /// type, and Read fills the named values with "&lt;Not Defined&gt;", zero or null defaults.
        /// Child elements that have children of their own become child nodes with Parent set back
        /// to this node. Leaf children are not turned into nodes, and Children stays null when
        /// there are no containers.
        /// </summary>
        public TreeNode ReadNode(XElement treeXML)
        {
            TreeNode treeNode = new TreeNode();
            treeNode.Type = treeXML.Name.LocalName;
            treeNode.Name = treeXML.Read("Name", "<Not Defined>");
            treeNode.Path = treeXML.Read("Path", "<Not Defined>");
            treeNode.AccessLevel = treeXML.Read("AdminAccess", 0);
            treeNode.Latitude = treeXML.Read("Latitude", decimal.Zero);
            treeNode.Longitude = treeXML.Read("Longitude", decimal.Zero);
            treeNode.UserLimit = treeXML.Read<int?>("UserLimit", null);

            // An element counts as a container when it has at least one child element. ToList
            // collects them in a single pass before the recursion starts.
            List<XElement> containers = treeXML.Elements().Where(e => e.Elements().Count() > 0).ToList();
            if (containers.Count() > 0)
            {
                treeNode.Children = new List<TreeNode>();
                foreach (XElement container in containers)
                {
                    var node = ReadNode(container);
                    node.Parent = treeNode;
                    treeNode.Children.Add(node);
                }
            }
            return treeNode;
        }

        /// <summary>
        /// Builds the defaults folder on drive C from the product name; a product name P gives
        /// "C:\P\WEBHMI\DEFAULT".
        /// </summary>
        public static string GetDefaultsPath()
        {
            string productName = SystemSupport.GetProductName();
            return Path.Combine("C:\\", productName, @"WEBHMI\DEFAULT");
        }

        /// <summary>
        /// Adds "Admin" once when any group name starts with "up_administrators" in any letter
        /// case, such as "UP_Administrators_Site". The loop stops right after the add, so the new
        /// entry is never checked itself. The list returned by STODataAccess is changed in place
        /// and returned.
        /// </summary>
        public IEnumerable<string> GetUserGroups()
        {
            var userGroups = STODataAccess.GetUserGroups(this.userName);
            for (int i = 0; i < userGroups.Count; i++)
            {
                if (userGroups[i].ToLower().StartsWith("up_administrators"))
                {
                    userGroups.Add("Admin");
                    break;
                }
            }
            return userGroups;
        }
    }
}
