/*
 * Chooses an icon for a SunState value from the sunrise, sun, sunset and moon images packaged with
 * the application. A fresh BitmapImage is built on every call, so no image object is shared
 * between bindings. A value that is not a SunState, or a SunState outside the four named cases,
 * falls back to the sun image; only null gives UnsetValue. The conversion is one-way.
 */
using System;
using System.Windows;
using System.Windows.Data;
using iep_app;

namespace iep_app
{
    /// <summary>
    /// 太陽状態を示す列挙型から、状態に対応する画像へのパスに変換する
    /// </summary>
    [ValueConversion(typeof(Pages.SunState), typeof(System.Windows.Media.ImageSource))]
    public class SunStateToImageSourceConverter : IValueConverter
    {
        /// <summary>
        /// 引数の太陽状態に対応する画像を返す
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

            if (value is Pages.SunState)
            {
                // The pack scheme "application:,,," addresses resources compiled into the
                // application assembly, so each Assets file must be built in as a resource for the
                // load to succeed. UriKind.Absolute matches the full scheme given in each string.
                System.Windows.Media.Imaging.BitmapSource bs;
                switch ((Pages.SunState)value)
                {
                    case Pages.SunState.Sunrise:
                        bs = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Assets/sunrise.png", UriKind.Absolute));
                        break;
                    case Pages.SunState.Day:
                        bs = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Assets/sun.png", UriKind.Absolute));
                        break;
                    case Pages.SunState.Sunset:
                        bs = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Assets/sunset.png", UriKind.Absolute));
                        break;
                    case Pages.SunState.Night:
                        bs = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Assets/moon.png", UriKind.Absolute));
                        break;
                    // Covers numeric values cast to SunState that match none of the named members.
                    default:
                        bs = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Assets/sun.png", UriKind.Absolute));
                        break;
                }
                return bs;
            }
            else
            {
                // A value of an unrelated type gets the same image as the default case rather than
                // UnsetValue.
                return new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Assets/sun.png", UriKind.Absolute));
            }
        }

        /// <summary>
        /// 逆変換はサポートしない
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // There is no mapping from an image back to a state.
            throw new NotSupportedException();
        }

        static SunStateToImageSourceConverter sunstateToImageSourceConverter = new SunStateToImageSourceConverter();
        /// <summary>
        /// インスタンスを取得する
        /// </summary>
        public static SunStateToImageSourceConverter Instance { get { return sunstateToImageSourceConverter; } }
    }
}
