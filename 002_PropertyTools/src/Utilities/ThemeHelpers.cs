/*
 * Shared fonts and themed icons for the property panel. Fonts from UiFontCache are shared and
 * never disposed by callers. Icons are PNG files in the add-in's Resources folder; a themed copy
 * keeps the source's alpha and takes the tint as its colour.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace PropertyTools.Utilities
{
    internal static class UiFontCache
    {
        private static readonly Dictionary<(string Family, float Size, FontStyle Style), Font> s_fonts =
            new Dictionary<(string Family, float Size, FontStyle Style), Font>();

        public static Font Get(string family, float size)
        {
            return Get(family, size, FontStyle.Regular);
        }

        public static Font Get(string family, float size, FontStyle style)
        {
            lock (s_fonts)
            {
                var key = (family, size, style);
                if (!s_fonts.TryGetValue(key, out Font font))
                {
                    font = new Font(family, size, style);
                    s_fonts[key] = font;
                }

                return font;
            }
        }

        public static Font Get(Font baseFont, FontStyle style)
        {
            return Get(baseFont.FontFamily.Name, baseFont.Size, style);
        }
    }

    internal static class ThemeImageHelper
    {
        /// <summary>
        /// Loads Resources/fileName beside the add-in's assembly; null when the file is missing or
        /// unreadable. The bitmap is a copy, so the file stays unlocked.
        /// </summary>
        public static Bitmap LoadResourceBitmap(string fileName)
        {
            try
            {
                string directory = Path.GetDirectoryName(typeof(ThemeImageHelper).Assembly.Location) ?? string.Empty;
                string path = Path.Combine(directory, "Resources", fileName);
                if (!File.Exists(path))
                {
                    return null;
                }

                using (var image = Image.FromFile(path))
                {
                    return new Bitmap(image);
                }
            }
            catch (Exception ex)
            {
                PropertyToolsLog.Write(nameof(ThemeImageHelper), $"Loading resource image '{fileName}' failed.", ex);
                return null;
            }
        }

        /// <summary>
        /// A new bitmap of targetHeight pixels (width in proportion) in the tint colour; the caller
        /// disposes it.
        /// </summary>
        public static Bitmap CreateThemedBitmap(Bitmap source, int targetHeight, Color tint, bool forceOpaque = false)
        {
            if (source == null)
            {
                return null;
            }

            int height = Math.Max(1, targetHeight);
            int width = Math.Max(1, (int)Math.Round(source.Width * (double)height / Math.Max(1, source.Height)));
            using (var scaled = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(scaled))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.DrawImage(source, new Rectangle(0, 0, width, height));
                }

                return CreateThemedBitmapAtNativeSize(scaled, tint, forceOpaque);
            }
        }

        /// <summary>
        /// A same-size copy in the tint colour; forceOpaque makes every visible pixel fully opaque.
        /// </summary>
        public static Bitmap CreateThemedBitmapAtNativeSize(Bitmap source, Color tint, bool forceOpaque)
        {
            if (source == null)
            {
                return null;
            }

            var result = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);
            for (int y = 0; y < source.Height; y++)
            {
                for (int x = 0; x < source.Width; x++)
                {
                    int alpha = source.GetPixel(x, y).A * tint.A / 255;
                    if (forceOpaque && alpha > 0)
                    {
                        alpha = 255;
                    }

                    result.SetPixel(x, y, Color.FromArgb(alpha, tint.R, tint.G, tint.B));
                }
            }

            return result;
        }
    }
}
