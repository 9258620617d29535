/*
 * Turns an Inventor document's thumbnail into a Bitmap for display, returning null whenever the
 * document or thumbnail is missing or the conversion fails. The COM picture is converted through a
 * private AxHost subclass, then redrawn into a 32-bit ARGB bitmap unless it already is a Bitmap.
 * The drawing and tools modules share it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace PropertyTools.Utilities
{
    /// <summary>
    /// Reads the thumbnail of an Inventor document and converts it to a System.Drawing.Bitmap.
    /// </summary>
    public static class DocumentThumbnailHelper
    {
        public static Bitmap ReadThumbnail(Inventor.Document document)
        {
            if (document == null) return null;

            try
            {
                object thumb = document.Thumbnail;
                if (thumb == null) return null;

                // A picture that already is an Image is taken as it is (Mono has no COM picture conversion).
                Image image = thumb as Image ?? AxHostConverter.Convert(thumb);
                if (image == null) return null;

                // An image that is already a Bitmap is returned as is, with no copy, so the caller
                // owns it directly.
                if (image is Bitmap existing)
                    return existing;

                Bitmap bmp = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(bmp))
                    g.DrawImage(image, 0, 0, image.Width, image.Height);
                // The intermediate image is disposed once its pixels are copied; the caller owns
                // only the new bitmap.
                image.Dispose();
                return bmp;
            }
            catch
            {
                return null;
            }
        }

        // Inventor's Thumbnail is an IPictureDisp COM object. AxHost.GetPictureFromIPicture is a
        // protected static method, so it is reached through a derived class.
        private sealed class AxHostConverter : AxHost
        {
            private AxHostConverter() : base(string.Empty) { }

            internal static Image Convert(object ipic) =>
                AxHost.GetPictureFromIPicture(ipic);
        }
    }
}
