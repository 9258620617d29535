// Stand-in for the CAD host (not rebuilt): drawing views. Geometry is plain: a view shows its
// model's range box projected along its orientation (front: X by Y, side: Z by Y, top: X by Z, a
// flat pattern: X by Z, an iso view: the box's isometric outline), and its curves are the edges of
// that projection's rectangle at the view's scale, centred on the view's position (an iso view's:
// the box's edges on the faces turned to the viewer). A view is kept in the file by a key that is
// unique in the sheet (InternalName); its parent and its dimensions refer to it by that. A projected
// view follows its parent's scale; its orientation comes from where it is placed: beside the
// parent a side view, above or below a top view, diagonally an iso view. A horizontal break takes
// the span between its points out of the view's length.
using System.Collections;
using Inventor;

namespace Host
{
    public partial class DrawingViews : HostCollection<DrawingView>, Inventor.DrawingViews
    {
        private int m_counter;

        internal DrawingViews(Sheet sheet)
        {
            Sheet = sheet;
        }

        public Sheet Sheet { get; }

        protected override string NameOf(DrawingView item) => item.Name;

        public Inventor.DrawingView this[int Index] => ItemAt(Index);

        /// <summary>A view's key, unique in the sheet (kept in the file; views are found by it, not by their names).</summary>
        internal string NextName()
        {
            string name;
            do name = "VIEW" + ++m_counter; while (m_items.Any(v => v.InternalName == name));
            return name;
        }

        /// <summary>
        /// ModelViewName and ArbitraryCamera are ignored here, and of AdditionalOptions only
        /// "SheetMetalFoldedModel" is read, unlike Inventor, which uses ArbitraryCamera to aim a
        /// view whose orientation is kArbitraryViewOrientation; in this stub any orientation other
        /// than the four side and top constants and the two iso ones projects as X by Y, like a
        /// front view.
        /// </summary>
        public Inventor.DrawingView AddBaseView(Inventor._Document Model, Inventor.Point2d Position, double Scale, ViewOrientationTypeEnum ViewOrientation,
            DrawingViewStyleEnum ViewStyle, string ModelViewName = "", object ArbitraryCamera = null, object AdditionalOptions = null)
        {
            Document model = Model as Document ?? throw HostErrors.InvalidArgument("No model.");
            if (!(model is PartDocument) && !(model is AssemblyDocument) && !(model is PresentationDocument))
            {
                throw HostErrors.InvalidArgument("A view shows a part, an assembly or a presentation.");
            }

            if (Scale <= 0)
            {
                throw HostErrors.InvalidArgument("The scale must be positive.");
            }

            bool flat = AdditionalOptions is NameValueMap options && options.get_Value("SheetMetalFoldedModel") is bool folded && !folded;
            if (flat && !(model is PartDocument part && part.IsSheetMetal && part.HasFlatPattern))
            {
                throw HostErrors.Fail("The model has no flat pattern.");
            }

            DrawingView view = new DrawingView(this, null, model, (int)ViewOrientation, ViewStyle, Position.X, Position.Y)
            {
                OwnScale = Scale,
                IsFlatPatternView = flat,
            };
            m_items.Add(view);
            return view;
        }

        public Inventor.DrawingView AddProjectedView(Inventor.DrawingView ParentView, Inventor.Point2d Position, DrawingViewStyleEnum ViewStyle, object Scale = null)
        {
            DrawingView parent = ParentView as DrawingView ?? throw HostErrors.InvalidArgument("No parent view.");
            double dx = Position.X - parent.Center.X;
            double dy = Position.Y - parent.Center.Y;
            int orientation;
            if (Math.Abs(dx) > parent.Width / 2 && Math.Abs(dy) > parent.Height / 2)
            {
                orientation = (int)ViewOrientationTypeEnum.kIsoTopRightViewOrientation;
            }
            else if (Math.Abs(dx) >= Math.Abs(dy))
            {
                orientation = dx > 0 ? DrawingView.RightOrientation : DrawingView.LeftOrientation;
            }
            else
            {
                orientation = dy > 0 ? DrawingView.TopOrientation : DrawingView.BottomOrientation;
            }

            DrawingView view = new DrawingView(this, parent, parent.Model, orientation,
                ViewStyle == DrawingViewStyleEnum.kFromBaseDrawingViewStyle ? parent.Style : ViewStyle, Position.X, Position.Y);
            if (Scale is double scale)
            {
                view.OwnScale = scale;
            }

            m_items.Add(view);
            return view;
        }

        internal void Load(HostFileSection section)
        {
            Document model = Sheet.HostDocument.OpenModel(section.Text("model"));
            DrawingView parent = section["parent"] != null ? m_items.FirstOrDefault(v => v.InternalName == section["parent"]) : null;
            double[] center = section.Numbers("center", 2);
            Enum.TryParse(section.Text("style"), out DrawingViewStyleEnum style);
            DrawingView view = new DrawingView(this, parent, model, (int)section.Number("orientation", (int)ViewOrientationTypeEnum.kFrontViewOrientation), style, center[0], center[1])
            {
                Name = section.Name,
                InternalName = section.Text("key", section.Name),
                IsFlatPatternView = section.Flag("flatpattern"),
                ShowLabel = section.Flag("showlabel", true),
                ShowScale = section.Flag("showscale", true),
                ScaleString = section.Text("scaletext"),
            };
            view.HostLabel.FormattedText = section.Text("label", view.HostLabel.FormattedText);
            if (parent == null || section["scale"] != null)
            {
                view.OwnScale = section.Number("scale", 1);
            }

            foreach (string breakText in section.Text("breaks").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                view.HostBreakOperations.Items.Add(new BreakOperation(breakText));
            }

            m_items.Add(view);
        }

        internal void Store(HostFile file, string folder)
        {
            foreach (DrawingView view in m_items)
            {
                HostFileSection section = file.Add("view", view.Name).Set("key", view.InternalName)
                    .Set("model", RelativeModelPath(folder, view.Model.FullFileName)).Set("orientation", view.Orientation)
                    .Set("style", view.Style.ToString()).Set("center", new[] { view.Center.X, view.Center.Y })
                    .Set("width", view.Width).Set("height", view.Height)
                    .Set("label", view.HostLabel.FormattedText).Set("showlabel", view.ShowLabel).Set("showscale", view.ShowScale)
                    .Set("scaletext", view.ScaleString).Set("flatpattern", view.IsFlatPatternView);
                if (view.HostParentView != null)
                {
                    section.Set("parent", view.HostParentView.InternalName);
                }

                if (view.OwnScale.HasValue)
                {
                    section.Set("scale", view.OwnScale.Value);
                }

                if (view.HostBreakOperations.Count > 0)
                {
                    section.Set("breaks", string.Join(";", view.HostBreakOperations.Items.Select(b => b.Text)));
                }
            }
        }

        private static string RelativeModelPath(string folder, string path)
        {
            if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(path))
            {
                return path ?? "";
            }

            string prefix = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return path.StartsWith(prefix, StringComparison.Ordinal) ? path.Substring(prefix.Length) : path;
        }
    }

    public partial class DrawingDocument
    {
        /// <summary>A view's model, opened invisibly (or the open one).</summary>
        internal Document OpenModel(string storedPath) => OpenReferenced(ResolvePath(storedPath));
    }

    public partial class DrawingView : Inventor.DrawingView
    {
        internal const int TopOrientation = 10754;
        internal const int RightOrientation = 10755;
        internal const int BottomOrientation = 10757;
        internal const int LeftOrientation = 10758;

        private readonly DrawingViews m_views;
        private string m_name;

        internal DrawingView(DrawingViews views, DrawingView parent, Document model, int orientation, DrawingViewStyleEnum style, double x, double y)
        {
            m_views = views;
            HostParentView = parent;
            Model = model;
            Orientation = orientation;
            Style = style;
            Center = new Point2d(x, y);
            InternalName = m_name = views.NextName();
            HostLabel = new DrawingViewLabel();
            HostBreakOperations = new BreakOperations(this);
        }

        public Document Model { get; internal set; }

        public int Orientation { get; }

        public DrawingViewStyleEnum Style { get; set; }

        public DrawingView HostParentView { get; }

        public Inventor.DrawingView ParentView => HostParentView;

        /// <summary>The scale set on this view; a projected view without one follows its parent.</summary>
        public double? OwnScale { get; set; }

        public bool IsFlatPatternView { get; internal set; }

        public string InternalName { get; internal set; }

        public string Name
        {
            get => m_name;
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw HostErrors.InvalidArgument("A view needs a name.");
                }

                m_name = value;
            }
        }

        public double Scale
        {
            get => OwnScale ?? HostParentView?.Scale ?? 1;
            set
            {
                if (value <= 0)
                {
                    throw HostErrors.InvalidArgument("The scale must be positive.");
                }

                OwnScale = value;
            }
        }

        public string ScaleString { get; set; } = "";

        public Inventor.Point2d Center { get; set; }

        public Inventor.Point2d Position
        {
            get => Center;
            set => Center = value;
        }

        public double Width => (Extent().MaxU - Extent().MinU) * Scale;

        public double Height => (Extent().MaxV - Extent().MinV) * Scale;

        public double Left => Center.X - Width / 2;

        public double Top => Center.Y + Height / 2;

        public bool ShowLabel { get; set; } = true;

        public bool ShowScale { get; set; } = true;

        public bool InheritBreak { get; set; }

        /// <summary>
        /// Always true in this stub, unlike Inventor, where it can be false while a view's update
        /// is still pending.
        /// </summary>
        public bool IsUpdateComplete => true;

        public Inventor.Sheet Parent => m_views.Sheet;

        public DrawingViewLabel HostLabel { get; }

        public Inventor.DrawingViewLabel Label => HostLabel;

        public Inventor.Camera Camera => new Camera((ViewOrientationTypeEnum)Orientation);

        public BreakOperations HostBreakOperations { get; }

        public Inventor.BreakOperations BreakOperations => HostBreakOperations;

        public Inventor.DocumentDescriptor ReferencedDocumentDescriptor => new DocumentDescriptor(Model);

        public Inventor.FileDescriptor ReferencedFile => new FileDescriptor(this);

        public DrawingViewTypeEnum ViewType => HostParentView == null ? DrawingViewTypeEnum.kStandardDrawingViewType : DrawingViewTypeEnum.kProjectedDrawingViewType;

        public void Delete()
        {
            foreach (DrawingView child in m_views.Items.Where(v => v.HostParentView == this).ToList())
            {
                child.Delete();
            }

            m_views.Items.Remove(this);
            m_views.Sheet.HostDimensions.HostGeneralDimensions.Items.RemoveAll(d => d.View == this);
        }

        /// <summary>A model point (cm) projected onto the view's plane, before scale and placement.</summary>
        private (double U, double V) Project(double x, double y, double z)
        {
            if (IsFlatPatternView)
            {
                return (x, z);
            }

            // Isometric: the three axes equally foreshortened (by the square root of 2/3).
            double r2 = Math.Sqrt(0.5), r6 = Math.Sqrt(1.0 / 6), r23 = Math.Sqrt(2.0 / 3);
            switch (Orientation)
            {
                case RightOrientation: return (-z, y);
                case LeftOrientation: return (z, y);
                case TopOrientation: return (x, -z);
                case BottomOrientation: return (x, z);
                case (int)ViewOrientationTypeEnum.kIsoTopLeftViewOrientation: return ((x + z) * r2, y * r23 + (z - x) * r6);
                case (int)ViewOrientationTypeEnum.kIsoTopRightViewOrientation: return ((x - z) * r2, y * r23 + (x + z) * r6);
                default: return (x, y);
            }
        }

        private Box ModelBox() => Model switch
        {
            PartDocument part => part.HostDefinition.HostRangeBox,
            AssemblyDocument assembly => assembly.HostDefinition.HostRangeBox,
            _ => new Box(new Point(0, 0, 0), new Point(1, 1, 1)),
        };

        private IEnumerable<Point> Corners()
        {
            Box box = ModelBox();
            Inventor.Point a = box.MinPoint, b = box.MaxPoint;
            foreach (double x in new[] { a.X, b.X })
            foreach (double y in new[] { a.Y, b.Y })
            foreach (double z in new[] { a.Z, b.Z })
                yield return new Point(x, y, z);
        }

        private (double MinU, double MaxU, double MinV, double MaxV) Extent(bool broken = true)
        {
            var projected = Corners().Select(p => Project(p.X, p.Y, p.Z)).ToList();
            double minU = projected.Min(p => p.U), maxU = projected.Max(p => p.U);
            // A broken view is shorter by what its breaks take out, keeping at least a tenth.
            double removed = broken ? Math.Min(HostBreakOperations.Items.Sum(b => b.RemovedLength), (maxU - minU) * 0.9) : 0;
            return (minU, maxU - removed, projected.Min(p => p.V), projected.Max(p => p.V));
        }

        /// <summary>A model point on the sheet; along a broken view's length the model is evenly shortened.</summary>
        public Inventor.Point2d ModelToSheetSpace(Inventor.Point ModelCoordinates)
        {
            var (u, v) = Project(ModelCoordinates.X, ModelCoordinates.Y, ModelCoordinates.Z);
            return SheetPoint(u, v);
        }

        /// <summary>How much the view's breaks shorten its length (1 for an unbroken view).</summary>
        internal double LengthFactor
        {
            get
            {
                var full = Extent(false);
                return full.MaxU > full.MinU ? (Extent().MaxU - Extent().MinU) / (full.MaxU - full.MinU) : 1;
            }
        }

        private Point2d SheetPoint(double u, double v)
        {
            var full = Extent(false);
            var extent = Extent();
            return new Point2d(Center.X + ((u - full.MinU) * LengthFactor - (extent.MaxU - extent.MinU) / 2) * Scale, Center.Y + (v - (extent.MinV + extent.MaxV) / 2) * Scale);
        }

        /// <summary>The outline's four edges (bottom, right, top, left), each with the model edge it shows; an iso view's
        /// curves are the range box's edges on the faces turned to the viewer.</summary>
        public Inventor.DrawingCurvesEnumerator get_DrawingCurves(object ModelObject = null)
        {
            // ModelObject is ignored, so every curve of the view is returned, unlike Inventor,
            // which gives only the curves that show the model object passed.
            if (!IsFlatPatternView && (Orientation == (int)ViewOrientationTypeEnum.kIsoTopLeftViewOrientation || Orientation == (int)ViewOrientationTypeEnum.kIsoTopRightViewOrientation))
            {
                return new DrawingCurvesEnumerator(IsoCurves());
            }

            var extent = Extent(false);
            List<Point> corners = Corners().ToList();
            Point ModelPointAt(double u, double v) =>
                corners.OrderBy(p => { var q = Project(p.X, p.Y, p.Z); return Math.Abs(q.U - u) + Math.Abs(q.V - v); }).First();

            var outline = new[]
            {
                (extent.MinU, extent.MinV), (extent.MaxU, extent.MinV), (extent.MaxU, extent.MaxV), (extent.MinU, extent.MaxV),
            };
            List<DrawingCurve> curves = new List<DrawingCurve>();
            for (int i = 0; i < 4; i++)
            {
                var from = outline[i];
                var to = outline[(i + 1) % 4];
                Edge edge = new Edge(ModelPointAt(from.Item1, from.Item2), ModelPointAt(to.Item1, to.Item2));
                curves.Add(new DrawingCurve(this, SheetPoint(from.Item1, from.Item2), SheetPoint(to.Item1, to.Item2), edge));
            }

            return new DrawingCurvesEnumerator(curves);
        }

        private List<DrawingCurve> IsoCurves()
        {
            // The direction to the viewer: the projected X, Y and Z axes' across crossed with up.
            var axes = new[] { Project(1, 0, 0), Project(0, 1, 0), Project(0, 0, 1) };
            double[] toViewer = Enumerable.Range(0, 3).Select(k => axes[(k + 1) % 3].U * axes[(k + 2) % 3].V - axes[(k + 2) % 3].U * axes[(k + 1) % 3].V).ToArray();
            List<Point> corners = Corners().ToList();
            List<DrawingCurve> curves = new List<DrawingCurve>();
            for (int i = 0; i < 8; i++)
            {
                for (int axis = 0; axis < 3; axis++)
                {
                    // Corner i (bits x, y, z from high to low) to the corner one step along the axis, shown when
                    // one of its two faces (at the min or max of the other axes) faces the viewer.
                    int j = i | (4 >> axis);
                    if (j != i && Enumerable.Range(0, 3).Any(k => k != axis && ((i & (4 >> k)) != 0 ? 1 : -1) * toViewer[k] > 1e-9))
                    {
                        var (u1, v1) = Project(corners[i].X, corners[i].Y, corners[i].Z);
                        var (u2, v2) = Project(corners[j].X, corners[j].Y, corners[j].Z);
                        curves.Add(new DrawingCurve(this, SheetPoint(u1, v1), SheetPoint(u2, v2), new Edge(corners[i], corners[j])));
                    }
                }
            }

            return curves;
        }

        public override string ToString() => Name;
    }

    public partial class DrawingViewLabel : Inventor.DrawingViewLabel
    {
        public string FormattedText { get; set; } = "<DrawingViewName/>";
    }

    public partial class Camera : Inventor.Camera
    {
        internal Camera(ViewOrientationTypeEnum orientation) => ViewOrientationType = orientation;

        public ViewOrientationTypeEnum ViewOrientationType { get; }
    }

    public partial class BreakOperations : HostCollection<BreakOperation>, Inventor.BreakOperations
    {
        private readonly DrawingView m_view;

        internal BreakOperations(DrawingView view) => m_view = view;

        /// <summary>
        /// Gap, SymbolCount and ConsumeEdges are ignored and Style is only recorded in the text,
        /// unlike Inventor, which applies the gap and symbol count to the break it draws.
        /// </summary>
        public Inventor.BreakOperation Add(BreakOrientationEnum Orientation, Inventor.Point2d StartPoint, Inventor.Point2d EndPoint, BreakStyleEnum Style = BreakStyleEnum.kRectangularBreakStyle,
            int DisplayLevel = 5, object Gap = null, object SymbolCount = null, object ConsumeEdges = null)
        {
            if (StartPoint == null || EndPoint == null || Math.Abs(StartPoint.X - EndPoint.X) < 1e-9)
            {
                throw HostErrors.InvalidArgument("A break needs two different points.");
            }

            // The span between the two points is taken out of the view, in model length.
            double removed = Math.Abs(EndPoint.X - StartPoint.X) / m_view.Scale;
            BreakOperation operation = new BreakOperation(FormattableString.Invariant($"{Orientation},{Style},{StartPoint.X},{EndPoint.X},{DisplayLevel},{removed}"));
            m_items.Add(operation);
            return operation;
        }
    }

    public partial class BreakOperation : Inventor.BreakOperation
    {
        internal BreakOperation(string text) => Text = text;

        /// <summary>Orientation, style, start and end X, display level and the model length taken out, as stored.</summary>
        public string Text { get; }

        public double RemovedLength => double.TryParse(Text.Split(',').Last(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double value) ? value : 0;
    }

    public partial class DocumentDescriptor : Inventor.DocumentDescriptor
    {
        private readonly Document m_document;

        internal DocumentDescriptor(Document document) => m_document = document;

        public string FullDocumentName => m_document.FullFileName;

        public object ReferencedDocument => m_document.IsMissing ? null : m_document;

        public bool ReferenceMissing => m_document.IsMissing;

        /// <summary>
        /// Always false in this stub, unlike Inventor, which reports whether the referenced
        /// document is suppressed.
        /// </summary>
        public bool ReferenceSuppressed => false;
    }

    /// <summary>The file a view shows; replacing it makes the view show another model file.</summary>
    public partial class FileDescriptor : Inventor.FileDescriptor
    {
        private readonly DrawingView m_view;

        internal FileDescriptor(DrawingView view) => m_view = view;

        public string FullFileName => m_view.Model.FullFileName;

        public void ReplaceReference(string FullFileName)
        {
            if (string.IsNullOrWhiteSpace(FullFileName) || !File.Exists(FullFileName))
            {
                throw HostErrors.InvalidArgument("File not found: " + FullFileName);
            }

            m_view.Model = ((DrawingDocument)m_view.Parent.Parent).OpenModel(Path.GetFullPath(FullFileName));
        }
    }

    public partial class DrawingCurvesEnumerator : Inventor.DrawingCurvesEnumerator
    {
        // The host API's vtable gaps, which Mono wants implemented.
        public virtual void _VtblGap1_4() { }

        private readonly List<DrawingCurve> m_curves;

        internal DrawingCurvesEnumerator(List<DrawingCurve> curves) => m_curves = curves;

        public IEnumerator GetEnumerator() => m_curves.GetEnumerator();
    }

    /// <summary>A straight curve of a view: one segment from start to end, in sheet coordinates.</summary>
    public partial class DrawingCurve : Inventor.DrawingCurve
    {
        internal DrawingCurve(DrawingView view, Point2d start, Point2d end, Edge edge)
        {
            HostParent = view;
            Start = start;
            End = end;
            ModelGeometry = edge;
            Evaluator2D = new LineEvaluator(start, end);
            Segments = new DrawingCurveSegments(new[] { new DrawingCurveSegment(this) });
        }

        public DrawingView HostParent { get; }

        public Point2d Start { get; }

        public Point2d End { get; }

        public Inventor.DrawingView Parent => HostParent;

        public object ModelGeometry { get; }

        public Inventor.Curve2dEvaluator Evaluator2D { get; }

        public Inventor.DrawingCurveSegments Segments { get; }

        /// <summary>
        /// Always a line segment in this stub, unlike Inventor, which reports the projected curve's
        /// own type, such as an arc, circle or spline.
        /// </summary>
        public Curve2dTypeEnum ProjectedCurveType => Curve2dTypeEnum.kLineSegmentCurve2d;

        /// <summary>
        /// Always kUnknownEdge in this stub, unlike Inventor, which reports what kind of edge the
        /// curve shows.
        /// </summary>
        public DrawingEdgeTypeEnum EdgeType => DrawingEdgeTypeEnum.kUnknownEdge;
    }

    public partial class DrawingCurveSegments : Inventor.DrawingCurveSegments
    {
        // The host API's vtable gaps, which Mono wants implemented.
        public virtual void _VtblGap1_4() { }

        private readonly List<DrawingCurveSegment> m_segments;

        internal DrawingCurveSegments(IEnumerable<DrawingCurveSegment> segments) => m_segments = segments.ToList();

        public IEnumerator GetEnumerator() => m_segments.GetEnumerator();
    }

    public partial class DrawingCurveSegment : Inventor.DrawingCurveSegment
    {
        // The host API's vtable gaps, which Mono wants implemented.
        public virtual void _VtblGap1_2() { }
        public virtual void _VtblGap2_5() { }

        private readonly DrawingCurve m_curve;

        internal DrawingCurveSegment(DrawingCurve curve)
        {
            m_curve = curve;
            Geometry = new LineSegment2d(curve.Start, curve.End, (LineEvaluator)curve.Evaluator2D);
        }

        public Inventor.DrawingCurve Parent => m_curve;

        public Inventor.Point2d StartPoint => m_curve.Start;

        public Inventor.Point2d EndPoint => m_curve.End;

        public object Geometry { get; }

        /// <summary>
        /// Always a line segment in this stub, unlike Inventor, which gives the segment geometry's
        /// own type.
        /// </summary>
        public Curve2dTypeEnum GeometryType => Curve2dTypeEnum.kLineSegmentCurve2d;
    }

    /// <summary>A segment's 2D geometry, read late-bound by the module.</summary>
    public partial class LineSegment2d
    {
        internal LineSegment2d(Point2d start, Point2d end, LineEvaluator evaluator)
        {
            StartPoint = start;
            EndPoint = end;
            Evaluator = evaluator;
        }

        public Inventor.Point2d StartPoint { get; }

        public Inventor.Point2d EndPoint { get; }

        public Inventor.Curve2dEvaluator Evaluator { get; }
    }

    /// <summary>A straight line from start (parameter 0) to end (parameter 1).</summary>
    public partial class LineEvaluator : Inventor.Curve2dEvaluator
    {
        private readonly Point2d m_start;
        private readonly Point2d m_end;

        internal LineEvaluator(Point2d start, Point2d end)
        {
            m_start = start;
            m_end = end;
        }

        private double Length => Math.Sqrt(Math.Pow(m_end.X - m_start.X, 2) + Math.Pow(m_end.Y - m_start.Y, 2));

        public void GetParamExtents(out double MinParam, out double MaxParam)
        {
            MinParam = 0;
            MaxParam = 1;
        }

        public void GetPointAtParam(ref double[] Params, ref double[] Points)
        {
            Points = new double[Params.Length * 2];
            for (int i = 0; i < Params.Length; i++)
            {
                Points[2 * i] = m_start.X + (m_end.X - m_start.X) * Params[i];
                Points[2 * i + 1] = m_start.Y + (m_end.Y - m_start.Y) * Params[i];
            }
        }

        /// <summary>
        /// GuessParams and MaxDeviations are ignored and SolTypes is left as passed in, unlike
        /// Inventor, which fills SolTypes with each solution's nature; a point off the line gets
        /// its perpendicular foot's parameter, which can fall outside 0 to 1.
        /// </summary>
        public void GetParamAtPoint(ref double[] Points, ref double[] GuessParams, ref double[] MaxDeviations, ref double[] Params, ref SolutionNatureEnum[] SolTypes)
        {
            int count = Points.Length / 2;
            Params = new double[count];
            double lengthSquared = Math.Max(Length * Length, 1e-18);
            for (int i = 0; i < count; i++)
            {
                Params[i] = ((Points[2 * i] - m_start.X) * (m_end.X - m_start.X) + (Points[2 * i + 1] - m_start.Y) * (m_end.Y - m_start.Y)) / lengthSquared;
            }
        }

        public void GetParamAtLength(double FromParam, double Length, out double Param) => Param = FromParam + Length / Math.Max(this.Length, 1e-18);

        public void GetLengthAtParam(double FromParam, double ToParam, out double Length) => Length = Math.Abs(ToParam - FromParam) * this.Length;
    }

    /// <summary>A model edge between two corners of the range box.</summary>
    public partial class Edge : Inventor.Edge
    {
        internal Edge(Point start, Point stop)
        {
            StartVertex = new Vertex(start);
            StopVertex = new Vertex(stop);
        }

        public Inventor.Vertex StartVertex { get; }

        public Inventor.Vertex StopVertex { get; }
    }

    public partial class Vertex : Inventor.Vertex
    {
        internal Vertex(Point point) => Point = point;

        public Inventor.Point Point { get; }
    }
}
