using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common;
using ScrumTable.Common.FileSystem;
using ScrumTable.UI.ViewModel;

namespace ScrumTable.UI.View.Ink
{
    /// <summary>
    /// Saves drawings as image attachments and reads colours of images.
    /// </summary>
    public static class InkCanvasUtil
    {
        private const string ImageExtension = ".png";

        /// <summary>
        /// Saves the drawing of the canvas as a PNG file and attaches it to the parent under the
        /// file name: the given attachment, or a new one, gets the file.
        /// </summary>
        public static AttachmentViewModel SaveImageToAttachment(string fileName, InkCanvas canvas, ScrumItemBase parent, AttachmentViewModel attachment)
        {
            PreCondition.AssertNotNullOrEmpty(fileName, "fileName");
            PreCondition.AssertNotNull(canvas, "canvas");
            PreCondition.AssertNotNull(parent, "parent");

            string name = Path.GetExtension(fileName) == ImageExtension ? fileName : fileName + ImageExtension;
            string path = Path.Combine(DataFolderUtil.CreateRandomFolderInTemp().FullName, name);
            var bitmap = new RenderTargetBitmap((int)Math.Max(1, canvas.ActualWidth), (int)Math.Max(1, canvas.ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(canvas);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var file = File.Create(path))
            {
                encoder.Save(file);
            }

            Attachment saved = (attachment != null && attachment.Parent == parent) ? attachment.Original : parent.Attachments.AddNew();
            saved.Name = name;
            saved.Uri = new Uri(path);
            return new AttachmentViewModel(saved);
        }

        /// <summary>
        /// The colour of the image's pixel under the point, which is relative to the image.
        /// </summary>
        public static Color GetPixelColor(Point point, Image image)
        {
            var source = image.Source as BitmapSource;
            if (source == null || image.ActualWidth <= 0 || image.ActualHeight <= 0)
            {
                return Colors.Black;
            }
            int x = (int)Math.Min(source.PixelWidth - 1, Math.Max(0, point.X * source.PixelWidth / image.ActualWidth));
            int y = (int)Math.Min(source.PixelHeight - 1, Math.Max(0, point.Y * source.PixelHeight / image.ActualHeight));
            var pixel = new byte[4];
            new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0).CopyPixels(new Int32Rect(x, y, 1, 1), pixel, 4, 0);
            return Color.FromArgb(pixel[3], pixel[2], pixel[1], pixel[0]);
        }
    }
}
