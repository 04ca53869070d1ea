/*
 * Setting either image property runs a download delegate through Load, which clears the shown
 * image and fetches the bytes on a thread-pool thread. The bytes are then decoded on the control's
 * dispatcher, and failures are only logged, leaving the image empty. UriBitmap reads a local file,
 * or downloads the address with the user's default credentials. A new WebPostWebPair posts its
 * text as a UTF-8 form to its address and shows the reply. Decode can crop away a near-white
 * margin at the right and bottom.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Logging;

namespace ScrumTable.UI.View.CustomControl
{
    /// <summary>
    /// An image loaded in the background: from a file or web address (UriBitmap), or as the
    /// answer to a web form posted to an address (WebPostWebPair, address and form data), e.g. a
    /// rendered report.
    /// </summary>
    public class WebAsyncImage : Image
    {
        /// <summary>
        /// A pixel counts as content when any of its blue, green or red bytes is below this, so
        /// near-white pixels are trimmed as well.
        /// </summary>
        private const byte White = 0xF8;
        private Uri _uriBitmap;

        public WebAsyncImage()
        {
            Stretch = Stretch.Uniform;
        }

        /// <summary>
        /// Removes the white margin at the right and bottom of a loaded image.
        /// </summary>
        public bool ClipWhiteBorderRightBottom { get; set; }

        public Uri UriBitmap
        {
            get { return _uriBitmap; }
            set
            {
                _uriBitmap = value;
                Load(() => value.IsFile ? File.ReadAllBytes(value.LocalPath) : new WebClient { UseDefaultCredentials = true }.DownloadData(value));
            }
        }

        public static readonly DependencyProperty WebPostWebPairProperty = DependencyProperty.Register("WebPostWebPair", typeof(Pair<Uri, string>), typeof(WebAsyncImage), new PropertyMetadata(null, OnWebPostWebPairChanged));

        public Pair<Uri, string> WebPostWebPair
        {
            get { return (Pair<Uri, string>)GetValue(WebPostWebPairProperty); }
            set { SetValue(WebPostWebPairProperty, value); }
        }

        private static void OnWebPostWebPairChanged(DependencyObject image, DependencyPropertyChangedEventArgs e)
        {
            var pair = e.NewValue as Pair<Uri, string>;
            var asyncImage = (WebAsyncImage)image;
            // Without a pair or an address, the image is cleared and no download starts.
            if (pair == null || pair.Left == null)
            {
                asyncImage.Source = null;
                return;
            }
            asyncImage.Load(() =>
            {
                var client = new WebClient { UseDefaultCredentials = true };
                // A null form text is sent as an empty body.
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                return client.UploadData(pair.Left, System.Text.Encoding.UTF8.GetBytes(pair.Right ?? string.Empty));
            });
        }

        private void Load(Func<byte[]> download)
        {
            Source = null;
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    byte[] data = download();
                    // Decoding is posted to the dispatcher, so the bitmap is made and
                    // ClipWhiteBorderRightBottom is read on the control's thread.
                    Dispatcher.BeginInvoke(new Action(() => Source = Decode(data)));
                }
                catch (Exception e)
                {
                    Logger<WebAsyncImage>.Warn(e.Message, e);
                }
            });
        }

        private BitmapSource Decode(byte[] data)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = new MemoryStream(data);
            bitmap.EndInit();
            return ClipWhiteBorderRightBottom ? ClipWhiteBorder(bitmap) : bitmap;
        }

        private static BitmapSource ClipWhiteBorder(BitmapSource bitmap)
        {
            var pixels = new FormatConvertedBitmap(bitmap, PixelFormats.Bgra32, null, 0);
            // Conversion to BGRA32 gives each pixel four bytes, blue first, at y * stride + x * 4.
            int width = pixels.PixelWidth, height = pixels.PixelHeight, stride = width * 4;
            var data = new byte[stride * height];
            pixels.CopyPixels(data, stride, 0);
            int right = 0, bottom = 0;
            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    int i = y * stride + x * 4;
                    if (data[i] < White || data[i + 1] < White || data[i + 2] < White)
                    {
                        // right and bottom end one past the furthest content column and row; a
                        // lone dark pixel at (9, 4) gives a 10 by 5 crop from the top left.
                        right = Math.Max(right, x + 1);
                        bottom = Math.Max(bottom, y + 1);
                    }
                }
            }
            // An all-white image leaves both values at 0 and is returned uncropped.
            return (right == 0 || bottom == 0) ? bitmap : new CroppedBitmap(pixels, new Int32Rect(0, 0, right, bottom));
        }
    }
}
