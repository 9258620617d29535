// Stand-in for the CAD host (not rebuilt): a drawing's sheets and what a sheet holds besides its
// views: sheet size and orientation, the title block and border placed from the drawing's
// definitions, the styles with their preset scales, and the drawing part of the stand-in file.
// A drawing file lists "[titleblockdefinition <name>]" (width, height in cm, prompts separated
// by '|'), "[borderdefinition <name>]" (margin in cm), "[style <name>]" (uptodate: whether it
// matches the style library, true when not said), then each "[sheet <name>]" (size,
// orientation, width, height, titleblock, border, prompt values) followed by the sections of what
// stands on it ("[view ...]", "[partslist]", "[dimension]"). Lengths are in cm, as in the host.
using System.Collections;
using System.Globalization;
using Inventor;

namespace Host
{
    public partial class DrawingDocument : Inventor.DrawingDocument
    {
        // The host API's vtable gaps, which Mono wants implemented.
        public virtual void _VtblGap1_2() { }
        public virtual void _VtblGap2_14() { }
        public virtual void _VtblGap3_1() { }
        public virtual void _VtblGap4_36() { }
        public virtual void _VtblGap5_1() { }
        public virtual void _VtblGap6_6() { }
        public virtual void _VtblGap7_1() { }
        public virtual void _VtblGap8_49() { }
        public virtual void _VtblGap9_1() { }
        public virtual void _VtblGap10_3() { }
        public virtual void _VtblGap11_7() { }

        private Sheets m_sheets;
        private Sheet m_activeSheet;

        /// <summary>A new drawing has one sheet; loading a file replaces it with the file's.</summary>
        public Sheets HostSheets
        {
            get
            {
                if (m_sheets == null)
                {
                    m_sheets = new Sheets(this);
                    m_sheets.AddSheet("Sheet:1");
                }

                return m_sheets;
            }
        }

        public List<TitleBlockDefinition> HostTitleBlockDefinitions { get; } = new List<TitleBlockDefinition>();

        public List<BorderDefinition> HostBorderDefinitions { get; } = new List<BorderDefinition>();

        public Inventor.Sheets Sheets => HostSheets;

        public Inventor.Sheet ActiveSheet => HostActiveSheet;

        public Sheet HostActiveSheet
        {
            get
            {
                if (m_activeSheet == null || !HostSheets.Items.Contains(m_activeSheet))
                {
                    m_activeSheet = HostSheets.Items.FirstOrDefault();
                }

                return m_activeSheet;
            }
            internal set => m_activeSheet = value;
        }

        public override ObjectTypeEnum Type => (ObjectTypeEnum)12292;

        public Inventor.TitleBlockDefinitions TitleBlockDefinitions => new TitleBlockDefinitions(HostTitleBlockDefinitions);

        public Inventor.BorderDefinitions BorderDefinitions => new BorderDefinitions(HostBorderDefinitions);

        public Inventor.DrawingStylesManager StylesManager { get; } = new DrawingStylesManager();

        public Inventor.UnitsOfMeasure UnitsOfMeasure { get; } = new UnitsOfMeasure();

        private BrowserPanes m_browserPanes;

        /// <summary>The Model pane lists the sheets; reordering its nodes reorders them.</summary>
        public Inventor.BrowserPanes BrowserPanes => m_browserPanes ??= new BrowserPanes(this, HostSheets.Items);

        /// <summary>
        /// Does nothing in this stub, unlike Inventor, which recomputes the drawing.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// Always returns true without updating anything, unlike Inventor, which recomputes the
        /// drawing first.
        /// </summary>
        public bool Update2(bool AcceptErrorsAndContinue = true) => true;

        public void SaveAsInventorDWG(string FullFileName, bool SaveCopyAs) => SaveAs(FullFileName, SaveCopyAs);

        public override IEnumerable<KeyValuePair<string, object>> BrowserItems() =>
            HostSheets.Items.SelectMany(sheet => new[] { new KeyValuePair<string, object>(sheet.Name, (object)sheet) }
                .Concat(sheet.HostViews.Items.SelectMany(view => new[] { new KeyValuePair<string, object>("  " + view.Name, (object)view) }
                    .Concat(sheet.HostDimensions.HostGeneralDimensions.Items.Where(d => d.View == view)
                        .Select(d => new KeyValuePair<string, object>("    Dimension " + d.Text.Text, (object)d))))));

        internal override void Load(HostFile file)
        {
            base.Load(file);
            foreach (HostFileSection section in file.All("titleblockdefinition"))
            {
                HostTitleBlockDefinitions.Add(new TitleBlockDefinition(this, section.Name, section.Number("width", 18), section.Number("height", 5.6),
                    section.Text("prompts").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)));
            }

            foreach (HostFileSection section in file.All("borderdefinition"))
            {
                HostBorderDefinitions.Add(new BorderDefinition(this, section.Name, section.Number("margin", 1)));
            }

            List<Style> styles = file.All("style").Select(section => new Style(section.Name) { UpToDate = section.Flag("uptodate", true) }).ToList();
            if (styles.Count > 0)
            {
                ((Styles)StylesManager.Styles).Items.Clear();
                ((Styles)StylesManager.Styles).Items.AddRange(styles);
            }

            HostSheets.Items.Clear();
            Sheet sheet = null;
            foreach (HostFileSection section in file.Sections)
            {
                if (section.Kind == "sheet")
                {
                    sheet = HostSheets.AddSheet(section.Name);
                    sheet.Load(section);
                }
                else if (sheet != null)
                {
                    sheet.LoadItem(section);
                }
            }

            if (HostSheets.Count == 0)
            {
                HostSheets.AddSheet("Sheet:1");
            }
        }

        internal override void Store(HostFile file, string folder)
        {
            base.Store(file, folder);
            foreach (TitleBlockDefinition definition in HostTitleBlockDefinitions)
            {
                file.Add("titleblockdefinition", definition.Name).Set("width", definition.Width).Set("height", definition.Height)
                    .Set("prompts", string.Join("|", definition.Prompts));
            }

            foreach (BorderDefinition definition in HostBorderDefinitions)
            {
                file.Add("borderdefinition", definition.Name).Set("margin", definition.Margin);
            }

            foreach (Style style in ((Styles)StylesManager.Styles).Items)
            {
                file.Add("style", style.Name).Set("uptodate", style.UpToDate);
            }

            foreach (Sheet sheet in HostSheets.Items)
            {
                sheet.Store(file, folder);
            }
        }
    }

    public partial class Sheets : HostCollection<Sheet>, Inventor.Sheets
    {
        // The host API's vtable gaps, which Mono wants implemented.
        public virtual void _VtblGap1_1() { }

        internal Sheets(DrawingDocument document)
        {
            Document = document;
        }

        public DrawingDocument Document { get; }

        protected override string NameOf(Sheet item) => item.Name;

        public Inventor.Sheet this[object Index] => ItemAt(Index);

        public new IEnumerator GetEnumerator() => base.GetEnumerator();

        internal Sheet AddSheet(string name)
        {
            Sheet sheet = new Sheet(Document, name);
            m_items.Add(sheet);
            return sheet;
        }
    }

    public partial class Sheet : Inventor.Sheet
    {
        /// <summary>Width and height (cm, landscape) of each named size.</summary>
        private static readonly Dictionary<DrawingSheetSizeEnum, double[]> s_sizes = new Dictionary<DrawingSheetSizeEnum, double[]>
        {
            [DrawingSheetSizeEnum.kA0DrawingSheetSize] = new[] { 118.9, 84.1 },
            [DrawingSheetSizeEnum.kA1DrawingSheetSize] = new[] { 84.1, 59.4 },
            [DrawingSheetSizeEnum.kA2DrawingSheetSize] = new[] { 59.4, 42.0 },
            [DrawingSheetSizeEnum.kA3DrawingSheetSize] = new[] { 42.0, 29.7 },
            [DrawingSheetSizeEnum.kA4DrawingSheetSize] = new[] { 29.7, 21.0 },
            [DrawingSheetSizeEnum.kADrawingSheetSize] = new[] { 27.94, 21.59 },
            [DrawingSheetSizeEnum.kBDrawingSheetSize] = new[] { 43.18, 27.94 },
            [DrawingSheetSizeEnum.kCDrawingSheetSize] = new[] { 55.88, 43.18 },
            [DrawingSheetSizeEnum.kDDrawingSheetSize] = new[] { 86.36, 55.88 },
            [DrawingSheetSizeEnum.kEDrawingSheetSize] = new[] { 111.76, 86.36 },
            [DrawingSheetSizeEnum.kFDrawingSheetSize] = new[] { 101.6, 71.12 },
            [DrawingSheetSizeEnum.k9x12InDrawingSheetSize] = new[] { 30.48, 22.86 },
            [DrawingSheetSizeEnum.k12x18InDrawingSheetSize] = new[] { 45.72, 30.48 },
            [DrawingSheetSizeEnum.k18x24InDrawingSheetSize] = new[] { 60.96, 45.72 },
            [DrawingSheetSizeEnum.k24x36InDrawingSheetSize] = new[] { 91.44, 60.96 },
            [DrawingSheetSizeEnum.k30x42InDrawingSheetSize] = new[] { 106.68, 76.2 },
            [DrawingSheetSizeEnum.k36x48InDrawingSheetSize] = new[] { 121.92, 91.44 },
        };

        private DrawingSheetSizeEnum m_size = DrawingSheetSizeEnum.kA3DrawingSheetSize;
        private PageOrientationTypeEnum m_orientation = PageOrientationTypeEnum.kLandscapePageOrientation;

        internal Sheet(DrawingDocument document, string name)
        {
            HostDocument = document;
            Name = name;
            HostViews = new DrawingViews(this);
            HostPartsLists = new PartsLists(this);
            HostDimensions = new DrawingDimensions(this);
        }

        public DrawingDocument HostDocument { get; }

        public Inventor.DrawingDocument Parent => HostDocument;

        public string Name { get; set; }

        public double Width { get; set; } = 42.0;

        public double Height { get; set; } = 29.7;

        /// <summary>A named size sets the width and height; the custom size keeps them.</summary>
        public DrawingSheetSizeEnum Size
        {
            get => m_size;
            set
            {
                m_size = value;
                ApplySize();
            }
        }

        public PageOrientationTypeEnum Orientation
        {
            get => m_orientation;
            set
            {
                m_orientation = value;
                ApplySize();
            }
        }

        public DrawingViews HostViews { get; }

        public Inventor.DrawingViews DrawingViews => HostViews;

        public PartsLists HostPartsLists { get; }

        public Inventor.PartsLists PartsLists => HostPartsLists;

        public DrawingDimensions HostDimensions { get; }

        public Inventor.DrawingDimensions DrawingDimensions => HostDimensions;

        public TitleBlock HostTitleBlock { get; private set; }

        public Inventor.TitleBlock TitleBlock => HostTitleBlock;

        public Border HostBorder { get; private set; }

        public Inventor.Border Border => HostBorder;

        private void ApplySize()
        {
            if (s_sizes.TryGetValue(m_size, out double[] size))
            {
                bool portrait = m_orientation == PageOrientationTypeEnum.kPortraitPageOrientation;
                Width = portrait ? size[1] : size[0];
                Height = portrait ? size[0] : size[1];
            }
        }

        /// <summary>
        /// PromptStrings is ignored here, so a placed border has no prompt values, unlike Inventor,
        /// which fills the border's prompted entries from it.
        /// </summary>
        public Inventor.Border AddBorder(object BorderDefinition, object PromptStrings = null)
        {
            if (HostBorder != null)
            {
                throw HostErrors.Fail("The sheet already has a border.");
            }

            HostBorder = new Border(this, HostDocument.FindBorderDefinition(BorderDefinition));
            return HostBorder;
        }

        /// <summary>
        /// TitleBlockLocation is ignored in this stub: RangeBox always puts the title block at the
        /// sheet's bottom right, unlike Inventor, which places it where asked.
        /// </summary>
        public Inventor.TitleBlock AddTitleBlock(object TitleBlockDefinition, object TitleBlockLocation = null, object PromptStrings = null)
        {
            if (HostTitleBlock != null)
            {
                throw HostErrors.Fail("The sheet already has a title block.");
            }

            HostTitleBlock = new TitleBlock(this, HostDocument.FindTitleBlockDefinition(TitleBlockDefinition));
            if (PromptStrings is IEnumerable values && !(PromptStrings is string))
            {
                HostTitleBlock.SetPromptValues(values.Cast<object>().Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
            }

            return HostTitleBlock;
        }

        internal void RemoveTitleBlock() => HostTitleBlock = null;

        internal void RemoveBorder() => HostBorder = null;

        public Inventor.GeometryIntent CreateGeometryIntent(object Geometry, object Intent = null) => new GeometryIntent(this, Geometry, Intent);

        public Inventor.Sheet CopyTo(object TargetDocument)
        {
            DrawingDocument target = TargetDocument as DrawingDocument ?? throw HostErrors.InvalidArgument("Not a drawing.");
            HostFile copy = new HostFile();
            Store(copy, null);
            Sheet sheet = target.HostSheets.AddSheet(Name);
            sheet.Load(copy.Sections[0]);
            foreach (HostFileSection item in copy.Sections.Skip(1))
            {
                sheet.LoadItem(item);
            }

            return sheet;
        }

        public void Activate()
        {
            HostDocument.HostActiveSheet = this;
        }

        /// <summary>
        /// RetainDependentViews is ignored here: the views on the sheet always leave with it,
        /// unlike Inventor, which can keep dependent views.
        /// </summary>
        public void Delete(object RetainDependentViews = null)
        {
            if (HostDocument.HostSheets.Count <= 1)
            {
                throw HostErrors.Fail("A drawing keeps at least one sheet.");
            }

            HostDocument.HostSheets.Items.Remove(this);
        }

        /// <summary>
        /// Does nothing in this stub, unlike Inventor, which updates the sheet.
        /// </summary>
        public void Update()
        {
        }

        internal void Load(HostFileSection section)
        {
            if (Enum.TryParse(section.Text("size"), out DrawingSheetSizeEnum size))
            {
                m_size = size;
            }

            if (Enum.TryParse(section.Text("orientation"), out PageOrientationTypeEnum orientation))
            {
                m_orientation = orientation;
            }

            Width = section.Number("width", Width);
            Height = section.Number("height", Height);
            if (section["titleblock"] != null)
            {
                HostTitleBlock = new TitleBlock(this, HostDocument.FindTitleBlockDefinition(section["titleblock"]));
                HostTitleBlock.SetPromptValues(section.Text("prompts").Split('|'));
            }

            if (section["border"] != null)
            {
                HostBorder = new Border(this, HostDocument.FindBorderDefinition(section["border"]));
            }
        }

        /// <summary>Reads one section of what stands on the sheet.</summary>
        internal void LoadItem(HostFileSection section)
        {
            switch (section.Kind)
            {
                case "view": HostViews.Load(section); break;
                case "partslist": HostPartsLists.Load(section); break;
                case "dimension": HostDimensions.HostGeneralDimensions.Load(section); break;
            }
        }

        internal void Store(HostFile file, string folder)
        {
            HostFileSection section = file.Add("sheet", Name).Set("size", m_size.ToString()).Set("orientation", m_orientation.ToString())
                .Set("width", Width).Set("height", Height);
            if (HostTitleBlock != null)
            {
                section.Set("titleblock", HostTitleBlock.HostDefinition.Name).Set("prompts", string.Join("|", HostTitleBlock.PromptValues));
            }

            if (HostBorder != null)
            {
                section.Set("border", HostBorder.HostDefinition.Name);
            }

            HostViews.Store(file, folder);
            HostPartsLists.Store(file);
            HostDimensions.HostGeneralDimensions.Store(file);
        }

        public override string ToString() => Name;
    }

    public partial class DrawingDocument
    {
        internal TitleBlockDefinition FindTitleBlockDefinition(object definition) =>
            definition as TitleBlockDefinition
            ?? HostTitleBlockDefinitions.FirstOrDefault(d => d.Name == definition as string)
            ?? throw HostErrors.InvalidArgument("No title block definition " + definition + ".");

        internal BorderDefinition FindBorderDefinition(object definition) =>
            definition as BorderDefinition
            ?? HostBorderDefinitions.FirstOrDefault(d => d.Name == definition as string)
            ?? throw HostErrors.InvalidArgument("No border definition " + definition + ".");
    }

    public partial class TitleBlockDefinitions : HostCollection<TitleBlockDefinition>, Inventor.TitleBlockDefinitions
    {
        internal TitleBlockDefinitions(IEnumerable<TitleBlockDefinition> items) => m_items.AddRange(items);

        protected override string NameOf(TitleBlockDefinition item) => item.Name;

        public Inventor.TitleBlockDefinition this[object Index] => ItemAt(Index);
    }

    public partial class BorderDefinitions : HostCollection<BorderDefinition>, Inventor.BorderDefinitions
    {
        internal BorderDefinitions(IEnumerable<BorderDefinition> items) => m_items.AddRange(items);

        protected override string NameOf(BorderDefinition item) => item.Name;

        public Inventor.BorderDefinition this[object Index] => ItemAt(Index);
    }

    /// <summary>A title block definition: its size and its prompted text boxes.</summary>
    public partial class TitleBlockDefinition : Inventor.TitleBlockDefinition
    {
        // The host API's vtable gaps, which Mono wants implemented.
        public virtual void _VtblGap1_5() { }
        public virtual void _VtblGap2_2() { }

        internal TitleBlockDefinition(DrawingDocument document, string name, double width, double height, IEnumerable<string> prompts)
        {
            Document = document;
            Name = name;
            Width = width;
            Height = height;
            Prompts = prompts.ToList();
            HostSketch = new DrawingSketch(Prompts.Select(p => new TextBox("<Prompt Name=\"" + p + "\">" + p + "</Prompt>")));
        }

        public DrawingDocument Document { get; }

        public string Name { get; set; }

        public double Width { get; }

        public double Height { get; }

        public List<string> Prompts { get; }

        public DrawingSketch HostSketch { get; }

        public Inventor.DrawingSketch Sketch => HostSketch;

        public Inventor.TitleBlockDefinition CopyTo(Inventor._DrawingDocument TargetDocument, bool ReplaceExisting = false)
        {
            DrawingDocument target = TargetDocument as DrawingDocument ?? throw HostErrors.InvalidArgument("Not a drawing.");
            TitleBlockDefinition existing = target.HostTitleBlockDefinitions.FirstOrDefault(d => d.Name == Name);
            if (existing != null && !ReplaceExisting)
            {
                return existing;
            }

            target.HostTitleBlockDefinitions.Remove(existing);
            TitleBlockDefinition copy = new TitleBlockDefinition(target, Name, Width, Height, Prompts);
            target.HostTitleBlockDefinitions.Add(copy);
            return copy;
        }
    }

    public partial class DrawingSketch : Inventor.DrawingSketch
    {
        // The host API's vtable gaps, which Mono wants implemented.
        public virtual void _VtblGap1_18() { }

        internal DrawingSketch(IEnumerable<TextBox> textBoxes) => HostTextBoxes = new TextBoxes(textBoxes);

        public ObjectTypeEnum Type => (ObjectTypeEnum)117478912;

        public TextBoxes HostTextBoxes { get; }

        public Inventor.TextBoxes TextBoxes => HostTextBoxes;
    }

    public partial class TextBoxes : HostCollection<TextBox>, Inventor.TextBoxes
    {
        // The host API's vtable gaps, which Mono wants implemented.
        public virtual void _VtblGap1_4() { }

        internal TextBoxes(IEnumerable<TextBox> items) => m_items.AddRange(items);

        public new IEnumerator GetEnumerator() => base.GetEnumerator();
    }

    public partial class TextBox : Inventor.TextBox
    {
        // The host API's vtable gaps, which Mono wants implemented.
        public virtual void _VtblGap1_3() { }

        internal TextBox(string formattedText) => FormattedText = formattedText;

        public string FormattedText { get; set; }
    }

    /// <summary>A placed title block: the definition's box at the sheet's bottom right, with a value per prompt.</summary>
    public partial class TitleBlock : Inventor.TitleBlock
    {
        // The host API's vtable gaps, which Mono wants implemented.
        public virtual void _VtblGap1_3() { }
        public virtual void _VtblGap2_3() { }
        public virtual void _VtblGap3_2() { }

        private readonly Sheet m_sheet;
        private readonly Dictionary<TextBox, string> m_values = new Dictionary<TextBox, string>();

        internal TitleBlock(Sheet sheet, TitleBlockDefinition definition)
        {
            m_sheet = sheet;
            HostDefinition = definition;
        }

        public TitleBlockDefinition HostDefinition { get; }

        public Inventor.TitleBlockDefinition Definition => HostDefinition;

        public Inventor.Box2d RangeBox
        {
            get
            {
                double margin = m_sheet.HostBorder?.HostDefinition.Margin ?? 0;
                return new Box2d(new Point2d(m_sheet.Width - margin - HostDefinition.Width, margin), new Point2d(m_sheet.Width - margin, margin + HostDefinition.Height));
            }
        }

        internal IEnumerable<string> PromptValues => HostDefinition.HostSketch.HostTextBoxes.Items.Select(t => m_values.TryGetValue(t, out string v) ? v : "");

        internal void SetPromptValues(IEnumerable<string> values)
        {
            foreach ((TextBox box, string value) in HostDefinition.HostSketch.HostTextBoxes.Items.Zip(values, (b, v) => (b, v)))
            {
                m_values[box] = value ?? "";
            }
        }

        public string GetResultText(Inventor.TextBox DefinitionText) =>
            DefinitionText is TextBox box && m_values.TryGetValue(box, out string value) ? value : "";

        public void SetPromptResultText(Inventor.TextBox DefinitionText, string NewValue)
        {
            if (!(DefinitionText is TextBox box) || !HostDefinition.HostSketch.HostTextBoxes.Items.Contains(box))
            {
                throw HostErrors.InvalidArgument("The text box is not a prompt of this title block.");
            }

            m_values[box] = NewValue ?? "";
        }

        public void Delete() => m_sheet.RemoveTitleBlock();
    }

    public partial class BorderDefinition : Inventor.BorderDefinition
    {
        internal BorderDefinition(DrawingDocument document, string name, double margin)
        {
            Document = document;
            Name = name;
            Margin = margin;
        }

        public DrawingDocument Document { get; }

        public string Name { get; }

        public double Margin { get; }

        public Inventor.BorderDefinition CopyTo(object TargetDocument, bool ReplaceExisting = false)
        {
            DrawingDocument target = TargetDocument as DrawingDocument ?? throw HostErrors.InvalidArgument("Not a drawing.");
            BorderDefinition existing = target.HostBorderDefinitions.FirstOrDefault(d => d.Name == Name);
            if (existing != null && !ReplaceExisting)
            {
                return existing;
            }

            target.HostBorderDefinitions.Remove(existing);
            BorderDefinition copy = new BorderDefinition(target, Name, Margin);
            target.HostBorderDefinitions.Add(copy);
            return copy;
        }
    }

    /// <summary>A placed border: the sheet less the definition's margin on each side.</summary>
    public partial class Border : Inventor.Border
    {
        private readonly Sheet m_sheet;

        internal Border(Sheet sheet, BorderDefinition definition)
        {
            m_sheet = sheet;
            HostDefinition = definition;
        }

        public BorderDefinition HostDefinition { get; }

        public Inventor.BorderDefinition Definition => HostDefinition;

        public Inventor.Box2d RangeBox => new Box2d(new Point2d(HostDefinition.Margin, HostDefinition.Margin),
            new Point2d(m_sheet.Width - HostDefinition.Margin, m_sheet.Height - HostDefinition.Margin));

        public void Delete() => m_sheet.RemoveBorder();
    }

    /// <summary>The drawing standard's styles; the preset scales are those of the ISO standard.</summary>
    public partial class DrawingStylesManager : Inventor.DrawingStylesManager
    {
        // The host API's vtable gaps, which Mono wants implemented.
        public virtual void _VtblGap1_6() { }
        public virtual void _VtblGap2_2() { }

        public Inventor.DrawingStandardStyle ActiveStandardStyle { get; set; } = new DrawingStandardStyle();

        public Inventor.Styles Styles { get; } = new Styles(new[] { new Style("Default Standard (ISO)"), new Style("Default (ISO)") });
    }

    public partial class DrawingStandardStyle : Inventor.DrawingStandardStyle
    {
        // The host API's vtable gaps, which Mono wants implemented.
        public virtual void _VtblGap1_61() { }

        /// <summary>
        /// A fixed list in this stub that no standard or file changes, unlike Inventor, where the
        /// active standard style supplies the scales.
        /// </summary>
        public object PresetScales { get; set; } = new[] { "10:1", "5:1", "2:1", "1:1", "1:2", "1:5", "1:10", "1:20", "1:50", "1:100" };
    }

    public partial class Styles : HostCollection<Style>, Inventor.Styles
    {
        // The host API's vtable gaps, which Mono wants implemented.
        public virtual void _VtblGap1_4() { }

        internal Styles(IEnumerable<Style> items) => m_items.AddRange(items);

        public new IEnumerator GetEnumerator() => base.GetEnumerator();
    }

    public partial class Style : Inventor.Style
    {
        // The host API's vtable gaps, which Mono wants implemented.
        public virtual void _VtblGap1_3() { }
        public virtual void _VtblGap2_5() { }

        internal Style(string name) => Name = name;

        public string Name { get; set; }

        /// <summary>Whether the style matches the style library (as the drawing file says).</summary>
        public bool UpToDate { get; internal set; } = true;

        /// <summary>
        /// Only marks the style as up to date here, unlike Inventor, which copies the style
        /// library's definition into the drawing.
        /// </summary>
        public void UpdateFromGlobal() => UpToDate = true;
    }

    public partial class UnitsOfMeasure : Inventor.UnitsOfMeasure
    {
        /// <summary>
        /// Always millimeters in this stub, unlike Inventor, which returns the document's own
        /// length unit setting.
        /// </summary>
        public UnitsTypeEnum LengthUnits => UnitsTypeEnum.kMillimeterLengthUnits;
    }
}
