// Stand-in for the CAD host (not rebuilt): what is annotated on a sheet. A geometry intent is a
// point of a view's curve (start, end, or the point given); a linear dimension measures between
// its two intents across or along the sheet (the sheet distance over the view's scale, a broken
// view's length put back) or aligned (the model distance between the points of the curves' model
// edges), in model units. A view's retrievable model dimensions are its model's extents across and
// along it, placed on its outline when retrieved. A parts list of a part view has the part's row;
// of an assembly view, the assembly's structured bill of materials: one row per component with
// ITEM, QTY, PART NUMBER and DESCRIPTION, its top right corner at the placement point.
using System.Collections;
using System.Globalization;
using Inventor;

namespace Host
{
    public partial class DrawingDimensions : Inventor.DrawingDimensions
    {
        // The host API's vtable gaps, which Mono wants implemented.
        public virtual void _VtblGap1_5() { }
        public virtual void _VtblGap2_3() { }

        internal DrawingDimensions(Sheet sheet) => HostGeneralDimensions = new GeneralDimensions(sheet);

        public GeneralDimensions HostGeneralDimensions { get; }

        public Inventor.GeneralDimensions GeneralDimensions => HostGeneralDimensions;

        public IEnumerator GetEnumerator() => HostGeneralDimensions.Items.GetEnumerator();

        /// <summary>Arranging moves text only; the stand-in keeps the dimensions where they are.</summary>
        public void Arrange(Inventor.ObjectCollection DrawingDimensions, object ContourEntity = null)
        {
        }
    }

    public partial class GeneralDimensions : HostCollection<LinearGeneralDimension>, Inventor.GeneralDimensions
    {
        private readonly Sheet m_sheet;

        internal GeneralDimensions(Sheet sheet) => m_sheet = sheet;

        public Inventor.GeneralDimension this[object Index] => ItemAt(Index);

        public Inventor.LinearGeneralDimension AddLinear(Inventor.Point2d TextOrigin, Inventor.GeometryIntent IntentOne, object IntentTwo = null,
            DimensionTypeEnum DimensionType = DimensionTypeEnum.kAlignedDimensionType, object ArrowheadsInside = null, object DimensionStyle = null, object Layer = null)
        {
            GeometryIntent one = IntentOne as GeometryIntent ?? throw HostErrors.InvalidArgument("No first intent.");
            // The stub rejects a missing second intent, while Inventor also accepts a single
            // intent on a linear curve and dimensions that curve's length.
            GeometryIntent two = IntentTwo as GeometryIntent ?? throw HostErrors.InvalidArgument("A linear dimension here needs two intents.");
            if (one.View == null || one.HostPointOnSheet == null || two.HostPointOnSheet == null)
            {
                throw HostErrors.InvalidArgument("The intents are not points of a view.");
            }

            // ArrowheadsInside, DimensionStyle and Layer are ignored here, so the new dimension
            // keeps the stub's defaults (arrowheads not inside, a fresh style), whereas Inventor
            // applies the values given.
            LinearGeneralDimension dimension = new LinearGeneralDimension(this, one.View, DimensionType, TextOrigin.X, TextOrigin.Y,
                Measure(one, two, DimensionType, one.View))
            {
                IntentOne = one,
                IntentTwo = two,
            };
            if (dimension.ModelValue < 1e-9)
            {
                throw HostErrors.Fail("The intents coincide.");
            }

            m_items.Add(dimension);
            return dimension;
        }

        /// <summary>Across or along: the sheet distance over the scale, with what a broken view takes out of its length
        /// put back; aligned: the model distance between the two points of the curves' model edges.</summary>
        private static double Measure(GeometryIntent one, GeometryIntent two, DimensionTypeEnum type, DrawingView view) => type switch
        {
            DimensionTypeEnum.kHorizontalDimensionType => Math.Abs(one.HostPointOnSheet.X - two.HostPointOnSheet.X) / view.LengthFactor / view.Scale,
            DimensionTypeEnum.kVerticalDimensionType => Math.Abs(one.HostPointOnSheet.Y - two.HostPointOnSheet.Y) / view.Scale,
            _ => Math.Sqrt(Math.Pow(one.ModelPoint.X - two.ModelPoint.X, 2) + Math.Pow(one.ModelPoint.Y - two.ModelPoint.Y, 2)
                + Math.Pow(one.ModelPoint.Z - two.ModelPoint.Z, 2)),
        };

        /// <summary>Places the given (or all) retrievable model dimensions of the view, above and left of it.</summary>
        public Inventor.GeneralDimensionsEnumerator Retrieve(Inventor.DrawingView ViewOrSketch, object DimensionsToRetrieve = null)
        {
            DrawingView view = ViewOrSketch as DrawingView ?? throw HostErrors.InvalidArgument("No view.");
            IEnumerable<ModelDimension> wanted = DimensionsToRetrieve is IEnumerable given && !(DimensionsToRetrieve is string)
                ? given.OfType<ModelDimension>()
                : ((ObjectCollection)GetRetrievableDimensions(view)).Cast<ModelDimension>();
            List<DrawingCurve> outline = view.get_DrawingCurves().Cast<DrawingCurve>().ToList();
            List<LinearGeneralDimension> placed = new List<LinearGeneralDimension>();
            foreach (ModelDimension model in wanted.Where(d => d.View == view))
            {
                DrawingCurve edge = model.Horizontal ? outline[0] : outline[1];
                var dimension = (LinearGeneralDimension)AddLinear(
                    new Point2d(model.Horizontal ? view.Center.X : view.Left - 1, model.Horizontal ? view.Top + 1 : view.Center.Y),
                    new GeometryIntent(m_sheet, edge, PointIntentEnum.kStartPointIntent), new GeometryIntent(m_sheet, edge, PointIntentEnum.kEndPointIntent),
                    model.Horizontal ? DimensionTypeEnum.kHorizontalDimensionType : DimensionTypeEnum.kVerticalDimensionType);
                dimension.IsModelDimension = true;
                placed.Add(dimension);
            }

            return new GeneralDimensionsEnumerator(placed);
        }

        /// <summary>A view's model dimensions are its model's extents across and along the view, until retrieved.</summary>
        public Inventor.ObjectCollection GetRetrievableDimensions(Inventor.DrawingView ViewOrSketch, object Options = null)
        {
            DrawingView view = ViewOrSketch as DrawingView ?? throw HostErrors.InvalidArgument("No view.");
            bool retrieved = m_items.Any(d => d.IsModelDimension && d.View == view);
            return new ObjectCollection(retrieved ? null : new object[] { new ModelDimension(view, true), new ModelDimension(view, false) });
        }

        internal void Remove(LinearGeneralDimension dimension) => m_items.Remove(dimension);

        internal void Load(HostFileSection section)
        {
            Enum.TryParse(section.Text("type"), out DimensionTypeEnum type);
            double[] text = section.Numbers("text", 2);
            m_items.Add(new LinearGeneralDimension(this, m_sheet.HostViews.Items.FirstOrDefault(v => v.InternalName == section["view"]), type, text[0], text[1], section.Number("value"))
            {
                Precision = (int)section.Number("precision", 2),
                IsModelDimension = section.Flag("model"),
            });
        }

        internal void Store(HostFile file)
        {
            foreach (LinearGeneralDimension dimension in m_items)
            {
                file.Add("dimension").Set("view", dimension.View?.InternalName).Set("type", dimension.DimensionType.ToString())
                    .Set("value", dimension.ModelValue).Set("precision", dimension.Precision).Set("model", dimension.IsModelDimension)
                    .Set("text", new[] { dimension.TextX, dimension.TextY });
            }
        }
    }

    /// <summary>A dimension of the model that a view can show.</summary>
    public partial class ModelDimension
    {
        internal ModelDimension(DrawingView view, bool horizontal)
        {
            View = view;
            Horizontal = horizontal;
        }

        public DrawingView View { get; }

        public bool Horizontal { get; }
    }

    public partial class GeneralDimensionsEnumerator : Inventor.GeneralDimensionsEnumerator
    {
        private readonly List<LinearGeneralDimension> m_items;

        internal GeneralDimensionsEnumerator(IEnumerable<LinearGeneralDimension> items) => m_items = items.ToList();

        public int Count => m_items.Count;

        public Inventor.GeneralDimension this[int Index] => m_items[Index - 1];

        public IEnumerator GetEnumerator() => m_items.GetEnumerator();
    }

    public partial class LinearGeneralDimension : Inventor.LinearGeneralDimension, Inventor.GeneralDimension
    {
        private readonly GeneralDimensions m_owner;

        internal LinearGeneralDimension(GeneralDimensions owner, DrawingView view, DimensionTypeEnum type, double textX, double textY, double value)
        {
            m_owner = owner;
            View = view;
            DimensionType = type;
            TextX = textX;
            TextY = textY;
            ModelValue = value;
        }

        /// <summary>The view the dimension belongs to (stored by the view's key).</summary>
        public DrawingView View { get; }

        public string ViewName => View?.Name;

        /// <summary>Retrieved from the model rather than added on the sheet.</summary>
        public bool IsModelDimension { get; set; }

        public DimensionTypeEnum DimensionType { get; }

        public double TextX { get; private set; }

        public double TextY { get; private set; }

        /// <summary>The measured length in cm.</summary>
        public double ModelValue { get; }

        public int Precision { get; set; } = 2;

        /// <summary>The shown value in mm at the dimension's precision.</summary>
        public Inventor.DimensionText Text
        {
            // The shown text is always millimetres with invariant formatting in this stub,
            // whatever the dimension style's units; Inventor formats it by the style and document
            // settings.
            get => new DimensionText((ModelValue * 10).ToString("F" + Math.Max(0, Precision), CultureInfo.InvariantCulture));
            set { }
        }

        public bool ArrowheadsInside { get; set; }

        public Inventor.DimensionStyle Style { get; set; } = new DimensionStyle();

        public Inventor.GeometryIntent IntentOne { get; set; }

        public Inventor.GeometryIntent IntentTwo { get; set; }

        public bool ExtensionLineOneVisible { get; set; } = true;

        public bool ExtensionLineTwoVisible { get; set; } = true;

        /// <summary>Attached to a view of the sheet, also when read from the file (read late-bound by the module).</summary>
        public bool Attached => View != null;

        public void Delete() => m_owner.Remove(this);

        public void ShowAllExtensionLines()
        {
            ExtensionLineOneVisible = true;
            ExtensionLineTwoVisible = true;
        }

        public void CenterText()
        {
            if (IntentOne is GeometryIntent one && IntentTwo is GeometryIntent two && one.HostPointOnSheet != null && two.HostPointOnSheet != null)
            {
                if (DimensionType != DimensionTypeEnum.kVerticalDimensionType)
                {
                    TextX = (one.HostPointOnSheet.X + two.HostPointOnSheet.X) / 2;
                }

                if (DimensionType != DimensionTypeEnum.kHorizontalDimensionType)
                {
                    TextY = (one.HostPointOnSheet.Y + two.HostPointOnSheet.Y) / 2;
                }
            }
        }
    }

    public partial class DimensionStyle : Inventor.DimensionStyle
    {
        public bool ShowBreakSymbol { get; set; }
    }

    public partial class DimensionText : Inventor.DimensionText
    {
        internal DimensionText(string text) => Text = text;

        public string Text { get; }
    }

    /// <summary>A point of a view's curve: the start, the end, a circular extreme (here the nearer end) or the point given.</summary>
    public partial class GeometryIntent : Inventor.GeometryIntent
    {
        internal GeometryIntent(Sheet sheet, object geometry, object intent)
        {
            Geometry = geometry ?? throw HostErrors.InvalidArgument("No geometry.");
            DrawingCurve curve = geometry as DrawingCurve;
            View = curve?.HostParent;
            if (curve == null)
            {
                HostPointOnSheet = null;
            }
            else if (intent is Inventor.Point2d point)
            {
                HostPointOnSheet = new Point2d(point.X, point.Y);
            }
            else if (intent is PointIntentEnum pointIntent)
            {
                HostPointOnSheet = pointIntent switch
                {
                    PointIntentEnum.kStartPointIntent => curve.Start,
                    PointIntentEnum.kEndPointIntent => curve.End,
                    PointIntentEnum.kCircularLeftPointIntent => curve.Start.X <= curve.End.X ? curve.Start : curve.End,
                    PointIntentEnum.kCircularRightPointIntent => curve.Start.X > curve.End.X ? curve.Start : curve.End,
                    PointIntentEnum.kCircularBottomPointIntent => curve.Start.Y <= curve.End.Y ? curve.Start : curve.End,
                    _ => curve.Start.Y > curve.End.Y ? curve.Start : curve.End,
                };
            }
            else
            {
                // An intent that is neither a point nor a point kind, such as null, is taken as
                // the curve's midpoint in this stub, while Inventor keeps such an intent as the
                // whole curve.
                HostPointOnSheet = new Point2d((curve.Start.X + curve.End.X) / 2, (curve.Start.Y + curve.End.Y) / 2);
            }

            if (curve?.ModelGeometry is Edge edge)
            {
                double dx = curve.End.X - curve.Start.X, dy = curve.End.Y - curve.Start.Y;
                double t = ((HostPointOnSheet.X - curve.Start.X) * dx + (HostPointOnSheet.Y - curve.Start.Y) * dy) / Math.Max(dx * dx + dy * dy, 1e-18);
                Inventor.Point a = edge.StartVertex.Point, b = edge.StopVertex.Point;
                ModelPoint = new Point(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, a.Z + (b.Z - a.Z) * t);
            }
        }

        /// <summary>The point on the curve's model edge that the intent's sheet point shows.</summary>
        public Point ModelPoint { get; }

        public DrawingView View { get; }

        public object Geometry { get; }

        public Point2d HostPointOnSheet { get; }

        public Inventor.Point2d PointOnSheet => HostPointOnSheet;
    }

    public partial class PartsLists : HostCollection<PartsList>, Inventor.PartsLists
    {
        // The host API's vtable gaps, which Mono wants implemented.
        public virtual void _VtblGap1_2() { }

        private readonly Sheet m_sheet;

        internal PartsLists(Sheet sheet) => m_sheet = sheet;

        public Inventor.PartsList this[int Index] => ItemAt(Index);

        public new IEnumerator GetEnumerator() => base.GetEnumerator();

        public Inventor.PartsList Add(object ViewOrModel, Inventor.Point2d PlacementPoint, PartsListLevelEnum Level = default, object NumberingScheme = null,
            int NumberOfSections = 1, bool WrapLeft = false)
        {
            // Level, NumberingScheme, NumberOfSections and WrapLeft are ignored in this stub; an
            // assembly always gets the structured view's rows, whereas Inventor builds the list at
            // the level asked for.
            Document model = ViewOrModel is DrawingView view ? view.Model : ViewOrModel as Document;
            PartsList list = new PartsList(this, PlacementPoint.X, PlacementPoint.Y);
            if (model is PartDocument part)
            {
                list.AddRow(part, "1", "1", PropertyText(part, "Part Number"), PropertyText(part, "Description"));
            }
            else if (model is AssemblyDocument assembly)
            {
                int item = 0;
                foreach (Document component in assembly.HostDefinition.HostBOM.Components(BOMViewTypeEnum.kStructuredBOMViewType))
                {
                    item++;
                    list.AddRow(component, item.ToString(CultureInfo.InvariantCulture), assembly.HostDefinition.HostBOM.QuantityOf(component, BOMViewTypeEnum.kStructuredBOMViewType).ToString(CultureInfo.InvariantCulture),
                        PropertyText(component, "Part Number"), PropertyText(component, "Description"));
                }
            }
            else
            {
                throw HostErrors.InvalidArgument("A parts list needs a part or assembly view.");
            }

            m_items.Add(list);
            return list;
        }

        private static string PropertyText(Document document, string name)
        {
            try
            {
                return Convert.ToString(document.PropertySets["Design Tracking Properties"][name].Value, CultureInfo.InvariantCulture) ?? "";
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return "";
            }
        }

        internal void Remove(PartsList list) => m_items.Remove(list);

        internal void Load(HostFileSection section)
        {
            double[] position = section.Numbers("position", 2);
            PartsList list = new PartsList(this, position[0], position[1]);
            if (Enum.TryParse(section.Text("direction"), out TableDirectionEnum direction))
            {
                list.TableDirection = direction;
            }

            for (int i = 1; section["row" + i] != null; i++)
            {
                string[] cells = section["row" + i].Split('|');
                Document component = cells.Length > 4 && cells[4].Length > 0 ? m_sheet.HostDocument.OpenModel(cells[4]) : null;
                list.AddRow(component, cells[0], cells.ElementAtOrDefault(1) ?? "", cells.ElementAtOrDefault(2) ?? "", cells.ElementAtOrDefault(3) ?? "");
            }

            m_items.Add(list);
        }

        internal void Store(HostFile file)
        {
            foreach (PartsList list in m_items)
            {
                HostFileSection section = file.Add("partslist").Set("position", new[] { list.Position.X, list.Position.Y })
                    .Set("direction", list.TableDirection.ToString());
                int i = 0;
                foreach (PartsListRow row in list.HostRows.Items)
                {
                    section.Set("row" + ++i, string.Join("|", row.Cells.Select(c => c.Value)) + "|" + (row.Component?.FullFileName ?? ""));
                }
            }
        }
    }

    public partial class PartsList : Inventor.PartsList
    {
        // The host API's vtable gaps, which Mono wants implemented.
        public virtual void _VtblGap1_5() { }
        public virtual void _VtblGap2_4() { }
        public virtual void _VtblGap3_1() { }
        public virtual void _VtblGap4_4() { }
        public virtual void _VtblGap5_34() { }

        internal const double RowHeight = 0.7;
        internal const double TableWidth = 18;

        private readonly PartsLists m_owner;

        internal PartsList(PartsLists owner, double x, double y)
        {
            m_owner = owner;
            Position = new Point2d(x, y);
            HostColumns = new PartsListColumns(new[] { "ITEM", "QTY", "PART NUMBER", "DESCRIPTION" }.Select(t => new PartsListColumn(t)));
            HostRows = new PartsListRows();
        }

        public PartsListColumns HostColumns { get; }

        public Inventor.PartsListColumns PartsListColumns => HostColumns;

        public PartsListRows HostRows { get; }

        public Inventor.PartsListRows PartsListRows => HostRows;

        /// <summary>The table's top right corner.</summary>
        public Inventor.Point2d Position { get; set; }

        public TableDirectionEnum TableDirection { get; set; } = TableDirectionEnum.kTopDownDirection;

        /// <summary>A header row and one row per item, hanging down and left from Position.</summary>
        public Inventor.Box2d RangeBox => new Box2d(new Point2d(Position.X - TableWidth, Position.Y - RowHeight * (HostRows.Count + 1)), new Point2d(Position.X, Position.Y));

        internal void AddRow(Document component, params string[] cells) => HostRows.Items.Add(new PartsListRow(this, component, cells));

        public void Delete() => m_owner.Remove(this);
    }

    public partial class PartsListColumns : HostCollection<PartsListColumn>, Inventor.PartsListColumns
    {
        // The host API's vtable gaps, which Mono wants implemented.
        public virtual void _VtblGap1_2() { }

        internal PartsListColumns(IEnumerable<PartsListColumn> columns) => m_items.AddRange(columns);

        protected override string NameOf(PartsListColumn item) => item.Title;

        public Inventor.PartsListColumn this[object Index] => ItemAt(Index);
    }

    public partial class PartsListColumn : Inventor.PartsListColumn
    {
        // The host API's vtable gaps, which Mono wants implemented.
        public virtual void _VtblGap1_3() { }

        internal PartsListColumn(string title) => Title = title;

        public string Title { get; set; }
    }

    public partial class PartsListRows : HostCollection<PartsListRow>, Inventor.PartsListRows
    {
        // The host API's vtable gaps, which Mono wants implemented.
        public virtual void _VtblGap1_4() { }

        public new IEnumerator GetEnumerator() => base.GetEnumerator();
    }

    public partial class PartsListRow : Inventor.PartsListRow
    {
        // The host API's vtable gaps, which Mono wants implemented.
        public virtual void _VtblGap1_2() { }
        public virtual void _VtblGap2_6() { }
        public virtual void _VtblGap3_4() { }

        internal PartsListRow(PartsList list, Document component, string[] cells)
        {
            HostParent = list;
            Component = component;
            Cells = cells.Select(c => new PartsListCell(c)).ToList();
        }

        public PartsList HostParent { get; }

        public Document Component { get; }

        public List<PartsListCell> Cells { get; }

        public Inventor.PartsList Parent => HostParent;

        /// <summary>By column number (1-based) or column title.</summary>
        public Inventor.PartsListCell this[object Index]
        {
            get
            {
                int column = Index is string title
                    ? HostParent.HostColumns.Items.FindIndex(c => string.Equals(c.Title, title, StringComparison.Ordinal)) + 1
                    : Convert.ToInt32(Index, CultureInfo.InvariantCulture);
                if (column < 1 || column > Cells.Count)
                {
                    throw HostErrors.InvalidArgument("No column " + Index + ".");
                }

                return Cells[column - 1];
            }
        }

        public bool Visible { get; set; } = true;

        /// <summary>The bill-of-materials row of the component (none for a row without one).</summary>
        public Inventor.ObjectsEnumerator ReferencedRows =>
            new ObjectsEnumerator(Component == null ? Enumerable.Empty<object>() : new object[] { new DrawingBOMRow(Component, Cells[0].Value) });

        public IEnumerator GetEnumerator() => Cells.GetEnumerator();
    }

    public partial class PartsListCell : Inventor.PartsListCell
    {
        // The host API's vtable gaps, which Mono wants implemented.
        public virtual void _VtblGap1_3() { }

        internal PartsListCell(string value) => Value = value;

        public string Value { get; set; }
    }

    /// <summary>A parts-list row's link to its bill-of-materials row: the component's definition and item number.</summary>
    public partial class DrawingBOMRow : Inventor.DrawingBOMRow
    {
        internal DrawingBOMRow(Document component, string itemNumber) => BOMRow = new ComponentBOMRow(component, itemNumber);

        public Inventor.BOMRow BOMRow { get; }

        public IEnumerator GetEnumerator() => Enumerable.Empty<object>().GetEnumerator();
    }

    public partial class ComponentBOMRow : Inventor.BOMRow
    {
        private readonly Document m_component;

        internal ComponentBOMRow(Document component, string itemNumber)
        {
            m_component = component;
            ItemNumber = itemNumber;
        }

        public object ItemNumber { get; }

        public Inventor.ComponentDefinitionsEnumerator ComponentDefinitions => new ComponentDefinitionsEnumerator(new[]
        {
            m_component switch
            {
                PartDocument part => (ComponentDefinition)part.HostDefinition,
                AssemblyDocument assembly => assembly.HostDefinition,
                _ => null,
            },
        }.Where(d => d != null));
    }
}
