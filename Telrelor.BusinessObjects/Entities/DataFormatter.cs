using System;
using System.Globalization;
using System.Linq;

namespace Telrelor.BusinessObjects.Entities {
    public class DataFormatter {
        protected Telrelor.BusinessObjects.UI.DataDisplayProperties displayProperties {
            get;
            set;
        }

        public DataFormatter(Telrelor.BusinessObjects.UI.DataDisplayProperties displayProperties) {
            this.displayProperties = displayProperties;
        }

        public virtual string ApplyFormat(object value, string locale) {
            return ApplyFormat(value, displayProperties.ValueWidth, displayProperties.ValuePrecision, displayProperties.EngineeringNotation, locale);
        }

        public virtual string ApplyFormat(object value, int width, int precision, bool isEngineeringNotation, string locale) {
            string str = string.Empty;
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
                double num = Convert.ToDouble(value);
                string text2 = FormatString(num, width, precision, locale);
                if (isEngineeringNotation) {
                    if (text2.Length > width) {
                        int num2;
                        do {
                            text2 = FormatStringEng(num, width, precision, locale);
                            if (text2.Length <= width) {
                                break;
                            }

                            num2 = precision;
                            precision = num2 - 1;
                        }
                        while (num2 > 0);

                        if (text2.Length <= width) {
                            str = text2.Trim();
                        }
                    }
                } else if (text2.Length > width) {
                    int num2;
                    do {
                        text2 = FormatString(num, width, precision, locale);
                        if (text2.Length <= width) {
                            break;
                        }

                        num2 = precision;
                        precision = num2 - 1;
                    }
                    while (num2 > 0);
                }

                if (precision < 0 && text2.Length > width) {
                    if (width >= 8) {
                        return "OVERFLOW";
                    }

                    return "O/F".Substring(0, (width > 3) ? 3 : width);
                }
                str = text2.Trim();
            }

            return str;
        }

        protected virtual string FormatString(double value, int width, int precision, string locale) {
            string numberGroupSeparator = new CultureInfo(locale).NumberFormat.NumberGroupSeparator;
            string value2 = string.Format("{0},{1}:n{2}{3}", "{0", width, precision, "}");
            string text = string.Format(new CultureInfo(locale), value2, value);
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape(numberGroupSeparator));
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
