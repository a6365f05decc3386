/*
 * Checks the rules under live values through their public entry points: a helper builds a
 * DataFormatter with default display properties for the formatting and overflow cases, and the
 * other tests drive UI objects, data-point conversion and LogTime arithmetic directly. Each
 * expected string pins the exact output, so any change in rounding, locale grouping, overflow
 * marks or conversion order shows up here first.
 */
using System;
using Telrelor.BusinessObjects;
using Telrelor.BusinessObjects.Entities;
using Telrelor.BusinessObjects.UI;
using Xunit;

namespace Telrelor.Tests
{
    /// <summary>
    /// The rules that live values rest on: formatting, conversion, log times
    /// </summary>
    public class BusinessRulesTests
    {
        /// <summary>
        /// Only the formatter's arguments vary between cases; the display properties are always a
        /// fresh default instance.
        /// </summary>
        static string Format(object value, int width, int precision, bool eng = false, string locale = "en-US")
            => new DataFormatter(new DataDisplayProperties()).ApplyFormat(value, width, precision, eng, locale);

        [Fact]
        public void ValuesAreFormattedToTheirWidthAndPrecision()
        {
            // 512.5 at precision 2 is "512.50", six characters, which fits the width of 8
            // unchanged.
            Assert.Equal("512.50", Format(512.5, 8, 2));
            // At two decimals 12345.678 would need nine characters, so the expected result drops
            // the decimals and rounds to fit six characters, group separator included.
            Assert.Equal("12,346", Format(12345.678, 6, 2));
            // The German locale swaps the marks: a dot groups thousands and a comma separates the
            // one decimal.
            Assert.Equal("1.234,5", Format(1234.5, 10, 1, locale: "de-DE"));
            // Text is cut to the width: "RUNNING" at width 4 gives its first four characters.
            Assert.Equal("RUNN", Format("RUNNING", 4, 0));
            Assert.Equal("NaN", Format("NaN", 2, 0));
        }

        [Fact]
        public void TooWideValuesOverflowOrTurnToEngineeringNotation()
        {
            // The overflow mark depends on the width: four characters give "O/F", eight give
            // "OVERFLOW".
            Assert.Equal("O/F", Format(123456789, 4, 0));
            Assert.Equal("OVERFLOW", Format(1234567890123, 8, 0));
            // With engineering notation on, a value too wide for 8 characters is written in
            // exponent form instead of overflowing.
            Assert.Equal("1.2e+005", Format(123456.789, 8, 2, eng: true));
        }

        [Fact]
        public void UIObjectsWithoutTailsOrDataPointsResizeAndListFontsAndTrendsTakeAManualSource()
        {
            var callout = new CalloutObject();
            callout.ChangeSize(4, 2);
            // A callout without a tail takes the new size as its inner size.
            Assert.Equal((4, 2), (callout.InnerSize.Width, callout.InnerSize.Height));
            Assert.Empty(new ChannelObject().Fonts);
            var trend = new TrendObject();
            trend.SetServer(@"\\plant2\logs", LogFileSources.Manual);
            // With a manual source the server is set both on the trend and on its log-time data
            // point.
            Assert.Equal((@"\\plant2\logs", @"\\plant2\logs"), (trend.DataSource, trend.LogTimeDataPoint.DataSource.Server));
        }

        [Fact]
        public void ConversionPropertiesApplyBeforeFormatting()
        {
            var config = new ChannelConfig();
            var point = new DataPoint { DisplayProperties = new DataDisplayProperties { ValueWidth = 8, ValuePrecision = 2 } };
            // Scaling 2 and offset 1 turn the raw 10 into 10 × 2 + 1 = 21, formatted at precision
            // 2 as "21.00"; the alert state and alarm flag pass through unchanged.
            point.DataConversionProperties = new DataConversionProperties { Enabled = true, ConversionType = ConversionType.AnalogScaling, AnalogScaling = 2, AnalogOffset = 1 };
            var analog = new AnalogChannelData { Value = 10f, AlertState = "AHI", IsInAlarm = true };
            var value = point.GetDataPointValue(analog, config, "en-US");
            Assert.Equal(("21.00", "AHI", true), (value.value, value.AlertState, value.IsInAlarm));

            // Digital to analog maps "ON" to the end of the 4–20 range, so the result is 20 at
            // precision 2.
            point.DataConversionProperties = new DataConversionProperties { Enabled = true, ConversionType = ConversionType.DigitalToAnalog, DigitalToAnalogStartRange = 4, DigitalToAnalogEndRange = 20 };
            Assert.Equal("20.00", point.GetDataPointValue(new DigitalChannelData { Value = "ON", Status = true }, config, "en-US").value);
            point.DataConversionProperties.Enabled = false;
            // With conversion switched off the raw digital text comes back as it is.
            Assert.Equal("ON", point.GetDataPointValue(new DigitalChannelData { Value = "ON", Status = true }, config, "en-US").value);
            // A disabled channel gives "DISABLED" whatever its value.
            Assert.Equal("DISABLED", point.GetDataPointValue(analog, new ChannelConfig { Disabled = true }, "en-US").value);
        }

        [Fact]
        public void LogTimesKeepMillisecondsAndOrder()
        {
            // 1796083200250 ms splits into 1796083200 whole seconds and a remainder of 250 ms,
            // kept in separate fields.
            var time = Converters.UnixTimeMilisecondsToLogTime(1796083200250);
            Assert.Equal((1796083200L, (short)250), (time.UnixTimeSeconds, time.MiliSeconds));
            Assert.Equal(new DateTime(2026, 12, 1, 0, 0, 0, 250), time.DateTime);
            Assert.Equal(1796083200250, Converters.ToUnixTimestampMiliseconds(time));
            var later = new LogTime { DateTime = new DateTime(2026, 12, 1, 0, 0, 1, 5) };
            // One second and five milliseconds later gives 1796083201 s and 5 ms.
            Assert.Equal((1796083201L, (short)5), (later.UnixTimeSeconds, later.MiliSeconds));
            // The earlier time has the larger millisecond part (250 against 5), so this only
            // passes if seconds are compared before milliseconds.
            Assert.True(time.CompareTo(later) < 0);
            // A NaN float reads as no value rather than as NaN.
            Assert.Null(Converters.ToNullableDouble(float.NaN));
        }
    }
}
