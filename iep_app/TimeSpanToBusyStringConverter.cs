/*
 * Builds a localized sentence for a TimeSpan from application string resources: an hour unit
 * format, a minute unit format, an optional delimiter and an outer format that wraps the joined
 * parts. All three format resources must exist, or the result is UnsetValue. Only the Hours and
 * Minutes components are used. A span with neither, or a value that is not a TimeSpan, shows as
 * zero minutes.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace iep_app
{
    /// <summary>
    /// TimeSpan型をBusy状態を示す文字列に変換する
    /// </summary>
    [ValueConversion(typeof (TimeSpan), typeof (string))]
    public class TimeSpanToBusyStringConverter : IValueConverter
    {
        /// <summary>
        /// TimeSpanをBusy状態を示す文字列に変換する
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

            string build_str = "";

            var format_str = (string)Application.Current.TryFindResource("AdvancePage_EyeUseDetail");
            var hour_format_str = (string)Application.Current.TryFindResource("TopBalloon_Unit_Hour");
            var min_format_str = (string)Application.Current.TryFindResource("TopBalloon_Unit_Minute");

            if (format_str == null || hour_format_str == null || min_format_str == null)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            string separator = "";
            // The delimiter resource holds a character code as an int; 0 means no separator, and a
            // missing resource also leaves the separator empty.
            object delimiter_ch_obj = Application.Current.TryFindResource("TopBalloon_Delimiter");
            if(delimiter_ch_obj != null)
            {
                int n = (int)delimiter_ch_obj;
                if (n != 0)
                {
                    separator += ((char)n).ToString();
                }
            }
            
            
            if (value is TimeSpan)
            {
                TimeSpan ts = (TimeSpan)value;
                if (ts.Hours > 0)
                {
                    build_str += String.Format(hour_format_str, ts.Hours);
                }
                // The separator goes in only when both parts are present, so 2 hours 0 minutes
                // prints just the hour part.
                if(ts.Hours > 0 && ts.Minutes > 0)
                {
                    build_str += separator;
                }
                if (ts.Minutes > 0)
                {
                    build_str += String.Format(min_format_str, ts.Minutes);
                }
            }

            // Also reached for 45 seconds, since seconds are not shown.
            if (build_str.Length == 0)
            {
                build_str = String.Format(min_format_str, 0);
            }

            // With hour format "{0}h", minute format "{0}m", delimiter code 32 and outer format
            // "Busy {0}", 1 hour 5 minutes gives "Busy 1h 5m".
            return String.Format(format_str, build_str);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        static TimeSpanToBusyStringConverter instance = new TimeSpanToBusyStringConverter();
        /// <summary>
        /// インスタンスを取得する
        /// </summary>
        public static TimeSpanToBusyStringConverter Instance { get { return instance; } }
    }
}
