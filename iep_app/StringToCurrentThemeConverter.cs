/*
 * Normalizes theme names in both binding directions. LightTheme and DarkTheme pass through
 * unchanged, while null, a non-string value or any other string becomes LightTheme. Because
 * MainWindow uses this converter on its two-way CurrentTheme binding, the property and its source
 * hold one of these two names after each update.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace iep_app
{
    [ValueConversion(typeof(string), typeof(string))]
    public class StringToCurrentThemeConverter : IValueConverter
    {
        public static StringToCurrentThemeConverter Instance { get; } = new StringToCurrentThemeConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string res = "LightTheme";
            if(value == null)
            {
                return res;
            }
            if(value is string)
            {
                string pm = (string)value;
                // The comparison is case-sensitive, so "darktheme" maps to LightTheme.
                if(pm == "LightTheme" || pm == "DarkTheme")
                {
                    res = pm;
                }
            }
            return res;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string res = "LightTheme";
            if (value == null)
            {
                return res;
            }
            if (value is string)
            {
                string pm = (string)value;
                // ConvertBack uses the same rule as Convert, so a value written back to the source
                // is normalized in the same way.
                if (pm == "LightTheme" || pm == "DarkTheme")
                {
                    res = pm;
                }
            }
            return res;
        }
    }
}
