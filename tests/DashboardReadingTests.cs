using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Telrelor.BusinessObjects.Configuration;
using Telrelor.BusinessObjects.Entities;
using Telrelor.BusinessObjects.UI;
using Telrelor.WebHMI.UI.ScadaPro;
using Xunit;

namespace Telrelor.Tests
{
    /// <summary>
    /// 006 reading the sample WebHMI folder into dashboards, and the dashboards reading the SCADA stand-in
    /// </summary>
    public class DashboardReadingTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so StubData.Folder is read before every test
        /// body runs.
        /// </summary>
        public DashboardReadingTests() { _ = StubData.Folder; }

        /// <summary>
        /// A fresh UIDataAccess on each call keeps one test's changes to dashboards from reaching
        /// another.
        /// </summary>
        static UIDataAccess Sample() => new UIDataAccess(StubData.In("WEBHMI"), "operator", "en-US");

        /// <summary>
        /// The first dashboard in the list is "overview".
        /// </summary>
        static Dashboard Overview() => Sample().GetDashboards().First();

        [Fact]
        public void TheMenuListsItsReadableDashboards()
        {
            var dashboards = Sample().GetDashboards();
            // "spare" is listed even though it is hidden from the menu, so the list keeps
            // dashboards whatever their ShowInMenu flag.
            Assert.Equal(new[] { "overview", "trend", "spare" }, dashboards.Select(d => d.DashCode));
            Assert.Equal(("Wellhead overview", "gauge", true, true), (dashboards[0].Title, dashboards[0].Icon, dashboards[0].IsDefault, dashboards[0].ShowInMenu));
            Assert.False(dashboards[2].ShowInMenu);
            Assert.Equal(ScalingModes.Stretch, dashboards[1].ScalingMode);
            Assert.Equal("overview", Sample().GetDefaultDashboardCode());
        }

        [Fact]
        public void ADashboardHoldsEveryObjectWithHeaderFooterAndLiveIndicator()
        {
            var dashboard = Overview();
            // Header and footer objects are left out, so this is the content in file order: 17
            // objects of 17 kinds, with two channels.
            var content = dashboard.UIObjects.Where(o => o.UITarget == UITargets.Content).Select(o => o.GetType().Name).ToList();
            Assert.Equal(new[] { "ChannelObject", "ChannelObject", "DropdownObject", "TextObject", "CalloutObject", "RectangleObject", "RoundRectangleObject",
                "EllipseObject", "LineObject", "ButtonObject", "ImageObject", "ShapeIndicatorObject", "DateTimeObject", "WellboreObject", "TrendObject",
                "CustomObject", "ChannelListObject" }, content);

            var header = dashboard.UIObjects.Single(o => o.UITarget == UITargets.Header);
            var footer = dashboard.UIObjects.Single(o => o.UITarget == UITargets.Footer);
            // Header positions differ per dashboard: 680 on the overview here and 310 on the trend
            // dashboard below.
            Assert.Equal(("Permian Pad 7", 680), (((TextObject)header).text, header.position.Y));
            Assert.Equal(720, footer.position.Y);
            Assert.Equal(310, Sample().GetDashboards()[1].UIObjects.Single(o => o.UITarget == UITargets.Header).position.Y);
            // The live indicator is added after every object read from the file.
            Assert.IsType<DashboardLiveIndicator>(dashboard.UIObjects.Last());

            var channel = (ChannelObject)dashboard.UIObjects.First();
            Assert.Equal(("big", 10, 10, 280, "#808080"), (channel.CssClass, channel.position.X, channel.position.Y, channel.size.Width, channel.Colors.BorderColor));
            Assert.Equal(("Consolas", 12m, true), (channel.DataPoint.VisualProperties.ValueFont.Name, channel.DataPoint.VisualProperties.ValueFont.Size, channel.DataPoint.VisualProperties.ValueFont.IsBold));
            var custom = dashboard.UIObjects.OfType<CustomObject>().Single();
            Assert.Equal(new[] { "A1", "A3" }, custom.DataPoints.Select(d => d.DataSource.ChannelIdentifier));
            Assert.Equal(4, dashboard.UIObjects.OfType<ChannelListObject>().Single().DataPoints.Count);
        }

        [Fact]
        public void LiveValuesAreReadAndFormattedForEveryDataPointAndClock()
        {
            var dashboard = Overview();
            var values = dashboard.ReadChannelData().ToDictionary(v => v.DataPointId);
            var points = dashboard.DataPoints.ToList();
            // Takes the index-th UI object for which pick gives a data point, then looks up that
            // data point's formatted value by its id.
            string ValueOf(Func<BaseUIObject, DataPoint> pick, int index = 0) => values[pick(dashboard.UIObjects.Where(o => pick(o) != null).ElementAt(index)).Id].value;

            Assert.Equal("512.50", ValueOf(o => (o as ChannelObject)?.DataPoint));
            var scaled = values[((ChannelObject)dashboard.UIObjects.ElementAt(1)).DataPoint.Id];
            // The second channel's value comes back with one decimal, in alarm with state AHI.
            Assert.Equal(("362.5", "AHI", true), (scaled.value, scaled.AlertState, scaled.IsInAlarm));
            Assert.Equal("STOPPED", ValueOf(o => (o as DropdownObject)?.DataPoint));
            Assert.Equal("OPEN", ValueOf(o => (o as ShapeIndicatorObject)?.DataPoint));
            var list = dashboard.UIObjects.OfType<ChannelListObject>().Single().DataPoints;
            // The fourth point of the channel list reads as "NaN" with alert state "ERR".
            Assert.Equal(("NaN", "ERR"), (values[list[3].Id].value, values[list[3].Id].AlertState));
            // A date-time object's value is Unix milliseconds of the current time, so it is
            // checked only to within a minute either side of now.
            var clock = long.Parse(ValueOf(o => (o as DateTimeObject)?.DataPoint));
            Assert.InRange(clock, DateTimeOffset.UtcNow.AddMinutes(-1).ToUnixTimeMilliseconds(), DateTimeOffset.UtcNow.AddMinutes(1).ToUnixTimeMilliseconds());
        }

        [Fact]
        public void TheTrendReadsItsLog()
        {
            var dashboard = Sample().GetDashboards()[1];
            var trend = dashboard.UIObjects.OfType<TrendObject>().Single();
            Assert.Equal((180, TimeUnits.Minutes), (trend.TimeBasedOptions.InitialTimeFrame, trend.TimeBasedOptions.InitialTimeFrameUnits));
            // The initial read is not live, and its navigator keys are the log's first and last
            // times, 00:00 and 02:59.
            var initial = dashboard.ReadTrendInitialData(1, trend.Id, 100);
            Assert.False(initial.IsLive);
            Assert.Equal(new[] { new DateTime(2026, 12, 1), new DateTime(2026, 12, 1, 2, 59, 0) }, initial.NavigatorData.Keys.Select(k => k.DateTime));

            var start = new LogTime { DateTime = new DateTime(2026, 12, 1) };
            var end = new LogTime { DateTime = new DateTime(2026, 12, 1, 1, 0, 0) };
            // One hour asked for in 6 points gives exactly 6 OHLC values for the single channel
            // A1; the first opens at 500.
            var data = dashboard.ReadTrendFilteredLogData(1, trend.Id, start, end, 6, true);
            var a1 = data.ChannelValues.Single().Value.ToList();
            Assert.Equal(6, a1.Count);
            Assert.Equal(500f, a1[0].Open);
            // Only the text entries inside the one-hour window are returned, in log order.
            Assert.Equal(new[] { "Operator started pump", "Pressure check OK" }, data.TextEntries.Select(e => e.Text));
        }

        [Fact]
        public void ALiveTrendWithNothingNewLeavesTheOtherTrendsLivePointsComing()
        {
            var twoTrends = XDocument.Load(StubData.In("WEBHMI", "DASHBOARDS", "trend.xml"));
            // Duplicating the trend control gives a dashboard with two trends on the same log,
            // saved in the stub data folder.
            twoTrends.Root.Element("DocumentObjectControl").AddAfterSelf(twoTrends.Root.Element("DocumentObjectControl"));
            twoTrends.Save(StubData.In("two-trends.xml"));
            using (var dashboard = Sample().GetDashboard(StubData.Folder, "two-trends.xml", false, false))
            {
                var trends = dashboard.UIObjects.OfType<TrendObject>().ToList();
                LogTime At(int hour, int minute) => new LogTime { DateTime = new DateTime(2026, 12, 1, hour, minute, 0) };
                trends[0].SetNumberOfPointsToRequest(At(2, 0), At(4, 0), At(3, 30), 120); // its window starts after the log's last point
                // This window starts at 02:30, inside the log, so this trend has points to push.
                trends[1].SetNumberOfPointsToRequest(At(2, 0), At(4, 0), At(2, 30), 120);
                var pushed = new System.Threading.Tasks.TaskCompletionSource<Dictionary<string, Dictionary<string, IEnumerable<OHLCValue>>>>();
                dashboard.LiveChannelDataReceived += (sender, values) => { };
                dashboard.TrendLiveDataReceived += (sender, data) => pushed.TrySetResult(data);
                // Waits at most 10 seconds for the first trend push.
                Assert.True(pushed.Task.Wait(10000));
                // Only the second trend's id is pushed, so the trend with nothing new is left out
                // rather than stopping the other trend's points.
                Assert.Equal(new[] { trends[1].Id }, pushed.Task.Result.Keys);
            }
        }

        [Fact]
        public void ALineDrawnRightToLeftKeepsBothEndsInItsBox()
        {
            var line = (LineObject)Sample().ReadShape(XElement.Parse("<ShapeObjectControl><shapeType>3</shapeType><borderThickness>2</borderThickness><topPoint><x>601</x><y>171</y></topPoint><bottomPoint><x>321</x><y>219</y></bottomPoint></ShapeObjectControl>"), 1);
            // The ends are 280 apart across and 48 down; the box is 4 larger each way, 284 by 52,
            // starting at 318, 170.
            Assert.Equal((318, 170, 284, 52), (line.position.X, line.position.Y, line.size.Width, line.size.Height));
            // Both ends lie inside the 284 × 52 box, the right-hand end at the top and the
            // left-hand end at the bottom.
            Assert.Equal((282, 2, 2, 50), (line.TopPoint.X, line.TopPoint.Y, line.BottomPoint.X, line.BottomPoint.Y));
        }

        [Fact]
        public void CutOffRemovesObjectsOutsideAndShiftsTheRestAndMarginsFollow()
        {
            var da = Sample();
            var dashboard = da.GetDashboard(StubData.In("WEBHMI", "DASHBOARDS"), "overview.xml", false, false);
            // A horizontal cut-off of 130 drops the rectangle and the wellbore and moves the
            // remaining objects left.
            var removed = da.ApplyCutOff(dashboard, new DashboardConfiguration { HorizontalCutOff = 130, VerticalCutOff = 0 });
            Assert.Equal(new[] { "RectangleObject", "WellboreObject" }, removed.Select(o => o.GetType().Name));
            Assert.DoesNotContain(dashboard.UIObjects, o => o is RectangleObject);
            // The first channel, drawn at X 10, now sits at -110.
            Assert.Equal(-110, dashboard.UIObjects.OfType<ChannelObject>().First().position.X);
            da.RecalculateMargins(dashboard);
            // After the cut-off the recalculated width margin is negative, -110.
            Assert.Equal((-110, 20), (dashboard.Margins.Width, dashboard.Margins.Height));
            da.ApplyDashboardScreenAdjustments(dashboard, new DashboardConfiguration());
            // Screen adjustments with a default configuration set the width margin to 5 and keep
            // the height margin at 20.
            Assert.Equal((5, 20), (dashboard.Margins.Width, dashboard.Margins.Height));
        }

        [Fact]
        public void ScalingModesFitTheDashboardToTheScreen()
        {
            // Each call scales a fresh overview to the given screen and returns the size of its
            // first object, 280 by 40 when unscaled.
            Func<ScalingModes, int, int, Dimensions> scaled = (mode, width, height) =>
            {
                var d = Overview();
                d.ScalingMode = mode;
                d.Scale(width, height);
                return d.UIObjects.First().size;
            };
            Assert.Equal((280, 40), (scaled(ScalingModes.None, 2000, 1000).Width, scaled(ScalingModes.None, 2000, 1000).Height));
            var all = scaled(ScalingModes.AllVisible, 2000, 1000);
            // AllVisible keeps the object's 7 : 1 ratio (280 / 40) while enlarging it.
            Assert.InRange(all.Width / (double)all.Height, 6.9, 7.1);
            Assert.True(all.Width > 280);
            // UpOnly never shrinks: on a 300 × 300 screen the width stays 280, while a 3000 × 3000
            // screen enlarges it.
            Assert.Equal(280, scaled(ScalingModes.UpOnly, 300, 300).Width);
            Assert.True(scaled(ScalingModes.UpOnly, 3000, 3000).Width > 280);
            var stretched = scaled(ScalingModes.Stretch, 1300, 370);
            // Stretch scales each axis on its own, so on 1300 × 370 the object gets wider and
            // flatter.
            Assert.True(stretched.Width > 280 && stretched.Height < 40);
        }

        [Fact]
        public void CalloutTailsLeaveTheBoxOnTheOctantTheyPointTo()
        {
            // The box is 100 × 50 at the origin: (20, -30) lies above its left half and (-40, 10)
            // left of its upper part, each giving a different top octant.
            Assert.Equal(UIDataAccess.Octants.TopUpperLeft, UIDataAccess.GetOctant(0, 0, 100, 50, 20, -30));
            Assert.Equal(UIDataAccess.Octants.TopLowerLeft, UIDataAccess.GetOctant(0, 0, 100, 50, -40, 10));
            Assert.Equal(UIDataAccess.Octants.TopUpperRight, UIDataAccess.GetOctant(0, 0, 100, 50, 80, -30));
            // (140, 40) lies right of the box in its lower half, and (20, 90) below its left half.
            Assert.Equal(UIDataAccess.Octants.BottomUpperRight, UIDataAccess.GetOctant(0, 0, 100, 50, 140, 40));
            Assert.Equal(UIDataAccess.Octants.BottomLowerLeft, UIDataAccess.GetOctant(0, 0, 100, 50, 20, 90));

            // The fifth content object is the callout.
            var callout = (CalloutObject)Overview().UIObjects.ElementAt(4);
            Assert.Equal((68, 70, 165, 70), (callout.TailBasePosition1.X, callout.TailBasePosition1.Y, callout.TailBasePosition2.X, callout.TailBasePosition2.Y));
        }

        [Fact]
        public void ColoursAreReadAsRgbFromTheProductsBgrNumbers()
        {
            var node = XElement.Parse("<n><c>255</c><d>#ABCDEF</d><e>-1</e></n>");
            // Numbers are BGR with red in the low byte: 255 is 0x0000FF, so red is FF, giving
            // "#FF0000".
            Assert.Equal("#FF0000", node.ReadColor("c"));
            Assert.Equal("#ABCDEF", node.ReadColor("d"));
            // -1 reads as no colour, while a "#" string is taken as it is.
            Assert.Null(node.ReadColor("e"));
            // A missing element falls back to the default: 0x3366 has red 66, green 33 and blue
            // 00, so "#663300".
            Assert.Equal("#663300", node.ReadColor("missing", 0x3366));
        }

        [Fact]
        public void AUsersTreeCarriesItsLoggersLogInfo()
        {
            var tree = Sample().GetTreeData(1, "operator");
            // Pad7 is live, has data and carries a log end time.
            var pad7 = tree.DataDescendants.Single(n => n.Name == "Pad7");
            Assert.Equal((true, true, new DateTime(2026, 12, 1, 4, 50, 0)), (pad7.HasData.Value, pad7.IsLive, pad7.EndDate.Value));
            Assert.Equal(new[] { "Logger Pad7", "Customer: Acme" }, pad7.Header);
            // The operator's tree holds two loggers with data.
            Assert.Equal(2, tree.DataDescendants.Count());
        }
    }
}
