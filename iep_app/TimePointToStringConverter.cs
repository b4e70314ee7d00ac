/*
 * Shows a TimePoint as text through its own ToString and parses "hour:minute" text back into a
 * TimePoint with zero seconds. Text that does not fit that form, or that names an hour above 23 or
 * a minute above 59, becomes TimePoint(0, 0, 0) instead of an error, so a bad edit resets the
 * value to midnight.
 */
using iep_interop_main;
using System;
using System.Windows.Data;

namespace iep_app
{
    /// <summary>
    /// TimePoint型に対して文字列を変換する
    /// </summary>
    [ValueConversion(typeof(TimePoint), typeof(string))]
    public class TimePointToStringConverter : IValueConverter
    {
        /// <summary>
        /// TimePointを文字列に変換する
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            string buf_value;
            if (value is TimePoint)
            {
                buf_value = ((TimePoint)value).ToString();
            }
            else
            {
                buf_value = "00:00";
            }
            return buf_value;
        }


        /// <summary>
        /// 文字列をTimePoint型に変換する。
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return new TimePoint(0, 0, 0);
            }
            if (!(value is string))
            {
                return new TimePoint(0, 0, 0);
            }

            // Only text with exactly one colon gives two parts: "7:05" gives "7" and "05", while
            // "7:05:00" gives three parts and "705" one, and both of those are rejected.
            string[] str_values = value.ToString().Split(':');

            if(str_values.Length != 2)
            {
                return new TimePoint(0, 0, 0);
            }

            int hour, min;
            // int.TryParse allows a leading sign and surrounding spaces, so " 7: 05" parses as 7
            // and 5; "-1:30" also parses and is caught by the next check.
            if(int.TryParse(str_values[0], out hour) && int.TryParse(str_values[1], out min))
            {
                if (hour < 0 || min < 0)
                {
                    return new TimePoint(0, 0, 0);
                }
                if (hour > 23 || min > 59)
                {
                    return new TimePoint(0, 0, 0);
                }
                // Seconds are set to 0 regardless of the input.
                return new TimePoint(hour, min, 0);
            }

            return new TimePoint(0, 0, 0);
        }

        static TimePointToStringConverter instance = new TimePointToStringConverter();
        /// <summary>
        /// インスタンスを取得する
        /// </summary>
        public static TimePointToStringConverter Instance { get { return instance; } }
    }
}
