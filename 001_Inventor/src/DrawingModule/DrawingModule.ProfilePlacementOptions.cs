/*
 * Holds the settings for one drawing run as an immutable value nested inside the module class.
 * ProfilePlacementOptions collects the view, shading, precision, scale, break-view, dimensioning
 * and sheet choices in one readonly record struct, so a caller builds it once and passes it on as
 * a unit. Because it is a record struct, two instances are equal when every property matches. A
 * `with` expression gives a changed copy and leaves the original as it was.
 */
using System;
using System.Xml.Serialization;
using DrawingModule;
using DrawingModule.UI;
using PropertyTools.Modules;
using PropertyTools.Utilities;
using Inventor;

namespace DrawingModule
{
    public sealed partial class DrawingModule : IPropertyToolsModule, IDisposable
    {
        private readonly partial record struct ProfilePlacementOptions : IEquatable<ProfilePlacementOptions>
        {
            /// <summary>
            /// Every value before SheetSizeLabel must be passed. The last six are optional, so a
            /// caller that gives only the required ones gets no sheet size or orientation label,
            /// visible view labels, position labels kept, a side view and no parts list.
            /// </summary>
            public ProfilePlacementOptions(
                bool UseShadedIsoView, bool UseHiddenLinesRemoved, bool UseShadedBaseView,
                bool OverridePrecision, int PrecisionDigits,
                DrawingScaleModeOption ScaleMode,
                int BreakSymbolCount, double BreakGapMm, int BreakDisplayLevel, bool BreakStructural,
                bool MakeScaleBigger, double BreakThresholdRatio,
                bool BreakViewEnabled, bool BreakIsoView,
                bool PlaceProfileIsoView, bool AutoDimension, bool ModelDimensions, bool ApplyIsoExtentDimensions,
                string? SheetSizeLabel = null,
                string? OrientationLabel = null,
                bool ViewLabelVisibility = true,
                bool SuppressPositionLabels = false,
                bool CreateSideView = true,
                bool PlacePartsList = false)
            {
                // Each parameter has the same name as its property, so the `this.` prefix is what
                // sends the value to the property instead of back to the parameter.
                this.UseShadedIsoView = UseShadedIsoView;
                this.UseHiddenLinesRemoved = UseHiddenLinesRemoved;
                this.UseShadedBaseView = UseShadedBaseView;
                this.OverridePrecision = OverridePrecision;
                this.PrecisionDigits = PrecisionDigits;
                this.ScaleMode = ScaleMode;
                this.BreakSymbolCount = BreakSymbolCount;
                this.BreakGapMm = BreakGapMm;
                this.BreakDisplayLevel = BreakDisplayLevel;
                this.BreakStructural = BreakStructural;
                this.MakeScaleBigger = MakeScaleBigger;
                this.BreakThresholdRatio = BreakThresholdRatio;
                this.BreakViewEnabled = BreakViewEnabled;
                this.BreakIsoView = BreakIsoView;
                this.PlaceProfileIsoView = PlaceProfileIsoView;
                this.AutoDimension = AutoDimension;
                this.ModelDimensions = ModelDimensions;
                this.ApplyIsoExtentDimensions = ApplyIsoExtentDimensions;
                this.SheetSizeLabel = SheetSizeLabel;
                this.OrientationLabel = OrientationLabel;
                this.ViewLabelVisibility = ViewLabelVisibility;
                this.SuppressPositionLabels = SuppressPositionLabels;
                this.CreateSideView = CreateSideView;
                this.PlacePartsList = PlacePartsList;
            }

            /// <summary>
            /// The init-only setters let object initializers and `with` expressions set values, but
            /// nothing can change them after construction. A `default` instance skips the
            /// constructor, so all its flags are false, numbers zero and labels null. This differs
            /// from the constructor defaults for ViewLabelVisibility and CreateSideView.
            /// </summary>
            public bool UseShadedIsoView { get; init; }
            public bool UseHiddenLinesRemoved { get; init; }
            public bool UseShadedBaseView { get; init; }
            public bool OverridePrecision { get; init; }
            public int PrecisionDigits { get; init; }
            public DrawingScaleModeOption ScaleMode { get; init; }
            public int BreakSymbolCount { get; init; }
            public double BreakGapMm { get; init; }
            public int BreakDisplayLevel { get; init; }
            public bool BreakStructural { get; init; }
            public bool MakeScaleBigger { get; init; }
            public double BreakThresholdRatio { get; init; }
            public bool BreakViewEnabled { get; init; }
            public bool BreakIsoView { get; init; }
            public bool PlaceProfileIsoView { get; init; }
            public bool AutoDimension { get; init; }
            public bool ModelDimensions { get; init; }
            public bool ApplyIsoExtentDimensions { get; init; }
            /// <summary>
            /// Both labels are nullable, and null is what the constructor stores when the caller
            /// gives no label.
            /// </summary>
            public string? SheetSizeLabel { get; init; }
            public string? OrientationLabel { get; init; }
            public bool ViewLabelVisibility { get; init; }
            public bool SuppressPositionLabels { get; init; }
            public bool CreateSideView { get; init; }
            public bool PlacePartsList { get; init; }
        }
    }
}
