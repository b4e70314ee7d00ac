/*
 * Measures the size a string takes when drawn with a control's font family, style, weight, stretch
 * and size, by building a WPF FormattedText and reading its width and height.
 */
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace iep_app.Utils
{
    internal class TextSize
    {
        public static Size GetTextSize(string text, Control control)
        {
            // Reads the internal static SystemParameters.DpiX by reflection. DPI / 96 gives pixels
            // per DIP: 144 gives 1.5.
            int dpiX = (int)typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null, null);

            // FontSize is in device-independent units, so the returned Size is in DIPs, not
            // physical pixels.
            var typeFace = new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch);
            var formattedText = new FormattedText(text,
                                                  CultureInfo.CurrentCulture,
                                                  FlowDirection.LeftToRight,
                                                  typeFace,
                                                  control.FontSize,
                                                  control.Foreground,
                                                  dpiX / 96d);
            // FormattedText.Width leaves out trailing whitespace, while Height covers the full
            // line.
            return new Size(formattedText.Width, formattedText.Height);

        }
    }
}
