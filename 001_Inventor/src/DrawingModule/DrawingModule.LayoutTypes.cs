/*
 * Declares the private value types that the drawing module's placement code passes around. They
 * are a profile's front and side views as one unit, part and assembly entries paired with a display
 * label, rectangular layout bounds and view sizes, and candidates for views that can be created on
 * request. All are immutable structs, so copies carry fixed values and the record structs compare
 * by value.
 */
using System;
using System.IO;
using System.Linq;
using Inventor;
using DrawingModule.UI;

namespace DrawingModule
{
    public sealed partial class DrawingModule : PropertyTools.Modules.IPropertyToolsModule, IDisposable
    {
        /// <summary>
        /// Rectangle given by its four edges, with the y axis growing upward, so Top lies above
        /// Bottom.
        /// </summary>
        private readonly struct LayoutBounds
        {
            public LayoutBounds(double left, double top, double right, double bottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
            }

            internal double Left { get; }
            internal double Top { get; }
            internal double Right { get; }
            internal double Bottom { get; }

            /// <summary>
            /// Reversed edges clamp to zero instead of going negative: Left 10 and Right 4 give a
            /// Width of 0, not -6.
            /// </summary>
            internal double Width => Math.Max(0, Right - Left);
            internal double Height => Math.Max(0, Top - Bottom);
        }

        /// <summary>
        /// Unlike LayoutBounds, these sizes are stored as given, with no clamping.
        /// </summary>
        private readonly struct ViewMetrics
        {
            public ViewMetrics(double width, double height)
            {
                Width = width;
                Height = height;
            }

            internal double Width { get; }
            internal double Height { get; }
        }

        /// <summary>
        /// Keeps a profile's front and side views together with its label and height so both views
        /// can be handled as one unit.
        /// </summary>
        private readonly struct ProfileViewInfo
        {
            public ProfileViewInfo(DrawingView frontView, DrawingView sideView, string label, double height)
            {
                FrontView = frontView;
                SideView = sideView;
                Label = label;
                Height = height;
            }

            internal DrawingView FrontView { get; }
            internal DrawingView SideView { get; }
            internal string Label { get; }
            internal double Height { get; }
        }

        /// <summary>
        /// Each of these info records pairs a model document with the label shown for it.
        /// </summary>
        private readonly record struct ProfilePartInfo(PartDocument PartDocument, string Label, double Height);

        private readonly record struct SheetMetalPartInfo(PartDocument PartDocument, string Label);

        private readonly record struct OtherPartInfo(PartDocument PartDocument, string Label);

        private readonly record struct OtherAssemblyInfo(AssemblyDocument AssemblyDocument, string Label);

        /// <summary>
        /// CreateAction defers the work, so nothing is created until the delegate is invoked.
        /// </summary>
        private readonly record struct DrawingMissingViewCandidate
        (
            string GroupBaseName,
            string GroupDisplayName,
            string TypeLabel,
            string PositionLabel,
            string PartNumber,
            string DocumentPath,
            System.Action CreateAction
        );

        private readonly record struct ProfileViewPairMetrics
        (
            double FrontWidth,
            double FrontHeight,
            double SideWidth,
            double SideHeight)
        {
            /// <summary>
            /// Footprint of the two views set side by side in one row: a front of 120 by 40 and a
            /// side of 30 by 50 give CombinedWidth 150 and MaxHeight 50.
            /// </summary>
            internal double CombinedWidth => FrontWidth + SideWidth;

            internal double MaxHeight => Math.Max(FrontHeight, SideHeight);
        }
    }
}
