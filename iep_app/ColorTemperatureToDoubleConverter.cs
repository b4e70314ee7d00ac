/*
 * Maps a color temperature int onto a 0 to 100 slider position and back, using the minimum,
 * maximum and default temperatures held in stc_context on the main window. Both directions read
 * that context on each call, so the main window must already be a MainWindow when a binding runs.
 * A non-int value shows the default temperature's position, and a null or non-double slider value
 * writes back the default temperature.
 */
using System;
using System.Windows;
using System.Windows.Data;
using iep_app;

namespace iep_app
{
    /// <summary>
    /// 色温int値に対してスライダー比を変換する
    /// </summary>
    [ValueConversion(typeof(int), typeof(double))]
    public class ColorTemperatureToDoubleConverter : IValueConverter
    {
        /// <summary>
        /// 色温をスライダー比に変換する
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
            if (value is int)
            {
                int int_value = (int)value;
                // Linear scale: with a minimum of 2000 and a maximum of 6000, a value of 4000
                // gives (4000-2000)*100/4000 = 50. The 100d makes the division floating point, and
                // a value outside the range gives a position below 0 or above 100.
                double_value = (int_value - sc.min_color_temp) * 100d / (sc.max_color_temp - sc.min_color_temp);
            }
            else
            {
                double_value = (sc.default_color_temp - sc.min_color_temp) * 100d / (sc.max_color_temp - sc.min_color_temp);
            }
            return double_value;
        }

        /// <summary>
        /// スライダー比を色温に変換する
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
                return sc.default_color_temp;
            }
            if (value is double)
            {
                double double_value = (double)value;
                // Inverse of Convert; the int cast truncates toward zero, so with the same range
                // 50.07 gives 50.07/100*4000+2000 = 4002.8, stored as 4002.
                return (int)(double_value / 100 * (sc.max_color_temp - sc.min_color_temp) + sc.min_color_temp);
            }
            return sc.default_color_temp;
        }

        static ColorTemperatureToDoubleConverter instance = new ColorTemperatureToDoubleConverter();
        /// <summary>
        /// インスタンスを取得する
        /// </summary>
        public static ColorTemperatureToDoubleConverter Instance { get { return instance; } }
    }
}
