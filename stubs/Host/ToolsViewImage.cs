/*
 * Stand-in for the host's view rendering (the renderer is not rebuilt): a view saved as a bitmap, and
 * a part's or assembly's thumbnail, is a plain picture of the model's range boxes seen from the
 * front (X to the right, Y up), drawn as filled, outlined rectangles scaled to fit, on a white or
 * transparent background.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace Host
{
    internal static class ToolsViewImage
    {
        /// <summary>Boxes as (min X, min Y, max X, max Y) in model units.</summary>
        internal static void SavePng(string path, int width, int height, bool transparent, IEnumerable<(double, double, double, double)> boxes)
        {
            using Bitmap bitmap = Draw(width, height, transparent, boxes);
            bitmap.Save(path, ImageFormat.Png);
        }

        internal static Bitmap Draw(int width, int height, bool transparent, IEnumerable<(double, double, double, double)> boxes)
        {
            var list = boxes.ToList();
            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(transparent ? Color.Transparent : Color.White);
                if (list.Count > 0)
                {
                    double minX = list.Min(b => b.Item1), minY = list.Min(b => b.Item2);
                    double maxX = list.Max(b => b.Item3), maxY = list.Max(b => b.Item4);
                    double scale = 0.9 * Math.Min(width / Math.Max(maxX - minX, 1e-9), height / Math.Max(maxY - minY, 1e-9));
                    double offsetX = (width - (maxX - minX) * scale) / 2, offsetY = (height - (maxY - minY) * scale) / 2;
                    using var pen = new Pen(Color.SteelBlue, Math.Max(1, width / 500f));
                    using var fill = new SolidBrush(Color.FromArgb(96, Color.SteelBlue));
                    foreach (var b in list)
                    {
                        var rectangle = new RectangleF(
                            (float)(offsetX + (b.Item1 - minX) * scale),
                            (float)(height - offsetY - (b.Item4 - minY) * scale),
                            (float)((b.Item3 - b.Item1) * scale),
                            (float)((b.Item4 - b.Item2) * scale));
                        g.FillRectangle(fill, rectangle);
                        g.DrawRectangle(pen, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
                    }
                }
            }

            return bitmap;
        }
    }
}
