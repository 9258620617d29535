// Declares the host's API (namespace Inventor), which the project does not own: sheets, drawing
// views, curves, dimensions, borders, title blocks, bills of materials and the model types a
// drawing refers to, with only the members the project calls.
using System.Runtime.InteropServices;

namespace Inventor
{
    public partial interface Sheet
    {
        double Width { get; set; }
        double Height { get; set; }
        DrawingSheetSizeEnum Size { get; set; }
        PageOrientationTypeEnum Orientation { get; set; }
        string Name { get; set; }
        DrawingDocument Parent { get; }
        DrawingViews DrawingViews { get; }
        DrawingDimensions DrawingDimensions { get; }
        PartsLists PartsLists { get; }
        Border Border { get; }
        TitleBlock TitleBlock { get; }
        Border AddBorder(object BorderDefinition, [Optional] object PromptStrings);
        TitleBlock AddTitleBlock(object TitleBlockDefinition, [Optional] object TitleBlockLocation, [Optional] object PromptStrings);
        GeometryIntent CreateGeometryIntent(object Geometry, [Optional] object Intent);
        Sheet CopyTo(object TargetDocument);
        void Activate();
        void Delete([Optional] object RetainDependentViews);
        void Update();
    }

    public partial interface DrawingViews : System.Collections.IEnumerable
    {
        int Count { get; }
        DrawingView this[int Index] { get; }
        DrawingView AddBaseView(_Document Model, Point2d Position, double Scale, ViewOrientationTypeEnum ViewOrientation, DrawingViewStyleEnum ViewStyle, [Optional, DefaultParameterValue("")] string ModelViewName, [Optional] object ArbitraryCamera, [Optional] object AdditionalOptions);
        DrawingView AddProjectedView(DrawingView ParentView, Point2d Position, DrawingViewStyleEnum ViewStyle, [Optional] object Scale);
    }

    public partial interface DrawingView
    {
        string Name { get; set; }
        double Scale { get; set; }
        string ScaleString { get; set; }
        Point2d Center { get; set; }
        Point2d Position { get; set; }
        double Width { get; }
        double Height { get; }
        double Left { get; }
        double Top { get; }
        bool ShowLabel { get; set; }
        bool ShowScale { get; set; }
        bool InheritBreak { get; set; }
        bool IsUpdateComplete { get; }
        Sheet Parent { get; }
        DrawingView ParentView { get; }
        DrawingViewLabel Label { get; }
        Camera Camera { get; }
        BreakOperations BreakOperations { get; }
        DocumentDescriptor ReferencedDocumentDescriptor { get; }
        FileDescriptor ReferencedFile { get; }
        DrawingViewTypeEnum ViewType { get; }
        DrawingCurvesEnumerator get_DrawingCurves([Optional] object ModelObject);
        Point2d ModelToSheetSpace(Point ModelCoordinates);
        void Delete();
    }

    public partial interface DrawingViewLabel
    {
        string FormattedText { get; set; }
    }

    public partial interface Camera
    {
        ViewOrientationTypeEnum ViewOrientationType { get; }
    }

    public partial interface BreakOperations
    {
        int Count { get; }
        BreakOperation Add(BreakOrientationEnum Orientation, Point2d StartPoint, Point2d EndPoint, [Optional, DefaultParameterValue(BreakStyleEnum.kStructuralBreakStyle)] BreakStyleEnum Style, [Optional, DefaultParameterValue(5)] int DisplayLevel, [Optional] object Gap, [Optional] object SymbolCount, [Optional] object ConsumeEdges);
    }

    public partial interface BreakOperation
    {
    }

    public partial interface FileDescriptor
    {
        string FullFileName { get; }
    }

    public partial interface GeneralDimensions
    {
        int Count { get; }
        GeneralDimension this[object Index] { get; }
        LinearGeneralDimension AddLinear(Point2d TextOrigin, GeometryIntent IntentOne, [Optional] object IntentTwo, [Optional, DefaultParameterValue(DimensionTypeEnum.kAlignedDimensionType)] DimensionTypeEnum DimensionType, [Optional] object ArrowheadsInside, [Optional] object DimensionStyle, [Optional] object Layer);
        GeneralDimensionsEnumerator Retrieve(DrawingView ViewOrSketch, [Optional] object DimensionsToRetrieve);
        ObjectCollection GetRetrievableDimensions(DrawingView ViewOrSketch, [Optional] object Options);
    }

    public partial interface GeneralDimension
    {
    }

    public partial interface Box
    {
        Point MinPoint { get; }
        Point MaxPoint { get; }
    }

    public partial interface Box2d
    {
        Point2d MinPoint { get; }
        Point2d MaxPoint { get; }
    }

    public partial interface Edge
    {
        Vertex StartVertex { get; }
        Vertex StopVertex { get; }
    }

    public partial interface EdgeProxy : Edge
    {
    }

    public partial interface Vertex
    {
        Point Point { get; }
    }

    public partial interface UnitsOfMeasure
    {
        UnitsTypeEnum LengthUnits { get; }
    }

    public partial interface SelectSet : System.Collections.IEnumerable
    {
        int Count { get; }
        object this[int Index] { get; }
        void Clear();
    }

    public partial interface BrowserPanes
    {
        BrowserPane this[object Index] { get; }
    }

    public partial interface BrowserPane
    {
        BrowserNode GetBrowserNodeFromObject(object Object);
        void Reorder(BrowserNode TargetNode, bool Before, object Nodes);
    }

    public partial interface BrowserPaneObject : BrowserPane
    {
    }

    public partial interface BrowserNode
    {
    }

    public partial interface TitleBlockDefinitions : System.Collections.IEnumerable
    {
        TitleBlockDefinition this[object Index] { get; }
    }

    public partial interface BorderDefinitions : System.Collections.IEnumerable
    {
        BorderDefinition this[object Index] { get; }
    }

    public partial interface BorderDefinition
    {
        string Name { get; }
        BorderDefinition CopyTo(object TargetDocument, bool ReplaceExisting = false);
    }

    public partial interface Border
    {
        BorderDefinition Definition { get; }
        Box2d RangeBox { get; }
        void Delete();
    }

    public partial interface BOMRow
    {
        ComponentDefinitionsEnumerator ComponentDefinitions { get; }
        object ItemNumber { get; }
    }

    public partial interface ComponentDefinitionsEnumerator : System.Collections.IEnumerable
    {
        int Count { get; }
        ComponentDefinition this[int Index] { get; }
    }

    public partial interface BOM
    {
        bool RequiresUpdate { get; }
        bool StructuredViewFirstLevelOnly { get; set; }
        bool StructuredViewEnabled { get; set; }
        bool PartsOnlyViewEnabled { get; set; }
        BOMViews BOMViews { get; }
    }

    public partial interface BOMViews : System.Collections.IEnumerable
    {
        int Count { get; }
        BOMView this[object Index] { get; }
    }

    public partial interface BOMView
    {
        BOMViewTypeEnum ViewType { get; }
        BOMRowsEnumerator BOMRows { get; }
    }

    public partial interface BOMRowsEnumerator : System.Collections.IEnumerable
    {
        int Count { get; }
        BOMRow this[int Index] { get; }
    }

    public partial interface PresentationDocument : Document
    {
        PresentationExplodedView ActiveExplodedView { get; }
        PresentationExplodedViews PresentationExplodedViews { get; }
    }

    public partial interface PresentationExplodedViews : System.Collections.IEnumerable
    {
        int Count { get; }
        PresentationExplodedView this[object Index] { get; }
    }

    public partial interface PresentationExplodedView
    {
        string Name { get; }
    }

    /// <summary>
    /// The members count up from 0 in this stub; the host's enum gives its curve types other fixed
    /// numbers.
    /// </summary>
    public enum Curve2dTypeEnum
    {
        kLineCurve2d,
        kLineSegmentCurve2d,
        kCircleCurve2d,
        kCircularArcCurve2d,
        kEllipseFullCurve2d,
        kEllipticalArcCurve2d,
    }

    /// <summary>
    /// The members count up from 0 in this stub; the host numbers its view styles otherwise, so a
    /// number read from or sent to the host won't line up with these names.
    /// </summary>
    public enum DrawingViewStyleEnum
    {
        kFromBaseDrawingViewStyle,
        kHiddenLineDrawingViewStyle,
        kHiddenLineRemovedDrawingViewStyle,
        kShadedDrawingViewStyle,
    }

    /// <summary>Standard orthographic orientations are 10753-10758 and 10764; the code compares
    /// these numbers.</summary>
    public enum ViewOrientationTypeEnum
    {
        kDefaultViewOrientation = 10753,
        kFrontViewOrientation = 10764,
        kIsoTopLeftViewOrientation = 10759,
        kIsoTopRightViewOrientation = 10760,
    }

    /// <summary>
    /// The members count up from 0 in this stub, unlike the host's enum, which gives its point
    /// intents other fixed numbers.
    /// </summary>
    public enum PointIntentEnum
    {
        kStartPointIntent,
        kEndPointIntent,
        kCircularLeftPointIntent,
        kCircularRightPointIntent,
        kCircularTopPointIntent,
        kCircularBottomPointIntent,
    }

    /// <summary>
    /// The members count up from 0 in this stub; the host's dimension types carry other fixed
    /// numbers.
    /// </summary>
    public enum DimensionTypeEnum
    {
        kAlignedDimensionType,
        kHorizontalDimensionType,
        kVerticalDimensionType,
    }

    /// <summary>The code compares a sheet's size with 56065, the custom size.</summary>
    public enum DrawingSheetSizeEnum
    {
        kCustomDrawingSheetSize = 56065,
        kA0DrawingSheetSize,
        kA1DrawingSheetSize,
        kA2DrawingSheetSize,
        kA3DrawingSheetSize,
        kA4DrawingSheetSize,
        kADrawingSheetSize,
        kBDrawingSheetSize,
        kCDrawingSheetSize,
        kDDrawingSheetSize,
        kEDrawingSheetSize,
        kFDrawingSheetSize,
        k9x12InDrawingSheetSize,
        k12x18InDrawingSheetSize,
        k18x24InDrawingSheetSize,
        k24x36InDrawingSheetSize,
        k30x42InDrawingSheetSize,
        k36x48InDrawingSheetSize,
    }

    public enum BOMViewTypeEnum
    {
        kStructuredBOMViewType,
        kPartsOnlyBOMViewType,
    }

    public enum BreakOrientationEnum
    {
        kHorizontalBreakOrientation,
    }

    public enum BreakStyleEnum
    {
        kRectangularBreakStyle,
        kStructuralBreakStyle,
    }

    /// <summary>
    /// The single member is 0 in this stub, while the host's millimetre length unit has a different
    /// fixed number.
    /// </summary>
    public enum UnitsTypeEnum
    {
        kMillimeterLengthUnits,
    }

    public enum DrawingViewTypeEnum
    {
        kStandardDrawingViewType,
        kProjectedDrawingViewType,
    }
}
