/*
 * Maps a TimeSpan onto a 0 to 100 slider position, as a percentage of stc_context.max_trans_dura
 * from the main window, and maps a position back into a TimeSpan. Both directions read the context
 * on each call, so the main window must be a MainWindow when the binding runs. Non-TimeSpan values
 * give position 0, and null or non-double positions give a zero span.
 */
using System;
using System.Windows;
using System.Windows.Data;
using iep_app;

namespace iep_app
{
    /// <summary>
    /// TimeSpanをスライダー比に変換する
    /// </summary>
    [ValueConversion(typeof(TimeSpan), typeof(double))]
    public class TimeSpanToDoubleConverter : IValueConverter
    {
        /// <summary>
        /// TimeSpanをスライダー比に変換する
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

            //コンテキストを取得
            var sc = (Application.Current.MainWindow as MainWindow).stc_context;
            double double_value;
            if (value is TimeSpan)
            {
                TimeSpan ts_value = (TimeSpan)value;
                // Works in ticks for full precision: with a maximum of 2 hours, 30 minutes gives
                // 30/120*100 = 25. A span longer than the maximum gives more than 100.
                double_value = ts_value.Ticks * 100d / sc.max_trans_dura.Ticks;
            }
            else
            {
                double_value = 0;
            }
            return double_value;
        }

        /// <summary>
        /// スライダー比をTimeSpanに変換する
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
            if (value is double)
            {
                double double_value = (double)value;
                // Inverse of Convert; the long cast truncates to whole ticks, so with a 2 hour
                // maximum, 25 gives exactly 30 minutes.
                return new TimeSpan((long)(double_value * sc.max_trans_dura.Ticks / 100));
            }
            return new TimeSpan(0);
        }

        static TimeSpanToDoubleConverter instance = new TimeSpanToDoubleConverter();
        /// <summary>
        /// インスタンスを取得する
        /// </summary>
        public static TimeSpanToDoubleConverter Instance { get { return instance; } } 
    }
}
