/*
 * Shows a TimeSpan as "hh:mm:ss" text and parses edited text back, clamping the result between
 * zero and stc_context.max_trans_dura from the main window. Convert returns null for null or any
 * non-TimeSpan value. ConvertBack returns a zero span for null, non-string or unparsable text.
 * Only ConvertBack reads the context.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using iep_app;

namespace iep_app
{
    /// <summary>
    /// TimeSpan型に対して文字列を変換する
    /// </summary>
    [ValueConversion(typeof(TimeSpan), typeof(string))]
    public class TimeSpanToDurationStringConverter : IValueConverter
    {
        /// <summary>
        /// TimeSpanを文字列に変換する
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TimeSpan ts;
            if (value is TimeSpan)
            {
                ts = (TimeSpan)value;
            }
            else
            {
                return null;
            }

            // The backslashes escape the colons as literals, as custom TimeSpan format strings
            // require; hh, mm and ss are zero-padded, so 1 hour 5 seconds gives "01:00:05".
            return ts.ToString("hh\\:mm\\:ss", culture);
        }

        /// <summary>
        /// 文字列をTimeSpanに変換する
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //コンテキストを取得
            var sc = (Application.Current.MainWindow as MainWindow).stc_context;

            if (value == null)
            {
                return new TimeSpan(0);
            }
            if (!(value is string))
            {
                return new TimeSpan(0);
            }

            string str_value = value.ToString();
            TimeSpan ts;
            // TimeSpan.TryParse reads "1:30" as 1 hour 30 minutes and a bare "5" as 5 days, which
            // the clamp then cuts to the maximum; negative input such as "-0:10" becomes zero.
            if(TimeSpan.TryParse(str_value, out ts))
            {
                // 引数の範囲内に収まるようにする
                return TimeSpan.FromHours(Math.Min(Math.Max(0, ts.TotalHours), sc.max_trans_dura.TotalHours));
            }
            return new TimeSpan(0);
        }


        static TimeSpanToDurationStringConverter instance = new TimeSpanToDurationStringConverter();
        /// <summary>
        /// インスタンスを取得する
        /// </summary>
        public static TimeSpanToDurationStringConverter Instance { get { return instance; } }
    }
}
