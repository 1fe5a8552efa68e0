/*
 * Builds frozen BitmapImage objects from a URI string, a Uri, a stream or a byte array. Each
 * public overload checks for null and then funnels into one private builder. That builder runs the
 * BeginInit/EndInit sequence and reports decode failures to ExceptionHandler, returning null
 * instead of throwing.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Wpf.Utilities
{
    public static class ImageHelper
    {
        public static BitmapImage NewBitmapImage(string uri)
        {
            // An invalid URI string throws UriFormatException here, outside the builder's catch.
            return NewBitmapImage(new Uri(uri));
        }

        public static BitmapImage NewBitmapImage(Uri uri)
        {
            if (uri is null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            return NewBitmapImage(image =>
            {
                image.UriSource = uri;
            });
        }

        public static BitmapImage NewBitmapImage(Stream stream)
        {
            if (stream is null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            return NewBitmapImage(image =>
            {
                image.StreamSource = stream;
            });
        }

        public static BitmapImage NewBitmapImage(byte[] imageData)
        {
            if (imageData is null)
            {
                throw new ArgumentNullException(nameof(imageData));
            }

            // The stream can be disposed right after building only because the builder uses
            // BitmapCacheOption.OnLoad, which reads all data during EndInit.
            using (var stream = new MemoryStream(imageData))
            {
                return NewBitmapImage(stream);
            }
        }

        private static BitmapImage NewBitmapImage(Action<BitmapImage> load)
        {
            try
            {
                var image = new BitmapImage();

                image.BeginInit();
                // OnLoad must be set between BeginInit and EndInit. It makes EndInit decode the
                // whole image at once, so the source stream or file is not needed afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                
                load(image);
                
                image.EndInit();
                // Freezing makes the image read-only and usable from threads other than the one
                // that built it.
                image.Freeze();

                return image;
            }
            catch (Exception ex)
            {
                // Failures are reported and swallowed, so every caller must handle a null result.
                ExceptionHandler.OnIgnoredException(ex);
                return null;
            }
        }
    }
}
