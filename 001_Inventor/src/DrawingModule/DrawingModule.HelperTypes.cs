/*
 * Nested helper types for the partial DrawingModule class: a grid cell with clamped size and
 * centre, a reflection-based converter from a picture object to an Image, and records for prompted
 * text boxes, isometric edges, projected corners and template sheet labels.
 */
using PropertyTools.Modules;
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Inventor;
using DrawingModule.UI;
using Microsoft.Win32;
using Application = Inventor.Application;
using Point = Inventor.Point;

namespace DrawingModule
{
    public sealed partial class DrawingModule : IPropertyToolsModule, IDisposable
    {
        private readonly record struct ProfileGridCell(double Left, double Right, double Top, double Bottom)
        {
            /// <summary>
            /// Width and Height clamp to zero when edges are inverted, so Left 2, Right 6 gives
            /// Width 4 and CenterX 4, while Right 1 gives Width 0 and CenterX 2.
            /// </summary>
            internal double Width => Math.Max(0d, Right - Left);
            internal double Height => Math.Max(0d, Top - Bottom);
            internal double CenterX => Left + Width / 2d;
            internal double CenterY => Bottom + Height / 2d;
        }
        private sealed class AxHostImageConverter : AxHost
        {
            /// <summary>
            /// Looked up once by reflection; if the non-public method is absent the field stays
            /// null and Convert returns null.
            /// </summary>
            private static readonly MethodInfo s_getPicture = typeof(AxHost).GetMethod("GetPictureFromIPicture", BindingFlags.Static | BindingFlags.NonPublic);

            private AxHostImageConverter()
                : base(string.Empty)
            {
            }

            internal static Image? Convert(object pictureDisp)
            {
                // Exceptions from the call are swallowed, and a non-Image result also yields null,
                // so callers must check for null.
                try
                {
                    return s_getPicture?.Invoke(null, [pictureDisp]) as Image;
                }
                catch
                {
                    return null;
                }
            }
        }

        private readonly record struct PromptTextBoxInfo(Inventor.TextBox? TextBox, string? PromptName);
        private readonly record struct IsoEdge(DrawingCurve? Curve, double ax, double ay, double az, double bx, double by, double bz, Point2d? SheetMid, Point2d? SheetStart, Point2d? SheetEnd);
        private readonly record struct ProjectedCorners(Point2d?[]? Points);
        internal sealed record TemplateSheetInfo(string? SizeLabel, string? OrientationLabel);
    }
}
