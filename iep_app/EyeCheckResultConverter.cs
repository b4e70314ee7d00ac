/*
 * Multi-binding converter that tells whether two EyeVisionValue inputs are both empty. It yields
 * true only when IsEmpty() holds for both values[0] and values[1], and false when either one holds
 * a reading. A null array, an array whose length is not exactly 2, a null item or an item that is
 * not an EyeVisionValue all yield DependencyProperty.UnsetValue, so WPF falls back to the target's
 * default or FallbackValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using iep_app.Utils;

namespace iep_app
{
    public class EyeCheckResultConverter : IMultiValueConverter
    {
        public static EyeCheckResultConverter Instance { get; } = new EyeCheckResultConverter();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if(values == null)
            {
                return DependencyProperty.UnsetValue;
            }
            if(values.Length != 2)
            {
                return DependencyProperty.UnsetValue;
            }
            if(values[0] == null || values[1] == null)
            {
                return DependencyProperty.UnsetValue;
            }
            EyeVisionValue l = values[0] as EyeVisionValue;
            if(l == null)
            {
                return DependencyProperty.UnsetValue;
            }
            EyeVisionValue r = values[1] as EyeVisionValue;
            if(r == null)
            {
                return DependencyProperty.UnsetValue;
            }
            // For example, two empty readings give true, and one filled reading with one empty
            // reading gives false.
            if(l.IsEmpty() && r.IsEmpty())
            {
                return true;
            }
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
