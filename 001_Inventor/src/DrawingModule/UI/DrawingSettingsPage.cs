/*
 * Settings page that edits drawing-module configuration: per-category and single-drawing defaults,
 * an ordered list of resource-update presets, and flags applied when drawings are saved.
 * SetCategories fills the category dropdown and then LoadValues reads the stored configuration
 * into working copies (m_categorySettings, m_makeOneDrawingDefaults, m_resourcePresets) that the
 * dialogs and editor controls mutate. Save rebuilds a fresh configuration from those copies and
 * the check boxes, compares it with what is on disk, and writes only when something differs.
 * Template paths are stored relative to the configuration file's folder when they lie inside it,
 * and are resolved to absolute paths whenever a dialog or file check needs them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Inventor;
using PropertyTools.Configuration;
using PropertyTools.Modules;
using TextBox = System.Windows.Forms.TextBox;
using Point = System.Drawing.Point;

namespace DrawingModule.UI
{
    public sealed class DrawingSettingsPage : UserControl, IModuleSettingsPage
    {
        /// <summary>
        /// Path of the configuration file; its folder is the base for every relative template path
        /// this page stores or resolves.
        /// </summary>
        private readonly string m_configPath;
        /// <summary>
        /// Preferred folder for drawing templates; ResolveDefaultTemplateDirectory falls back to
        /// the configuration folder when this is blank or missing.
        /// </summary>
        private readonly string m_defaultTemplateDirectory;
        /// <summary>
        /// May be null, in which case the single-drawing dialog gets no active-document context and
        /// the defaults described in EditMakeOneDrawingDefaults apply.
        /// </summary>
        private readonly Inventor.Application m_inventorApp;
        private readonly ComboBox m_categoryComboBox = new ComboBox();
        private readonly Button m_editDefaultsButton = new Button();
        private readonly Button m_makeOneDrawingDefaultsButton = new Button();
        private readonly ListBox m_resourcePresetListBox = new ListBox();
        private readonly Button m_newResourcePresetButton = new Button();
        private readonly Button m_moveResourcePresetUpButton = new Button();
        private readonly Button m_moveResourcePresetDownButton = new Button();
        private readonly ContextMenuStrip m_presetContextMenu = new ContextMenuStrip();
        private readonly TextBox m_resourcePresetNameTextBox = new TextBox();
        private readonly TextBox m_resourceTemplatePathTextBox = new TextBox();
        private readonly Button m_browseResourceTemplateButton = new Button();
        private readonly CheckBox m_applyTitleBlockCheckBox = new CheckBox();
        private readonly TextBox m_titleBlockDefinitionTextBox = new TextBox();
        private readonly CheckBox m_applyBorderCheckBox = new CheckBox();
        private readonly TextBox m_borderDefinitionTextBox = new TextBox();
        private readonly CheckBox m_updateStylesCheckBox = new CheckBox();
        private readonly CheckBox m_applySheetSizeCheckBox = new CheckBox();
        private readonly CheckBox m_repositionPartsListCheckBox = new CheckBox();
        private readonly Button m_browseTitleBlockButton = new Button();
        private readonly Button m_browseBorderButton = new Button();
        /// <summary>
        /// Working copies of per-category defaults keyed case-insensitively by category name, so
        /// "Part" and "part" share one entry. Dialog edits land here and are only persisted when
        /// Save runs.
        /// </summary>
        private readonly Dictionary<string, CategoryTemplateMapping> m_categorySettings
            = new Dictionary<string, CategoryTemplateMapping>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Kept in the same order as m_resourcePresetListBox.Items: RefreshResourcePresetList
        /// rebuilds the list box from this list, and every handler uses the list box's
        /// SelectedIndex to index into it.
        /// </summary>
        private readonly List<UpdateDrawingResourcePreset> m_resourcePresets = new List<UpdateDrawingResourcePreset>();
        private readonly CheckBox m_updateCopiedPropertiesOnSaveCheckBox = new CheckBox();
        private readonly CheckBox m_checkViewLabelPosOnSaveCheckBox = new CheckBox();
        private readonly CheckBox m_keepDrawingOpenCheckBox = new CheckBox();
        private readonly ToolTip m_toolTip = new ToolTip();
        /// <summary>
        /// Never null: SetCategories replaces a null argument with an empty array.
        /// </summary>
        private IReadOnlyList<DocumentCategoryDefinition> m_categories = Array.Empty<DocumentCategoryDefinition>();
        /// <summary>
        /// Reads title block and border names from a template; stays null until
        /// SetReadDefinitionsCallback is called, and BrowseDefinition shows a message instead of
        /// browsing while it is null.
        /// </summary>
        private Func<string, TemplateDefinitionInfo> m_readDefinitions;
        private CategoryTemplateMapping m_makeOneDrawingDefaults;
        private string m_currentCategoryKey;
        /// <summary>
        /// Set while LoadSelectedResourcePresetIntoEditor fills the editor, so the change handlers
        /// it triggers do not write half-loaded values back into a preset.
        /// </summary>
        private bool m_updatingResourcePresetEditor;

        /// <summary>
        /// Throws for a null or blank configPath because every path resolution depends on its
        /// folder. A null template directory is stored as empty so later IsNullOrWhiteSpace checks
        /// handle it uniformly.
        /// </summary>
        internal DrawingSettingsPage(string configPath, string defaultTemplateDirectory, Inventor.Application inventorApp = null)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(configPath);
            m_configPath = configPath;
            m_defaultTemplateDirectory = defaultTemplateDirectory ?? string.Empty;
            m_inventorApp = inventorApp;

            Dock = DockStyle.Fill;
            AutoScroll = true;
            Padding = new Padding(8);

            InitializeLayout();
        }

        /// <summary>
        /// The dropdown must be populated before LoadValues so that LoadValues can read the
        /// selected category into m_currentCategoryKey and enable the Edit button accordingly.
        /// </summary>
        public void SetCategories(IReadOnlyList<DocumentCategoryDefinition> categories)
        {
            m_categories = categories ?? Array.Empty<DocumentCategoryDefinition>();
            PopulateCategoryDropdown();
            LoadValues();
        }

        /// <summary>
        /// Without this callback the title block and border Browse buttons only show an information
        /// message.
        /// </summary>
        internal void SetReadDefinitionsCallback(Func<string, TemplateDefinitionInfo> callback)
        {
            m_readDefinitions = callback;
        }

        /// <summary>
        /// Reads the configuration currently on disk and compares it field by field with the one
        /// built from the page; an unchanged page therefore leaves the file untouched. The
        /// top-level TemplatePath is not part of the comparison, so a difference only there does
        /// not trigger a write.
        /// </summary>
        public void Save()
        {
            var newConfig = BuildConfigurationForSave();
            var currentConfig = DrawingConfigStore.Load(m_configPath);

            if (ConfigurationsEqual(currentConfig, newConfig))
            {
                return;
            }

            DrawingConfigStore.Save(newConfig, m_configPath);
        }

        /// <summary>
        /// Builds the page from stacked Top-docked blocks. The Make Drawing(s) group uses a
        /// four-column grid: row 0 holds the single-drawing label and button spanning all columns,
        /// row 1 holds the category label, dropdown, category Edit button and the Keep-open check
        /// box.
        /// </summary>
        private void InitializeLayout()
        {
            var intro = new Label
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                Text = "Configure Drawing module defaults and resource update presets.",
                Padding = new Padding(0, 8, 0, 8)
            };

            var makeOneDrawingGroup = new GroupBox
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Text = "Make Drawing(s)",
                Padding = new Padding(10, 8, 10, 10),
                Margin = new Padding(0, 0, 0, 10)
            };

            var makeDrawingsGrid = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                ColumnCount = 4,
                RowCount = 2,
                Margin = Padding.Empty,
                Padding = Padding.Empty
            };
            makeDrawingsGrid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            makeDrawingsGrid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            makeDrawingsGrid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            makeDrawingsGrid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            var makeOneDrawingRow = new FlowLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Margin = new Padding(0, 0, 0, 10),
                Padding = Padding.Empty
            };

            var makeOneDrawingLabel = new Label
            {
                AutoSize = true,
                Text = "Make one drawing:",
                Anchor = AnchorStyles.Left,
                Margin = new Padding(0, 6, 12, 0)
            };

            makeOneDrawingRow.Controls.Add(makeOneDrawingLabel);

            m_makeOneDrawingDefaultsButton.AutoSize = true;
            m_makeOneDrawingDefaultsButton.Text = "Edit defaults..";
            m_makeOneDrawingDefaultsButton.Margin = new Padding(0, 0, 0, 0);
            m_makeOneDrawingDefaultsButton.AccessibleName = "Edit Make one drawing defaults";
            m_makeOneDrawingDefaultsButton.AccessibleDescription = "Opens the Make one drawing options dialog to configure the global defaults.";
            // Lambdas ignore the event arguments; the handler works only on page state.
            m_makeOneDrawingDefaultsButton.Click += (_, _) => EditMakeOneDrawingDefaults();

            makeOneDrawingRow.Controls.Add(m_makeOneDrawingDefaultsButton);
            makeDrawingsGrid.Controls.Add(makeOneDrawingRow, 0, 0);
            // Spanning all four columns keeps the single-drawing row from widening the first
            // column and pushing the category controls to the right.
            makeDrawingsGrid.SetColumnSpan(makeOneDrawingRow, 4);

            var makeDrawingsLabel = new Label
            {
                AutoSize = true,
                Text = "Make drawings category:",
                Anchor = AnchorStyles.Left,
                Margin = new Padding(0, 6, 12, 0)
            };

            m_categoryComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // The combo box holds DocumentCategoryDefinition objects and shows their Name
            // property; SelectedItem is cast back to that type elsewhere.
            m_categoryComboBox.DisplayMember = nameof(DocumentCategoryDefinition.Name);
            m_categoryComboBox.Width = 220;
            m_categoryComboBox.Margin = new Padding(0, 0, 8, 0);
            m_categoryComboBox.AccessibleName = "Document category";
            m_categoryComboBox.AccessibleDescription = "Select a document category to configure its drawing defaults.";
            m_categoryComboBox.SelectedIndexChanged += CategoryComboBox_SelectedIndexChanged;

            m_editDefaultsButton.AutoSize = true;
            m_editDefaultsButton.Text = "Edit category defaults";
            m_editDefaultsButton.Margin = new Padding(0, 0, 0, 0);
            m_editDefaultsButton.AccessibleName = "Edit Make drawings category defaults";
            m_editDefaultsButton.AccessibleDescription = "Opens the Make drawings options dialog to configure defaults for the selected category.";
            m_editDefaultsButton.Click += (_, _) => EditMakeDrawingDefaults();

            m_keepDrawingOpenCheckBox.AutoSize = true;
            m_keepDrawingOpenCheckBox.Text = "Keep drawings open";
            // Initial state only; LoadValues sets it from the configuration as the inverse of
            // BatchSaveAfterCreation.
            m_keepDrawingOpenCheckBox.Checked = false;
            m_keepDrawingOpenCheckBox.Margin = new Padding(12, 4, 0, 0);
            m_keepDrawingOpenCheckBox.AccessibleName = "Keep drawings open";
            m_keepDrawingOpenCheckBox.AccessibleDescription = "Leave each created drawing open and do not automatically save it.";
            m_toolTip.SetToolTip(
                m_keepDrawingOpenCheckBox,
                "Keep open and do not automatically save the drawing.");

            makeDrawingsGrid.Controls.Add(makeDrawingsLabel, 0, 1);
            makeDrawingsGrid.Controls.Add(m_categoryComboBox, 1, 1);
            makeDrawingsGrid.Controls.Add(m_editDefaultsButton, 2, 1);
            makeDrawingsGrid.Controls.Add(m_keepDrawingOpenCheckBox, 3, 1);
            makeDrawingsGrid.RowCount = 2;
            makeDrawingsGrid.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            makeDrawingsGrid.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            makeOneDrawingGroup.Controls.Add(makeDrawingsGrid);

            var updateResourcesGroup = CreateUpdateResourcesGroupBox();

            var generalGroup = CreateGeneralGroupBox();

            // With Dock = Top, controls added later are placed above those added earlier, so from
            // the top the page shows the intro label, the On save group, the Make Drawing(s) group
            // and finally the resource presets group.
            Controls.Add(updateResourcesGroup);
            Controls.Add(makeOneDrawingGroup);
            Controls.Add(generalGroup);
            Controls.Add(intro);
        }

        /// <summary>
        /// Builds the On save group: a single-column grid holding the two save-time check boxes,
        /// which LoadValues and BuildConfigurationForSave map to UpdateCopiedPropertiesOnSave and
        /// CheckViewLabelPosOnSave.
        /// </summary>
        private GroupBox CreateGeneralGroupBox()
        {
            var groupBox = new GroupBox
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Text = "On save",
                Padding = new Padding(10, 8, 10, 10),
                Margin = new Padding(0, 0, 0, 10),
            };

            var grid = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 1,
                RowCount = 2,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
            };

            m_updateCopiedPropertiesOnSaveCheckBox.AutoSize = true;
            m_updateCopiedPropertiesOnSaveCheckBox.Text = "Update copied model properties on drawing document save";
            m_updateCopiedPropertiesOnSaveCheckBox.Checked = false;
            m_updateCopiedPropertiesOnSaveCheckBox.Dock = DockStyle.Top;
            m_updateCopiedPropertiesOnSaveCheckBox.AccessibleName = "Update copied model properties on save";
            m_updateCopiedPropertiesOnSaveCheckBox.AccessibleDescription = "When checked, runs the Inventor built-in Update Copied Properties command before each drawing save.";

            m_checkViewLabelPosOnSaveCheckBox.AutoSize = true;
            m_checkViewLabelPosOnSaveCheckBox.Text = "Check for drawing view label Pos number updates on save";
            m_checkViewLabelPosOnSaveCheckBox.Checked = false;
            m_checkViewLabelPosOnSaveCheckBox.Dock = DockStyle.Top;
            m_checkViewLabelPosOnSaveCheckBox.AccessibleName = "Check for drawing view label Pos number updates on save";
            m_checkViewLabelPosOnSaveCheckBox.AccessibleDescription = "When checked, checks for pending view label Pos number updates before each drawing save and prompts to run Update views.";

            grid.Controls.Add(m_updateCopiedPropertiesOnSaveCheckBox);
            grid.Controls.Add(m_checkViewLabelPosOnSaveCheckBox);

            groupBox.Controls.Add(grid);
            return groupBox;
        }

        /// <summary>
        /// Builds the resource presets group as two columns: a fixed 200-pixel preset column
        /// (reorder arrows, list, add button) and an editor grid that takes the remaining width.
        /// Every editor control is wired to ResourcePresetEditor_Changed so edits are written into
        /// the selected preset immediately.
        /// </summary>
        private GroupBox CreateUpdateResourcesGroupBox()
        {
            var groupBox = new GroupBox
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Text = "Update Drawing Resources",
                Padding = new Padding(10, 8, 10, 10),
                Margin = Padding.Empty
            };

            var content = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 2,
                RowCount = 1,
                Margin = Padding.Empty,
                Padding = Padding.Empty
            };
            content.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 200f));
            content.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            content.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            var presetColumn = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 2,
                RowCount = 2,
                Margin = new Padding(0, 0, 10, 0),
                Padding = Padding.Empty
            };
            presetColumn.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            presetColumn.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            // The list sits in a fixed 128-pixel row; the add button row below it sizes to its
            // content.
            presetColumn.RowStyles.Add(new RowStyle(SizeType.Absolute, 128f));
            presetColumn.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            var reorderButtons = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoSize = true,
                Anchor = AnchorStyles.Top,
                Margin = new Padding(0, 0, 4, 0)
            };
            m_moveResourcePresetUpButton.Size = new Size(28, 28);
            m_moveResourcePresetUpButton.FlatStyle = FlatStyle.Flat;
            m_moveResourcePresetUpButton.FlatAppearance.BorderSize = 1;
            m_moveResourcePresetUpButton.Margin = Padding.Empty;
            // The arrow buttons have no text; PresetSortButton_Paint draws their icons instead.
            m_moveResourcePresetUpButton.Text = string.Empty;
            m_moveResourcePresetUpButton.AccessibleName = "Move preset up";
            m_moveResourcePresetUpButton.Click += MoveResourcePresetUpButton_Click;
            m_moveResourcePresetUpButton.Paint += PresetSortButton_Paint;
            // Hover changes the icon colour, but the paint handler checks the cursor position only
            // when it runs, so entering and leaving must force a repaint.
            m_moveResourcePresetUpButton.MouseEnter += (s, _) => ((Button)s).Invalidate();
            m_moveResourcePresetUpButton.MouseLeave += (s, _) => ((Button)s).Invalidate();
            m_moveResourcePresetDownButton.Size = new Size(28, 28);
            m_moveResourcePresetDownButton.FlatStyle = FlatStyle.Flat;
            m_moveResourcePresetDownButton.FlatAppearance.BorderSize = 1;
            m_moveResourcePresetDownButton.Margin = Padding.Empty;
            m_moveResourcePresetDownButton.Text = string.Empty;
            m_moveResourcePresetDownButton.AccessibleName = "Move preset down";
            m_moveResourcePresetDownButton.Click += MoveResourcePresetDownButton_Click;
            m_moveResourcePresetDownButton.Paint += PresetSortButton_Paint;
            m_moveResourcePresetDownButton.MouseEnter += (s, _) => ((Button)s).Invalidate();
            m_moveResourcePresetDownButton.MouseLeave += (s, _) => ((Button)s).Invalidate();
            reorderButtons.Controls.Add(m_moveResourcePresetUpButton);
            reorderButtons.Controls.Add(m_moveResourcePresetDownButton);

            var deletePresetMenuItem = new ToolStripMenuItem("Delete");
            deletePresetMenuItem.Click += (_, _) => DeleteSelectedResourcePreset();
            m_presetContextMenu.Items.Add(deletePresetMenuItem);

            m_resourcePresetListBox.Dock = DockStyle.Fill;
            // Lets the list fill its fixed-height row exactly instead of shrinking to a whole
            // number of items.
            m_resourcePresetListBox.IntegralHeight = false;
            m_resourcePresetListBox.DisplayMember = nameof(UpdateDrawingResourcePreset.Name);
            m_resourcePresetListBox.AccessibleName = "Update Drawing Resources preset list";
            m_resourcePresetListBox.AccessibleDescription = "Select the preset to edit. Right-click to delete.";
            m_resourcePresetListBox.ContextMenuStrip = m_presetContextMenu;
            m_resourcePresetListBox.MouseDown += ResourcePresetListBox_MouseDown;
            m_resourcePresetListBox.SelectedIndexChanged += ResourcePresetListBox_SelectedIndexChanged;

            m_newResourcePresetButton.Text = "+ (add preset)";
            m_newResourcePresetButton.AutoSize = true;
            m_newResourcePresetButton.Margin = Padding.Empty;
            m_newResourcePresetButton.AccessibleName = "Add preset";
            m_newResourcePresetButton.Click += NewResourcePresetButton_Click;

            presetColumn.Controls.Add(reorderButtons, 0, 0);
            // The reorder buttons occupy the first column across both rows so the list and the add
            // button line up in the second column.
            presetColumn.SetRowSpan(reorderButtons, 2);
            presetColumn.Controls.Add(m_resourcePresetListBox, 1, 0);
            presetColumn.Controls.Add(m_newResourcePresetButton, 1, 1);

            var editorGrid = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 3,
                RowCount = 9,
                Margin = Padding.Empty,
                Padding = Padding.Empty
            };
            editorGrid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            editorGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            editorGrid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            // Editor rows 0 to 3 are label or check box in column 0, input in column 1 and an
            // optional Browse button in column 2; the three plain check boxes below go in column 1
            // so they line up with the inputs.
            AddLabeledTextBoxRow(editorGrid, 0, "Name:", m_resourcePresetNameTextBox);
            AddTemplatePathRow(editorGrid, 1);
            AddCheckBoxTextBoxBrowseRow(editorGrid, 2, m_applyTitleBlockCheckBox, "Title block:", m_titleBlockDefinitionTextBox, m_browseTitleBlockButton);
            AddCheckBoxTextBoxBrowseRow(editorGrid, 3, m_applyBorderCheckBox, "Border:", m_borderDefinitionTextBox, m_browseBorderButton);

            ConfigureEditorCheckBox(m_updateStylesCheckBox, "Update styles from global");
            ConfigureEditorCheckBox(m_applySheetSizeCheckBox, "Apply sheet size from template");
            ConfigureEditorCheckBox(m_repositionPartsListCheckBox, "Reposition parts list (if present)");

            editorGrid.Controls.Add(m_updateStylesCheckBox, 1, 4);
            editorGrid.Controls.Add(m_applySheetSizeCheckBox, 1, 5);
            editorGrid.Controls.Add(m_repositionPartsListCheckBox, 1, 6);

            content.Controls.Add(presetColumn, 0, 0);
            content.Controls.Add(editorGrid, 1, 0);

            groupBox.Controls.Add(content);
            return groupBox;
        }

        /// <summary>
        /// Besides layout, hooks the check box into ResourcePresetEditor_Changed so toggling it
        /// updates the selected preset.
        /// </summary>
        private void ConfigureEditorCheckBox(CheckBox checkBox, string text)
        {
            checkBox.Text = text;
            checkBox.AutoSize = true;
            checkBox.Margin = new Padding(0, 4, 0, 0);
            checkBox.CheckedChanged += ResourcePresetEditor_Changed;
        }

        /// <summary>
        /// Draws the up or down arrow in the centre of a reorder button. The colour depends on
        /// state: disabled gives a faint grey, the cursor inside the client area gives full white
        /// or black, otherwise a muted grey; the dark-theme palette is used when the page
        /// background brightness is below 0.5. The direction comes from which of the two buttons is
        /// being painted.
        /// </summary>
        private void PresetSortButton_Paint(object sender, PaintEventArgs e)
        {
            if (sender is not Button button)
            {
                return;
            }

            bool isUp = ReferenceEquals(button, m_moveResourcePresetUpButton);
            bool isDarkTheme = BackColor.GetBrightness() < 0.5f;
            Color iconColor = !button.Enabled
                ? (isDarkTheme ? Color.FromArgb(80, 80, 80) : Color.FromArgb(180, 180, 180))
                : button.ClientRectangle.Contains(button.PointToClient(Cursor.Position))
                    ? (isDarkTheme ? Color.White : Color.Black)
                    : (isDarkTheme ? Color.FromArgb(155, 162, 175) : Color.FromArgb(110, 110, 110));
            // The bitmap is recreated and disposed on every paint; with 28-pixel buttons and a
            // 16-pixel arrow the icon is drawn at offset (28 - 16) / 2 = 6 on each axis.
            using var arrow = CreateArrowBitmap(isUp, iconColor);
            var bounds = button.ClientRectangle;
            e.Graphics.DrawImage(
                arrow,
                (bounds.Width - arrow.Width) / 2,
                (bounds.Height - arrow.Height) / 2);
        }

        /// <summary>
        /// Returns a new 16 by 16 transparent bitmap with a filled triangle; the caller owns and
        /// disposes it. The up arrow's tip is at (8, 4) with its base along y = 11, and the down
        /// arrow's base runs along y = 5 with its tip at (8, 12).
        /// </summary>
        private static Bitmap CreateArrowBitmap(bool up, Color color)
        {
            var bitmap = new Bitmap(16, 16, PixelFormat.Format32bppArgb);
            using var graphics = Graphics.FromImage(bitmap);
            graphics.Clear(Color.Transparent);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Point[] points = up
                ? [new Point(8, 4), new Point(3, 11), new Point(13, 11)]
                : [new Point(3, 5), new Point(13, 5), new Point(8, 12)];
            using var brush = new SolidBrush(color);
            graphics.FillPolygon(brush, points);
            return bitmap;
        }

        /// <summary>
        /// Lists every category except those that IsDrawingCategory identifies as drawing types,
        /// since drawings are the output and not a source category. Selecting the first entry
        /// raises SelectedIndexChanged, which also updates the current key; the explicit assignment
        /// afterwards covers an empty list, where the key becomes null and the Edit button is
        /// disabled.
        /// </summary>
        private void PopulateCategoryDropdown()
        {
            m_categoryComboBox.BeginUpdate();
            m_categoryComboBox.Items.Clear();

            foreach (var category in m_categories)
            {
                if (IsDrawingCategory(category))
                    continue;
                m_categoryComboBox.Items.Add(category);
            }

            if (m_categoryComboBox.Items.Count > 0)
            {
                m_categoryComboBox.SelectedIndex = 0;
            }

            m_currentCategoryKey = (m_categoryComboBox.SelectedItem as DocumentCategoryDefinition)?.Name;

            m_categoryComboBox.EndUpdate();
        }

        /// <summary>
        /// Template path row: text edits go straight into the selected preset through
        /// ResourcePresetEditor_Changed, and the Browse button opens a file dialog instead of the
        /// definition picker.
        /// </summary>
        private void AddTemplatePathRow(TableLayoutPanel grid, int rowIndex)
        {
            var label = new Label
            {
                AutoSize = true,
                Text = "Template:",
                Anchor = AnchorStyles.Left,
                Margin = new Padding(0, 6, 12, 0)
            };

            m_resourceTemplatePathTextBox.Dock = DockStyle.Fill;
            m_resourceTemplatePathTextBox.Margin = new Padding(0, 3, 6, 0);
            m_resourceTemplatePathTextBox.AccessibleName = "Resource template path";
            m_resourceTemplatePathTextBox.AccessibleDescription = "Drawing template to copy title block and border definitions from.";
            m_resourceTemplatePathTextBox.TextChanged += ResourcePresetEditor_Changed;

            m_browseResourceTemplateButton.AutoSize = true;
            m_browseResourceTemplateButton.Text = "Browse...";
            m_browseResourceTemplateButton.Margin = new Padding(0, 3, 0, 0);
            m_browseResourceTemplateButton.AccessibleName = "Browse resource template";
            m_browseResourceTemplateButton.AccessibleDescription = "Browse for the drawing template used by this resource preset.";
            m_browseResourceTemplateButton.Click += BrowseResourceTemplateButton_Click;

            grid.Controls.Add(label, 0, rowIndex);
            grid.Controls.Add(m_resourceTemplatePathTextBox, 1, rowIndex);
            grid.Controls.Add(m_browseResourceTemplateButton, 2, rowIndex);
        }

        /// <summary>
        /// Used for the Name row: with no Browse button, the text box spans columns 1 and 2.
        /// </summary>
        private void AddLabeledTextBoxRow(TableLayoutPanel grid, int rowIndex, string labelText, TextBox textBox)
        {
            var label = new Label
            {
                AutoSize = true,
                Text = labelText,
                Anchor = AnchorStyles.Left,
                Margin = new Padding(0, 6, 12, 0)
            };

            textBox.Dock = DockStyle.Fill;
            textBox.Margin = new Padding(0, 3, 0, 0);
            textBox.TextChanged += ResourcePresetEditor_Changed;

            grid.Controls.Add(label, 0, rowIndex);
            grid.Controls.Add(textBox, 1, rowIndex);
            grid.SetColumnSpan(textBox, 2);
        }

        /// <summary>
        /// Variant without a Browse button: the text box spans columns 1 and 2 and is enabled only
        /// while the check box is checked.
        /// </summary>
        private void AddCheckBoxTextBoxRow(TableLayoutPanel grid, int rowIndex, CheckBox checkBox, string labelText, TextBox textBox)
        {
            checkBox.AutoSize = true;
            checkBox.Text = labelText;
            checkBox.Anchor = AnchorStyles.Left;
            checkBox.Margin = new Padding(0, 6, 12, 0);
            checkBox.CheckedChanged += ResourcePresetEditor_Changed;
            checkBox.CheckedChanged += (_, _) => textBox.Enabled = checkBox.Checked;

            textBox.Dock = DockStyle.Fill;
            textBox.Margin = new Padding(0, 3, 0, 0);
            textBox.TextChanged += ResourcePresetEditor_Changed;

            grid.Controls.Add(checkBox, 0, rowIndex);
            grid.Controls.Add(textBox, 1, rowIndex);
            grid.SetColumnSpan(textBox, 2);
        }

        /// <summary>
        /// Check box, text box and Browse row for title block or border definitions. Unchecking
        /// disables both the text box and the Browse button. Whether the Browse button opens the
        /// title block or the border picker is decided once, by comparing it with
        /// m_browseTitleBlockButton, and captured in the click lambda.
        /// </summary>
        private void AddCheckBoxTextBoxBrowseRow(TableLayoutPanel grid, int rowIndex, CheckBox checkBox, string labelText, TextBox textBox, Button browseButton)
        {
            checkBox.AutoSize = true;
            checkBox.Text = labelText;
            checkBox.Anchor = AnchorStyles.Left;
            checkBox.Margin = new Padding(0, 6, 12, 0);
            checkBox.CheckedChanged += ResourcePresetEditor_Changed;
            checkBox.CheckedChanged += (_, _) =>
            {
                textBox.Enabled = checkBox.Checked;
                browseButton.Enabled = checkBox.Checked;
            };

            textBox.Dock = DockStyle.Fill;
            textBox.Margin = new Padding(0, 3, 6, 0);
            textBox.TextChanged += ResourcePresetEditor_Changed;

            browseButton.AutoSize = true;
            browseButton.Text = "Browse...";
            browseButton.Margin = new Padding(0, 3, 0, 0);
            browseButton.Enabled = checkBox.Checked;
            bool isTitleBlock = ReferenceEquals(browseButton, m_browseTitleBlockButton);
            browseButton.AccessibleName = isTitleBlock ? "Browse title block" : "Browse border";
            browseButton.Click += (_, _) => BrowseDefinition(isTitleBlock, textBox);

            grid.Controls.Add(checkBox, 0, rowIndex);
            grid.Controls.Add(textBox, 1, rowIndex);
            grid.Controls.Add(browseButton, 2, rowIndex);
        }

        /// <summary>
        /// Lets the user pick a definition name from the preset's template. It needs the read
        /// callback and an existing template file; a blank template field resolves to the standard
        /// template found by GetStandardDrawingTemplatePath. It stops with a message when the
        /// template has no definitions of the requested kind. The picker is opened with the current
        /// text and the name used on the template's first sheet, and is themed dark or light from
        /// the page background.
        /// </summary>
        private void BrowseDefinition(bool isTitleBlock, TextBox targetTextBox)
        {
            if (m_readDefinitions == null)
            {
                MessageBox.Show("Browse is not available in this context.", "Browse", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var resolvedPath = ResolveTemplatePath(m_resourceTemplatePathTextBox.Text);
            if (string.IsNullOrWhiteSpace(resolvedPath) || !System.IO.File.Exists(resolvedPath))
            {
                MessageBox.Show("Enter or browse to a valid template path first.", "Template not found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var info = m_readDefinitions(resolvedPath);
            var definitionNames = isTitleBlock ? info.TitleBlockNames : info.BorderNames;
            var firstSheetName = isTitleBlock ? info.FirstSheetTitleBlock : info.FirstSheetBorder;

            if (definitionNames.Count == 0)
            {
                MessageBox.Show(
                    $"No {(isTitleBlock ? "title block" : "border")} definitions found in the template.",
                    "Browse",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            var theme = DialogTheme.FromDark(BackColor.GetBrightness() < 0.5f);
            var selected = DefinitionPickerDialog.Pick(
                this,
                isTitleBlock ? "Select title block" : "Select border",
                definitionNames,
                targetTextBox.Text,
                firstSheetName,
                theme);

            // A null result means no choice was made, so the existing text is kept.
            if (selected != null)
            {
                targetTextBox.Text = selected;
            }
        }

        /// <summary>
        /// Treats a category as a drawing category when any of its "File extension" rules has a
        /// value containing "idw" or "dwg", case-insensitively and as a substring, so ".IDW" or
        /// "idw;dwg" both match. Rules of other source types and blank values are skipped, and a
        /// null category or rule list returns false.
        /// </summary>
        private static bool IsDrawingCategory(DocumentCategoryDefinition category)
        {
            if (category?.Rules == null)
                return false;

            foreach (var rule in category.Rules)
            {
                if (!string.Equals(rule.SourceType, "File extension", StringComparison.OrdinalIgnoreCase))
                    continue;

                if (string.IsNullOrWhiteSpace(rule.Value))
                    continue;

                var value = rule.Value.Trim();
                if (value.Contains("idw", StringComparison.OrdinalIgnoreCase) ||
                    value.Contains("dwg", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tracks the selected category by name, which is the key used in m_categorySettings, and
        /// refreshes the Edit button's enabled state.
        /// </summary>
        private void CategoryComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_currentCategoryKey = (m_categoryComboBox.SelectedItem as DocumentCategoryDefinition)?.Name;
            RefreshTemplateDisplay();
        }

        /// <summary>
        /// Loads the newly selected preset into the editor and updates the arrow buttons for its
        /// position in the list.
        /// </summary>
        private void ResourcePresetListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadSelectedResourcePresetIntoEditor();
            UpdateResourcePresetButtonState();
        }

        /// <summary>
        /// A right-click selects the item under the cursor before the context menu opens, so Delete
        /// acts on that item. Clicking empty space gives a negative index and leaves the previous
        /// selection in place.
        /// </summary>
        private void ResourcePresetListBox_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;
            var index = m_resourcePresetListBox.IndexFromPoint(e.Location);
            if (index >= 0)
                m_resourcePresetListBox.SelectedIndex = index;
        }

        /// <summary>
        /// New presets have every apply option switched on and an empty template and definition
        /// names. The name is made unique, so repeated clicks give "New preset", "New preset 2",
        /// "New preset 3". The preset is appended and selected, which loads it into the editor.
        /// </summary>
        private void NewResourcePresetButton_Click(object sender, EventArgs e)
        {
            var preset = new UpdateDrawingResourcePreset
            {
                Name = GetUniqueResourcePresetName("New preset"),
                ApplyTitleBlock = true,
                ApplyBorder = true,
                UpdateStyles = true,
                ApplySheetSize = true,
                RepositionPartsList = true
            };

            m_resourcePresets.Add(preset);
            RefreshResourcePresetList(m_resourcePresets.Count - 1);
        }

        private void MoveResourcePresetUpButton_Click(object sender, EventArgs e)
        {
            MoveSelectedResourcePreset(-1);
        }

        private void MoveResourcePresetDownButton_Click(object sender, EventArgs e)
        {
            MoveSelectedResourcePreset(1);
        }

        /// <summary>
        /// After removal the same position is reselected, or the new last item if the deleted one
        /// was last. Example: deleting index 2 of three presets selects index 1; deleting the only
        /// preset passes -1, and RefreshResourcePresetList then clears and disables the editor.
        /// </summary>
        private void DeleteSelectedResourcePreset()
        {
            var selectedIndex = m_resourcePresetListBox.SelectedIndex;
            if (selectedIndex < 0 || selectedIndex >= m_resourcePresets.Count)
                return;

            m_resourcePresets.RemoveAt(selectedIndex);
            RefreshResourcePresetList(Math.Min(selectedIndex, m_resourcePresets.Count - 1));
        }

        /// <summary>
        /// The dialog opens in the folder of the current template; when the field is blank,
        /// ResolveTemplatePath yields the standard template, or nothing, and the default template
        /// directory is used instead. The chosen file is stored relative to the configuration
        /// folder when it lies inside it.
        /// </summary>
        private void BrowseResourceTemplateButton_Click(object sender, EventArgs e)
        {
            using var dialog = new OpenFileDialog
            {
                Filter = "Inventor drawing templates (*.idw;*.dwg)|*.idw;*.dwg|All files (*.*)|*.*",
                Title = "Select drawing resource template",
                CheckFileExists = true
            };

            var currentPath = ResolveTemplatePath(m_resourceTemplatePathTextBox.Text);
            if (!string.IsNullOrWhiteSpace(currentPath))
            {
                var dir = Path.GetDirectoryName(currentPath);
                if (!string.IsNullOrWhiteSpace(dir) && Directory.Exists(dir))
                    dialog.InitialDirectory = dir;
            }
            else
            {
                var templateDir = ResolveDefaultTemplateDirectory();
                if (!string.IsNullOrWhiteSpace(templateDir))
                    dialog.InitialDirectory = templateDir;
            }

            if (dialog.ShowDialog(this) != DialogResult.OK)
                return;

            m_resourceTemplatePathTextBox.Text = MakeRelativeToConfigDir(dialog.FileName);
        }

        /// <summary>
        /// Copies every editor field into the selected preset on any change, trimming the text
        /// values. It does nothing while the editor is being loaded or when no preset is selected.
        /// </summary>
        private void ResourcePresetEditor_Changed(object sender, EventArgs e)
        {
            if (m_updatingResourcePresetEditor)
                return;

            var selectedIndex = m_resourcePresetListBox.SelectedIndex;
            if (selectedIndex < 0 || selectedIndex >= m_resourcePresets.Count)
                return;

            var preset = m_resourcePresets[selectedIndex];
            preset.Name = m_resourcePresetNameTextBox.Text.Trim();
            preset.TemplatePath = m_resourceTemplatePathTextBox.Text.Trim();
            preset.ApplyTitleBlock = m_applyTitleBlockCheckBox.Checked;
            preset.TitleBlockDefinitionName = m_titleBlockDefinitionTextBox.Text.Trim();
            preset.ApplyBorder = m_applyBorderCheckBox.Checked;
            preset.BorderDefinitionName = m_borderDefinitionTextBox.Text.Trim();
            preset.UpdateStyles = m_updateStylesCheckBox.Checked;
            preset.ApplySheetSize = m_applySheetSizeCheckBox.Checked;
            preset.RepositionPartsList = m_repositionPartsListCheckBox.Checked;

            // Replacing the list item makes the list box show the updated Name. The scroll
            // position and selection are then restored so the list stays where it was.
            var topIndex = m_resourcePresetListBox.TopIndex;
            m_resourcePresetListBox.Items[selectedIndex] = preset;
            m_resourcePresetListBox.TopIndex = Math.Min(topIndex, Math.Max(0, m_resourcePresetListBox.Items.Count - 1));
            m_resourcePresetListBox.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Rebuilds the list box from m_resourcePresets and reselects the given index, clamped to
        /// the valid range. Because Clear resets the selection, setting SelectedIndex raises
        /// SelectedIndexChanged, which loads the editor. An empty list raises no such event, so the
        /// editor is cleared and disabled directly.
        /// </summary>
        private void RefreshResourcePresetList(int selectedIndex = 0)
        {
            m_resourcePresetListBox.BeginUpdate();
            m_resourcePresetListBox.Items.Clear();

            foreach (var preset in m_resourcePresets)
            {
                m_resourcePresetListBox.Items.Add(preset);
            }

            m_resourcePresetListBox.EndUpdate();

            if (m_resourcePresetListBox.Items.Count > 0)
            {
                m_resourcePresetListBox.SelectedIndex = Math.Clamp(selectedIndex, 0, m_resourcePresetListBox.Items.Count - 1);
            }
            else
            {
                LoadSelectedResourcePresetIntoEditor();
            }

            UpdateResourcePresetButtonState();
        }

        /// <summary>
        /// Fills the editor from the selected preset, or with neutral values when nothing is
        /// selected. With no selection the sheet-size and parts-list boxes show checked and the
        /// rest unchecked. All controls are disabled without a selection, and the definition text
        /// boxes are enabled only while their apply box is checked.
        /// </summary>
        private void LoadSelectedResourcePresetIntoEditor()
        {
            var selectedIndex = m_resourcePresetListBox.SelectedIndex;
            var hasSelection = selectedIndex >= 0 && selectedIndex < m_resourcePresets.Count;
            var preset = hasSelection ? m_resourcePresets[selectedIndex] : null;

            // Without this guard, the first TextChanged would write the still-unloaded remaining
            // fields into the newly selected preset and overwrite its stored values. The finally
            // block clears the guard even if a setter throws.
            m_updatingResourcePresetEditor = true;
            try
            {
                m_resourcePresetNameTextBox.Text = preset?.Name ?? string.Empty;
                m_resourceTemplatePathTextBox.Text = preset?.TemplatePath ?? string.Empty;
                m_applyTitleBlockCheckBox.Checked = preset?.ApplyTitleBlock ?? false;
                m_titleBlockDefinitionTextBox.Text = preset?.TitleBlockDefinitionName ?? string.Empty;
                m_applyBorderCheckBox.Checked = preset?.ApplyBorder ?? false;
                m_borderDefinitionTextBox.Text = preset?.BorderDefinitionName ?? string.Empty;
                m_updateStylesCheckBox.Checked = preset?.UpdateStyles ?? false;
                m_applySheetSizeCheckBox.Checked = preset?.ApplySheetSize ?? true;
                m_repositionPartsListCheckBox.Checked = preset?.RepositionPartsList ?? true;
            }
            finally
            {
                m_updatingResourcePresetEditor = false;
            }

            m_resourcePresetNameTextBox.Enabled = hasSelection;
            m_resourceTemplatePathTextBox.Enabled = hasSelection;
            m_browseResourceTemplateButton.Enabled = hasSelection;
            m_applyTitleBlockCheckBox.Enabled = hasSelection;
            m_titleBlockDefinitionTextBox.Enabled = hasSelection && m_applyTitleBlockCheckBox.Checked;
            m_applyBorderCheckBox.Enabled = hasSelection;
            m_borderDefinitionTextBox.Enabled = hasSelection && m_applyBorderCheckBox.Checked;
            m_updateStylesCheckBox.Enabled = hasSelection;
            m_applySheetSizeCheckBox.Enabled = hasSelection;
            m_repositionPartsListCheckBox.Enabled = hasSelection;
        }

        /// <summary>
        /// Up is enabled only above the first position, Down only above the last. Example: with
        /// three presets and index 2 selected, Up is enabled and Down is not. Invalidating repaints
        /// the custom arrows because their colour depends on Enabled.
        /// </summary>
        private void UpdateResourcePresetButtonState()
        {
            var selectedIndex = m_resourcePresetListBox.SelectedIndex;
            var hasSelection = selectedIndex >= 0 && selectedIndex < m_resourcePresets.Count;
            m_moveResourcePresetUpButton.Enabled = hasSelection && selectedIndex > 0;
            m_moveResourcePresetDownButton.Enabled = hasSelection && selectedIndex < m_resourcePresets.Count - 1;
            m_moveResourcePresetUpButton.Invalidate();
            m_moveResourcePresetDownButton.Invalidate();
        }

        /// <summary>
        /// Swaps the selected preset with its neighbour in the given direction and keeps it
        /// selected. Example: [A, B, C] with B selected and direction -1 becomes [B, A, C] with B
        /// at index 0. A move past either end is ignored.
        /// </summary>
        private void MoveSelectedResourcePreset(int direction)
        {
            var selectedIndex = m_resourcePresetListBox.SelectedIndex;
            var targetIndex = selectedIndex + direction;
            if (selectedIndex < 0 || selectedIndex >= m_resourcePresets.Count || targetIndex < 0 || targetIndex >= m_resourcePresets.Count)
                return;

            var preset = m_resourcePresets[selectedIndex];
            m_resourcePresets.RemoveAt(selectedIndex);
            m_resourcePresets.Insert(targetIndex, preset);
            RefreshResourcePresetList(targetIndex);
        }

        /// <summary>
        /// Appends an increasing number starting at 2 until no existing preset has the name,
        /// compared case-insensitively.
        /// </summary>
        private string GetUniqueResourcePresetName(string baseName)
        {
            string candidate = baseName;
            int suffix = 2;
            while (m_resourcePresets.Any(preset => string.Equals(preset.Name, candidate, StringComparison.OrdinalIgnoreCase)))
            {
                candidate = $"{baseName} {suffix}";
                suffix++;
            }

            return candidate;
        }

        /// <summary>
        /// The category Edit button is usable only while a category is selected.
        /// </summary>
        private void RefreshTemplateDisplay()
        {
            m_editDefaultsButton.Enabled = !string.IsNullOrWhiteSpace(m_currentCategoryKey);
        }

        /// <summary>
        /// Edits a clone so a cancelled dialog leaves the stored mapping untouched. The dialog gets
        /// an absolute template path, and on OK the result is copied back and the path made
        /// relative to the configuration folder again where possible. GetOrCreateCategoryMapping
        /// adds an entry for the category even when the dialog is cancelled.
        /// </summary>
        private void EditMakeDrawingDefaults()
        {
            if (string.IsNullOrWhiteSpace(m_currentCategoryKey))
                return;

            var mapping = GetOrCreateCategoryMapping(m_currentCategoryKey);
            var editable = mapping.Clone();
            editable.TemplatePath = ResolveTemplatePath(mapping.TemplatePath);

            using var dialog = new MakeDrawingCategoryDefaultsDialog(
                m_inventorApp, m_currentCategoryKey, editable,
                m_defaultTemplateDirectory,
                Path.GetDirectoryName(m_configPath) ?? string.Empty);
            if (dialog.ShowDialog(this) != DialogResult.OK)
                return;

            dialog.CopyTo(mapping);
            mapping.TemplatePath = NormalizePathForSave(mapping.TemplatePath);
            RefreshTemplateDisplay();
        }

        /// <summary>
        /// Edits the single-drawing defaults through the same clone, copy-back and path
        /// normalisation as the category editor. The template list offered is every template in the
        /// default directory plus the current choice.
        /// </summary>
        private void EditMakeOneDrawingDefaults()
        {
            if (m_makeOneDrawingDefaults == null)
                m_makeOneDrawingDefaults = new CategoryTemplateMapping { CategoryName = string.Empty };

            var editable = m_makeOneDrawingDefaults.Clone();
            editable.TemplatePath = ResolveTemplatePath(m_makeOneDrawingDefaults.TemplatePath);
            IReadOnlyList<string> templatePaths = GetDrawingTemplatePaths(editable.TemplatePath);

            // Without an active document the dialog treats the context as a part of generic kind
            // with a presentation document available. With one, the document type, part kind and
            // whether a matching presentation document path exists are read from it.
            bool isAssemblyContext = false;
            bool hasPresentationDocument = true;
            var partDocumentKind = PartDocumentKind.Generic;
            var activeDocument = m_inventorApp?.ActiveDocument;
            if (activeDocument != null)
            {
                isAssemblyContext = activeDocument.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject;
                partDocumentKind = isAssemblyContext
                    ? PartDocumentKind.Generic
                    : DrawingModule.GetPartDocumentKind(activeDocument);
                hasPresentationDocument = !string.IsNullOrWhiteSpace(
                    DrawingModule.GetMatchingPresentationDocumentPath(activeDocument));
            }

            using var dialog = new MakeDrawingOptionsDialog(
                hasPresentationDocument, templatePaths, editable,
                isAssemblyContext: isAssemblyContext,
                restrictContextSpecificOptions: false,
                activePartKind: partDocumentKind,
                inventorApp: m_inventorApp);
            if (dialog.ShowDialog(this) != DialogResult.OK)
                return;

            dialog.CopyTo(m_makeOneDrawingDefaults);
            m_makeOneDrawingDefaults.TemplatePath = NormalizePathForSave(m_makeOneDrawingDefaults.TemplatePath);
        }

        /// <summary>
        /// Replaces all working state with the stored configuration. Mappings and presets are
        /// cloned so editing does not alter the loaded object, and mappings with blank category
        /// names are dropped. The keep-open check box shows the inverse of BatchSaveAfterCreation.
        /// The first preset is selected at the end.
        /// </summary>
        private void LoadValues()
        {
            var loaded = DrawingConfigStore.Load(m_configPath);

            m_updateCopiedPropertiesOnSaveCheckBox.Checked = loaded.UpdateCopiedPropertiesOnSave;
            m_checkViewLabelPosOnSaveCheckBox.Checked = loaded.CheckViewLabelPosOnSave;
            m_keepDrawingOpenCheckBox.Checked = !loaded.BatchSaveAfterCreation;
            m_categorySettings.Clear();
            m_resourcePresets.Clear();
            foreach (var mapping in loaded.CategoryTemplateMappings)
            {
                if (string.IsNullOrWhiteSpace(mapping.CategoryName))
                    continue;
                m_categorySettings[mapping.CategoryName] = mapping.Clone();
            }

            m_makeOneDrawingDefaults = loaded.MakeOneDrawingDefaults?.Clone() ?? new CategoryTemplateMapping { CategoryName = string.Empty };
            // When the single-drawing defaults have no template, the configuration's top-level
            // TemplatePath is used, so a file that only sets that field still shows a template.
            // Save writes an empty top-level path and keeps the template in the single-drawing
            // defaults.
            if (string.IsNullOrWhiteSpace(m_makeOneDrawingDefaults.TemplatePath) && !string.IsNullOrWhiteSpace(loaded.TemplatePath))
                m_makeOneDrawingDefaults.TemplatePath = loaded.TemplatePath;

            // CreateDefaultUpdateDrawingResourcePresets returns an empty list, so a configuration
            // without presets loads as an empty list and a disabled editor.
            if (loaded.UpdateDrawingResourcePresets.Count == 0)
            {
                m_resourcePresets.AddRange(CreateDefaultUpdateDrawingResourcePresets());
            }
            else
            {
                m_resourcePresets.AddRange(loaded.UpdateDrawingResourcePresets.Select(preset => preset.Clone()));
            }

            m_currentCategoryKey = (m_categoryComboBox.SelectedItem as DocumentCategoryDefinition)?.Name;
            RefreshTemplateDisplay();
            RefreshResourcePresetList(0);
        }

        /// <summary>
        /// Builds the configuration to persist from the working state, cloning every object so
        /// later page edits cannot change it. Each configurable category gets a mapping, created
        /// with defaults if none exists yet, and every template path is normalised relative to the
        /// configuration folder.
        /// </summary>
        private DrawingModuleConfiguration BuildConfigurationForSave()
        {
            var config = new DrawingModuleConfiguration
            {
                TemplatePath = string.Empty,
                UpdateCopiedPropertiesOnSave = m_updateCopiedPropertiesOnSaveCheckBox.Checked,
                CheckViewLabelPosOnSave = m_checkViewLabelPosOnSaveCheckBox.Checked,
                BatchSaveAfterCreation = !m_keepDrawingOpenCheckBox.Checked,
                CategoryTemplateMappings = GetConfigurableCategoryNames()
                    .Select(categoryName =>
                    {
                        var mapping = GetOrCreateCategoryMapping(categoryName).Clone();
                        mapping.CategoryName = categoryName;
                        mapping.TemplatePath = NormalizePathForSave(mapping.TemplatePath);
                        return mapping;
                    })
                    .ToList()
            };
            config.MakeOneDrawingDefaults = (m_makeOneDrawingDefaults ?? new CategoryTemplateMapping { CategoryName = string.Empty }).Clone();
            config.UpdateDrawingResourcePresets = m_resourcePresets
                .Select(preset =>
                {
                    var clonedPreset = preset.Clone();
                    clonedPreset.TemplatePath = NormalizePathForSave(clonedPreset.TemplatePath);
                    return clonedPreset;
                })
                .ToList();

            return config;
        }

        /// <summary>
        /// Decides whether Save needs to write. It compares the three save flags, the
        /// single-drawing defaults (a missing one counts as a default mapping) and the category
        /// mappings matched by name case-insensitively, ignoring blank names. Presets are compared
        /// in order, so reordering alone counts as a change. The top-level TemplatePath is not
        /// compared.
        /// </summary>
        private static bool ConfigurationsEqual(DrawingModuleConfiguration left, DrawingModuleConfiguration right)
        {
            if (ReferenceEquals(left, right))
                return true;

            if (left == null || right == null)
                return false;

            var leftMappings = left.CategoryTemplateMappings?
                .Where(m => !string.IsNullOrWhiteSpace(m.CategoryName))
                .ToDictionary(m => m.CategoryName ?? string.Empty, m => m, StringComparer.OrdinalIgnoreCase) ?? new Dictionary<string, CategoryTemplateMapping>();
            var rightMappings = right.CategoryTemplateMappings?
                .Where(m => !string.IsNullOrWhiteSpace(m.CategoryName))
                .ToDictionary(m => m.CategoryName ?? string.Empty, m => m, StringComparer.OrdinalIgnoreCase) ?? new Dictionary<string, CategoryTemplateMapping>();

            if (left.UpdateCopiedPropertiesOnSave != right.UpdateCopiedPropertiesOnSave
                || left.CheckViewLabelPosOnSave != right.CheckViewLabelPosOnSave
                || left.BatchSaveAfterCreation != right.BatchSaveAfterCreation)
            {
                return false;
            }

            if (!CategorySettingsEqual(
                    left.MakeOneDrawingDefaults ?? new CategoryTemplateMapping(),
                    right.MakeOneDrawingDefaults ?? new CategoryTemplateMapping()))
            {
                return false;
            }

            if (leftMappings.Count != rightMappings.Count)
                return false;

            foreach (var pair in leftMappings)
            {
                if (!rightMappings.TryGetValue(pair.Key, out var otherMapping) || !CategorySettingsEqual(pair.Value, otherMapping))
                    return false;
            }

            var leftPresets = left.UpdateDrawingResourcePresets ?? new List<UpdateDrawingResourcePreset>();
            var rightPresets = right.UpdateDrawingResourcePresets ?? new List<UpdateDrawingResourcePreset>();

            if (leftPresets.Count != rightPresets.Count)
                return false;

            for (var index = 0; index < leftPresets.Count; index++)
            {
                if (!ResourcePresetSettingsEqual(leftPresets[index], rightPresets[index]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Name and definition names are compared case-sensitively, so renaming "Preset" to
        /// "preset" counts as a change; template paths are trimmed before comparing.
        /// </summary>
        private static bool ResourcePresetSettingsEqual(
            UpdateDrawingResourcePreset left,
            UpdateDrawingResourcePreset right)
        {
            return string.Equals(left.Name, right.Name, StringComparison.Ordinal)
                && string.Equals(left.TemplatePath?.Trim(), right.TemplatePath?.Trim(), StringComparison.Ordinal)
                && left.ApplyTitleBlock == right.ApplyTitleBlock
                && string.Equals(left.TitleBlockDefinitionName, right.TitleBlockDefinitionName, StringComparison.Ordinal)
                && left.ApplyBorder == right.ApplyBorder
                && string.Equals(left.BorderDefinitionName, right.BorderDefinitionName, StringComparison.Ordinal)
                && left.UpdateStyles == right.UpdateStyles
                && left.ApplySheetSize == right.ApplySheetSize
                && left.RepositionPartsList == right.RepositionPartsList;
        }

        /// <summary>
        /// CategoryName is not compared because ConfigurationsEqual has already matched the
        /// mappings by name. The template path is trimmed and compared case-sensitively, and every
        /// view, dimension, sheet, presentation, profile, break and part-type option must match.
        /// </summary>
        private static bool CategorySettingsEqual(CategoryTemplateMapping left, CategoryTemplateMapping right)
        {
            return string.Equals(left.TemplatePath?.Trim(), right.TemplatePath?.Trim(), StringComparison.Ordinal)
                && left.BaseViewShaded == right.BaseViewShaded
                && left.CreateBaseView == right.CreateBaseView
                && left.CreateSideView == right.CreateSideView
                && left.IsoViewShaded == right.IsoViewShaded
                && left.CreateIsoView == right.CreateIsoView
                && left.PlacePartsList == right.PlacePartsList
                && left.AutoDimension == right.AutoDimension
                && left.ModelDimensions == right.ModelDimensions
                && left.ApplyIsoExtentDimensions == right.ApplyIsoExtentDimensions
                && left.ViewLabelVisibility == right.ViewLabelVisibility
                && left.ShowProgress == right.ShowProgress
                && string.Equals(left.LayoutScaleMode, right.LayoutScaleMode, StringComparison.Ordinal)
                && string.Equals(left.SheetSizeLabel, right.SheetSizeLabel, StringComparison.Ordinal)
                && string.Equals(left.OrientationLabel, right.OrientationLabel, StringComparison.Ordinal)
                && left.CreatePresentationSheet == right.CreatePresentationSheet
                && left.PresentationViewShaded == right.PresentationViewShaded
                && left.PresentationPartsList == right.PresentationPartsList
                && string.Equals(left.LayoutSheetName, right.LayoutSheetName, StringComparison.Ordinal)
                && string.Equals(left.PresentationSheetName, right.PresentationSheetName, StringComparison.Ordinal)
                && left.MakeIndividualProfileViews == right.MakeIndividualProfileViews
                && left.ProfilesHiddenLinesRemoved == right.ProfilesHiddenLinesRemoved
                && left.ProfilesOverridePrecision == right.ProfilesOverridePrecision
                && left.ProfilesPrecision == right.ProfilesPrecision
                && left.ProfilesBreakSymbolCount == right.ProfilesBreakSymbolCount
                && Math.Abs(left.ProfilesBreakGapMm - right.ProfilesBreakGapMm) < double.Epsilon
                && left.ProfilesBreakDisplayLevel == right.ProfilesBreakDisplayLevel
                && left.ProfilesBreakStructural == right.ProfilesBreakStructural
                && left.BreakView == right.BreakView
                && left.BreakIsoView == right.BreakIsoView
                && left.PlaceSheetMetalViews == right.PlaceSheetMetalViews
                && left.ShowFrontSideView == right.ShowFrontSideView
                && left.ShowFlatPatternView == right.ShowFlatPatternView
                && left.SheetMetalHiddenLinesRemoved == right.SheetMetalHiddenLinesRemoved
                && left.MakeScaleBigger == right.MakeScaleBigger
                && left.PlaceOtherPartViews == right.PlaceOtherPartViews
                && left.OtherPartsShowFrontSideView == right.OtherPartsShowFrontSideView
                && left.OtherPartsHiddenLinesRemoved == right.OtherPartsHiddenLinesRemoved
                && left.OtherPartsShowIsoView == right.OtherPartsShowIsoView
                && left.OtherPartsIsoShaded == right.OtherPartsIsoShaded
                && left.OtherPartsApplyIsoExtentDimensions == right.OtherPartsApplyIsoExtentDimensions
                && left.MakeOtherPartScaleBigger == right.MakeOtherPartScaleBigger
                && left.PlaceAssemblyViews == right.PlaceAssemblyViews
                && left.AssemblyShowFrontSideView == right.AssemblyShowFrontSideView
                && left.AssemblyHiddenLinesRemoved == right.AssemblyHiddenLinesRemoved
                && left.AssemblyShowIsoView == right.AssemblyShowIsoView
                && left.AssemblyIsoShaded == right.AssemblyIsoShaded
                && left.AssemblyApplyIsoExtentDimensions == right.AssemblyApplyIsoExtentDimensions
                && left.MakeAssemblyScaleBigger == right.MakeAssemblyScaleBigger;
        }

        /// <summary>
        /// Converts a path into its stored form. Blank gives empty, and relative paths are kept as
        /// trimmed. Rooted paths inside the configuration folder become relative. Example: with the
        /// configuration in C:\cfg, C:\cfg\templates\A.idw is stored as templates\A.idw, while
        /// D:\T\A.idw keeps its full form.
        /// </summary>
        private string NormalizePathForSave(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }

            var trimmed = path.Trim();
            if (!Path.IsPathRooted(trimmed))
            {
                return trimmed;
            }

            var fullPath = Path.GetFullPath(trimmed);
            var configDir = Path.GetDirectoryName(m_configPath);
            if (string.IsNullOrWhiteSpace(configDir))
            {
                return fullPath;
            }

            // The trailing separator stops a sibling folder that shares the prefix, such as
            // C:\cfg2, from being treated as inside C:\cfg.
            var normalizedConfigDir = EnsureTrailingSeparator(Path.GetFullPath(configDir));
            if (!fullPath.StartsWith(normalizedConfigDir, StringComparison.OrdinalIgnoreCase))
            {
                return fullPath;
            }

            return Path.GetRelativePath(configDir, fullPath);
        }

        /// <summary>
        /// Turns a stored path into an absolute one. Blank gives the standard template from the
        /// default directory, or empty if none is found. Rooted paths are normalised, and relative
        /// ones are combined with the configuration folder. Example: templates\A.idw with the
        /// configuration in C:\cfg resolves to C:\cfg\templates\A.idw.
        /// </summary>
        private string ResolveTemplatePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return GetStandardDrawingTemplatePath();
            }

            var trimmed = path.Trim();
            if (Path.IsPathRooted(trimmed))
            {
                return Path.GetFullPath(trimmed);
            }

            var configDir = Path.GetDirectoryName(m_configPath);
            if (!string.IsNullOrWhiteSpace(configDir))
            {
                return Path.GetFullPath(Path.Combine(configDir, trimmed));
            }

            return trimmed;
        }

        /// <summary>
        /// Searches only the top level of the default template directory, trying Standard.idw, then
        /// Standard.dwg, then any .idw, then any .dwg, and returns the first match of the first
        /// pattern that finds anything.
        /// </summary>
        private string GetStandardDrawingTemplatePath()
        {
            var templateDirectory = ResolveDefaultTemplateDirectory();
            if (string.IsNullOrWhiteSpace(templateDirectory) || !Directory.Exists(templateDirectory))
            {
                return string.Empty;
            }

            var candidates = new[] { "Standard.idw", "Standard.dwg", "*.idw", "*.dwg" };
            foreach (var candidate in candidates)
            {
                var matches = Directory.GetFiles(templateDirectory, candidate, SearchOption.TopDirectoryOnly);
                if (matches.Length > 0)
                {
                    return matches[0];
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Lists every .idw and .dwg file in the default template directory without
        /// case-insensitive duplicates. The selected template is put first when it is not already
        /// in the list, so a template from elsewhere still appears as an option.
        /// </summary>
        private IReadOnlyList<string> GetDrawingTemplatePaths(string selectedTemplatePath)
        {
            var templatePaths = new List<string>();
            var templateDirectory = ResolveDefaultTemplateDirectory();
            if (!string.IsNullOrWhiteSpace(templateDirectory) && Directory.Exists(templateDirectory))
            {
                foreach (var pattern in new[] { "*.idw", "*.dwg" })
                {
                    foreach (var path in Directory.GetFiles(templateDirectory, pattern, SearchOption.TopDirectoryOnly))
                    {
                        if (!templatePaths.Any(existingPath => string.Equals(existingPath, path, StringComparison.OrdinalIgnoreCase)))
                        {
                            templatePaths.Add(path);
                        }
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(selectedTemplatePath)
                && !templatePaths.Any(existingPath => string.Equals(existingPath, selectedTemplatePath, StringComparison.OrdinalIgnoreCase)))
            {
                templatePaths.Insert(0, selectedTemplatePath);
            }

            return templatePaths;
        }

        /// <summary>
        /// Yields, lazily, first the non-drawing categories in their defined order, then any other
        /// category names that only have stored settings, sorted case-insensitively. A
        /// case-insensitive set removes duplicates. Example: categories [Part, Assembly] with
        /// stored keys {assembly, Weldment} yield Part, Assembly, Weldment, so settings for a
        /// category that is no longer defined are still saved.
        /// </summary>
        private IEnumerable<string> GetConfigurableCategoryNames()
        {
            var categoryNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var category in m_categories)
            {
                if (IsDrawingCategory(category))
                    continue;

                if (string.IsNullOrWhiteSpace(category.Name))
                    continue;

                if (categoryNames.Add(category.Name))
                {
                    yield return category.Name;
                }
            }

            foreach (var categoryName in m_categorySettings.Keys.OrderBy(name => name, StringComparer.OrdinalIgnoreCase))
            {
                if (string.IsNullOrWhiteSpace(categoryName))
                    continue;

                if (categoryNames.Add(categoryName))
                {
                    yield return categoryName;
                }
            }
        }

        /// <summary>
        /// Returns the working mapping for a category, adding a default one if missing.
        /// CategoryName is always set to the name asked for, so the casing in the result follows
        /// the caller rather than the stored entry.
        /// </summary>
        private CategoryTemplateMapping GetOrCreateCategoryMapping(string categoryName)
        {
            if (!m_categorySettings.TryGetValue(categoryName, out var mapping))
            {
                mapping = new CategoryTemplateMapping
                {
                    CategoryName = categoryName
                };

                m_categorySettings[categoryName] = mapping;
            }

            mapping.CategoryName = categoryName;
            return mapping;
        }

        private static List<UpdateDrawingResourcePreset> CreateDefaultUpdateDrawingResourcePresets()
        {
            return new List<UpdateDrawingResourcePreset>();
        }

        /// <summary>
        /// Turns the file chosen in the browse dialog into its stored form: relative to the
        /// configuration folder when inside it, otherwise the trimmed input. It uses the same
        /// trailing-separator prefix test as NormalizePathForSave.
        /// </summary>
        private string MakeRelativeToConfigDir(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return string.Empty;

            var fullPath = ResolveTemplatePath(path);
            var configDir = Path.GetDirectoryName(m_configPath);
            if (string.IsNullOrWhiteSpace(configDir))
                return path.Trim();

            var normalizedConfigDir = EnsureTrailingSeparator(Path.GetFullPath(configDir));
            if (!fullPath.StartsWith(normalizedConfigDir, StringComparison.OrdinalIgnoreCase))
                return path.Trim();

            return Path.GetRelativePath(configDir, fullPath);
        }

        /// <summary>
        /// Appends the platform separator only when missing, so C:\cfg becomes C:\cfg\ and C:\cfg\
        /// is left as it is.
        /// </summary>
        private static string EnsureTrailingSeparator(string path)
        {
            return path.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) ? path : path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Uses the configured template directory when it exists, otherwise the configuration
        /// file's folder when that exists, otherwise empty; callers treat empty as no directory to
        /// search or open.
        /// </summary>
        private string ResolveDefaultTemplateDirectory()
        {
            if (!string.IsNullOrWhiteSpace(m_defaultTemplateDirectory) && Directory.Exists(m_defaultTemplateDirectory))
                return m_defaultTemplateDirectory;

            var configDir = Path.GetDirectoryName(m_configPath);
            return !string.IsNullOrWhiteSpace(configDir) && Directory.Exists(configDir) ? configDir : string.Empty;
        }
    }
}
