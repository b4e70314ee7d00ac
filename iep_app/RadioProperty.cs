/*
 * Declares an attached string property, ButtonImage, that XAML can set on any element and that
 * styles can read through GetButtonImage. It is registered without metadata, so its default is
 * null and it has no change callback.
 */
using System.Windows;
using System.Windows.Controls;

namespace iep_app
{
    public class RadioProperty : DependencyObject
    {
        public static readonly DependencyProperty ButtonImageProperty
       = DependencyProperty.RegisterAttached("ButtonImage", typeof(string), typeof(RadioProperty));
        public static string GetButtonImage(DependencyObject obj)
        {
            return (string)obj.GetValue(ButtonImageProperty);
        }

        public static void SetButtonImage(DependencyObject obj, string value)
        {
            obj.SetValue(ButtonImageProperty, value);
        }
    }
}
