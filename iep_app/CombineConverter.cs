/*
 * Picks text for a multi-binding: the first string if it is not empty, otherwise the second. Both
 * values must be present and non-null even when the first one wins, or the result is UnsetValue.
 * The conversion is one-way only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace iep_app
{
    /// <summary>
    /// 2つのString型の値のうち、1つ目が空でなければ1つ目を、空なら2つ目を返すコンバーター
    /// </summary>
    public class CombineConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            // 値が2つでなければコンバーターを間違えている
            if(values.Length != 2)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            // null値はこのコンバーターで吸収する
            if(values[0] == null || values[1] == null)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            string v0 = values[0] as string;
            if(v0 == null)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }
            // Only an exact empty string falls through; whitespace such as " " counts as non-empty
            // and is returned.
            if(v0 != string.Empty)
            {
                return v0;
            }

            // Reached only when the first string is empty; a second value that is not a string,
            // such as a number, gives UnsetValue.
            string v1 = values[1] as string;
            if (v1 == null)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }
            return v1;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Writing a value back through this converter throws.
            throw new NotSupportedException();
        }

        static CombineConverter instance = new CombineConverter();
        /// <summary>
        /// インスタンスを取得する
        /// </summary>
        public static CombineConverter Instance { get { return instance; } }
    }
}
