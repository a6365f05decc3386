/*
 * Turns a value into text that fits a column width. Strings are cut to width, DateTimeAndTimeZone
 * values become Unix milliseconds, and other values are converted to double, formatted with group
 * separators or, in engineering notation, exponent form, then reformatted with fewer decimals
 * until they fit; if none fit, an overflow marker is returned. The single-value overload takes
 * width, precision and notation from the DataDisplayProperties given to the constructor.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Telrelor.BusinessObjects.UI;

namespace Telrelor.BusinessObjects.Entities {
    public class DataFormatter {
        protected DataDisplayProperties displayProperties {
            get;
            set;
        }

        public DataFormatter(DataDisplayProperties displayProperties) {
            this.displayProperties = displayProperties;
        }

        public virtual string ApplyFormat(object value, string locale) {
            return ApplyFormat(value, displayProperties.ValueWidth, displayProperties.ValuePrecision, displayProperties.EngineeringNotation, locale);
        }

        public virtual string ApplyFormat(object value, int width, int precision, bool isEngineeringNotation, string locale) {
            string str = string.Empty;
            // A null value throws here; "NaN" is returned whole and any other string is cut, e.g.
            // "Temperature" at width 4 gives "Temp".
            if (value.GetType() == typeof(string)) {
                string text = (string)value;
                if (text.Equals("NaN")) {
                    str = "NaN";
                } else {
                    str = text.Substring(0, (width > text.Length) ? text.Length : width);
                }
            } else if (value.GetType() == typeof(DateTimeAndTimeZone)) {
                str = Converters.ToUnixTimestampMiliseconds(((DateTimeAndTimeZone)value).DateTime).ToString();
            } else {
                double number = Convert.ToDouble(value);
                string formatted = FormatString(number, width, precision, locale);
                if (isEngineeringNotation) {
                    // Exponent form is tried only when the grouped number is too wide; if that
                    // first result fits, it is kept even in engineering mode.
                    if (formatted.Length > width) {
                        do {
                            formatted = FormatStringEng(number, width, precision, locale);
                            if (formatted.Length <= width) {
                                break;
                            }
                        }
                        while (precision-- > 0);

                        if (formatted.Length <= width) {
                            str = formatted.Trim();
                        }
                    }
                } else if (formatted.Length > width) {
                    // Example at width 6, precision 2, en-US: 12345.678 gives "12345.68" (8 chars)
                    // after separator removal, then "12345.7" (7), then " 12346", which fits and
                    // is trimmed to "12346".
                    do {
                        formatted = FormatString(number, width, precision, locale);
                        if (formatted.Length <= width) {
                            break;
                        }
                    }
                    while (precision-- > 0);
                }

                // Precision reaches -1 only when the loop ran out without a fit; width 8 or more
                // gives "OVERFLOW", smaller widths a cut "O/F", e.g. width 2 gives "O/".
                if (precision < 0 && formatted.Length > width) {
                    if (width >= 8) {
                        return "OVERFLOW";
                    }

                    return "O/F".Substring(0, (width > 3) ? 3 : width);
                }
                str = formatted.Trim();
            }

            return str;
        }

        protected virtual string FormatString(double value, int width, int precision, string locale) {
            string numberGroupSeparator = new CultureInfo(locale).NumberFormat.NumberGroupSeparator;
            // Builds a composite format such as "{0,10:n2}": right-aligned to the width, with
            // grouped digits and the given number of decimals.
            string format = string.Format("{0},{1}:n{2}{3}", "{0", width, precision, "}");
            string text = string.Format(new CultureInfo(locale), format, value);
            Regex regex = new Regex(Regex.Escape(numberGroupSeparator));
            // Drops group separators one at a time from the left while the text is too long, e.g.
            // "1,234,567.00" at width 10 becomes "1234567.00".
            while (text.Length > width && text.Contains(numberGroupSeparator)) {
                text = regex.Replace(text, "", 1);
            }

            return text;
        }

        protected virtual string FormatStringEng(double value, int width, int precision, string locale) {
            string format = string.Format("{0},{1}:e{2}{3}", "{0", width, precision, "}");
            return string.Format(new CultureInfo(locale), format, value);
        }
    }
}
