/*
 * Converts images to and from line-wrapped Base64 text and loads images from a file path or a web
 * request. On the failures they catch, the loaders log a warning and return null, so callers must
 * check the result.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using ScrumTable.Common.FileSystem;
using ScrumTable.Common.Logging;

namespace ScrumTable.Common.Image
{
    public static class ImageUtil
    {
        public static string ToLineBreakString(this System.Drawing.Image image)
        {
            // ImageConverter encodes the image as bytes, and InsertLineBreaks wraps the Base64
            // output every 76 characters.
            ImageConverter converter = new ImageConverter();
            byte[] bytes = (byte[])converter.ConvertTo(image, typeof(byte[]));
            return Convert.ToBase64String(bytes, Base64FormattingOptions.InsertLineBreaks);
        }

        public static System.Drawing.Image FromLineBreakString(string base64String)
        {
            // Null or empty input gives null, while malformed Base64 still throws FormatException.
            if (string.IsNullOrEmpty(base64String))
            {
                return null;
            }

            byte[] bytes = Convert.FromBase64String(base64String);
            ImageConverter converter = new ImageConverter();
            // The as cast yields null if the bytes do not convert to an Image.
            return converter.ConvertFrom(bytes) as System.Drawing.Image;
        }

        public static System.Drawing.Image GetImageFromFile(Uri file)
        {
            try
            {
                // Tries the path as given first and falls back to the data folder when no file
                // exists there.
                if (File.Exists(file.ToLocalPath()))
                {
                    return System.Drawing.Image.FromFile(file.ToLocalPath());
                }
                else
                {
                    return System.Drawing.Image.FromFile(DataFolderUtil.GetDataFile(file.ToLocalPath()));
                }
            }
            catch (IOException e)
            {
                // Only IOException is caught, and Image.FromFile reports an invalid image format
                // with OutOfMemoryException, which propagates.
                Logger<Logger>.Warn(string.Format(Properties.Resources.LogImageLoadingError, file.ToLocalPath(), e));
                return null;
            }
        }

        public static System.Drawing.Image GetImageFromRequest(WebRequest request)
        {
            System.Drawing.Image image;
            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    // The response is copied into memory and rewound because Image.FromStream
                    // needs its stream to stay open for the image's lifetime, and the response
                    // stream closes when the using block ends.
                    MemoryStream buffer = new MemoryStream();
                    response.GetResponseStream().CopyTo(buffer);
                    buffer.Position = 0;
                    image = System.Drawing.Image.FromStream(buffer);
                }
            }
            catch (Exception e)
            {
                // Any exception, including a network error, is logged and results in null.
                Logger<Logger>.Warn(string.Format(Properties.Resources.LogImageLoadingError, request.RequestUri), e);
                image = null;
            }

            return image;
        }
    }
}
