/*
 * A one-way converter: a Stream is decoded by WallPaperInfo.GetImageSourceFromStream, any value
 * that is not a Stream gives null, and converting back throws.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using iep_app.Utils;

namespace iep_app
{
    /// <summary>
    /// Decodes a downloaded image stream for display; no stream yet gives no image.
    /// </summary>
    public class StreamToImageSourceConverter : IValueConverter
    {
        public static StreamToImageSourceConverter Instance { get; } = new StreamToImageSourceConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Stream stream = value as Stream;
            if (stream == null)
            {
                return null;
            }
            return WallPaperInfo.GetImageSourceFromStream(stream);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings can use this converter, because a binding that writes back
            // gets NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
