/*
 * Shows a color temperature int as text with an optional suffix passed as the converter parameter,
 * and parses edited text back into a temperature. Display falls back to stc_context's default
 * temperature when the value is not an int. Parsing is strict: when a suffix is given, the text
 * must end with it and have at least one character before it. Any failure returns the default
 * temperature rather than an error, and a parsed number is clamped into the context's minimum to
 * maximum range.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using iep_app;

namespace iep_app
{
    /// <summary>
    /// 色温int値に対して文字列を変換する
    /// </summary>
    [ValueConversion(typeof(int), typeof(double))]
    public class ColorTemperatureToStringConverter : IValueConverter
    {
        /// <summary>
        /// 色温を文字列に変換する。
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter">文字列のサフィックスを指定する</param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            //コンテキストを取得
            var sc = (Application.Current.MainWindow as MainWindow).stc_context;
            string buf_value;
            if (value is int)
            {
                // The culture argument is not passed on; the int's plain ToString is used.
                buf_value = value.ToString();
            }
            else
            {
                buf_value = (sc.default_color_temp).ToString();
            }

            if(parameter != null && parameter is string)
            {
                string sufix = (string)parameter;
                buf_value += sufix;
            }
            return buf_value;
        }


        /// <summary>
        /// 文字列を色温に変換する。
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter">文字列のサフィックスを指定する</param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //コンテキストを取得
            var sc = (Application.Current.MainWindow as MainWindow).stc_context;

            if (value == null)
            {
                return sc.default_color_temp;
            }
            if (!(value is string))
            {
                return sc.default_color_temp;
            }

            string str_value = value.ToString();
            string buf_str;
            if (parameter != null && parameter is string)
            {
                string sufix = (string)parameter;
                // Text no longer than the suffix, such as "K" alone with suffix "K", has nothing
                // left to parse.
                if (str_value.Length <= sufix.Length)
                {
                    return sc.default_color_temp;
                }
                if (!str_value.EndsWith(sufix))
                {
                    return sc.default_color_temp;
                }
                // Strips the suffix: "5200K" with suffix "K" leaves "5200".
                buf_str = str_value.Substring(0, str_value.Length - sufix.Length);
            }
            else
            {
                buf_str = str_value;
            }

            int value_int;
            if (int.TryParse(buf_str, out value_int))
            {
                // With a range of 2000 to 6000, "9000K" becomes 6000 and "-5K" becomes 2000.
                return Math.Min(Math.Max(sc.min_color_temp, value_int), sc.max_color_temp);  // 引数の範囲内の値にする
            }
            // Text that is not a whole number, such as "52.5K", ends here.
            return sc.default_color_temp;
        }

        static ColorTemperatureToStringConverter instance = new ColorTemperatureToStringConverter();
        /// <summary>
        /// インスタンスを取得する
        /// </summary>
        public static ColorTemperatureToStringConverter Instance { get { return instance; } } 
    }
}
