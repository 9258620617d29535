/*
 * Lets the user choose which parts and sub-assemblies of an open assembly get one drawing each,
 * and with which template and view settings. The constructor reads the assembly's BOM into
 * BatchDocumentInfo records and groups them into a three-level check tree: type, then category,
 * then file. It also builds a right-hand options panel that stays hidden until a category or file
 * node is selected. Selecting a node loads category defaults or stored overrides into that panel
 * while m_populating is set. Later edits write overrides back into the selected records, which are
 * the same objects stored as the file nodes' tags. Start collects the checked file nodes, removes
 * those without a usable template after the user confirms, and closes with OK so the caller can
 * read SelectedDocuments and KeepDrawingsOpen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Inventor;
using PropertyTools.Utilities;
using DrawingModule.UI;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using TextBox = System.Windows.Forms.TextBox;
using Timer = System.Windows.Forms.Timer;

namespace DrawingModule.UI
{
    /// <summary>
    /// Modal selection form whose state lives in the fields below. All of it is read and written on
    /// the UI thread, except the template sheet-size read, which runs on a worker thread and posts
    /// its result back with BeginInvoke.
    /// </summary>
    internal sealed class BatchDrawingSelectionDialog : Form
    {
        private readonly Inventor.Application m_inventorApp;
        private readonly AssemblyDocument m_assemblyDocument;
        private readonly DrawingModuleConfiguration m_configuration;
        private readonly string m_configDirectory;
        /// <summary>
        /// Every file found in the BOM plus the top assembly itself, rebuilt by
        /// PopulateDocumentTree. The same instances are stored as the file nodes' tags, so a change
        /// made through a node is seen here too.
        /// </summary>
        private readonly List<BatchDocumentInfo> m_allDocuments = new List<BatchDocumentInfo>();
        /// <summary>
        /// Filled only by StartButton_Click from checked file nodes, after files without a usable
        /// template have been removed. The caller reads it through SelectedDocuments.
        /// </summary>
        private readonly List<BatchDocumentInfo> m_selectedDocuments = new List<BatchDocumentInfo>();

        /// <summary>
        /// Check boxes are turned on here because the whole selection model is driven by node
        /// Checked flags. The derived class turns off the control's own item tooltips so they don't
        /// clash with the custom hover window.
        /// </summary>
        private readonly TreeView m_documentTree = new NoTooltipTreeView { CheckBoxes = true };
        private readonly Panel m_categoryPanel = new Panel();
        private readonly Label m_categoryNameLabel = new Label();
        private readonly TextBox m_categoryTemplateTextBox = new TextBox();
        /// <summary>
        /// Never shown in a layout. Its Text holds the template's size label, and its Tag holds the
        /// template path that a pending sheet-size read belongs to.
        /// </summary>
        private readonly Label m_categorySheetSizeLabel = new Label();
        private readonly ComboBox m_categorySheetSizeCombo = new ComboBox();
        private readonly ComboBox m_categoryOrientationCombo = new ComboBox();
        private readonly Button m_categoryBrowseButton = new Button();
        private readonly Button m_categoryClearButton = new Button();
        private readonly RadioButton m_useCategoryDefaultsRadio = new RadioButton();
        private readonly RadioButton m_customiseCategoryRadio = new RadioButton();
        private readonly TableLayoutPanel m_previewOptionsLayout = new TableLayoutPanel();
        private readonly GroupBox m_scaleGroup = new GroupBox();
        private readonly Panel m_catOptionsPanel = new Panel();
        private readonly Label m_defaultValuesLabel = new Label();
        private readonly RadioButton m_catBestFitRadio = new RadioButton();
        private readonly RadioButton m_catNsEnIsoRadio = new RadioButton();
        private readonly RadioButton m_catDefinedInDrawingRadio = new RadioButton();
        private readonly CheckBox m_catViewLabelCheckBox = new CheckBox();
        private readonly CheckBox m_catShadedCheckBox = new CheckBox();
        private readonly CheckBox m_catAutoDimensionCheckBox = new CheckBox();
        private readonly CheckBox m_catModelDimensionsCheckBox = new CheckBox();
        private readonly CheckBox m_catApplyIsoExtentDimensionsCheckBox = new CheckBox();
        private readonly CheckBox m_catProfilesHiddenLinesCheckBox = new CheckBox();
        private readonly CheckBox m_catBreakViewCheckBox = new CheckBox();
        private readonly CheckBox m_catBreakIsoViewCheckBox = new CheckBox();
        private readonly CheckBox m_catProfilesOverridePrecisionCheckBox = new CheckBox();
        private readonly ComboBox m_catProfilesPrecisionComboBox = new ComboBox();
        private readonly ComboBox m_catBreakSymbolCountComboBox = new ComboBox();
        private readonly NumericUpDown m_catBreakGapNumericUpDown = new NumericUpDown();
        private readonly NumericUpDown m_catBreakDisplayLevelNumericUpDown = new NumericUpDown();
        private readonly RadioButton m_catBreakStructuralRadio = new RadioButton();
        private readonly RadioButton m_catBreakRectangularRadio = new RadioButton();
        private readonly GroupBox m_catProfileGroup = new GroupBox();
        private readonly CheckBox m_catFlatPatternViewCheckBox = new CheckBox();
        private readonly CheckBox m_catMakeScaleBiggerCheckBox = new CheckBox();
        private readonly GroupBox m_catPartAssemblyGroup = new GroupBox();
        private readonly GroupBox m_catSheetMetalGroup = new GroupBox();
        private readonly CheckBox m_catProfileSideViewCheckBox = new CheckBox();
        private readonly CheckBox m_catProfileIsoViewCheckBox = new CheckBox();
        private readonly CheckBox m_catSheetMetalSideViewCheckBox = new CheckBox();
        private readonly CheckBox m_catSheetMetalIsoViewCheckBox = new CheckBox();
        private readonly CheckBox m_catSheetMetalHiddenLinesCheckBox = new CheckBox();
        private readonly CheckBox m_catPartAssemblySideViewCheckBox = new CheckBox();
        private readonly CheckBox m_catPartAssemblyIsoViewCheckBox = new CheckBox();
        private readonly CheckBox m_catPartAssemblyHiddenLinesCheckBox = new CheckBox();
        private readonly CheckBox m_catProfilePartsListCheckBox = new CheckBox();
        private readonly CheckBox m_catSheetMetalPartsListCheckBox = new CheckBox();
        private readonly CheckBox m_catPartAssemblyPartsListCheckBox = new CheckBox();
        private readonly Button m_startButton = new Button();
        private readonly CheckBox m_keepDrawingsOpenCheckBox = new CheckBox();
        private readonly ToolTip m_toolTip = new ToolTip();
        /// <summary>
        /// Colours are taken once from the Inventor application in the constructor. They are used
        /// by ApplyTheme, by the options panel setup and by the tooltip window.
        /// </summary>
        private readonly DialogTheme _theme;
        /// <summary>
        /// Set by UpdateCategoryTemplateDisplay when the configured template is missing and another
        /// one is shown. ApplyTheme reads it so it keeps the highlight colour on the template box
        /// instead of resetting it.
        /// </summary>
        private bool m_templateFallbackUsed = false;
        /// <summary>
        /// Filled on first use by ResolveStandardTemplateFromInventorFolder. Only null means "not
        /// looked up yet", so an empty string returned by the lookup is kept and the lookup is not
        /// repeated.
        /// </summary>
        private string m_cachedTemplatesPath = null;
        /// <summary>
        /// Debounces template sheet-size reads. UpdateTemplateSheetSize restarts it with a 200 ms
        /// interval, and SheetSizeTimer_Tick reads only the path last stored in its Tag.
        /// </summary>
        private readonly Timer m_sheetSizeTimer = new Timer();
        /// <summary>
        /// One-shot delay between the pointer settling on a file node and the custom tooltip
        /// appearing. The 400 ms interval is set in the constructor.
        /// </summary>
        private readonly Timer m_hoverTimer = new Timer();
        /// <summary>
        /// Tooltip data keyed by full path, ignoring case, so each file's thumbnail and description
        /// are loaded at most once per dialog. Entries with a null thumbnail or description are
        /// kept too, so a failed load isn't repeated on the next hover. The cache owns the bitmaps
        /// and they are disposed when the form closes.
        /// </summary>
        private readonly Dictionary<string, (Bitmap thumb, string description)> m_tooltipCache =
            new Dictionary<string, (Bitmap, string)>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The node under the pointer and its record; the record is null for type and category
        /// nodes. MouseMove compares against m_hoverNode, so the hover delay restarts only when the
        /// pointer reaches a different node.
        /// </summary>
        private TreeNode m_hoverNode;
        private BatchDocumentInfo m_hoverDoc;
        /// <summary>
        /// Created on first use and then only hidden and shown again. It is disposed in the
        /// FormClosed handler.
        /// </summary>
        private TooltipWindow m_tooltipForm;
        /// <summary>
        /// Category name of the current selection, which is empty for uncategorized groups. It is
        /// used to look up category defaults and to build the customise radio's label.
        /// </summary>
        private string m_selectedCategoryName;
        /// <summary>
        /// Name of the type node above the selection: "Profiles", "Sheet metal", "Other parts" or
        /// "Assemblies". It decides which option group is shown and which group's view and
        /// parts-list boxes are read back.
        /// </summary>
        private string m_selectedCategoryType;
        private readonly string m_initialTemplateDirectory;
        /// <summary>
        /// True while code writes into the option controls. The change handlers return early while
        /// it is set, so loading values doesn't push them straight back into the records.
        /// </summary>
        private bool m_populating;
        /// <summary>
        /// True while category defaults are displayed. The controls stay enabled, but any edit
        /// makes InlineOption_Changed reload the defaults, which undoes the edit.
        /// </summary>
        private bool m_defaultValuesReadOnly;
        /// <summary>
        /// True when a single file node is selected rather than a category node. It decides the
        /// customise radio's wording and whether overrides count as group customisations.
        /// </summary>
        private bool m_isLeafSelection;
        /// <summary>
        /// Records whose overrides were written while a category node was selected. Their category
        /// node gets the "(*)" mark, and SplitDocNodeText leaves their own node unmarked.
        /// </summary>
        private readonly HashSet<BatchDocumentInfo> m_groupCustomizedDocs = new HashSet<BatchDocumentInfo>();
        /// <summary>
        /// The selected category or file node. It is null when a type node is selected.
        /// </summary>
        private TreeNode m_selectedNode;
        /// <summary>
        /// The records the options panel edits: all direct file children of a selected category
        /// node, or just the selected file. Null when a type node is selected, which makes every
        /// edit handler return early.
        /// </summary>
        private List<BatchDocumentInfo> m_targetDocs;

        /// <summary>
        /// Read by the caller after the dialog closes with OK. The same list object is reused and
        /// is cleared at the start of every Start click.
        /// </summary>
        internal IReadOnlyList<BatchDocumentInfo> SelectedDocuments => m_selectedDocuments.AsReadOnly();
        /// <summary>
        /// Starts as the inverse of the configuration's save-after-creation setting, then reflects
        /// whatever the user sets.
        /// </summary>
        internal bool KeepDrawingsOpen => m_keepDrawingsOpenCheckBox.Checked;
        /// <summary>
        /// Throws for any of the three required arguments being null. A null configDirectory
        /// becomes an empty string before it is passed to category matching and stored-path
        /// resolution. The controls are built before the tree is filled, because
        /// PopulateDocumentTree writes into m_documentTree, the selection label and the Start
        /// button, which InitializeComponent creates.
        /// </summary>
        internal BatchDrawingSelectionDialog(Inventor.Application inventorApp, AssemblyDocument assemblyDocument, DrawingModuleConfiguration configuration, string configDirectory = null)
        {
            if (inventorApp == null) throw new ArgumentNullException(nameof(inventorApp));
            if (assemblyDocument == null) throw new ArgumentNullException(nameof(assemblyDocument));
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));

            m_inventorApp = inventorApp;
            m_assemblyDocument = assemblyDocument;
            m_configuration = configuration;
            m_configDirectory = configDirectory ?? string.Empty;
            _theme = DialogTheme.Get(inventorApp);
            // The templates folder is only the Browse dialog's start folder. Any failure while
            // reading it leaves an empty string, and Browse then starts in My Documents.
            try { m_initialTemplateDirectory = m_inventorApp.FileOptions?.TemplatesPath ?? string.Empty; }
            catch { m_initialTemplateDirectory = string.Empty; }

            InitializeComponent();
            // Must come after InitializeComponent, because BuildButtonPanel sets the box to
            // unchecked.
            m_keepDrawingsOpenCheckBox.Checked = !m_configuration.BatchSaveAfterCreation;
            PopulateDocumentTree();
            // Runs after all controls exist, because ThemeControl walks the control tree only once
            // and would miss controls added later.
            ApplyTheme();
            m_hoverTimer.Interval = 400;
            m_hoverTimer.Tick += HoverTimer_Tick;
            // No interval is set here. UpdateTemplateSheetSize sets it each time it restarts the
            // timer.
            m_sheetSizeTimer.Tick += SheetSizeTimer_Tick;
            m_documentTree.MouseMove += DocumentTree_MouseMove;
            m_documentTree.MouseLeave += (s, e) => { HideTooltip(); };
            // Cleanup on close. Both timers are stopped so no tick runs against a closed form. The
            // tooltip window is disposed, and so are the cached thumbnails, which the cache owns.
            FormClosed += (s, e) =>
            {
                m_hoverTimer.Stop();
                m_sheetSizeTimer.Stop();
                m_sheetSizeTimer.Dispose();
                m_tooltipForm?.Dispose();
                foreach (var entry in m_tooltipCache.Values)
                    entry.thumb?.Dispose();
                m_tooltipCache.Clear();
            };
        }

        /// <summary>
        /// Builds a two-row root layout: the header text above the main split. The option change
        /// handlers are wired only after BuildMainArea has set each control's starting value.
        /// Tooltips are attached last, once every control they refer to exists.
        /// </summary>
        private void InitializeComponent()
        {
            Text = "One drawing file per model file";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimizeBox = false;
            MaximizeBox = true;
            ShowInTaskbar = false;
            AutoSize = false;
            MinimumSize = new Size(980, 648);
            ClientSize = new Size(1120, 760);

            var rootLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 2,
                Margin = new Padding(6),
                Padding = Padding.Empty
            };
            rootLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            rootLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            rootLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            var headerLabel = new Label
            {
                AutoSize = true,
                Text = "Select model files to create one drawing file per model file.",
                Margin = new Padding(0, 0, 0, 10)
            };
            rootLayout.Controls.Add(headerLabel, 0, 0);

            BuildMainArea(rootLayout);
            WireInlineOptionChangeEvents();

            Controls.Add(rootLayout);
            AddTooltips();
        }

        /// <summary>
        /// Splits the dialog into a 40 % left column (tree and buttons) and a 60 % right column
        /// (options panel).
        /// </summary>
        private void BuildMainArea(TableLayoutPanel rootLayout)
        {
            var mainLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1,
                Margin = Padding.Empty,
                Padding = Padding.Empty
            };
            mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40));
            mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60));

            BuildLeftPanel(mainLayout);
            BuildRightPanel(mainLayout);

            rootLayout.Controls.Add(mainLayout, 0, 1);
        }

        /// <summary>
        /// Left column: the tree takes the only percent-sized row. The selection count label and
        /// the button row sit below it, each sized to its content.
        /// </summary>
        private void BuildLeftPanel(TableLayoutPanel mainLayout)
        {
            var leftPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 3,
                Margin = new Padding(0, 0, 6, 0),
                Padding = Padding.Empty
            };
            leftPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            leftPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            leftPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            leftPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            m_documentTree.Dock = DockStyle.Fill;
            m_documentTree.AfterCheck += DocumentTree_AfterCheck;
            m_documentTree.BeforeSelect += DocumentTree_BeforeSelect;
            m_documentTree.AfterSelect += DocumentTree_AfterSelect;
            // Keeps the selected node highlighted while focus is in the options panel, so the user
            // can see which node the panel edits.
            m_documentTree.HideSelection = false;
            // Owner-drawn text lets DocumentTree_DrawNode draw a file node's prefix and suffix in
            // the normal font and the file name in bold. Type and category nodes are still drawn
            // by the control itself.
            m_documentTree.DrawMode = TreeViewDrawMode.OwnerDrawText;
            m_documentTree.DrawNode += DocumentTree_DrawNode;
            leftPanel.Controls.Add(m_documentTree, 0, 0);

            // UpdateSelectionLabel finds this label by its Name among the tree's sibling controls.
            // The name and the shared parent panel must therefore stay as they are.
            var selectionLabel = new Label
            {
                AutoSize = true,
                Text = "0 document(s) selected.",
                ForeColor = SystemColors.GrayText,
                Margin = new Padding(0, 4, 0, 0),
                Name = "selectionLabel"
            };
            leftPanel.Controls.Add(selectionLabel, 0, 1);

            BuildButtonPanel(leftPanel);
            mainLayout.Controls.Add(leftPanel, 0, 0);
        }

        private void BuildRightPanel(TableLayoutPanel mainLayout)
        {
            // Docked into the right column but hidden until DocumentTree_AfterSelect sees a
            // category or file node. AutoScroll lets the tall option stack scroll when the window
            // is short.
            m_categoryPanel.Dock = DockStyle.Fill;
            m_categoryPanel.AutoSize = false;
            m_categoryPanel.AutoScroll = true;
            m_categoryPanel.Margin = new Padding(8, 0, 0, 0);
            m_categoryPanel.Padding = new Padding(8, 8, 8, 0);
            m_categoryPanel.Visible = false;

            // One column of content-sized rows: the name label, the template row, the
            // defaults/customise radios and the options panel.
            var categoryLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                ColumnCount = 1,
                RowCount = 5,
                Margin = Padding.Empty,
                Padding = Padding.Empty
            };
            categoryLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            categoryLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            categoryLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            categoryLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            categoryLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            categoryLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            m_categoryNameLabel.AutoSize = true;
            m_categoryNameLabel.Font = new Font(m_categoryNameLabel.Font, FontStyle.Bold);
            m_categoryNameLabel.Margin = new Padding(0, 0, 0, 12);
            categoryLayout.Controls.Add(m_categoryNameLabel, 0, 0);

            BuildCategoryTemplateRow(categoryLayout);
            BuildCategoryDefaultsRow(categoryLayout);
            BuildCategoryViewOptions(categoryLayout);

            m_categoryPanel.Controls.Add(categoryLayout);
            mainLayout.Controls.Add(m_categoryPanel, 1, 0);
        }

        /// <summary>
        /// Row 1: template path (read-only) + Browse / Clear buttons.
        /// </summary>
        private void BuildCategoryTemplateRow(TableLayoutPanel categoryLayout)
        {
            var templateRow = new TableLayoutPanel
            {
                AutoSize = true,
                ColumnCount = 4,
                RowCount = 1,
                Margin = new Padding(0, 0, 0, 10),
                Padding = Padding.Empty
            };
            templateRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            templateRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            templateRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            templateRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            var lbl = new Label
            {
                AutoSize = true,
                Text = "Template:",
                Margin = new Padding(0, 5, 8, 0)
            };
            templateRow.Controls.Add(lbl, 0, 0);

            // Read-only because the template changes only through Browse and Clear, which also
            // update the records. Only the file name is shown; the full path is in the tooltip set
            // by UpdateCategoryTemplateDisplay.
            m_categoryTemplateTextBox.ReadOnly = true;
            m_categoryTemplateTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            m_categoryTemplateTextBox.MinimumSize = new Size(180, 0);
            m_categoryTemplateTextBox.Margin = new Padding(0, 2, 4, 0);
            templateRow.Controls.Add(m_categoryTemplateTextBox, 1, 0);

            m_categoryBrowseButton.AutoSize = true;
            m_categoryBrowseButton.Text = "Browse\u2026";
            m_categoryBrowseButton.Margin = new Padding(8, 2, 4, 2);
            m_categoryBrowseButton.Click += CategoryBrowseButton_Click;
            templateRow.Controls.Add(m_categoryBrowseButton, 2, 0);

            m_categoryClearButton.AutoSize = true;
            m_categoryClearButton.Text = "Clear";
            m_categoryClearButton.Margin = new Padding(0, 2, 4, 2);
            m_categoryClearButton.Click += CategoryClearButton_Click;
            templateRow.Controls.Add(m_categoryClearButton, 3, 0);

            categoryLayout.Controls.Add(templateRow, 0, 1);
        }

        /// <summary>
        /// Row 2: "Use category defaults" / "Customise" radio pair.
        /// </summary>
        private void BuildCategoryDefaultsRow(TableLayoutPanel categoryLayout)
        {
            var radioPanel = new TableLayoutPanel
            {
                AutoSize = true,
                ColumnCount = 1,
                RowCount = 2,
                Margin = new Padding(0, 0, 0, 12),
                Padding = Padding.Empty
            };

            // Defaults is the starting choice. PopulateSelectionSettings resets both radios for
            // every new selection.
            m_useCategoryDefaultsRadio.AutoSize = true;
            m_useCategoryDefaultsRadio.Checked = true;
            m_useCategoryDefaultsRadio.Text = "Use category defaults (values read-only)";
            m_useCategoryDefaultsRadio.Margin = new Padding(0, 0, 0, 4);
            // Both radios share one handler, so a switch between them can run it once per radio.
            // The handler reads only m_useCategoryDefaultsRadio.Checked.
            m_useCategoryDefaultsRadio.CheckedChanged += CategoryUseDefaults_CheckedChanged;
            radioPanel.Controls.Add(m_useCategoryDefaultsRadio, 0, 0);

            m_customiseCategoryRadio.AutoSize = true;
            m_customiseCategoryRadio.Text = "Customise for this category";
            m_customiseCategoryRadio.Margin = new Padding(0, 0, 0, 0);
            m_customiseCategoryRadio.CheckedChanged += CategoryUseDefaults_CheckedChanged;
            radioPanel.Controls.Add(m_customiseCategoryRadio, 0, 1);

            categoryLayout.Controls.Add(radioPanel, 0, 2);
        }

        /// <summary>
        /// Row 3: shared view checkboxes + scale, sheet size and orientation, followed by type-specific options.
        /// </summary>
        private void BuildCategoryViewOptions(TableLayoutPanel categoryLayout)
        {
            // Hidden until PopulateSelectionSettings has loaded values into the controls, so no
            // placeholder values are ever shown.
            m_catOptionsPanel.AutoSize = true;
            m_catOptionsPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_catOptionsPanel.Dock = DockStyle.Top;
            m_catOptionsPanel.Margin = new Padding(0, 0, 0, 0);
            m_catOptionsPanel.Padding = Padding.Empty;
            m_catOptionsPanel.Visible = false;

            // Made visible only while category defaults are displayed. PopulateSelectionSettings
            // and CategoryUseDefaults_CheckedChanged switch it.
            m_defaultValuesLabel.AutoSize = true;
            m_defaultValuesLabel.Text = "Displayed values come from defaults and are read-only. Select Customize to edit.";
            m_defaultValuesLabel.Font = new Font(m_defaultValuesLabel.Font, FontStyle.Italic);
            m_defaultValuesLabel.ForeColor = _theme.SectionHeaderForeground;
            m_defaultValuesLabel.Dock = DockStyle.Top;
            m_defaultValuesLabel.Margin = new Padding(0, 0, 0, 6);
            m_defaultValuesLabel.Visible = false;

            // Combined panel: common options and type-specific options
            var mainDetailsPanel = new TableLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 2,
                Margin = Padding.Empty,
                Padding = Padding.Empty
            };
            mainDetailsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            mainDetailsPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            mainDetailsPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // Common section: Shaded, View Label, Auto-dimension, model dimensions, ISO extents (left);
            // scale, sheet size and orientation (right)
            var commonSectionLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 2,
                RowCount = 1,
                Margin = Padding.Empty,
                Padding = Padding.Empty
            };
            commonSectionLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            commonSectionLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            // Left column: shared view options
            m_previewOptionsLayout.Dock = DockStyle.Fill;
            m_previewOptionsLayout.AutoSize = true;
            m_previewOptionsLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_previewOptionsLayout.ColumnCount = 2;
            m_previewOptionsLayout.RowCount = 4;
            m_previewOptionsLayout.Margin = Padding.Empty;
            m_previewOptionsLayout.Padding = new Padding(8);
            m_previewOptionsLayout.BackColor = _theme.ContentBackground;
            m_previewOptionsLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            m_previewOptionsLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            m_previewOptionsLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            m_previewOptionsLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            m_previewOptionsLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            m_previewOptionsLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // Column 1
            m_catShadedCheckBox.AutoSize = true;
            m_catShadedCheckBox.Text = "Shaded";
            m_catShadedCheckBox.Checked = true;
            m_catShadedCheckBox.Margin = new Padding(0, 0, 0, 6);
            m_previewOptionsLayout.Controls.Add(m_catShadedCheckBox, 0, 0);


            m_catViewLabelCheckBox.AutoSize = true;
            m_catViewLabelCheckBox.Text = "View Label visibility";
            m_catViewLabelCheckBox.Checked = true;
            m_catViewLabelCheckBox.Margin = new Padding(0, 0, 0, 6);
            m_previewOptionsLayout.Controls.Add(m_catViewLabelCheckBox, 0, 1);

            m_catAutoDimensionCheckBox.AutoSize = true;
            m_catAutoDimensionCheckBox.Text = "Auto-dimension extents";
            m_catAutoDimensionCheckBox.Checked = true;
            m_catAutoDimensionCheckBox.Margin = new Padding(0, 0, 0, 6);
            m_previewOptionsLayout.Controls.Add(m_catAutoDimensionCheckBox, 0, 2);

            m_catModelDimensionsCheckBox.AutoSize = true;
            m_catModelDimensionsCheckBox.Text = "Model dimensions";
            m_catModelDimensionsCheckBox.Checked = false;
            m_catModelDimensionsCheckBox.Margin = new Padding(0, 0, 0, 6);
            m_previewOptionsLayout.Controls.Add(m_catModelDimensionsCheckBox, 0, 3);

            m_catApplyIsoExtentDimensionsCheckBox.AutoSize = true;
            m_catApplyIsoExtentDimensionsCheckBox.Text = "ISO extent dimensions";
            m_catApplyIsoExtentDimensionsCheckBox.Checked = false;
            m_catApplyIsoExtentDimensionsCheckBox.Margin = new Padding(0, 0, 0, 6);
            m_previewOptionsLayout.Controls.Add(m_catApplyIsoExtentDimensionsCheckBox, 0, 4);

            var sheetSizeLabel = new Label { AutoSize = true, Text = "Sheet size:", Margin = new Padding(0, 3, 4, 0) };
            // Item 0 stands for the template's own sheet size. SetUseTemplateComboText later
            // replaces its text with the template's actual size, and GetSelectedSheetSizeLabel
            // turns index 0 into null, meaning "no override". The other labels are stored as text
            // in SheetSizeOverride and matched back by text in PopulateSelectionSettings, so
            // renaming an entry breaks the match for stored values.
            m_categorySheetSizeCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            m_categorySheetSizeCombo.AutoSize = true;
            m_categorySheetSizeCombo.Width = 120;
            m_categorySheetSizeCombo.Margin = new Padding(0, 0, 0, 0);
            m_categorySheetSizeCombo.Items.Add("Use template");
            m_categorySheetSizeCombo.Items.Add("A0");
            m_categorySheetSizeCombo.Items.Add("A1");
            m_categorySheetSizeCombo.Items.Add("A2");
            m_categorySheetSizeCombo.Items.Add("A3");
            m_categorySheetSizeCombo.Items.Add("A4");
            m_categorySheetSizeCombo.Items.Add("A");
            m_categorySheetSizeCombo.Items.Add("B");
            m_categorySheetSizeCombo.Items.Add("C");
            m_categorySheetSizeCombo.Items.Add("D");
            m_categorySheetSizeCombo.Items.Add("E");
            m_categorySheetSizeCombo.Items.Add("F");
            m_categorySheetSizeCombo.Items.Add("9x12 in");
            m_categorySheetSizeCombo.Items.Add("12x18 in");
            m_categorySheetSizeCombo.Items.Add("18x24 in");
            m_categorySheetSizeCombo.Items.Add("24x36 in");
            m_categorySheetSizeCombo.Items.Add("36x48 in");
            m_categorySheetSizeCombo.Items.Add("30x42 in");
            m_categorySheetSizeCombo.SelectedIndex = 0;

            // Scale group (contains radio buttons)
            m_scaleGroup.Text = "Scale";
            m_scaleGroup.AutoSize = true;
            m_scaleGroup.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_scaleGroup.Padding = new Padding(8);
            var scaleRadiosLayout = new TableLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 3,
                Margin = Padding.Empty,
                Padding = Padding.Empty
            };
            scaleRadiosLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            scaleRadiosLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            scaleRadiosLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            scaleRadiosLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            m_catBestFitRadio.AutoSize = true;
            m_catBestFitRadio.Text = "Best fit";
            m_catBestFitRadio.Margin = new Padding(0, 0, 0, 4);
            scaleRadiosLayout.Controls.Add(m_catBestFitRadio, 0, 0);
            m_catNsEnIsoRadio.AutoSize = true;
            m_catNsEnIsoRadio.Text = "NS-EN ISO";
            // NS-EN ISO as the starting choice matches PopulateInlineOptions, which treats a
            // missing LayoutScaleMode as "NsEnIso".
            m_catNsEnIsoRadio.Checked = true;
            m_catNsEnIsoRadio.Margin = new Padding(0, 0, 0, 4);
            scaleRadiosLayout.Controls.Add(m_catNsEnIsoRadio, 0, 1);
            m_catDefinedInDrawingRadio.AutoSize = true;
            m_catDefinedInDrawingRadio.Text = "As defined in template";
            m_catDefinedInDrawingRadio.Margin = new Padding(0);
            scaleRadiosLayout.Controls.Add(m_catDefinedInDrawingRadio, 0, 2);
            // The scale radios sit in their own container, so they form one exclusive group, apart
            // from the break-style radios in the profile group.
            m_scaleGroup.Controls.Add(scaleRadiosLayout);
            m_scaleGroup.Dock = DockStyle.Top;
            m_scaleGroup.Margin = Padding.Empty;
            m_scaleGroup.MinimumSize = new Size(142, 0);

            // Scale, sheet size and orientation stacked vertically
            var templateSheetLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 1,
                RowCount = 3,
                Margin = new Padding(16, 0, 0, 0),
                Padding = Padding.Empty
            };
            templateSheetLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            templateSheetLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            templateSheetLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            templateSheetLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // Sheet size row
            var sheetSizeRowLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 2,
                RowCount = 1,
                Margin = new Padding(0, 10, 0, 0),
                Padding = Padding.Empty
            };
            // The fixed 105-pixel first column, used in both the sheet-size and orientation rows,
            // lines up the two combo boxes under each other.
            sheetSizeRowLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 105));
            sheetSizeRowLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            sheetSizeRowLayout.Controls.Add(sheetSizeLabel, 0, 0);
            sheetSizeRowLayout.Controls.Add(m_categorySheetSizeCombo, 1, 0);

            // Orientation row
            var orientationRowLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 2,
                RowCount = 1,
                Margin = new Padding(0, 8, 0, 0),
                Padding = Padding.Empty
            };
            orientationRowLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 105));
            orientationRowLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            var orientationLabel = new Label { AutoSize = true, Text = "Orientation:", Margin = new Padding(0, 3, 4, 0) };
            // Index 0 means "keep the template's orientation" and becomes null in
            // GetSelectedOrientationLabel. SetOrientationTemplateComboText later rebuilds this
            // list around the template's own orientation.
            m_categoryOrientationCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            m_categoryOrientationCombo.AutoSize = true;
            m_categoryOrientationCombo.Width = 120;
            m_categoryOrientationCombo.Margin = new Padding(0, 0, 0, 0);
            m_categoryOrientationCombo.Items.Add("As in template");
            m_categoryOrientationCombo.Items.Add("Landscape");
            m_categoryOrientationCombo.Items.Add("Portrait");
            m_categoryOrientationCombo.SelectedIndex = 0;
            orientationRowLayout.Controls.Add(orientationLabel, 0, 0);
            orientationRowLayout.Controls.Add(m_categoryOrientationCombo, 1, 0);

            templateSheetLayout.Controls.Add(m_scaleGroup, 0, 0);
            templateSheetLayout.Controls.Add(sheetSizeRowLayout, 0, 1);
            templateSheetLayout.Controls.Add(orientationRowLayout, 0, 2);

            commonSectionLayout.Controls.Add(m_previewOptionsLayout, 0, 0);
            commonSectionLayout.Controls.Add(templateSheetLayout, 1, 0);

            // Overall details panel: common section + type-specific options
            var overallDetailsLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 1,
                RowCount = 3,
                Margin = new Padding(0, 12, 0, 0),
                Padding = Padding.Empty
            };
            overallDetailsLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            overallDetailsLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            overallDetailsLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            overallDetailsLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // The three type-specific groups share one column and start hidden.
            // UpdateCategoryOptionGroupVisibility shows only the one matching the selected type,
            // and AutoSize shrinks the hidden rows away.
            BuildInlineProfileOptions(overallDetailsLayout, 0);
            BuildInlineSheetMetalOptions(overallDetailsLayout, 1);
            BuildInlinePartAssemblyOptions(overallDetailsLayout, 2);

            mainDetailsPanel.Controls.Add(commonSectionLayout, 0, 0);
            mainDetailsPanel.Controls.Add(overallDetailsLayout, 0, 1);

            // The label is added after the details panel. Docking lays out later-added controls
            // first, which puts it at the top.
            m_catOptionsPanel.Controls.Add(mainDetailsPanel);
            m_catOptionsPanel.Controls.Add(m_defaultValuesLabel);

            categoryLayout.Controls.Add(m_catOptionsPanel, 0, 3);
        }

        /// <summary>
        /// Profile-specific options (hidden lines, precision, break display, views, parts list)
        /// shown below the common options.
        /// </summary>
        private void BuildInlineProfileOptions(TableLayoutPanel parent, int row)
        {
            // Shown only when the selected type is "Profiles".
            m_catProfileGroup.Text = "Profile options";
            m_catProfileGroup.AutoSize = true;
            m_catProfileGroup.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_catProfileGroup.Dock = DockStyle.Fill;
            m_catProfileGroup.Padding = new Padding(8);
            m_catProfileGroup.Margin = new Padding(0, 0, 0, 8);
            m_catProfileGroup.Visible = false;

            var profileLayout = new TableLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 9,
                Padding = Padding.Empty,
                Margin = Padding.Empty
            };
            profileLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            profileLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            m_catProfilesHiddenLinesCheckBox.AutoSize = true;
            m_catProfilesHiddenLinesCheckBox.Text = "Hidden lines removed";
            m_catProfilesHiddenLinesCheckBox.Margin = new Padding(0, 0, 0, 4);
            profileLayout.Controls.Add(m_catProfilesHiddenLinesCheckBox, 0, 0);
            profileLayout.SetColumnSpan(m_catProfilesHiddenLinesCheckBox, 2);

            m_catProfilesOverridePrecisionCheckBox.AutoSize = true;
            m_catProfilesOverridePrecisionCheckBox.Text = "Override dimension precision";
            m_catProfilesOverridePrecisionCheckBox.Checked = true;
            m_catProfilesOverridePrecisionCheckBox.Margin = new Padding(0, 0, 0, 4);
            profileLayout.Controls.Add(m_catProfilesOverridePrecisionCheckBox, 0, 1);

            m_catProfilesPrecisionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_catProfilesPrecisionComboBox.Width = 60;
            // Each precision value 0 to 4 sits at the index equal to itself.
            // CaptureInlineOverrides relies on this when it stores SelectedIndex directly as the
            // precision.
            for (int i = 0; i <= 4; i++)
                m_catProfilesPrecisionComboBox.Items.Add(i);
            m_catProfilesPrecisionComboBox.SelectedIndex = 0;
            profileLayout.Controls.Add(m_catProfilesPrecisionComboBox, 1, 1);

            // The precision list can be used only while override precision is checked.
            // SetInlineOptionsEnabled and PopulateInlineOptions apply the same rule when they set
            // Enabled.
            m_catProfilesOverridePrecisionCheckBox.CheckedChanged += (s, e) =>
                m_catProfilesPrecisionComboBox.Enabled = m_catProfilesOverridePrecisionCheckBox.Checked;

            var breakSymbolCountLabel = new Label { AutoSize = true, Text = "Break symbol count:", Margin = new Padding(0, 4, 0, 0) };
            profileLayout.Controls.Add(breakSymbolCountLabel, 0, 2);

            // Counts 1 to 3 sit at index count − 1. PopulateInlineOptions subtracts 1 and clamps
            // the index to 0–2, and CaptureInlineOverrides adds 1 back; for example, index 2 means
            // 3 symbols.
            m_catBreakSymbolCountComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_catBreakSymbolCountComboBox.Width = 60;
            m_catBreakSymbolCountComboBox.Items.Add(1);
            m_catBreakSymbolCountComboBox.Items.Add(2);
            m_catBreakSymbolCountComboBox.Items.Add(3);
            m_catBreakSymbolCountComboBox.SelectedIndex = 0;
            profileLayout.Controls.Add(m_catBreakSymbolCountComboBox, 1, 2);

            var breakGapLabel = new Label { AutoSize = true, Text = "Break gap (mm):", Margin = new Padding(0, 4, 0, 0) };
            profileLayout.Controls.Add(breakGapLabel, 0, 3);

            // Range 1 to 50 mm with a default of 7. PopulateInlineOptions clamps stored gaps to
            // the same range before assigning Value, which throws outside Minimum and Maximum; a
            // stored 0 shows as 1 and a stored 80 as 50.
            m_catBreakGapNumericUpDown.Minimum = 1;
            m_catBreakGapNumericUpDown.Maximum = 50;
            m_catBreakGapNumericUpDown.Value = 7;
            m_catBreakGapNumericUpDown.DecimalPlaces = 0;
            m_catBreakGapNumericUpDown.Width = 70;
            profileLayout.Controls.Add(m_catBreakGapNumericUpDown, 1, 3);

            var breakDisplayLevelLabel = new Label { AutoSize = true, Text = "Break symbol size (1-10):", Margin = new Padding(0, 4, 0, 0) };
            profileLayout.Controls.Add(breakDisplayLevelLabel, 0, 4);

            // Range 1 to 10 with a default of 5. PopulateInlineOptions clamps stored levels the
            // same way, so a stored 12 shows as 10.
            m_catBreakDisplayLevelNumericUpDown.Minimum = 1;
            m_catBreakDisplayLevelNumericUpDown.Maximum = 10;
            m_catBreakDisplayLevelNumericUpDown.Value = 5;
            m_catBreakDisplayLevelNumericUpDown.DecimalPlaces = 0;
            m_catBreakDisplayLevelNumericUpDown.Width = 70;
            profileLayout.Controls.Add(m_catBreakDisplayLevelNumericUpDown, 1, 4);

            m_catProfileSideViewCheckBox.AutoSize = true;
            m_catProfileSideViewCheckBox.Text = "Side view";
            m_catProfileSideViewCheckBox.Checked = true;
            m_catProfileSideViewCheckBox.Margin = new Padding(0, 0, 12, 4);
            profileLayout.Controls.Add(m_catProfileSideViewCheckBox, 0, 5);

            m_catBreakViewCheckBox.AutoSize = true;
            m_catBreakViewCheckBox.Text = "Break side view";
            m_catBreakViewCheckBox.Checked = true;
            m_catBreakViewCheckBox.Margin = new Padding(0, 0, 0, 4);
            profileLayout.Controls.Add(m_catBreakViewCheckBox, 1, 5);
            // The break-ISO box is enabled only while Break side view is checked.
            // SetInlineOptionsEnabled and PopulateInlineOptions apply the same rule.
            m_catBreakViewCheckBox.CheckedChanged += (s, e) =>
                m_catBreakIsoViewCheckBox.Enabled = m_catBreakViewCheckBox.Checked;

            // Structural and rectangular share profileLayout as parent, so they are exclusive only
            // with each other. PopulateInlineOptions still sets both explicitly.
            m_catBreakStructuralRadio.AutoSize = true;
            m_catBreakStructuralRadio.Text = "Structural break";
            m_catBreakStructuralRadio.Checked = true;
            m_catBreakStructuralRadio.Margin = new Padding(0, 0, 0, 2);
            profileLayout.Controls.Add(m_catBreakStructuralRadio, 0, 6);

            m_catBreakRectangularRadio.AutoSize = true;
            m_catBreakRectangularRadio.Text = "Rectangular break";
            m_catBreakRectangularRadio.Margin = new Padding(0, 0, 0, 0);
            profileLayout.Controls.Add(m_catBreakRectangularRadio, 1, 6);

            m_catMakeScaleBiggerCheckBox.AutoSize = true;
            m_catMakeScaleBiggerCheckBox.Text = "Make scale bigger";
            m_catMakeScaleBiggerCheckBox.Checked = false;
            m_catMakeScaleBiggerCheckBox.Margin = new Padding(0, 0, 0, 0);
            profileLayout.Controls.Add(m_catMakeScaleBiggerCheckBox, 0, 7);
            profileLayout.SetColumnSpan(m_catMakeScaleBiggerCheckBox, 2);

            // Nested row that keeps ISO view, break-ISO and parts list on one line across both
            // columns of the profile layout.
            var profileIsoPartsBreakRow = new TableLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 3,
                RowCount = 1,
                Margin = new Padding(0, 6, 0, 0),
                Padding = Padding.Empty
            };
            profileIsoPartsBreakRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            profileIsoPartsBreakRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            profileIsoPartsBreakRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            m_catProfileIsoViewCheckBox.AutoSize = true;
            m_catProfileIsoViewCheckBox.Text = "ISO view";
            m_catProfileIsoViewCheckBox.Checked = true;
            m_catProfileIsoViewCheckBox.Margin = new Padding(0);
            m_toolTip.SetToolTip(m_catProfileIsoViewCheckBox,
                "Profile ISO view — projected from the side view when the break carries over.");
            profileIsoPartsBreakRow.Controls.Add(m_catProfileIsoViewCheckBox, 0, 0);

            m_catBreakIsoViewCheckBox.AutoSize = true;
            m_catBreakIsoViewCheckBox.Text = "Also break ISO view";
            m_catBreakIsoViewCheckBox.Checked = true;
            m_catBreakIsoViewCheckBox.Margin = new Padding(18, 0, 0, 0);
            m_toolTip.SetToolTip(m_catBreakIsoViewCheckBox,
                "Projects the ISO view from the broken side view so the break carries over. " +
                "If off, the ISO is still projected but its break inheritance (Cut inheritance → Break) is turned off.");
            profileIsoPartsBreakRow.Controls.Add(m_catBreakIsoViewCheckBox, 1, 0);

            m_catProfilePartsListCheckBox.AutoSize = true;
            m_catProfilePartsListCheckBox.Text = "Place parts list";
            m_catProfilePartsListCheckBox.Checked = true;
            m_catProfilePartsListCheckBox.Margin = new Padding(0);
            profileIsoPartsBreakRow.Controls.Add(m_catProfilePartsListCheckBox, 2, 0);

            profileLayout.Controls.Add(profileIsoPartsBreakRow, 0, 8);
            profileLayout.SetColumnSpan(profileIsoPartsBreakRow, 2);

            // Unchecking Side view also unchecks and disables the profile ISO box. Checking it
            // again re-enables the ISO box but leaves it unchecked. SetInlineOptionsEnabled uses
            // the same dependency.
            m_catProfileSideViewCheckBox.CheckedChanged += (s, e) =>
            {
                if (!m_catProfileSideViewCheckBox.Checked)
                    m_catProfileIsoViewCheckBox.Checked = false;
                m_catProfileIsoViewCheckBox.Enabled = m_catProfileSideViewCheckBox.Checked;
            };

            m_catProfileGroup.Controls.Add(profileLayout);
            parent.Controls.Add(m_catProfileGroup, 0, row);
        }

        /// <summary>
        /// Sheet metal-specific options (hidden lines, flat pattern, view defaults, parts list)
        /// shown below the common options.
        /// </summary>
        private void BuildInlineSheetMetalOptions(TableLayoutPanel parent, int row)
        {
            // Shown only when the selected type is "Sheet metal".
            m_catSheetMetalGroup.Text = "Sheet metal options";
            m_catSheetMetalGroup.AutoSize = true;
            m_catSheetMetalGroup.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_catSheetMetalGroup.Dock = DockStyle.Fill;
            m_catSheetMetalGroup.Padding = new Padding(8);
            m_catSheetMetalGroup.Margin = new Padding(0, 0, 0, 8);
            m_catSheetMetalGroup.Visible = false;

            var smLayout = new TableLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 5,
                Padding = Padding.Empty,
                Margin = Padding.Empty
            };
            smLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            smLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            smLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            smLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            smLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            smLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            m_catSheetMetalHiddenLinesCheckBox.AutoSize = true;
            m_catSheetMetalHiddenLinesCheckBox.Text = "Hidden lines removed";
            m_catSheetMetalHiddenLinesCheckBox.Checked = true;
            m_catSheetMetalHiddenLinesCheckBox.Margin = new Padding(0, 0, 0, 4);
            smLayout.Controls.Add(m_catSheetMetalHiddenLinesCheckBox, 0, 0);

            m_catFlatPatternViewCheckBox.AutoSize = true;
            m_catFlatPatternViewCheckBox.Text = "Flat pattern view";
            m_catFlatPatternViewCheckBox.Checked = true;
            m_catFlatPatternViewCheckBox.Margin = new Padding(0, 0, 0, 4);
            smLayout.Controls.Add(m_catFlatPatternViewCheckBox, 0, 1);

            m_catSheetMetalSideViewCheckBox.AutoSize = true;
            m_catSheetMetalSideViewCheckBox.Text = "Side view";
            m_catSheetMetalSideViewCheckBox.Checked = true;
            m_catSheetMetalSideViewCheckBox.Margin = new Padding(0, 0, 0, 4);
            smLayout.Controls.Add(m_catSheetMetalSideViewCheckBox, 0, 2);

            m_catSheetMetalIsoViewCheckBox.AutoSize = true;
            m_catSheetMetalIsoViewCheckBox.Text = "ISO view";
            m_catSheetMetalIsoViewCheckBox.Checked = true;
            m_catSheetMetalIsoViewCheckBox.Margin = new Padding(0, 0, 0, 4);
            smLayout.Controls.Add(m_catSheetMetalIsoViewCheckBox, 0, 3);

            m_catSheetMetalPartsListCheckBox.AutoSize = true;
            m_catSheetMetalPartsListCheckBox.Text = "Place parts list";
            m_catSheetMetalPartsListCheckBox.Checked = true;
            m_catSheetMetalPartsListCheckBox.Margin = new Padding(0);
            smLayout.Controls.Add(m_catSheetMetalPartsListCheckBox, 0, 4);

            m_catSheetMetalGroup.Controls.Add(smLayout);
            parent.Controls.Add(m_catSheetMetalGroup, 0, row);
        }

        /// <summary>
        /// Part/assembly-specific options (hidden lines removed, view defaults, parts list)
        /// shown below the common options.
        /// </summary>
        private void BuildInlinePartAssemblyOptions(TableLayoutPanel parent, int row)
        {
            // One group serves both "Other parts" and "Assemblies", so assembly files share the
            // part settings boxes.
            m_catPartAssemblyGroup.Text = "Part and assembly options";
            m_catPartAssemblyGroup.AutoSize = true;
            m_catPartAssemblyGroup.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_catPartAssemblyGroup.Dock = DockStyle.Fill;
            m_catPartAssemblyGroup.Padding = new Padding(8);
            m_catPartAssemblyGroup.Margin = new Padding(0);
            m_catPartAssemblyGroup.Visible = false;

            var paLayout = new TableLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 3,
                Padding = Padding.Empty,
                Margin = Padding.Empty
            };
            paLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            paLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            paLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            paLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            paLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            m_catPartAssemblySideViewCheckBox.AutoSize = true;
            m_catPartAssemblySideViewCheckBox.Text = "Side view";
            m_catPartAssemblySideViewCheckBox.Checked = true;
            m_catPartAssemblySideViewCheckBox.Margin = new Padding(0, 0, 12, 0);
            paLayout.Controls.Add(m_catPartAssemblySideViewCheckBox, 0, 0);

            m_catPartAssemblyIsoViewCheckBox.AutoSize = true;
            m_catPartAssemblyIsoViewCheckBox.Text = "ISO view";
            m_catPartAssemblyIsoViewCheckBox.Checked = true;
            m_catPartAssemblyIsoViewCheckBox.Margin = new Padding(0);
            paLayout.Controls.Add(m_catPartAssemblyIsoViewCheckBox, 1, 0);

            m_catPartAssemblyHiddenLinesCheckBox.AutoSize = true;
            m_catPartAssemblyHiddenLinesCheckBox.Text = "Hidden lines removed";
            m_catPartAssemblyHiddenLinesCheckBox.Checked = true;
            m_catPartAssemblyHiddenLinesCheckBox.Margin = new Padding(6, 4, 0, 0);
            paLayout.Controls.Add(m_catPartAssemblyHiddenLinesCheckBox, 0, 1);
            paLayout.SetColumnSpan(m_catPartAssemblyHiddenLinesCheckBox, 2);

            m_catPartAssemblyPartsListCheckBox.AutoSize = true;
            m_catPartAssemblyPartsListCheckBox.Text = "Place parts list";
            m_catPartAssemblyPartsListCheckBox.Checked = true;
            m_catPartAssemblyPartsListCheckBox.Margin = new Padding(6, 4, 0, 0);
            paLayout.Controls.Add(m_catPartAssemblyPartsListCheckBox, 0, 2);
            paLayout.SetColumnSpan(m_catPartAssemblyPartsListCheckBox, 2);

            m_catPartAssemblyGroup.Controls.Add(paLayout);
            parent.Controls.Add(m_catPartAssemblyGroup, 0, row);
        }

        private void BuildButtonPanel(TableLayoutPanel leftPanel)
        {
            // Flows right to left, so Start ends up rightmost, then Cancel, then the keep-open
            // box.
            var panel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                FlowDirection = FlowDirection.RightToLeft,
                WrapContents = false,
                Margin = new Padding(0, 8, 0, 8),
                Padding = Padding.Empty
            };

            m_startButton.AutoSize = true;
            m_startButton.Text = "Start";
            m_startButton.MinimumSize = new Size(88, 30);
            m_startButton.Margin = new Padding(0, 4, 0, 0);
            // UpdateSelectionLabel enables Start only while at least one file node is checked.
            m_startButton.Click += StartButton_Click;
            panel.Controls.Add(m_startButton);

            var cancelButton = new Button
            {
                AutoSize = true,
                Text = "Cancel",
                MinimumSize = new Size(88, 30),
                Margin = new Padding(4, 4, 14, 0)
            };
            // Setting DialogResult on a modal form closes it.
            cancelButton.Click += (s, e) => DialogResult = DialogResult.Cancel;
            panel.Controls.Add(cancelButton);

            m_keepDrawingsOpenCheckBox.AutoSize = true;
            m_keepDrawingsOpenCheckBox.Text = "Keep drawings open";
            // Starts unchecked here; the constructor then sets it from configuration.
            m_keepDrawingsOpenCheckBox.Checked = false;
            m_keepDrawingsOpenCheckBox.Margin = new Padding(0, 5, 16, 0);
            panel.Controls.Add(m_keepDrawingsOpenCheckBox);

            leftPanel.Controls.Add(panel, 0, 2);
        }

        /// <summary>
        /// Reads the assembly BOM, turns each distinct referenced file into a BatchDocumentInfo,
        /// adds the top assembly, groups the records by type and category and builds the check
        /// tree. Every COM access has its own try, so an unreadable row, definition or property
        /// skips only that entry. If no BOM view can be obtained the method returns before anything
        /// is added, leaving an empty tree and a disabled Start button.
        /// </summary>
        private void PopulateDocumentTree()
        {
            m_documentTree.Nodes.Clear();
            m_allDocuments.Clear();

            try
            {
                var bom = m_assemblyDocument.ComponentDefinition.BOM;
                // Both views are enabled so that either can appear in BOMViews. Failures are
                // ignored because the lookups below fall back to whatever view exists.
                try { bom.PartsOnlyViewEnabled = true; } catch { }
                try { bom.StructuredViewEnabled = true; } catch { }

                var bomViews = bom.BOMViews;
                BOMView bomView = null;
                // Inventor collections are 1-based, so every loop runs from 1 to Count inclusive.
                // The structured view is preferred, then the parts-only view, then simply the
                // first view.
                for (int i = 1; i <= bomViews.Count; i++)
                {
                    try
                    {
                        var view = bomViews[i];
                        if (view.ViewType == BOMViewTypeEnum.kStructuredBOMViewType)
                        {
                            bomView = view;
                            break;
                        }
                    }
                    catch
                    {
                    }
                }

                if (bomView == null)
                {
                    for (int i = 1; i <= bomViews.Count; i++)
                    {
                        try
                        {
                            var view = bomViews[i];
                            if (view.ViewType == BOMViewTypeEnum.kPartsOnlyBOMViewType)
                            {
                                bomView = view;
                                break;
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                if (bomView == null && bomViews.Count > 0)
                {
                    try
                    {
                        bomView = bomViews[1];
                    }
                    catch
                    {
                    }
                }

                if (bomView == null)
                    return;

                var rows = bomView.BOMRows;
                // Paths are de-duplicated ignoring case. A file used in several rows or
                // definitions appears once, with the item number of the first row that reached it.
                var seenPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                for (int rowIndex = 1; rowIndex <= rows.Count; rowIndex++)
                {
                    try
                    {
                        var row = rows[rowIndex];
                        var definitions = row.ComponentDefinitions;
                        for (int defIndex = 1; defIndex <= definitions.Count; defIndex++)
                        {
                            try
                            {
                                var definition = definitions[defIndex];
                                Document document = null;
                                try
                                {
                                    document = (Document)definition.Document;
                                }
                                catch
                                {
                                }

                                if (document == null)
                                    continue;

                                string fullPath;
                                try
                                {
                                    fullPath = document.FullFileName;
                                }
                                catch
                                {
                                    continue;
                                }

                                if (string.IsNullOrWhiteSpace(fullPath))
                                    continue;
                                // HashSet.Add returns false for a path already seen, which skips
                                // the repeat.
                                if (!seenPaths.Add(fullPath))
                                    continue;

                                var itemNumber = string.Empty;
                                try
                                {
                                    // The item number is read as an object and turned into text.
                                    // Any failure leaves it empty, and an empty number means the
                                    // node gets no "Pos" prefix.
                                    object itemNumberValue = row.ItemNumber;
                                    if (itemNumberValue != null)
                                        itemNumber = itemNumberValue.ToString() ?? string.Empty;
                                }
                                catch
                                {
                                }

                                var kind = ClassifyDocument(document);
                                // A null match becomes an empty CategoryName below, which later
                                // puts the file into an "Uncategorized …" group of its type.
                                var matchedCategory = DrawingModule.MatchDocumentToCategoryName(m_configDirectory, document);
                                // Profile and SheetMetal come from ClassifyDocument. Everything
                                // else is "Sub-assembly" for assembly documents and "Generic part"
                                // otherwise. ClassifyDocument returns Generic for any non-part
                                // document, so an assembly always reaches the third test.
                                var typeLabel =
                                    kind == PartDocumentKind.Profile ? "Profile" :
                                    kind == PartDocumentKind.SheetMetal ? "Sheet metal" :
                                    document.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject ? "Sub-assembly" : "Generic part";

                                m_allDocuments.Add(new BatchDocumentInfo(
                                    fullPath,
                                    System.IO.Path.GetFileName(fullPath),
                                    itemNumber,
                                    kind,
                                    matchedCategory ?? string.Empty,
                                    typeLabel));
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                // Releases the BOM view's COM wrapper once all rows have been read.
                Marshal.ReleaseComObject(bomView);
            }
            catch (COMException)
            {
            }
            catch (Exception)
            {
            }

            // Four fixed type buckets, each mapping category name to its files, both keyed
            // ignoring case. The keys become the type node names and later the
            // m_selectedCategoryType values compared in UpdateCategoryOptionGroupVisibility,
            // GetActiveViewPair and GetActivePartsListCheckBox, so all these strings must stay in
            // step.
            var docsByCategory = new Dictionary<string, Dictionary<string, List<BatchDocumentInfo>>>(
                StringComparer.OrdinalIgnoreCase)
            {
                ["Profiles"] = new Dictionary<string, List<BatchDocumentInfo>>(StringComparer.OrdinalIgnoreCase),
                ["Sheet metal"] = new Dictionary<string, List<BatchDocumentInfo>>(StringComparer.OrdinalIgnoreCase),
                ["Other parts"] = new Dictionary<string, List<BatchDocumentInfo>>(StringComparer.OrdinalIgnoreCase),
                ["Assemblies"] = new Dictionary<string, List<BatchDocumentInfo>>(StringComparer.OrdinalIgnoreCase)
            };

            try
            {
                // The top assembly is added outside the BOM, with no item number, kind Generic and
                // the "Sub-assembly" label. That puts it under "Assemblies", so it can get a
                // drawing too.
                var assemblyPath = m_assemblyDocument.FullFileName;
                var assemblyCategory = DrawingModule.MatchDocumentToCategoryName(m_configDirectory, (_Document)m_assemblyDocument);
                m_allDocuments.Add(new BatchDocumentInfo(
                    assemblyPath,
                    System.IO.Path.GetFileName(assemblyPath),
                    string.Empty,
                    PartDocumentKind.Generic,
                    assemblyCategory ?? string.Empty,
                    "Sub-assembly"));
            }
            catch
            {
            }

            foreach (var doc in m_allDocuments)
            {
                // Kind decides Profiles and Sheet metal first. Only then does the "Sub-assembly"
                // label send a file to Assemblies; everything else goes to Other parts.
                var categoryType = 
                    doc.Kind == PartDocumentKind.Profile ? "Profiles" :
                    doc.Kind == PartDocumentKind.SheetMetal ? "Sheet metal" :
                    doc.TypeLabel == "Sub-assembly" ? "Assemblies" : "Other parts";

                // Files without a category share one group per type. For example, a profile with
                // an empty CategoryName goes into "Uncategorized profiles" under "Profiles".
                var categoryName = string.IsNullOrWhiteSpace(doc.CategoryName)
                    ? $"Uncategorized {categoryType.ToLowerInvariant()}"
                    : doc.CategoryName;

                if (!docsByCategory[categoryType].TryGetValue(categoryName, out var docsInCategory))
                {
                    docsInCategory = new List<BatchDocumentInfo>();
                    docsByCategory[categoryType][categoryName] = docsInCategory;
                }

                docsInCategory.Add(doc);
            }

            foreach (var categoryTypeEntry in docsByCategory)
            {
                var categoryType = categoryTypeEntry.Key;
                var totalCount = categoryTypeEntry.Value.Values.Sum(l => l.Count);

                // Types with no files get no node at all.
                if (totalCount == 0)
                    continue;

                var typeNode = m_documentTree.Nodes.Add(categoryType);
                // Type nodes carry the type name with IsCategory false. AfterSelect hides the
                // options panel for them, and category and file selections read the type back from
                // this tag.
                typeNode.Tag = new CategoryNodeTag(categoryType, isCategory: false);
                typeNode.Text = $" {categoryType} ({totalCount})";
                typeNode.Checked = false;

                foreach (var categoryEntry in categoryTypeEntry.Value)
                {
                    var categoryName = categoryEntry.Key;
                    var docs = categoryEntry.Value;
                    // Groups named "Uncategorized …" have no defaults. Their tag stores an empty
                    // category name and their text gets a warning prefix; three uncategorized
                    // profiles, for example, show as " ⚠ Uncategorized profiles (3)", unchecked.
                    var hasDefaults = !categoryName.StartsWith("Uncategorized ", StringComparison.OrdinalIgnoreCase);
                    var matchedMapping = hasDefaults ? FindCategoryDefaults(categoryName) : null;
                    // A category starts checked only when its mapping names a template; the file
                    // isn't checked for existence here. Its files start checked only if, in
                    // addition, no drawing exists next to them yet.
                    var hasDefaultTemplate = matchedMapping != null &&
                                             !string.IsNullOrWhiteSpace(matchedMapping.TemplatePath);
                    var nodeBaseName = hasDefaults ? categoryName : "⚠ " + categoryName;
                    var categoryNodeText = $" {nodeBaseName} ({docs.Count})";

                    var categoryNode = typeNode.Nodes.Add(categoryNodeText);
                    categoryNode.Tag = new CategoryNodeTag(hasDefaults ? categoryName : string.Empty, isCategory: true, baseName: nodeBaseName);
                    categoryNode.Checked = hasDefaultTemplate;

                    foreach (var doc in docs)
                    {
                        // Stored on the record. It drives the "(exists)" suffix and keeps the file
                        // unchecked when its category is checked later.
                        var drawingFound = HasExistingDrawing(doc);
                        doc.HasExistingDrawing = drawingFound;
                        var docNode = categoryNode.Nodes.Add(doc.FileName);
                        docNode.Tag = doc;
                        // The bold NodeFont is also the font DocumentTree_DrawNode uses for the
                        // file-name part.
                        docNode.NodeFont = new Font(m_documentTree.Font, FontStyle.Bold);
                        // Text is set again after the font so it carries the "Pos" prefix and
                        // "(exists)" suffix. DrawNode draws the same parts separately but reads
                        // them from the same source.
                        docNode.Text = GetDocNodeText(doc);
                        docNode.Checked = hasDefaultTemplate && !drawingFound;
                    }
                }
            }

            // Expanded so every file is visible at once. The count label and Start button then
            // reflect the initial checks.
            m_documentTree.ExpandAll();
            UpdateSelectionLabel();
        }

        /// <summary>
        /// Classifies a linked document as sheet metal (by part sub type), Profile (when a
        /// "G_L" property exists) or Generic.
        /// </summary>
        private static PartDocumentKind ClassifyDocument(Document document)
        {
            // Only a PartDocument can be sheet metal or a profile; assemblies and other documents
            // are always Generic.
            if (!(document is PartDocument part))
                return PartDocumentKind.Generic;

            // Native sheet-metal part: SubType = {9C464203-9BAE-11D3-8BAD-0060B0CE6BB4}
            try
            {
                if (part.SubType == "{9C464203-9BAE-11D3-8BAD-0060B0CE6BB4}")
                    return PartDocumentKind.SheetMetal;
            }
            catch
            {
            }

            try
            {
                // Any property named "G_L" in any property set, ignoring case, marks a profile.
                // Sheet metal is tested first, so a sheet-metal part with that property stays
                // SheetMetal. A read failure falls through to Generic.
                foreach (PropertySet ps in part.PropertySets)
                    foreach (Property p in ps)
                        if (string.Equals(p.Name, "G_L", StringComparison.OrdinalIgnoreCase))
                            return PartDocumentKind.Profile;
            }
            catch
            {
            }

            return PartDocumentKind.Generic;
        }

        /// <summary>
        /// Returns the first mapping whose name equals the category, ignoring case, or null when
        /// none does. Callers treat null as "no defaults".
        /// </summary>
        private CategoryTemplateMapping FindCategoryDefaults(string categoryName)
        {
            return m_configuration.CategoryTemplateMappings
                .FirstOrDefault(m => string.Equals(m.CategoryName, categoryName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Counts the checked file nodes anywhere in the tree, and the category nodes with at least
        /// one checked file. It writes both to the selection label and enables Start only when at
        /// least one file is checked. For example, 5 files checked across 2 of 6 category nodes
        /// gives "5 document(s) selected across 2 of 6 categories."
        /// </summary>
        private void UpdateSelectionLabel()
        {
            var count = 0;
            CountCheckedDocuments(m_documentTree.Nodes, ref count);

            var totalCategories = 0;
            var selectedCategories = 0;
            foreach (TreeNode parentNode in m_documentTree.Nodes)
            {
                foreach (TreeNode childNode in parentNode.Nodes)
                {
                    // Only category nodes count here, and only their children's Checked flags
                    // matter, not their own.
                    if (childNode.Tag is CategoryNodeTag ct && ct.IsCategory)
                    {
                        totalCategories++;
                        if (childNode.Nodes.Cast<TreeNode>().Any(n => n.Checked))
                            selectedCategories++;
                    }
                }
            }

            foreach (Control control in m_documentTree.Parent.Controls)
            {
                if (control is Label label && label.Name == "selectionLabel")
                {
                    label.Text = totalCategories > 0
                        ? $"{count} document(s) selected across {selectedCategories} of {totalCategories} categories."
                        : $"{count} document(s) selected.";
                    break;
                }
            }

            m_startButton.Enabled = count > 0;
        }

        /// <summary>
        /// Recursive walk that counts only file nodes, so a checked type or category node whose
        /// files are all unchecked adds nothing.
        /// </summary>
        private static void CountCheckedDocuments(TreeNodeCollection nodes, ref int count)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Tag is BatchDocumentInfo && node.Checked)
                    count++;
                CountCheckedDocuments(node.Nodes, ref count);
            }
        }

        /// <summary>
        /// Keeps parent and child checks in step. The handler detaches itself while it sets other
        /// nodes' Checked flags, so those changes don't run it again. The finally block reattaches
        /// it even if a step throws. The label and the customise radio text are updated afterwards,
        /// with the handler attached again.
        /// </summary>
        private void DocumentTree_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (e.Node == null)
                return;

            m_documentTree.AfterCheck -= DocumentTree_AfterCheck;
            try
            {
                if (e.Node.Tag is CategoryNodeTag ct)
                {
                    // Checking or unchecking a type or category node cascades to every node below
                    // it. For a category node, its type node is then updated from the category
                    // states.
                    SetAllChildrenChecked(e.Node, e.Node.Checked);
                    if (ct.IsCategory && e.Node.Parent != null)
                        UpdateCategoryCheckState(e.Node.Parent);
                }
                else if (e.Node.Tag is BatchDocumentInfo)
                {
                    // A file node updates its category node, then the type node above that.
                    UpdateCategoryCheckState(e.Node.Parent);
                    if (e.Node.Parent?.Parent != null)
                        UpdateCategoryCheckState(e.Node.Parent.Parent);
                }
            }
            finally
            {
                m_documentTree.AfterCheck += DocumentTree_AfterCheck;
            }

            UpdateSelectionLabel();
            UpdateCustomiseRadioLabel();
        }

        /// <summary>
        /// Cascades through the subtree. When checking, files that already have a drawing are
        /// skipped and keep their current state; when unchecking, every node is cleared. For
        /// example, checking a category with three files, one of which has a drawing, checks only
        /// the other two.
        /// </summary>
        private static void SetAllChildrenChecked(TreeNode node, bool check)
        {
            foreach (TreeNode child in node.Nodes)
            {
                if (check && child.Tag is BatchDocumentInfo docInfo && docInfo.HasExistingDrawing)
                    continue;

                child.Checked = check;
                SetAllChildrenChecked(child, check);
            }
        }

        /// <summary>
        /// Sets a type or category node from its children. It becomes checked when all children are
        /// checked and unchecked when none are; a partly checked node keeps its current state. For
        /// example, 3 of 3 checked gives checked, 0 of 3 gives unchecked, and 2 of 3 changes
        /// nothing.
        /// </summary>
        private static void UpdateCategoryCheckState(TreeNode categoryNode)
        {
            if (categoryNode == null || !(categoryNode.Tag is CategoryNodeTag))
                return;

            var checkedCount = categoryNode.Nodes.Cast<TreeNode>().Count(n => n.Checked);
            var totalCount = categoryNode.Nodes.Count;

            if (checkedCount == 0)
            {
                categoryNode.Checked = false;
                return;
            }

            if (checkedCount == totalCount)
                categoryNode.Checked = true;
        }

        private void DocumentTree_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
        }

        /// <summary>
        /// Tracks the node under the pointer. Reaching a different node hides any shown tooltip and
        /// restarts the hover delay, but only for file nodes. Moving within the same node does
        /// nothing, so small movements don't keep resetting the delay.
        /// </summary>
        private void DocumentTree_MouseMove(object sender, MouseEventArgs e)
        {
            var node = m_documentTree.GetNodeAt(e.X, e.Y);
            var doc = node?.Tag as BatchDocumentInfo;
            if (node != m_hoverNode)
            {
                m_hoverNode = node;
                m_hoverDoc = doc;
                m_hoverTimer.Stop();
                HideTooltip();
                if (doc != null)
                    m_hoverTimer.Start();
            }
        }

        /// <summary>
        /// One-shot: the timer stops itself, then the tooltip is shown for the file that was last
        /// hovered, if any.
        /// </summary>
        private void HoverTimer_Tick(object sender, EventArgs e)
        {
            m_hoverTimer.Stop();
            if (m_hoverDoc != null)
                ShowTooltip(m_hoverDoc);
        }

        /// <summary>
        /// Hides the window rather than disposing it; ShowTooltip reuses it.
        /// </summary>
        private void HideTooltip()
        {
            if (m_tooltipForm != null && m_tooltipForm.Visible)
                m_tooltipForm.Hide();
        }

        /// <summary>
        /// Loads the thumbnail and description (or takes them from the cache), then rebuilds the
        /// window's content and places it near the cursor. Loading can take a while, so the pointer
        /// is checked again before showing. If the pointer has left the node, the data stays cached
        /// and nothing appears.
        /// </summary>
        private void ShowTooltip(BatchDocumentInfo doc)
        {
            if (string.IsNullOrWhiteSpace(doc.FullPath))
                return;

            // The result is cached even when the thumbnail or description is null, so a slow or
            // failed load is paid only on the first hover.
            if (!m_tooltipCache.TryGetValue(doc.FullPath, out var data))
            {
                data = LoadTooltipData(doc.FullPath);
                m_tooltipCache[doc.FullPath] = data;
            }

            if (!IsHoveringNode(doc))
                return;

            if (m_tooltipForm == null)
            {
                // A 1-pixel padding lets the window's own back colour show around the content as a
                // thin border, black in dark mode.
                m_tooltipForm = new TooltipWindow
                {
                    BackColor = _theme.IsDarkMode ? Color.Black : _theme.ButtonBorder,
                    ForeColor = _theme.ContentForeground,
                    Padding = new Padding(1)
                };
            }

            // Old content is cleared and rebuilt on every show, because each file needs a
            // different picture and text.
            m_tooltipForm.SuspendLayout();
            m_tooltipForm.Controls.Clear();

            var contentLayout = new TableLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 2,
                RowCount = 1,
                Dock = DockStyle.Fill,
                BackColor = _theme.ContentBackground,
                Padding = new Padding(6)
            };
            contentLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            contentLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            var thumbnailBox = new PictureBox
            {
                Size = new Size(96, 72),
                SizeMode = PictureBoxSizeMode.Zoom,
                BackColor = _theme.ContentBackground,
                Image = data.thumb
            };
            contentLayout.Controls.Add(thumbnailBox, 0, 0);

            var textLayout = new TableLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 1,
                RowCount = 2,
                Padding = new Padding(6, 0, 0, 0)
            };
            textLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            textLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            textLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            var titleLabel = new Label
            {
                AutoSize = true,
                Text = GetDocNodeText(doc),
                Font = new Font(m_tooltipForm.Font, FontStyle.Bold),
                ForeColor = _theme.ContentForeground,
                MaximumSize = new Size(260, 0)
            };
            textLayout.Controls.Add(titleLabel, 0, 0);

            var descriptionLabel = new Label
            {
                AutoSize = true,
                Text = string.IsNullOrWhiteSpace(data.description) ? string.Empty : data.description,
                ForeColor = _theme.ContentForeground,
                MaximumSize = new Size(260, 0),
                Margin = new Padding(0, 4, 0, 0)
            };
            textLayout.Controls.Add(descriptionLabel, 0, 1);

            contentLayout.Controls.Add(textLayout, 1, 0);

            m_tooltipForm.Controls.Add(contentLayout);
            m_tooltipForm.ResumeLayout();
            // AutoSize is turned on after the content is added. PerformLayout then fixes Width and
            // Height before GetTooltipPosition uses them.
            m_tooltipForm.AutoSize = true;
            m_tooltipForm.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_tooltipForm.PerformLayout();
            m_tooltipForm.Location = GetTooltipPosition();
            m_tooltipForm.Show();
            m_tooltipForm.BringToFront();
        }

        /// <summary>
        /// True only when the pointer is inside the tree's client area and over the node whose tag
        /// is this very record. Any exception counts as not hovering.
        /// </summary>
        private bool IsHoveringNode(BatchDocumentInfo doc)
        {
            try
            {
                var mouseClient = m_documentTree.PointToClient(Cursor.Position);
                if (!m_documentTree.ClientRectangle.Contains(mouseClient))
                    return false;
                var node = m_documentTree.GetNodeAt(mouseClient);
                return node != null && node.Tag == doc;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Places the tooltip 12 px right of and below the cursor. If it would cross the right or
        /// bottom of the working area of the tree's screen, it flips to the left of or above the
        /// cursor, but never past the left or top edge. For example, with the cursor at x 1800, a
        /// width of 300 and a right edge at 1920, 1812 + 300 exceeds 1920, so x becomes max(left,
        /// 1800 − 300 − 12) = 1488.
        /// </summary>
        private Point GetTooltipPosition()
        {
            const int offset = 12;

            try
            {
                var treeScreen = Screen.FromControl(m_documentTree);
                var workArea = treeScreen.WorkingArea;

                var pos = Cursor.Position;
                pos.Offset(offset, offset);

                var tooltipWidth = m_tooltipForm.Width;
                var tooltipHeight = m_tooltipForm.Height;

                if (pos.X + tooltipWidth > workArea.Right)
                    pos.X = Math.Max(workArea.Left, Cursor.Position.X - tooltipWidth - offset);

                if (pos.Y + tooltipHeight > workArea.Bottom)
                    pos.Y = Math.Max(workArea.Top, Cursor.Position.Y - tooltipHeight - offset);

                return pos;
            }
            catch
            {
                // On any failure the plain 12-pixel offset is used, without any screen clamping.
                var fallback = Cursor.Position;
                fallback.Offset(offset, offset);
                return fallback;
            }
        }

        /// <summary>
        /// Inventor's own thumbnail is tried only for files already open in Inventor. The read is
        /// retried while it returns null, up to 20 times with 100 ms sleeps, so about 2 s at most,
        /// on the UI thread. The description is read only for open files too. Files that aren't
        /// open, or that give no thumbnail, get a 96×72 shell thumbnail instead.
        /// </summary>
        private (Bitmap thumb, string description) LoadTooltipData(string fullPath)
        {
            Bitmap thumb = null;
            string description = null;

            Document document = FindOpenDocument(fullPath);
            if (document != null)
            {
                try
                {
                    for (int attempt = 0; attempt < 20 && thumb == null; attempt++)
                    {
                        thumb = DocumentThumbnailHelper.ReadThumbnail(document);
                        if (thumb == null)
                        {
                            // DoEvents keeps the dialog repainting during the wait. It also lets
                            // queued events such as tree clicks run before this method returns.
                            System.Windows.Forms.Application.DoEvents();
                            System.Threading.Thread.Sleep(100);
                        }
                    }

                    description = ReadDescription(document);
                }
                catch
                {
                    // Ignore thumbnail and description read failures and fall back to shell thumbnails.
                }
            }

            if (thumb == null)
                thumb = TryLoadShellThumbnail(fullPath, 96, 72);

            return (thumb, description);
        }

        /// <summary>
        /// Linear scan of Inventor's open documents comparing full paths, ignoring case. Returns
        /// null when the file isn't open.
        /// </summary>
        private Document FindOpenDocument(string fullPath)
        {
            foreach (Document doc in m_inventorApp.Documents)
            {
                try
                {
                    if (string.Equals(doc.FullFileName, fullPath, StringComparison.OrdinalIgnoreCase))
                        return doc;
                }
                catch
                {
                    // Ignore documents that do not expose a file name.
                }
            }

            return null;
        }

        /// <summary>
        /// Asks the Windows shell for a thumbnail through IShellItemImageFactory. The GUID passed
        /// is the interface ID declared on that interface below, which is what allows the cast. A
        /// non-zero HRESULT, a null object or handle, or any exception gives null. The shell item
        /// is released in finally on every path after creation.
        /// </summary>
        private static Bitmap TryLoadShellThumbnail(string filePath, int width, int height)
        {
            try
            {
                var guid = new Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b");
                int hr = ShellHelper.SHCreateItemFromParsingName(filePath, IntPtr.Zero, ref guid, out object shellItemObj);
                if (hr != 0 || shellItemObj == null)
                    return null;
                var shellItem = (ShellHelper.IShellItemImageFactory)shellItemObj;
                try
                {
                    var size = new ShellHelper.NativeSize { cx = width, cy = height };
                    hr = shellItem.GetImage(size, 0x00000000, out IntPtr hBitmap);
                    if (hr != 0 || hBitmap == IntPtr.Zero)
                        return null;
                    try
                    {
                        // FromHbitmap makes a GDI+ image from the handle. A second copy into a new
                        // Bitmap lets the temporary image be disposed and the handle deleted while
                        // the returned bitmap stays usable.
                        using (var temp = Image.FromHbitmap(hBitmap))
                        {
                            return new Bitmap(temp);
                        }
                    }
                    finally
                    {
                        // The HBITMAP returned by the shell belongs to the caller, so it is
                        // deleted here whether or not the copy succeeded.
                        ShellHelper.DeleteObject(hBitmap);
                    }
                }
                finally
                {
                    Marshal.FinalReleaseComObject(shellItem);
                }
            }
            catch
            {
                // Ignore shell thumbnail failures and return no image.
                return null;
            }
        }

        /// <summary>
        /// Reads a document thumbnail from the Inventor document.
        /// Converts the IPictureDisp COM object to a standard .NET Bitmap via
        /// AxHost.GetPictureFromIPicture.
        /// Returns null when no thumbnail is available.
        /// </summary>
        private static Bitmap ReadInventorThumbnail(Document document)
        {
            try
            {
                object thumbnailDisp = document?.Thumbnail;
                if (thumbnailDisp == null)
                    return null;

                // Use reflection to invoke AxHost.GetPictureFromIPicture static
                // method — this is the .NET framework's own IPictureDisp→Bitmap
                // converter, so no COM wrapper or type-library registration is needed.
                return ThumbnailAxHostConverter.Convert(thumbnailDisp);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Converts an IPictureDisp RCW to a .NET Bitmap by calling
        /// AxHost.GetPictureFromIPicture. The method lookup is done once
        /// and cached in a static field.
        /// </summary>
        private sealed class ThumbnailAxHostConverter : AxHost
        {
            /// <summary>
            /// GetPictureFromIPicture is a non-public static member of AxHost, so it is found by
            /// reflection with the NonPublic and Static flags. If it is not found, the field is
            /// null and Convert returns null.
            /// </summary>
            private static readonly MethodInfo s_getPicture =
                typeof(AxHost).GetMethod("GetPictureFromIPicture",
                    BindingFlags.Static | BindingFlags.NonPublic);

            /// <summary>
            /// Exists only to satisfy AxHost's required base constructor. Convert is static, so no
            /// instance is ever needed.
            /// </summary>
            private ThumbnailAxHostConverter() : base(string.Empty)
            {
            }

            internal static Bitmap Convert(object pictureDisp)
            {
                try
                {
                    // The result is cast with "as", so anything that isn't a Bitmap gives null, as
                    // does any exception from the invoked method.
                    return s_getPicture?.Invoke(null, new object[] { pictureDisp }) as Bitmap;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>Reads the "Description" from Design Tracking Properties / Summary Information.</summary>
        private static string ReadDescription(Document document)
        {
            // Scans property sets whose name contains "Design Tracking" or "Summary", ignoring
            // case. It returns the first non-blank Description in enumeration order; a set without
            // that property, or with a blank value, is skipped. Returns null when nothing is found
            // or the sets can't be read.
            try
            {
                var doc = document as Document;
                if (doc == null) return null;

                foreach (PropertySet ps in doc.PropertySets)
                {
                    // The description tends to live in "Design Tracking Properties" or "Summary Information"
                    if (ps.Name.IndexOf("Design Tracking", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        ps.Name.IndexOf("Summary", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        try
                        {
                            var desc = ps["Description"];
                            var value = desc.Value?.ToString();
                            if (!string.IsNullOrWhiteSpace(value))
                                return value;
                        }
                        catch
                        {
                            // ignore property read failures and continue scanning property sets
                        }
                    }
                }
            }
            catch
            {
                // Ignore property set enumeration failures and return no description.
            }

            return null;
        }

        /// <summary>
        /// Points the options panel at the new selection. For a category node, the targets are its
        /// direct file children, the name comes from its tag and the type from the parent's tag.
        /// For a type node, the panel is hidden and the targets cleared, so every edit handler then
        /// returns early. For a file node, the single target comes from the tag, the name from the
        /// record and the type from the grandparent's tag.
        /// </summary>
        private void DocumentTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node == null)
                return;

            if (e.Node.Tag is CategoryNodeTag categoryTag)
            {
                if (categoryTag.IsCategory)
                {
                    m_categoryPanel.Visible = true;
                    m_isLeafSelection = false;
                    m_selectedNode = e.Node;
                    m_targetDocs = GetLeafDocuments(e.Node);
                    m_selectedCategoryName = categoryTag.CategoryName;
                    // The parent of a category node is always a type node, whose tag's
                    // CategoryName holds the type name such as "Profiles".
                    m_selectedCategoryType = ((e.Node.Parent?.Tag as CategoryNodeTag)?.CategoryName);
                    PopulateSelectionSettings();
                }
                else
                {
                    m_categoryPanel.Visible = false;
                    m_selectedNode = null;
                    m_targetDocs = null;
                    m_selectedCategoryName = null;
                    m_selectedCategoryType = null;
                }
                return;
            }

            if (e.Node.Tag is BatchDocumentInfo doc)
            {
                m_categoryPanel.Visible = true;
                m_isLeafSelection = true;
                m_selectedNode = e.Node;
                m_targetDocs = new List<BatchDocumentInfo> { doc };
                // Taken from the record, so an uncategorized file gives an empty name, just as an
                // uncategorized group's tag does.
                m_selectedCategoryName = doc.CategoryName;
                m_selectedCategoryType = ((e.Node.Parent?.Parent?.Tag as CategoryNodeTag)?.CategoryName);
                PopulateSelectionSettings();
            }
        }

        /// <summary>
        /// Only direct children are read; category nodes hold file nodes only, so that covers the
        /// whole group.
        /// </summary>
        private static List<BatchDocumentInfo> GetLeafDocuments(TreeNode categoryNode)
        {
            var result = new List<BatchDocumentInfo>();
            foreach (TreeNode child in categoryNode.Nodes)
            {
                if (child.Tag is BatchDocumentInfo doc)
                    result.Add(doc);
            }
            return result;
        }

        /// <summary>
        /// Counts the checked direct file children; used for the "(n affected)" text. A null node
        /// gives 0.
        /// </summary>
        private static int CountCheckedLeafDocuments(TreeNode categoryNode)
        {
            if (categoryNode == null) return 0;
            var count = 0;
            foreach (TreeNode child in categoryNode.Nodes)
            {
                if (child.Tag is BatchDocumentInfo && child.Checked)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Refreshes the customise radio text after check changes. It is skipped while populating
        /// or with no targets. For example, category "Steel beams" with 4 of 6 files checked gives
        /// "Customize for this Steel beams group (4 affected)".
        /// </summary>
        private void UpdateCustomiseRadioLabel()
        {
            if (m_populating || m_targetDocs == null || m_targetDocs.Count == 0)
                return;
            if (m_isLeafSelection)
            {
                m_customiseCategoryRadio.Text = "Customize for this file (1 affected)";
                return;
            }
            var categoryName = m_selectedCategoryName ?? string.Empty;
            var isUncategorized = string.IsNullOrWhiteSpace(categoryName);
            var checkedCount = CountCheckedLeafDocuments(m_selectedNode);
            m_customiseCategoryRadio.Text = isUncategorized
                ? $"Customize for this uncategorized group ({checkedCount} affected)"
                : $"Customize for this {categoryName} group ({checkedCount} affected)";
        }

        /// <summary>
        /// Loads the current targets' template, sheet size, orientation and view options into the
        /// panel. Values come from the first target that has overrides, else from the category's
        /// mapping, else from a new mapping's defaults. m_populating is held for the whole load,
        /// and released in finally, so control changes don't call back into the push handlers.
        /// </summary>
        private void PopulateSelectionSettings()
        {
            if (m_targetDocs == null || m_targetDocs.Count == 0)
                return;

            m_populating = true;
            try
            {
                // Only the first target is used for the name label and the template display, so a
                // group shows its first file's resolved template.
                var firstDoc = m_targetDocs[0];
                var categoryName = m_selectedCategoryName ?? string.Empty;
                var isUncategorized = string.IsNullOrWhiteSpace(categoryName);

                m_categoryNameLabel.Text = m_isLeafSelection
                    ? firstDoc.FileName
                    : isUncategorized ? "Uncategorized" : "Category: " + categoryName;

                var resolvedTemplate = ResolveTemplateForDocument(firstDoc);
                UpdateCategoryTemplateDisplay(firstDoc, resolvedTemplate);
                // Starts the delayed read of the template's sheet size and orientation, which
                // later rewrites the first item of both combos.
                UpdateTemplateSheetSize(resolvedTemplate);

                // The first target with overrides speaks for the whole group; other targets in the
                // group may hold different overrides.
                var fileOverrides = m_targetDocs.FirstOrDefault(d => d.CustomOverrides != null);
                var categoryDefaults = FindCategoryDefaults(categoryName);

                var sheetSizeLabel = fileOverrides?.SheetSizeOverride ?? categoryDefaults?.SheetSizeLabel;
                // Stored labels are matched by item text. A missing label, or one not in the list,
                // selects index 0, which means "use the template".
                var sheetSizeIndex = sheetSizeLabel != null ? m_categorySheetSizeCombo.Items.IndexOf(sheetSizeLabel) : -1;
                m_categorySheetSizeCombo.SelectedIndex = sheetSizeIndex >= 0 ? sheetSizeIndex : 0;

                var orientationLabel = fileOverrides?.OrientationOverride ?? categoryDefaults?.OrientationLabel;
                var orientationIndex = orientationLabel != null ? m_categoryOrientationCombo.Items.IndexOf(orientationLabel) : -1;
                m_categoryOrientationCombo.SelectedIndex = orientationIndex >= 0 ? orientationIndex : 0;

                // Defaults are shown only when no target has overrides. A single customised file
                // in a group puts the group's panel into customise mode.
                var showDefaults = fileOverrides == null;
                var canCustomize = true;

                m_useCategoryDefaultsRadio.Enabled = canCustomize;
                m_useCategoryDefaultsRadio.Checked = showDefaults || !canCustomize;
                m_customiseCategoryRadio.Enabled = canCustomize;
                m_customiseCategoryRadio.Checked = !showDefaults && canCustomize;
                
                // A file selection always counts as 1 affected; a group counts only its checked
                // files.
                var checkedCount = m_isLeafSelection ? 1 : CountCheckedLeafDocuments(m_selectedNode);
                m_customiseCategoryRadio.Text = m_isLeafSelection
                    ? "Customize for this file (1 affected)"
                    : isUncategorized ? $"Customize for this uncategorized group ({checkedCount} affected)" : $"Customize for this {categoryName} group ({checkedCount} affected)";

                // Populate inline options from overrides or defaults.
                var source = fileOverrides?.CustomOverrides ?? categoryDefaults ?? new CategoryTemplateMapping();
                PopulateInlineOptions(source);

                UpdateCategoryOptionGroupVisibility();
                m_catOptionsPanel.Visible = true;
                // Set before SetInlineOptionsEnabled, which reads it.
                m_defaultValuesReadOnly = showDefaults;
                m_defaultValuesLabel.Visible = showDefaults;
                SetInlineOptionsEnabled(!showDefaults && canCustomize);

                // Model dimensions are hidden and cleared for the Assemblies type. This runs after
                // the options are loaded, so it overrides whatever the source held.
                var isAssembliesCategory = string.Equals(m_selectedCategoryType, "Assemblies", StringComparison.OrdinalIgnoreCase);
                m_catModelDimensionsCheckBox.Visible = !isAssembliesCategory;
                if (isAssembliesCategory)
                    m_catModelDimensionsCheckBox.Checked = false;
            }
            finally
            {
                m_populating = false;
            }
        }

        /// <summary>
        /// Sets Enabled on every option control. Because m_defaultValuesReadOnly also enables them,
        /// the controls stay usable in read-only mode, and InlineOption_Changed reverts edits
        /// instead. Dependent controls follow their parent box: break-ISO needs Break side view,
        /// precision needs override precision, and profile ISO needs profile side view.
        /// </summary>
        private void SetInlineOptionsEnabled(bool enabled)
        {
            // Controls must stay enabled while displaying read-only default values.
            var shouldBeEnabled = enabled || m_defaultValuesReadOnly;

            m_catBestFitRadio.Enabled = shouldBeEnabled;
            m_catNsEnIsoRadio.Enabled = shouldBeEnabled;
            m_catDefinedInDrawingRadio.Enabled = shouldBeEnabled;
            m_catViewLabelCheckBox.Enabled = shouldBeEnabled;
            m_catShadedCheckBox.Enabled = shouldBeEnabled;
            m_catAutoDimensionCheckBox.Enabled = shouldBeEnabled;
            m_catModelDimensionsCheckBox.Enabled = shouldBeEnabled;
            m_catApplyIsoExtentDimensionsCheckBox.Enabled = shouldBeEnabled;
            m_categorySheetSizeCombo.Enabled = shouldBeEnabled;
            m_categoryOrientationCombo.Enabled = shouldBeEnabled;
            m_catProfilesHiddenLinesCheckBox.Enabled = shouldBeEnabled;
            m_catBreakViewCheckBox.Enabled = shouldBeEnabled;
            m_catBreakIsoViewCheckBox.Enabled = shouldBeEnabled && m_catBreakViewCheckBox.Checked;
            m_catProfilesOverridePrecisionCheckBox.Enabled = shouldBeEnabled;
            m_catProfilesPrecisionComboBox.Enabled = shouldBeEnabled && m_catProfilesOverridePrecisionCheckBox.Checked;
            m_catBreakSymbolCountComboBox.Enabled = shouldBeEnabled;
            m_catBreakGapNumericUpDown.Enabled = shouldBeEnabled;
            m_catBreakDisplayLevelNumericUpDown.Enabled = shouldBeEnabled;
            m_catBreakStructuralRadio.Enabled = shouldBeEnabled;
            m_catBreakRectangularRadio.Enabled = shouldBeEnabled;
            m_catFlatPatternViewCheckBox.Enabled = shouldBeEnabled;
            m_catSheetMetalHiddenLinesCheckBox.Enabled = shouldBeEnabled;
            m_catMakeScaleBiggerCheckBox.Enabled = shouldBeEnabled;
            m_catProfileSideViewCheckBox.Enabled = shouldBeEnabled;
            m_catProfileIsoViewCheckBox.Enabled = shouldBeEnabled && m_catProfileSideViewCheckBox.Checked;
            m_catSheetMetalSideViewCheckBox.Enabled = shouldBeEnabled;
            m_catSheetMetalIsoViewCheckBox.Enabled = shouldBeEnabled;
            m_catPartAssemblySideViewCheckBox.Enabled = shouldBeEnabled;
            m_catPartAssemblyIsoViewCheckBox.Enabled = shouldBeEnabled;
            m_catPartAssemblyHiddenLinesCheckBox.Enabled = shouldBeEnabled;
            m_catProfilePartsListCheckBox.Enabled = shouldBeEnabled;
            m_catSheetMetalPartsListCheckBox.Enabled = shouldBeEnabled;
            m_catPartAssemblyPartsListCheckBox.Enabled = shouldBeEnabled;
            m_catProfileGroup.Enabled = shouldBeEnabled;
            m_catSheetMetalGroup.Enabled = shouldBeEnabled;
            m_catPartAssemblyGroup.Enabled = shouldBeEnabled;
        }

        /// <summary>
        /// Copies a mapping into the controls without looking at the selected type. The side, ISO
        /// and parts-list flags go into all three groups, so whichever group is visible shows the
        /// right values.
        /// </summary>
        private void PopulateInlineOptions(CategoryTemplateMapping source)
        {
            m_catViewLabelCheckBox.Checked = source.ViewLabelVisibility;
            m_catShadedCheckBox.Checked = source.BaseViewShaded;
            m_catAutoDimensionCheckBox.Checked = source.AutoDimension;
            m_catModelDimensionsCheckBox.Checked = source.ModelDimensions;
            m_catApplyIsoExtentDimensionsCheckBox.Checked = source.ApplyIsoExtentDimensions;

            var mode = source.LayoutScaleMode ?? "NsEnIso";
            m_catBestFitRadio.Checked = string.Equals(mode, "BestFit", StringComparison.OrdinalIgnoreCase);
            // A null or empty mode selects NS-EN ISO; names are compared ignoring case.
            m_catNsEnIsoRadio.Checked = string.Equals(mode, "NsEnIso", StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(source.LayoutScaleMode);
            m_catDefinedInDrawingRadio.Checked = string.Equals(mode, "DefinedInDrawing", StringComparison.OrdinalIgnoreCase);
            m_catProfilesHiddenLinesCheckBox.Checked = source.ProfilesHiddenLinesRemoved;
            m_catBreakViewCheckBox.Checked = source.BreakView;
            m_catBreakIsoViewCheckBox.Checked = source.BreakIsoView;
            m_catBreakIsoViewCheckBox.Enabled = source.BreakView;
            m_catProfilesOverridePrecisionCheckBox.Checked = source.ProfilesOverridePrecision;
            // Clamps keep indexes and values inside the control ranges, because an out-of-range
            // SelectedIndex or Value throws. For example, precision 7 selects index 4, and a break
            // symbol count of 0 selects index 0, which is 1 symbol.
            m_catProfilesPrecisionComboBox.SelectedIndex = Math.Clamp(source.ProfilesPrecision, 0, 4);
            m_catProfilesPrecisionComboBox.Enabled = source.ProfilesOverridePrecision;
            m_catBreakSymbolCountComboBox.SelectedIndex = Math.Clamp(source.ProfilesBreakSymbolCount - 1, 0, 2);
            // The gap is clamped as a double to 1–50 before the decimal cast. The display level is
            // clamped to 1–10.
            m_catBreakGapNumericUpDown.Value = (decimal)Math.Clamp(source.ProfilesBreakGapMm, 1, 50);
            m_catBreakDisplayLevelNumericUpDown.Value = Math.Clamp(source.ProfilesBreakDisplayLevel, 1, 10);
            // The two break radios are set explicitly as a pair, so exactly one of them ends up
            // checked.
            m_catBreakStructuralRadio.Checked = source.ProfilesBreakStructural;
            m_catBreakRectangularRadio.Checked = !source.ProfilesBreakStructural;
            m_catFlatPatternViewCheckBox.Checked = source.ShowFlatPatternView;
            m_catSheetMetalHiddenLinesCheckBox.Checked = source.SheetMetalHiddenLinesRemoved;
            m_catMakeScaleBiggerCheckBox.Checked = source.MakeScaleBigger;

            // ISO is set before side. When CreateSideView is false, the profile side-view handler
            // then clears and disables the profile ISO box, whatever CreateIsoView held.
            m_catProfileIsoViewCheckBox.Checked = source.CreateIsoView;
            m_catProfileSideViewCheckBox.Checked = source.CreateSideView;
            m_catSheetMetalSideViewCheckBox.Checked = source.CreateSideView;
            m_catSheetMetalIsoViewCheckBox.Checked = source.CreateIsoView;
            m_catPartAssemblySideViewCheckBox.Checked = source.CreateSideView;
            m_catPartAssemblyIsoViewCheckBox.Checked = source.CreateIsoView;
            m_catPartAssemblyHiddenLinesCheckBox.Checked = source.OtherPartsHiddenLinesRemoved;
            m_catProfilePartsListCheckBox.Checked = source.PlacePartsList;
            m_catSheetMetalPartsListCheckBox.Checked = source.PlacePartsList;
            m_catPartAssemblyPartsListCheckBox.Checked = source.PlacePartsList;
        }

        /// <summary>
        /// Shows only the group for the selected type; Other parts and Assemblies share one group.
        /// A null type hides all three.
        /// </summary>
        private void UpdateCategoryOptionGroupVisibility()
        {
            var type = m_selectedCategoryType;
            m_catProfileGroup.Visible = string.Equals(type, "Profiles", StringComparison.OrdinalIgnoreCase);
            m_catSheetMetalGroup.Visible = string.Equals(type, "Sheet metal", StringComparison.OrdinalIgnoreCase);
            m_catPartAssemblyGroup.Visible =
                string.Equals(type, "Other parts", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(type, "Assemblies", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes the panel into every target record. With defaults selected it clears the per-file
        /// overrides, sheet size and orientation, but leaves any custom template path in place.
        /// Otherwise each record gets its own new override, built from its own category's mapping.
        /// Its template comes from the custom path, else the category default. The selected sheet
        /// size and orientation labels are stored as well.
        /// </summary>
        private void PushCurrentOptionsToTargets()
        {
            if (m_targetDocs == null)
                return;

            var useDefaults = m_useCategoryDefaultsRadio.Checked;
            var isGroup = !m_isLeafSelection;

            foreach (var doc in m_targetDocs)
            {
                if (useDefaults)
                {
                    // Clear per-file overrides, revert to category defaults.
                    doc.CustomOverrides = null;
                    doc.SheetSizeOverride = null;
                    doc.OrientationOverride = null;
                    m_groupCustomizedDocs.Remove(doc);
                    continue;
                }

                var overrides = CaptureInlineOverrides(doc.CategoryName);
                // The template comes from the record, not from the panel, so a group with mixed
                // custom templates keeps each file's own.
                overrides.TemplatePath = doc.CustomTemplatePath ?? FindCategoryDefaults(doc.CategoryName)?.TemplatePath ?? string.Empty;

                doc.CustomOverrides = overrides;
                doc.SheetSizeOverride = GetSelectedSheetSizeLabel();
                doc.OrientationOverride = GetSelectedOrientationLabel();
                // Group edits are tracked for the category "(*)" mark. A later edit with only this
                // file selected removes it from the set, so it shows its own mark instead.
                if (isGroup) m_groupCustomizedDocs.Add(doc); else m_groupCustomizedDocs.Remove(doc);
            }
        }

        /// <summary>
        /// Shared handler for every option control. It does nothing while populating or with
        /// nothing selected. In read-only mode it reloads the selection, which puts the changed
        /// control back to the default. With customise selected it pushes all options to the
        /// targets and refreshes the node texts.
        /// </summary>
        private void InlineOption_Changed(object sender, EventArgs e)
        {
            if (m_populating || m_targetDocs == null || m_targetDocs.Count == 0)
                return;

            if (m_defaultValuesReadOnly)
            {
                PopulateSelectionSettings();
                return;
            }

            if (m_useCategoryDefaultsRadio.Checked)
                return;

            PushCurrentOptionsToTargets();
            RefreshDocumentNodeText();
        }

        /// <summary>
        /// Handler for both radios. Switching to defaults clears the overrides of all targets, then
        /// reloads from defaults in read-only mode. Switching to customise turns the values
        /// currently shown into new overrides for every target and unlocks the controls, so a group
        /// starts from exactly what it displayed.
        /// </summary>
        private void CategoryUseDefaults_CheckedChanged(object sender, EventArgs e)
        {
            if (m_populating || m_targetDocs == null || m_targetDocs.Count == 0)
                return;

            var usingDefaults = m_useCategoryDefaultsRadio.Checked;
            PushCurrentOptionsToTargets();
            RefreshDocumentNodeText();

            if (usingDefaults)
            {
                m_defaultValuesReadOnly = true;
                PopulateSelectionSettings();
            }
            else
            {
                m_defaultValuesReadOnly = false;
                m_defaultValuesLabel.Visible = false;
                SetInlineOptionsEnabled(true);
            }
        }

        /// <summary>
        /// Lets the user pick a template that applies to every current target. It sets each
        /// target's CustomTemplatePath, and also the template of any override it already has.
        /// Cancelling the file dialog, or having no targets, leaves everything unchanged. The
        /// display and the sheet-size read then follow the chosen file.
        /// </summary>
        private void CategoryBrowseButton_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Title = "Select drawing template";
                dialog.Filter = "Drawing Templates (*.idw;*.dwg)|*.idw;*.dwg|All Files (*.*)|*.*";
                dialog.CheckFileExists = true;

                // Starts in Inventor's templates folder when it exists, otherwise in My Documents.
                var initialDir = !string.IsNullOrWhiteSpace(m_initialTemplateDirectory) && System.IO.Directory.Exists(m_initialTemplateDirectory)
                    ? m_initialTemplateDirectory
                    : System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                dialog.InitialDirectory = initialDir;

                if (dialog.ShowDialog(this) == DialogResult.OK && m_targetDocs != null && m_targetDocs.Count > 0)
                {
                    foreach (var doc in m_targetDocs)
                    {
                        doc.CustomTemplatePath = dialog.FileName;
                        if (doc.CustomOverrides != null)
                            doc.CustomOverrides.TemplatePath = dialog.FileName;
                    }

                    UpdateCategoryTemplateDisplay(m_targetDocs[0], dialog.FileName);
                    UpdateTemplateSheetSize(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Drops the custom template of every target. Existing overrides fall back to the
        /// category's template, or empty. The display then shows whatever
        /// ResolveTemplateForDocument finds for the first target, which may be a fallback template.
        /// </summary>
        private void CategoryClearButton_Click(object sender, EventArgs e)
        {
            if (m_targetDocs == null || m_targetDocs.Count == 0)
                return;

            foreach (var doc in m_targetDocs)
            {
                doc.CustomTemplatePath = null;
                if (doc.CustomOverrides != null)
                    doc.CustomOverrides.TemplatePath = FindCategoryDefaults(doc.CategoryName)?.TemplatePath ?? string.Empty;
            }

            var resolvedTemplate = ResolveTemplateForDocument(m_targetDocs[0]);
            UpdateCategoryTemplateDisplay(m_targetDocs[0], resolvedTemplate);
            UpdateTemplateSheetSize(resolvedTemplate);
        }

        /// <summary>
        /// All option controls share InlineOption_Changed through the event that fits their type.
        /// Radio buttons raise CheckedChanged both when checked and when unchecked, so one radio
        /// switch can push the options twice.
        /// </summary>
        private void WireInlineOptionChangeEvents()
        {
            var controls = new Control[]
            {
                m_catShadedCheckBox, m_catViewLabelCheckBox, m_catAutoDimensionCheckBox,
                m_catModelDimensionsCheckBox, m_catApplyIsoExtentDimensionsCheckBox,
                m_catBestFitRadio, m_catNsEnIsoRadio, m_catDefinedInDrawingRadio,
                m_catProfilesHiddenLinesCheckBox, m_catBreakViewCheckBox, m_catBreakIsoViewCheckBox,
                m_catProfilesOverridePrecisionCheckBox, m_catProfilesPrecisionComboBox,
                m_catBreakSymbolCountComboBox, m_catBreakGapNumericUpDown, m_catBreakDisplayLevelNumericUpDown,
                m_catBreakStructuralRadio, m_catBreakRectangularRadio,
                m_catFlatPatternViewCheckBox, m_catSheetMetalHiddenLinesCheckBox, m_catMakeScaleBiggerCheckBox,
                m_catProfileSideViewCheckBox, m_catProfileIsoViewCheckBox,
                m_catSheetMetalSideViewCheckBox, m_catSheetMetalIsoViewCheckBox,
                m_catPartAssemblySideViewCheckBox, m_catPartAssemblyIsoViewCheckBox,
                m_catPartAssemblyHiddenLinesCheckBox,
                m_catProfilePartsListCheckBox, m_catSheetMetalPartsListCheckBox, m_catPartAssemblyPartsListCheckBox,
                m_categorySheetSizeCombo, m_categoryOrientationCombo
            };
            foreach (var ctrl in controls)
            {
                switch (ctrl)
                {
                    case CheckBox cb:   cb.CheckedChanged += InlineOption_Changed; break;
                    case RadioButton rb: rb.CheckedChanged += InlineOption_Changed; break;
                    case ComboBox combo: combo.SelectedIndexChanged += InlineOption_Changed; break;
                    case NumericUpDown num: num.ValueChanged += InlineOption_Changed; break;
                }
            }
        }

        /// <summary>
        /// Rebuilds node texts after overrides change. A category's text is built from its base
        /// name and child count, plus " (*)" when any child was customised from the group, for
        /// example " Steel beams (4) (*)". File nodes get the per-file text, and get the bold font
        /// if they have none.
        /// </summary>
        private void RefreshDocumentNodeText()
        {
            foreach (TreeNode typeNode in m_documentTree.Nodes)
            {
                foreach (TreeNode categoryNode in typeNode.Nodes)
                {
                    if (categoryNode.Tag is CategoryNodeTag ct && ct.IsCategory)
                    {
                        var hasCustom = categoryNode.Nodes.Cast<TreeNode>()
                            .Any(n => n.Tag is BatchDocumentInfo doc && m_groupCustomizedDocs.Contains(doc));
                        categoryNode.Text = $" {ct.BaseName} ({categoryNode.Nodes.Count}){(hasCustom ? " (*)" : string.Empty)}";
                    }
                    foreach (TreeNode node in categoryNode.Nodes)
                    {
                        if (node.Tag is BatchDocumentInfo doc)
                        {
                            node.Text = GetDocNodeText(doc);
                            node.NodeFont = node.NodeFont ?? new Font(m_documentTree.Font, FontStyle.Bold);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the template's sheet size with a delay. A blank path clears the label and puts
        /// both combos' template entries back at once. Otherwise a placeholder is shown and the 200
        /// ms timer is restarted, so rapid changes read only the last path. The label's Tag holds
        /// the expected path for the stale-result check in SheetSizeTimer_Tick.
        /// </summary>
        private void UpdateTemplateSheetSize(string templatePath)
        {
            var displayPath = string.IsNullOrWhiteSpace(templatePath) ? null : templatePath;
            m_categorySheetSizeLabel.Tag = displayPath;
            m_sheetSizeTimer.Stop();

            if (displayPath == null)
            {
                m_categorySheetSizeLabel.Text = string.Empty;
                SetUseTemplateComboText(null);
                SetOrientationTemplateComboText(null);
                return;
            }

            // Show placeholder immediately, then run reading on background STA thread
            m_categorySheetSizeLabel.Text = "…";
            m_sheetSizeTimer.Tag = displayPath;
            m_sheetSizeTimer.Interval = 200;
            m_sheetSizeTimer.Start();
        }

        /// <summary>
        /// Reads template sheet info on a background STA thread and posts the result back with
        /// BeginInvoke. The result is applied only if the label's Tag still equals this path, so a
        /// slow read for an earlier template can't overwrite a later one. Exceptions inside the
        /// thread are ignored.
        /// </summary>
        private void SheetSizeTimer_Tick(object sender, EventArgs e)
        {
            m_sheetSizeTimer.Stop();
            if (!(m_sheetSizeTimer.Tag is string displayPath))
                return;

            // Run Inventor template reading on a background STA thread
            try
            {
                var thread = new System.Threading.Thread(() =>
                {
                    try
                    {
                        var info = DrawingModule.GetTemplateSheetInfo(m_inventorApp, displayPath);
                        // BeginInvoke needs a window handle; without one the result is dropped.
                        if (IsHandleCreated)
                        {
                            BeginInvoke((Action)(() =>
                            {
                                if (string.Equals(m_categorySheetSizeLabel.Tag as string, displayPath, StringComparison.OrdinalIgnoreCase))
                                {
                                    m_categorySheetSizeLabel.Text = info?.SizeLabel ?? string.Empty;
                                    SetUseTemplateComboText(info?.SizeLabel);
                                    SetOrientationTemplateComboText(info?.OrientationLabel);
                                }
                            }));
                        }
                    }
                    catch { }
                });
                // A background thread doesn't keep the process alive if the dialog closes while a
                // read is running.
                thread.IsBackground = true;
                // The apartment state must be set before Start is called.
                thread.SetApartmentState(System.Threading.ApartmentState.STA);
                thread.Start();
            }
            catch
            {
                // Fallback: run synchronously if thread creation fails
                var info = DrawingModule.GetTemplateSheetInfo(m_inventorApp, displayPath);
                m_categorySheetSizeLabel.Text = info?.SizeLabel ?? string.Empty;
                SetUseTemplateComboText(info?.SizeLabel);
                SetOrientationTemplateComboText(info?.OrientationLabel);
            }
        }

        /// <summary>
        /// Item 0 shows the template's own size, for example "A3", or "Use template" when the size
        /// is unknown. Which index is selected doesn't change.
        /// </summary>
        private void SetUseTemplateComboText(string sizeLabel)
        {
            if (m_categorySheetSizeCombo.Items.Count > 0)
                m_categorySheetSizeCombo.Items[0] = sizeLabel ?? "Use template";
        }

        /// <summary>
        /// Rebuilds the orientation list. The first entry is the template's orientation, or "As in
        /// template", followed by Landscape and Portrait minus the one that matches the template.
        /// The previously selected text is selected again if still present, otherwise index 0. For
        /// example, with a "Landscape" template and Portrait selected, the items become
        /// "Landscape", "Portrait" and Portrait stays selected at index 1. A selected template
        /// entry stays at index 0. Returns without change when the list has fewer than two items.
        /// </summary>
        private void SetOrientationTemplateComboText(string orientationLabel)
        {
            if (m_categoryOrientationCombo.Items.Count < 2)
                return;

            var templateOrientation = string.IsNullOrWhiteSpace(orientationLabel) ? "As in template" : orientationLabel;
            var selectedText = m_categoryOrientationCombo.SelectedIndex > 0
                ? m_categoryOrientationCombo.Items[m_categoryOrientationCombo.SelectedIndex]?.ToString()
                : null;

            // Raised so the index changes caused by clearing and refilling don't reach
            // InlineOption_Changed and overwrite overrides.
            m_populating = true;
            try
            {
                m_categoryOrientationCombo.Items.Clear();
                m_categoryOrientationCombo.Items.Add(templateOrientation);

                foreach (var other in new[] { "Landscape", "Portrait" })
                {
                    if (!string.Equals(other, orientationLabel, StringComparison.OrdinalIgnoreCase))
                        m_categoryOrientationCombo.Items.Add(other);
                }

                var selIndex = selectedText != null ? m_categoryOrientationCombo.Items.IndexOf(selectedText) : 0;
                m_categoryOrientationCombo.SelectedIndex = selIndex >= 0 ? selIndex : 0;
            }
            finally
            {
                m_populating = false;
            }
        }

        /// <summary>
        /// Index 0 (the template entry) or no selection gives null, which callers store as "no
        /// sheet-size override".
        /// </summary>
        private string GetSelectedSheetSizeLabel()
        {
            return m_categorySheetSizeCombo.SelectedIndex <= 0 ? null : m_categorySheetSizeCombo.SelectedItem?.ToString();
        }

        private string GetSelectedOrientationLabel()
        {
            // Same rule as for sheet size: index 0 or no selection means "keep the template's
            // orientation".
            return m_categoryOrientationCombo.SelectedIndex <= 0 ? null : m_categoryOrientationCombo.SelectedItem?.ToString();
        }

        /// <summary>
        /// Pushes the panel into the current targets first, so a customise edit still held in the
        /// controls is kept; with defaults selected this clears their overrides again. Then it
        /// collects the checked files, checks that each one has a template, and closes with OK only
        /// if at least one file remains.
        /// </summary>
        private void StartButton_Click(object sender, EventArgs e)
        {
            PushCurrentOptionsToTargets();
            m_selectedDocuments.Clear();
            CollectSelectedDocuments(m_documentTree.Nodes, m_selectedDocuments);

            if (m_selectedDocuments.Count == 0)
            {
                MessageBox.Show(this, "No model files are selected. Please check at least one model file.",
                    "One drawing file per model file", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var missingTemplates = new List<string>();
            foreach (var doc in m_selectedDocuments)
            {
                // Each file goes through the same resolution chain as the display; a blank result
                // or a file that doesn't exist counts as missing.
                var template = ResolveTemplateForDocument(doc);
                if (string.IsNullOrWhiteSpace(template) || !System.IO.File.Exists(template))
                    missingTemplates.Add(doc.FileName);
            }

            if (missingTemplates.Count > 0)
            {
                // When some templates are missing, the message lists at most five names. For
                // example, with 7 of 10 missing it names 5, adds "... and 2 more.", and a Yes
                // drops the 7 and closes with 3. When all are missing, the message has no list,
                // and a Yes empties the selection, so the check below returns without closing.
                var message = missingTemplates.Count == m_selectedDocuments.Count
                    ? "None of the selected model files have a valid drawing template configured. Please check your template settings."
                    : $"{missingTemplates.Count} model file(s) will be skipped because no valid template could be found:\n\n" +
                      $"{string.Join("\n", missingTemplates.Take(5))}" +
                      $"{(missingTemplates.Count > 5 ? $"\n\n... and {missingTemplates.Count - 5} more." : "")}\n\n" +
                      "Proceed anyway?";

                if (MessageBox.Show(this, message, "One drawing file per model file — Missing Templates",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                    return;

                // Removal matches by file name, the same key the missing list was built from.
                m_selectedDocuments.RemoveAll(doc => missingTemplates.Contains(doc.FileName));
            }

            if (m_selectedDocuments.Count == 0)
                return;

            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Depth-first in tree order, so records come out grouped by type and then by category, as
        /// the tree shows them.
        /// </summary>
        private void CollectSelectedDocuments(TreeNodeCollection nodes, List<BatchDocumentInfo> result)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Tag is BatchDocumentInfo doc && node.Checked)
                    result.Add(doc);
                CollectSelectedDocuments(node.Nodes, result);
            }
        }

        /// <summary>
        /// Builds an override for one record, starting from Clone of the record's category mapping,
        /// or of a new mapping when there is none. CategoryName and every value with a control in
        /// the panel are then overwritten with the current control state.
        /// </summary>
        private CategoryTemplateMapping CaptureInlineOverrides(string categoryName)
        {
            var overrides = (FindCategoryDefaults(categoryName) ?? new CategoryTemplateMapping()).Clone();
            overrides.CategoryName = categoryName;

            // Common view options.
            overrides.ViewLabelVisibility = m_catViewLabelCheckBox.Checked;
            overrides.BaseViewShaded = m_catShadedCheckBox.Checked;
            // One Shaded box drives both base-view and ISO-view shading.
            overrides.IsoViewShaded = m_catShadedCheckBox.Checked;
            overrides.AutoDimension = m_catAutoDimensionCheckBox.Checked;
            overrides.ModelDimensions = m_catModelDimensionsCheckBox.Checked;
            overrides.ApplyIsoExtentDimensions = m_catApplyIsoExtentDimensionsCheckBox.Checked;
            overrides.LayoutScaleMode = m_catBestFitRadio.Checked ? "BestFit"
                : m_catDefinedInDrawingRadio.Checked ? "DefinedInDrawing" : "NsEnIso";

            // Type-specific options.
            overrides.ProfilesHiddenLinesRemoved = m_catProfilesHiddenLinesCheckBox.Checked;
            overrides.BreakView = m_catBreakViewCheckBox.Checked;
            overrides.BreakIsoView = m_catBreakIsoViewCheckBox.Checked;
            overrides.ProfilesOverridePrecision = m_catProfilesOverridePrecisionCheckBox.Checked;
            // The precision index is the precision itself; the symbol index plus 1 is the count.
            // For example, index 2 gives 3 symbols, and no selection gives precision 0 and count
            // 1.
            overrides.ProfilesPrecision = m_catProfilesPrecisionComboBox.SelectedIndex >= 0
                ? m_catProfilesPrecisionComboBox.SelectedIndex : 0;
            overrides.ProfilesBreakSymbolCount = m_catBreakSymbolCountComboBox.SelectedIndex >= 0
                ? m_catBreakSymbolCountComboBox.SelectedIndex + 1 : 1;
            overrides.ProfilesBreakGapMm = (double)m_catBreakGapNumericUpDown.Value;
            overrides.ProfilesBreakDisplayLevel = (int)m_catBreakDisplayLevelNumericUpDown.Value;
            overrides.ProfilesBreakStructural = m_catBreakStructuralRadio.Checked;
            overrides.ShowFlatPatternView = m_catFlatPatternViewCheckBox.Checked;
            overrides.SheetMetalHiddenLinesRemoved = m_catSheetMetalHiddenLinesCheckBox.Checked;
            // One hidden-lines box in the part/assembly group drives both the other-parts and the
            // assembly setting.
            overrides.OtherPartsHiddenLinesRemoved = m_catPartAssemblyHiddenLinesCheckBox.Checked;
            overrides.AssemblyHiddenLinesRemoved = m_catPartAssemblyHiddenLinesCheckBox.Checked;
            overrides.MakeScaleBigger = m_catMakeScaleBiggerCheckBox.Checked;

            // Only the visible group's view and parts-list boxes are read; the other two groups
            // are ignored.
            var (sideView, isoView) = GetActiveViewPair();
            overrides.CreateSideView = sideView.Checked;
            overrides.CreateIsoView = isoView.Checked;
            overrides.PlacePartsList = GetActivePartsListCheckBox().Checked;

            return overrides;
        }

        /// <summary>
        /// Profiles and Sheet metal get their own box. Anything else, including a null type, uses
        /// the part/assembly box.
        /// </summary>
        private CheckBox GetActivePartsListCheckBox()
        {
            var type = m_selectedCategoryType;
            if (string.Equals(type, "Profiles", StringComparison.OrdinalIgnoreCase))
                return m_catProfilePartsListCheckBox;
            if (string.Equals(type, "Sheet metal", StringComparison.OrdinalIgnoreCase))
                return m_catSheetMetalPartsListCheckBox;
            return m_catPartAssemblyPartsListCheckBox;
        }

        /// <summary>
        /// Same type rule as GetActivePartsListCheckBox, returning the side and ISO boxes as a
        /// pair.
        /// </summary>
        private (CheckBox Side, CheckBox Iso) GetActiveViewPair()
        {
            var type = m_selectedCategoryType;
            if (string.Equals(type, "Profiles", StringComparison.OrdinalIgnoreCase))
                return (m_catProfileSideViewCheckBox, m_catProfileIsoViewCheckBox);
            if (string.Equals(type, "Sheet metal", StringComparison.OrdinalIgnoreCase))
                return (m_catSheetMetalSideViewCheckBox, m_catSheetMetalIsoViewCheckBox);
            return (m_catPartAssemblySideViewCheckBox, m_catPartAssemblyIsoViewCheckBox);
        }

        /// <summary>
        /// Shows the resolved template's file name, or "(none)". It marks a fallback when the
        /// configured path, resolved against the config folder, is non-blank, doesn't exist and
        /// differs from what is shown. For example, a category naming a template that no longer
        /// exists while the chain found another file shows that file in the highlight colour, with
        /// a tooltip naming both.
        /// </summary>
        private void UpdateCategoryTemplateDisplay(BatchDocumentInfo doc, string resolvedTemplatePath)
        {
            m_categoryTemplateTextBox.Text = string.IsNullOrWhiteSpace(resolvedTemplatePath)
                ? "(none)"
                : System.IO.Path.GetFileName(resolvedTemplatePath);

            var configured = ResolveConfiguredTemplatePath(doc);
            var configuredResolved = string.IsNullOrWhiteSpace(configured)
                ? string.Empty
                : DrawingModule.ResolveStoredTemplatePath(configured, m_configDirectory);
            var fallbackUsed = !string.IsNullOrWhiteSpace(configuredResolved) && !System.IO.File.Exists(configuredResolved)
                && !string.Equals(configuredResolved, resolvedTemplatePath, StringComparison.OrdinalIgnoreCase);

            m_templateFallbackUsed = fallbackUsed;
            m_categoryTemplateTextBox.ForeColor = fallbackUsed ? _theme.SuccessForeground : _theme.ContentForeground;
            m_toolTip.SetToolTip(m_categoryTemplateTextBox, BuildTemplateTooltip(configured, resolvedTemplatePath, fallbackUsed));
        }

        /// <summary>
        /// Returns the configured path without any existence check: the custom path first, then the
        /// category mapping's template. Null when neither exists.
        /// </summary>
        private string ResolveConfiguredTemplatePath(BatchDocumentInfo doc)
        {
            if (!string.IsNullOrWhiteSpace(doc.CustomTemplatePath))
                return doc.CustomTemplatePath;

            if (!string.IsNullOrWhiteSpace(doc.CategoryName))
            {
                var categoryDefaults = FindCategoryDefaults(doc.CategoryName);
                return categoryDefaults?.TemplatePath;
            }

            return null;
        }

        /// <summary>
        /// Blank resolved path gives a "none" message. A fallback names the configured file and the
        /// full path actually used. Otherwise the tooltip is just the full resolved path.
        /// </summary>
        private static string BuildTemplateTooltip(string configured, string resolved, bool fallbackUsed)
        {
            if (string.IsNullOrWhiteSpace(resolved))
                return "No drawing template resolved.";

            if (fallbackUsed)
            {
                return $"Configured template \"{System.IO.Path.GetFileName(configured)}\" was not found.\n" +
                       $"Using \"{resolved}\" instead.";
            }

            return resolved;
        }

        /// <summary>
        /// Resolution chain that returns the first existing file. The order is: custom path, the
        /// record's category template, any mapping's template in configuration order, the global
        /// template, then Inventor's templates folder. Stored paths are resolved against the config
        /// folder first. Returns an empty string when nothing exists.
        /// </summary>
        private string ResolveTemplateForDocument(BatchDocumentInfo doc)
        {
            if (!string.IsNullOrWhiteSpace(doc.CustomTemplatePath))
            {
                var customResolved = DrawingModule.ResolveStoredTemplatePath(doc.CustomTemplatePath, m_configDirectory);
                if (System.IO.File.Exists(customResolved))
                    return customResolved;
            }

            if (!string.IsNullOrWhiteSpace(doc.CategoryName))
            {
                var categoryDefaults = FindCategoryDefaults(doc.CategoryName);
                if (categoryDefaults != null && !string.IsNullOrWhiteSpace(categoryDefaults.TemplatePath))
                {
                    var catResolved = DrawingModule.ResolveStoredTemplatePath(categoryDefaults.TemplatePath, m_configDirectory);
                    if (System.IO.File.Exists(catResolved))
                        return catResolved;
                }
            }

            // Templates of other categories are tried too, so a file whose own template is missing
            // can end up with another category's template.
            foreach (var mapping in m_configuration.CategoryTemplateMappings)
            {
                if (!string.IsNullOrWhiteSpace(mapping.TemplatePath))
                {
                    var resolved = DrawingModule.ResolveStoredTemplatePath(mapping.TemplatePath, m_configDirectory);
                    if (System.IO.File.Exists(resolved))
                        return resolved;
                }
            }

            if (!string.IsNullOrWhiteSpace(m_configuration.TemplatePath))
            {
                var resolved = DrawingModule.ResolveStoredTemplatePath(m_configuration.TemplatePath, m_configDirectory);
                if (System.IO.File.Exists(resolved))
                    return resolved;
            }

            return ResolveStandardTemplateFromInventorFolder();
        }

        /// <summary>
        /// Picks Standard.idw, then Standard.dwg, then the first .idw and then the first .dwg in
        /// the templates folder, in the order Directory.GetFiles returns them. Any failure, or a
        /// missing folder, gives an empty string.
        /// </summary>
        private string ResolveStandardTemplateFromInventorFolder()
        {
            try
            {
                if (m_cachedTemplatesPath == null)
                    m_cachedTemplatesPath = DrawingModule.ResolveInventorTemplatesFolder(m_inventorApp);
                var templatesDir = m_cachedTemplatesPath;

                if (string.IsNullOrWhiteSpace(templatesDir) || !System.IO.Directory.Exists(templatesDir))
                    return string.Empty;

                var standardIdw = System.IO.Path.Combine(templatesDir, "Standard.idw");
                if (System.IO.File.Exists(standardIdw))
                    return standardIdw;

                var standardDwg = System.IO.Path.Combine(templatesDir, "Standard.dwg");
                if (System.IO.File.Exists(standardDwg))
                    return standardDwg;

                foreach (var pattern in new[] { "*.idw", "*.dwg" })
                {
                    var matches = System.IO.Directory.GetFiles(templatesDir, pattern);
                    if (matches.Length > 0)
                        return matches[0];
                }
            }
            catch
            {
                // Ignore template folder resolution failures and leave the path empty.
            }

            return string.Empty;
        }

        /// <summary>
        /// Looks for a drawing next to the model with the same base name and the template's
        /// extension: ".dwg" for a .dwg template, ".idw" for anything else, including no template.
        /// For example, "Beam.ipt" with an .idw template is matched against "Beam.idw" in the same
        /// folder. The full template chain runs for every file, so this touches the disk several
        /// times per node.
        /// </summary>
        private bool HasExistingDrawing(BatchDocumentInfo doc)
        {
            var drawingDir = System.IO.Path.GetDirectoryName(doc.FullPath);
            var baseName = System.IO.Path.GetFileNameWithoutExtension(doc.FullPath);
            if (string.IsNullOrWhiteSpace(drawingDir) || string.IsNullOrWhiteSpace(baseName))
                return false;

            var templatePath = ResolveTemplateForDocument(doc);
            var templateExt = string.Equals(
                System.IO.Path.GetExtension(templatePath),
                ".dwg",
                StringComparison.OrdinalIgnoreCase)
                ? ".dwg"
                : ".idw";

            return System.IO.File.Exists(System.IO.Path.Combine(drawingDir, baseName + templateExt));
        }

        /// <summary>
        /// Builds the parts drawn around the file name. For example, with position "12", a per-file
        /// override and an existing drawing, the prefix is " Pos 12  (*)  " and the suffix "
        /// (exists)". Group-customised records get no mark here, because their category node shows
        /// it.
        /// </summary>
        private void SplitDocNodeText(BatchDocumentInfo doc, out string prefix, out string suffix)
        {
            var customMark = doc.CustomOverrides != null && !m_groupCustomizedDocs.Contains(doc) ? "(*)  " : string.Empty;
            prefix = " " + (string.IsNullOrWhiteSpace(doc.PositionNumber)
                ? customMark
                : "Pos " + doc.PositionNumber + "  " + customMark);
            suffix = doc.HasExistingDrawing ? "  (exists)" : string.Empty;
        }

        /// <summary>
        /// Used both for node Text and for the tooltip title, so the two always match.
        /// </summary>
        private string GetDocNodeText(BatchDocumentInfo doc)
        {
            SplitDocNodeText(doc, out var prefix, out var suffix);
            return prefix + doc.FileName + suffix;
        }

        /// <summary>
        /// Type and category nodes are drawn by the control. For a file node, the background is
        /// painted, then prefix, bold file name and suffix are drawn left to right, with x advanced
        /// by each measured width. The line is centred vertically using the taller of the two
        /// fonts. NoPrefix shows "&amp;" literally, and NoPadding makes measured widths line up
        /// with drawn text.
        /// </summary>
        private void DocumentTree_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            if (!(e.Node?.Tag is BatchDocumentInfo doc))
            {
                e.DrawDefault = true;
                return;
            }

            var selected = (e.State & TreeNodeStates.Selected) == TreeNodeStates.Selected;
            var hot = (e.State & TreeNodeStates.Hot) == TreeNodeStates.Hot;

            Color textColor;
            if (selected)
            {
                e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
                textColor = SystemColors.HighlightText;
            }
            else
            {
                if (hot)
                {
                    // Hot-tracking uses the highlight colour at alpha 40 of 255, a light tint that
                    // leaves the text readable.
                    using (var hotBrush = new SolidBrush(Color.FromArgb(40, SystemColors.Highlight)))
                        e.Graphics.FillRectangle(hotBrush, e.Bounds);
                }
                textColor = m_documentTree.ForeColor;
            }

            SplitDocNodeText(doc, out var prefix, out var suffix);

            var treeFont = m_documentTree.Font;
            var boldFont = e.Node.NodeFont ?? treeFont;
            var flags = TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine;

            var lineH = Math.Max(treeFont.Height, boldFont.Height);
            int y = e.Bounds.Top + Math.Max(0, (e.Bounds.Height - lineH) / 2);
            int x = e.Bounds.Left;

            // Draw prefix (normal font)
            if (prefix.Length > 0)
            {
                TextRenderer.DrawText(e.Graphics, prefix, treeFont,
                    new Point(x, y), textColor, flags);
                x += TextRenderer.MeasureText(e.Graphics, prefix, treeFont, new Size(int.MaxValue, int.MaxValue), flags).Width;
            }

            // Draw filename (bold)
            TextRenderer.DrawText(e.Graphics, doc.FileName, boldFont,
                new Point(x, y), textColor, flags);
            x += TextRenderer.MeasureText(e.Graphics, doc.FileName, boldFont, new Size(int.MaxValue, int.MaxValue), flags).Width;

            // Draw suffix (normal font)
            if (suffix.Length > 0)
            {
                TextRenderer.DrawText(e.Graphics, suffix, treeFont,
                    new Point(x, y), textColor, flags);
            }

            e.DrawDefault = false;
        }

        /// <summary>
        /// Tooltips for controls whose purpose isn't clear from their text. The profile ISO
        /// tooltips are set where those controls are built.
        /// </summary>
        private void AddTooltips()
        {
            m_toolTip.SetToolTip(m_categoryBrowseButton, "Browse for a drawing template file for this category.");
            m_toolTip.SetToolTip(m_categoryClearButton, "Clear the custom template and use the category default.");
            m_toolTip.SetToolTip(m_useCategoryDefaultsRadio, "Use the template and view settings from configuration.");
            m_toolTip.SetToolTip(m_customiseCategoryRadio, "Override template and view settings for the selected file, or for every file in the category group.");
            m_toolTip.SetToolTip(m_catOptionsPanel, "Values shown while Use category defaults is selected are read-only. Select Customize to edit them.");
            m_toolTip.SetToolTip(m_startButton, "Start creating one drawing file per model file.");
            m_toolTip.SetToolTip(m_keepDrawingsOpenCheckBox, "Keep the created drawings open in Inventor instead of saving and closing them.");
        }

        /// <summary>
        /// ThemeControl runs first and sets every Panel, including the table layouts, transparent;
        /// the tree falls into its default case. So explicit colours for the tree, the options
        /// layout, the category panel and the template box must be set after it. The template box
        /// keeps its fallback highlight if one is active.
        /// </summary>
        private void ApplyTheme()
        {
            BackColor = _theme.FormBackground;
            ForeColor = _theme.ContentForeground;
            ThemeControl(this);
            m_documentTree.BackColor = _theme.ContentBackground;
            m_documentTree.ForeColor = _theme.ContentForeground;
            m_categoryPanel.BackColor = _theme.FormBackground;
            m_categoryTemplateTextBox.BackColor = _theme.ContentBackground;
            m_categoryTemplateTextBox.ForeColor = m_templateFallbackUsed ? _theme.SuccessForeground : _theme.ContentForeground;
            m_previewOptionsLayout.BackColor = _theme.ContentBackground;
            m_defaultValuesLabel.ForeColor = _theme.SectionHeaderForeground;
        }

        /// <summary>
        /// Recursive walk over all child controls. The Panel case also matches TableLayoutPanel and
        /// FlowLayoutPanel. Controls not matched by any case only get the foreground colour.
        /// </summary>
        private void ThemeControl(Control parent)
        {
            foreach (Control ctrl in parent.Controls)
            {
                switch (ctrl)
                {
                    case Button btn:
                        btn.FlatStyle = FlatStyle.Flat;
                        btn.BackColor = _theme.ButtonBackground;
                        btn.ForeColor = _theme.ButtonForeground;
                        btn.FlatAppearance.BorderColor = _theme.ButtonBorder;
                        break;
                    case CheckBox chk:
                        chk.BackColor = Color.Transparent;
                        chk.ForeColor = _theme.ContentForeground;
                        break;
                    case RadioButton rb:
                        rb.BackColor = Color.Transparent;
                        rb.ForeColor = _theme.ContentForeground;
                        break;
                    case GroupBox gb:
                        gb.ForeColor = _theme.ContentForeground;
                        break;
                    case Label lbl:
                        lbl.BackColor = Color.Transparent;
                        lbl.ForeColor = _theme.ContentForeground;
                        break;
                    case TextBox txt:
                        txt.BackColor = _theme.ContentBackground;
                        txt.ForeColor = _theme.ContentForeground;
                        break;
                    case ComboBox cmb:
                        cmb.BackColor = _theme.ContentBackground;
                        cmb.ForeColor = _theme.ContentForeground;
                        break;
                    case Panel panel:
                        panel.BackColor = Color.Transparent;
                        break;
                    default:
                        ctrl.ForeColor = _theme.ContentForeground;
                        break;
                }
                ThemeControl(ctrl);
            }
        }

        /// <summary>
        /// Adds TVS_NOTOOLTIPS to the window style, so the tree's own tooltips for truncated items
        /// don't pop up alongside the custom hover window.
        /// </summary>
        private sealed class NoTooltipTreeView : TreeView
        {
            private const int TVS_NOTOOLTIPS = 0x0080;

            protected override CreateParams CreateParams
            {
                get
                {
                    var cp = base.CreateParams;
                    cp.Style |= TVS_NOTOOLTIPS;
                    return cp;
                }
            }
        }

        /// <summary>
        /// Borderless top-most form that is never activated when shown, so the dialog keeps focus
        /// while it is visible.
        /// </summary>
        private sealed class TooltipWindow : Form
        {
            internal TooltipWindow()
            {
                FormBorderStyle = FormBorderStyle.None;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.Manual;
                TopMost = true;
            }

            protected override bool ShowWithoutActivation => true;

            protected override CreateParams CreateParams
            {
                get
                {
                    var cp = base.CreateParams;
                    cp.ExStyle |= 0x08000000; // WS_EX_NOACTIVATE
                    return cp;
                }
            }
        }

        /// <summary>
        /// Tag for type and category nodes. On type nodes CategoryName holds the type name. On
        /// category nodes it holds the category name, or an empty string for uncategorized groups.
        /// BaseName keeps the display name with any warning mark, which RefreshDocumentNodeText
        /// reuses.
        /// </summary>
        private sealed class CategoryNodeTag
        {
            internal string CategoryName { get; }
            internal bool IsCategory { get; }
            internal string BaseName { get; }

            internal CategoryNodeTag(string categoryName, bool isCategory, string baseName = null)
            {
                CategoryName = categoryName;
                IsCategory = isCategory;
                BaseName = baseName ?? categoryName;
            }
        }

        /// <summary>
        /// Native declarations used only by TryLoadShellThumbnail.
        /// </summary>
        private static class ShellHelper
        {
            [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = true)]
            internal static extern int SHCreateItemFromParsingName(
                [MarshalAs(UnmanagedType.LPWStr)] string pszPath,
                IntPtr pbc,
                ref Guid riid,
                [MarshalAs(UnmanagedType.Interface)] out object ppv);

            /// <summary>
            /// Matches the native SIZE layout: width then height, as two consecutive ints.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            internal struct NativeSize
            {
                public int cx;
                public int cy;
            }

            [ComImport]
            [Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b")]
            [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
            internal interface IShellItemImageFactory
            {
                int GetImage(
                    [In, MarshalAs(UnmanagedType.Struct)] NativeSize size,
                    [In] int flags,
                    out IntPtr phbm);
            }

            /// <summary>
            /// Frees a GDI object handle; here, the bitmap returned by GetImage.
            /// </summary>
            [DllImport("gdi32.dll")]
            internal static extern bool DeleteObject(IntPtr hObject);
        }

    } // class BatchDrawingSelectionDialog
} // namespace DrawingModule.UI
