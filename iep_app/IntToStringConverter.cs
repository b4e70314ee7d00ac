/*
 * Shows an int as text with an optional suffix from the converter parameter, and parses edited
 * text back into an int clamped to 0 through 100. Unlike the color temperature text converter,
 * parsing is lenient about the suffix: text without it is parsed as it stands. Non-int values
 * display as "0", and null, non-string or unparsable text writes back 0.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace iep_app
{
    /// <summary>
    /// Int型に対して文字列を変換する
    /// </summary>
    [ValueConversion(typeof(int), typeof(string))]
    public class IntToStringConverter : IValueConverter
    {
        /// <summary>
        /// Intを文字列に変換する。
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

            string buf_value;
            if (value is int)
            {
                buf_value = value.ToString();
            }
            else
            {
                // A value of another type, such as a boxed long or a double, shows as "0" plus the
                // suffix.
                buf_value = 0.ToString();
            }

            if (parameter != null && parameter is string)
            {
                string sufix = (string)parameter;
                // The parameter is appended as is, so "%" turns 75 into "75%"; no other formatting
                // is applied.
                buf_value += sufix;
            }
            return buf_value;
        }

        /// <summary>
        /// 文字列をIntに変換する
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
                return 0;
            }
            if (!(value is string))
            {
                return 0;
            }

            string str_value = value.ToString();
            string buf_str;
            if (parameter != null && parameter is string)
            {
                string sufix = (string)parameter;
                //　入力されているとも限らないので厳密に文字数のチェックは出来ない
                if (!str_value.EndsWith(sufix))
                {
                    // サフィックスが一致しないのはユーザの入力が完了していないだけ思われるので、処理を止めずに、サフィックスが無いものとしてて処理を進める
                    buf_str = str_value;
                }
                else
                {
                    buf_str = str_value.Substring(0, str_value.Length - sufix.Length);
                }

            }
            else
            {
                buf_str = str_value;
            }

            int value_int;
            if (int.TryParse(buf_str, out value_int))
            {
                // "150%" becomes 100 and "-5" becomes 0.
                return Math.Min(Math.Max(0, value_int), 100);  // 0~100の範囲内の値にする
            }
            // Text such as "7.5%" or "" fails to parse and yields 0.
            return 0;
        }

        static IntToStringConverter instance = new IntToStringConverter();
        /// <summary>
        /// インスタンスを取得する
        /// </summary>
        public static IntToStringConverter Instance { get { return instance; } }
    }
}
