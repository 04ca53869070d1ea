/*
 * Encodes a System.Drawing image as PNG into a memory stream and decodes that stream as a WPF
 * BitmapImage. Any other value gives null, and converting back is not supported.
 */
using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace ScrumTable.UI.View.Converter
{
    /// <summary>
    /// Shows a System.Drawing image as a WPF image source.
    /// </summary>
    public class ConverterBitMapToImageSource : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var image = value as System.Drawing.Image;
            if (image == null)
            {
                return null;
            }
            var stream = new MemoryStream();
            image.Save(stream, ImageFormat.Png);
            // Save leaves the stream at its end, so it is rewound before decoding; OnLoad then
            // reads it fully at EndInit.
            stream.Position = 0;
            var source = new BitmapImage();
            source.BeginInit();
            source.CacheOption = BitmapCacheOption.OnLoad;
            source.StreamSource = stream;
            source.EndInit();
            return source;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
