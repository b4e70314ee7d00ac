/*
 * Packs two bound values, a scene string and an int type, into an ActiveSceneType for a
 * multi-binding, and unpacks it again on the way back. Convert returns UnsetValue, so the binding
 * falls back to its default, whenever the values are missing, not exactly two, null or of the
 * wrong runtime type. ConvertBack never fails: it returns "" and 0 when the value is null or not
 * an ActiveSceneType.
 */
using iep_app.Pages;
using System;
using System.Windows;
using System.Windows.Data;

namespace iep_app
{
    /// <summary>
    /// ActiveSceneTypeクラスのインスタンスを生成するコンバーター
    /// </summary>
    public class ActiveSceneTypeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            // 値が2つでなければコンバーターを間違えている
            if (values.Length != 2)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            // null値はこのコンバーターで吸収する
            if (values[0] == null || values[1] == null)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            string v0 = values[0] as string;
            if (v0 == null)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            // The check needs a boxed int exactly; a boxed long or short also yields UnsetValue.
            if(!(values[1] is int))
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            int v1 = (int)values[1];

            return new ActiveSceneType() {scene = v0,type = v1 };
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Slot order matches Convert: index 0 feeds the scene source and index 1 the type
            // source.
            object[] ret = new object[2];
            ret[0] = "";
            ret[1] = 0;

            if (value == null)
            {
                return ret;
            }

            ActiveSceneType ast = value as ActiveSceneType;
            if (ast == null)
            {
                return ret;
            }


            ret[0] = ast.scene;
            ret[1] = ast.type;

            return ret;
        }

        /// <summary>
        /// The converter holds no per-call state, so this one instance serves every binding.
        /// </summary>
        static ActiveSceneTypeConverter instance = new ActiveSceneTypeConverter();
        /// <summary>
        /// インスタンスを取得する
        /// </summary>
        public static ActiveSceneTypeConverter Instance { get { return instance; } }
    }
}
