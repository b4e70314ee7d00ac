using System;
using System.Globalization;
using System.Windows.Data;
using iep_app.Utils;

namespace iep_app
{
    /// <summary>
    /// Maps a stored eye-test result (a decimal string such as "1.0", "" when not tested) to an
    /// EyeVisionValue and back to its decimal text.
    /// </summary>
    public class EyeCheckDecimalToEyeVisionValueConverter : IValueConverter
    {
        public static EyeCheckDecimalToEyeVisionValueConverter Instance { get; } = new EyeCheckDecimalToEyeVisionValueConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new EyeVisionValue(EyeVisionValue.GetEyeVisionResultFromDecimal(value as string));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as EyeVisionValue)?.DecimalResult ?? string.Empty;
        }
    }
}
