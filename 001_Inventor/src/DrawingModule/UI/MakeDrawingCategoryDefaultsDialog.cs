/*
 * Shows a modal Windows Forms dialog that edits one category's Make drawings defaults, held in a
 * CategoryTemplateMapping. The constructor builds every control with built-in defaults,
 * ApplyMapping then overwrites them from the mapping, and the caller reads the edited values back
 * through CopyTo. The sheet-size and orientation lists always keep a template entry at index 0,
 * which is saved as null. Choosing, clearing or first showing a template restarts a one-shot timer
 * whose Tag holds the path, and its tick reads the template's sheet info on a background STA
 * thread. Results come back through BeginInvoke and are applied only while the timer's Tag still
 * names the same path, so the latest choice always wins.
 */
namespace DrawingModule.UI
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// The controls are created as fields so that ApplyMapping, CopyTo and the discovery code can
    /// reach them after the layout methods have placed them in nested TableLayoutPanels.
    /// </summary>
    internal sealed class MakeDrawingCategoryDefaultsDialog : Form
    {
        /// <summary>
        /// Used for the browse-folder lookup and passed to DrawingModule.GetTemplateSheetInfo.
        /// GetBrowseInitialDirectory reaches it through null-conditional access, so a null value
        /// there only skips those folders.
        /// </summary>
        private readonly Inventor.Application m_inventorApp;
        /// <summary>
        /// The constructor turns null into an empty string. GetBrowseInitialDirectory skips an
        /// empty value and moves on to the Inventor folders.
        /// </summary>
        private readonly string m_defaultTemplateDirectory;
        /// <summary>
        /// Passed to DrawingModule.ResolveStoredTemplatePath so that a stored template path can be
        /// resolved before its existence is checked.
        /// </summary>
        private readonly string m_configDirectory;

        /// <summary>
        /// Holds the template path as loaded from the mapping or picked in the file dialog. An
        /// empty string means no template is configured, and CopyTo writes this value back
        /// unchanged.
        /// </summary>
        private string m_selectedTemplatePath;
        /// <summary>
        /// Set by SetTemplateDisplay and read again by ApplyTheme, so the error colour survives the
        /// theme pass that recolours every text box.
        /// </summary>
        private bool m_templateMissing;
        /// <summary>
        /// Not added to any Controls collection, so the form's own disposal does not reach it; the
        /// FormClosed handler disposes it explicitly.
        /// </summary>
        private readonly ToolTip m_toolTip = new ToolTip();

        private readonly TextBox m_templatePathTextBox = new TextBox { ReadOnly = true };
        private readonly Button m_browseTemplateButton = new Button { Text = "Browse..", AutoSize = true };
        private readonly Button m_clearTemplateButton = new Button { Text = "Clear", AutoSize = true };
        /// <summary>
        /// Index 0 is the template entry. Its text is replaced with the discovered sheet size, but
        /// selecting it still means "use the template" when saved.
        /// </summary>
        private readonly ComboBox m_sheetSizeComboBox = new ComboBox();
        private readonly ComboBox m_orientationComboBox = new ComboBox();
        private readonly CheckBox m_shadedCheckBox = new CheckBox();
        private readonly CheckBox m_viewLabelVisibilityCheckBox = new CheckBox();
        private readonly CheckBox m_autoDimensionCheckBox = new CheckBox();
        private readonly CheckBox m_modelDimensionsCheckBox = new CheckBox();
        private readonly CheckBox m_applyIsoExtentDimensionsCheckBox = new CheckBox();
        private readonly RadioButton m_bestFitScaleRadio = new RadioButton();
        private readonly RadioButton m_nsEnIsoScaleRadio = new RadioButton();
        private readonly RadioButton m_definedInDrawingScaleRadio = new RadioButton();
        private readonly GroupBox m_profileGroup = new GroupBox();
        private readonly CheckBox m_profilesHiddenLinesCheckBox = new CheckBox();
        private readonly CheckBox m_overridePrecisionCheckBox = new CheckBox();
        private readonly ComboBox m_precisionComboBox = new ComboBox();
        private readonly ComboBox m_breakSymbolCountComboBox = new ComboBox();
        private readonly NumericUpDown m_breakGapNumericUpDown = new NumericUpDown();
        private readonly NumericUpDown m_breakDisplayLevelNumericUpDown = new NumericUpDown();
        private readonly CheckBox m_breakViewCheckBox = new CheckBox();
        private readonly CheckBox m_breakIsoViewCheckBox = new CheckBox();
        private readonly RadioButton m_breakStructuralRadio = new RadioButton();
        private readonly RadioButton m_breakRectangularRadio = new RadioButton();
        private readonly CheckBox m_makeScaleBiggerCheckBox = new CheckBox();
        private readonly GroupBox m_sheetMetalGroup = new GroupBox();
        private readonly CheckBox m_flatPatternViewCheckBox = new CheckBox();
        private readonly CheckBox m_sheetMetalHiddenLinesCheckBox = new CheckBox();
        private readonly GroupBox m_viewsAndSheetsGroup = new GroupBox();
        private readonly CheckBox m_createSideViewCheckBox = new CheckBox();
        private readonly CheckBox m_createIsoViewCheckBox = new CheckBox();
        private readonly CheckBox m_placePartsListCheckBox = new CheckBox();
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread. Its Tag carries the template path to
        /// inspect and also marks the most recent request, which background results are compared
        /// against.
        /// </summary>
        private readonly System.Windows.Forms.Timer m_sheetSizeTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Fetched before InitializeComponent and ApplyMapping run, because SetTemplateDisplay,
        /// called from ApplyMapping, reads its foreground colours.
        /// </summary>
        private readonly DialogTheme _theme;

        internal MakeDrawingCategoryDefaultsDialog(
            Inventor.Application inventorApp,
            string categoryName,
            CategoryTemplateMapping mapping,
            string defaultTemplateDirectory,
            string configDirectory)
        {
            m_inventorApp = inventorApp;
            m_defaultTemplateDirectory = defaultTemplateDirectory ?? string.Empty;
            m_configDirectory = configDirectory ?? string.Empty;
            m_selectedTemplatePath = string.Empty;
            // Must come before ApplyMapping on the lines below. Otherwise SetTemplateDisplay would
            // read colours from a null theme.
            _theme = DialogTheme.Get(m_inventorApp);

            // The order is fixed: controls are built with default values, the mapping then
            // overwrites them, and the theme is applied last so it can read m_templateMissing as
            // set by the mapping's template path.
            this.InitializeComponent(categoryName);
            this.ApplyMapping(mapping);
            this.ApplyTheme();

            m_browseTemplateButton.Click += this.BrowseTemplateButton_Click;
            // Clearing goes back to the standard template. The display is reset, both template
            // entries get their placeholder texts at once, and discovery is restarted with a null
            // path.
            m_clearTemplateButton.Click += (s, e) =>
            {
                m_selectedTemplatePath = string.Empty;
                this.SetTemplateDisplay(null);
                this.SetUseTemplateComboText(null);
                this.SetOrientationTemplateComboText(null);
                // A null path leaves the timer's Tag null. The tick then returns at once, and any
                // background read still running for the old path fails the Tag comparison, so its
                // result is dropped.
                this.StartSheetSizeDiscovery(null);
            };
            // Wired after ApplyMapping, but no tick can happen before Shown starts the timer
            // anyway.
            m_sheetSizeTimer.Tick += this.SheetSizeTimer_Tick;

            // Stopping the timer first prevents a tick from starting a new read after the dialog
            // has closed. The timer and tooltip are then disposed because the form does not own
            // them.
            this.FormClosed += (s, e) =>
            {
                m_sheetSizeTimer.Stop();
                m_sheetSizeTimer.Dispose();
                m_toolTip.Dispose();
            };

            // Discovery waits until the form is shown because the window handle then exists, and
            // the worker thread needs that handle for BeginInvoke. It is checked through
            // IsHandleCreated.
            this.Shown += (s, e) =>
            {
                // Removes any selection in the read-only path box and puts focus on Browse, so the
                // file name is not shown highlighted when the dialog opens.
                m_templatePathTextBox.SelectionLength = 0;
                m_browseTemplateButton.Focus();
                this.StartSheetSizeDiscovery(m_selectedTemplatePath);
            };
        }

        /// <summary>
        /// Builds a three-row root layout. The category caption and the button row size to their
        /// content, and the options area between them takes all remaining height.
        /// </summary>
        private void InitializeComponent(string categoryName)
        {
            this.Text = "Edit defaults for Make drawings";
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.MinimizeBox = false;
            this.MaximizeBox = true;
            this.ShowInTaskbar = false;
            this.Padding = new Padding(8);
            this.MinimumSize = new System.Drawing.Size(720, 580);
            this.ClientSize = new System.Drawing.Size(880, 580);

            var rootLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 3,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
            };
            rootLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            rootLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            rootLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            rootLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            var categoryLabel = new Label
            {
                AutoSize = true,
                Text = "Defaults for category \"" + categoryName + "\" — used by Make drawings for documents in this category.",
                Margin = new Padding(0, 0, 0, 16),
            };
            rootLayout.Controls.Add(categoryLabel, 0, 0);

            this.BuildOptionsArea(rootLayout);
            this.BuildButtonRow(rootLayout);

            this.Controls.Add(rootLayout);
        }

        /// <summary>
        /// Lays out the template picker row above two stacked rows. The upper row holds three equal
        /// columns for common options, scale, and sheet size with orientation. The lower row holds
        /// views and sheets, sheet metal, and a full-width profile group.
        /// </summary>
        private void BuildOptionsArea(TableLayoutPanel rootLayout)
        {
            // AutoScroll lets the options scroll when the window is made smaller than their
            // combined size. The minimum form size still limits how far the window can shrink.
            var optionsLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 2,
                AutoScroll = true,
                Margin = new Padding(0, 0, 0, 10),
                Padding = Padding.Empty,
            };
            optionsLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            optionsLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            optionsLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            var templateRow = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowOnly,
                ColumnCount = 4,
                RowCount = 1,
                Margin = new Padding(0, 0, 0, 10),
                Padding = Padding.Empty,
            };
            // Label, path box, Browse and Clear. Only the path box column stretches, so the
            // buttons stay at their natural width on the right.
            templateRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            templateRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            templateRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            templateRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            var templateLabel = new Label { AutoSize = true, Text = "Template:", Margin = new Padding(0, 4, 6, 0) };
            m_templatePathTextBox.Dock = DockStyle.Fill;
            m_templatePathTextBox.Margin = new Padding(0, 2, 6, 0);
            m_browseTemplateButton.Margin = new Padding(0, 0, 6, 0);
            m_clearTemplateButton.Margin = new Padding(0);

            templateRow.Controls.Add(templateLabel, 0, 0);
            templateRow.Controls.Add(m_templatePathTextBox, 1, 0);
            templateRow.Controls.Add(m_browseTemplateButton, 2, 0);
            templateRow.Controls.Add(m_clearTemplateButton, 3, 0);

            optionsLayout.Controls.Add(templateRow, 0, 0);

            var lowerLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowOnly,
                ColumnCount = 1,
                RowCount = 2,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
            };
            lowerLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            lowerLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            lowerLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            var topRow = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowOnly,
                ColumnCount = 3,
                RowCount = 1,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
            };
            // Three equal percentage columns share the width evenly between the common options,
            // the scale group and the sheet settings.
            topRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.333F));
            topRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.333F));
            topRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.333F));

            var commonOptionsGroup = new GroupBox
            {
                Text = "Common options",
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowOnly,
                Dock = DockStyle.Fill,
                Padding = new Padding(8),
                Margin = Padding.Empty,
            };

            var commonOptionsLayout = new TableLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowOnly,
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 4,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
            };
            commonOptionsLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            commonOptionsLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            commonOptionsLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            commonOptionsLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            commonOptionsLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // These Checked values are only the defaults for a freshly built form. ApplyMapping
            // overwrites every one of them from the mapping before the dialog is shown.
            m_shadedCheckBox.AutoSize = true;
            m_shadedCheckBox.Text = "Shaded";
            m_shadedCheckBox.Checked = true;
            m_shadedCheckBox.Margin = new Padding(0, 0, 0, 6);
            commonOptionsLayout.Controls.Add(m_shadedCheckBox, 0, 0);

            m_viewLabelVisibilityCheckBox.AutoSize = true;
            m_viewLabelVisibilityCheckBox.Text = "View Label visibility";
            m_viewLabelVisibilityCheckBox.Checked = true;
            m_viewLabelVisibilityCheckBox.Margin = new Padding(0, 0, 0, 6);
            commonOptionsLayout.Controls.Add(m_viewLabelVisibilityCheckBox, 0, 1);

            m_autoDimensionCheckBox.AutoSize = true;
            m_autoDimensionCheckBox.Text = "Auto-dimension extents";
            m_autoDimensionCheckBox.Checked = true;
            m_autoDimensionCheckBox.Margin = new Padding(0, 0, 0, 6);
            m_toolTip.SetToolTip(m_autoDimensionCheckBox, "Only applies if a base view is placed.");
            commonOptionsLayout.Controls.Add(m_autoDimensionCheckBox, 0, 2);

            m_modelDimensionsCheckBox.AutoSize = true;
            m_modelDimensionsCheckBox.Text = "Model dimensions";
            m_modelDimensionsCheckBox.Checked = false;
            m_modelDimensionsCheckBox.Margin = new Padding(0, 0, 0, 6);
            m_toolTip.SetToolTip(m_modelDimensionsCheckBox, "Only applies if part.");

            m_applyIsoExtentDimensionsCheckBox.AutoSize = true;
            m_applyIsoExtentDimensionsCheckBox.Text = "ISO extent dimensions";
            m_applyIsoExtentDimensionsCheckBox.Checked = false;
            m_applyIsoExtentDimensionsCheckBox.Margin = new Padding(0, 0, 0, 6);
            m_toolTip.SetToolTip(m_applyIsoExtentDimensionsCheckBox, "Adds overall extent dimensions to the isometric view(s), when auto-dimensioning is on.");
            // Placement is decided by the explicit column and row arguments, not by the order of
            // the Add calls, so the model dimensions box still sits above the ISO extent box.
            commonOptionsLayout.Controls.Add(m_applyIsoExtentDimensionsCheckBox, 0, 4);
            commonOptionsLayout.Controls.Add(m_modelDimensionsCheckBox, 0, 3);

            commonOptionsGroup.Controls.Add(commonOptionsLayout);

            topRow.Controls.Add(commonOptionsGroup, 0, 0);

            var scaleGroup = new GroupBox
            {
                Text = "Scale",
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowOnly,
                Dock = DockStyle.Top,
                Padding = new Padding(8),
                Margin = new Padding(8, 0, 0, 0),
                MinimumSize = new System.Drawing.Size(190, 0),
            };
            var scaleLayout = new TableLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowOnly,
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 3,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
            };
            scaleLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            scaleLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            scaleLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            scaleLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // All three scale radios share scaleLayout as parent, which makes them one mutually
            // exclusive group. The break-type radios are kept apart in their own container.
            m_bestFitScaleRadio.AutoSize = true;
            m_bestFitScaleRadio.Text = "Best fit";
            m_bestFitScaleRadio.Margin = new Padding(0, 0, 0, 4);
            scaleLayout.Controls.Add(m_bestFitScaleRadio, 0, 0);

            m_nsEnIsoScaleRadio.AutoSize = true;
            m_nsEnIsoScaleRadio.Text = "NS-EN ISO";
            m_nsEnIsoScaleRadio.Checked = true;
            m_nsEnIsoScaleRadio.Margin = new Padding(0, 0, 0, 4);
            scaleLayout.Controls.Add(m_nsEnIsoScaleRadio, 0, 1);

            m_definedInDrawingScaleRadio.AutoSize = true;
            m_definedInDrawingScaleRadio.Text = "As defined in template";
            m_definedInDrawingScaleRadio.Margin = new Padding(0);
            scaleLayout.Controls.Add(m_definedInDrawingScaleRadio, 0, 2);

            scaleGroup.Controls.Add(scaleLayout);

            var scaleColumn = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowOnly,
                ColumnCount = 1,
                RowCount = 1,
                Margin = new Padding(8, 0, 0, 0),
                Padding = Padding.Empty,
            };
            scaleColumn.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            scaleColumn.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            scaleColumn.Controls.Add(scaleGroup, 0, 0);

            // Sheet size + orientation stacked vertically, on the right.
            var sheetLabel = new Label { AutoSize = true, Text = "Sheet size:", Margin = new Padding(0, 0, 4, 0) };
            var orientationLabel = new Label { AutoSize = true, Text = "Orientation:", Margin = new Padding(0, 0, 4, 0) };

            m_sheetSizeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_sheetSizeComboBox.AutoSize = true;
            m_sheetSizeComboBox.Width = 120;
            m_sheetSizeComboBox.Margin = new Padding(0, 0, 0, 0);
            // Entry 0 is the template placeholder, which discovery relabels. The remaining entries
            // are fixed sizes, and ApplySheetSizeSelection appends any stored label not found
            // here.
            m_sheetSizeComboBox.Items.Add("Use template");
            m_sheetSizeComboBox.Items.Add("A0");
            m_sheetSizeComboBox.Items.Add("A1");
            m_sheetSizeComboBox.Items.Add("A2");
            m_sheetSizeComboBox.Items.Add("A3");
            m_sheetSizeComboBox.Items.Add("A4");
            m_sheetSizeComboBox.Items.Add("A");
            m_sheetSizeComboBox.Items.Add("B");
            m_sheetSizeComboBox.Items.Add("C");
            m_sheetSizeComboBox.Items.Add("D");
            m_sheetSizeComboBox.Items.Add("E");
            m_sheetSizeComboBox.Items.Add("F");
            m_sheetSizeComboBox.Items.Add("9x12 in");
            m_sheetSizeComboBox.Items.Add("12x18 in");
            m_sheetSizeComboBox.Items.Add("18x24 in");
            m_sheetSizeComboBox.Items.Add("24x36 in");
            m_sheetSizeComboBox.Items.Add("36x48 in");
            m_sheetSizeComboBox.Items.Add("30x42 in");
            // Starts on the template entry. ApplyMapping later selects the stored size, if there
            // is one.
            m_sheetSizeComboBox.SelectedIndex = 0;

            m_orientationComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_orientationComboBox.AutoSize = true;
            m_orientationComboBox.Width = 120;
            m_orientationComboBox.Margin = new Padding(0, 0, 0, 0);
            // Entry 0 again stands for the template's own orientation.
            // SetOrientationTemplateComboText rebuilds the whole list once the template has been
            // read.
            m_orientationComboBox.Items.Add("As in template");
            m_orientationComboBox.Items.Add("Landscape");
            m_orientationComboBox.Items.Add("Portrait");
            m_orientationComboBox.SelectedIndex = 0;

            var sheetRow = new TableLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowOnly,
                ColumnCount = 2,
                RowCount = 1,
                Margin = new Padding(0, 0, 0, 0),
                Padding = Padding.Empty,
            };
            // The fixed 105-pixel label column is the same in the sheet-size and orientation rows,
            // so both combo boxes line up vertically.
            sheetRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 105F));
            sheetRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            sheetRow.Controls.Add(sheetLabel, 0, 0);
            sheetRow.Controls.Add(m_sheetSizeComboBox, 1, 0);

            var orientationRow = new TableLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowOnly,
                ColumnCount = 2,
                RowCount = 1,
                Margin = new Padding(0, 8, 0, 0),
                Padding = Padding.Empty,
            };
            orientationRow.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 105F));
            orientationRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            orientationRow.Controls.Add(orientationLabel, 0, 0);
            orientationRow.Controls.Add(m_orientationComboBox, 1, 0);

            var sheetAndOrientationColumn = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowOnly,
                ColumnCount = 1,
                RowCount = 2,
                Margin = new Padding(8, 6, 0, 0),
                Padding = Padding.Empty,
            };
            sheetAndOrientationColumn.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            sheetAndOrientationColumn.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            sheetAndOrientationColumn.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            sheetAndOrientationColumn.Controls.Add(sheetRow, 0, 0);
            sheetAndOrientationColumn.Controls.Add(orientationRow, 0, 1);
            topRow.Controls.Add(scaleColumn, 1, 0);
            topRow.Controls.Add(sheetAndOrientationColumn, 2, 0);

            lowerLayout.Controls.Add(topRow, 0, 0);

            var bottomRow = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowOnly,
                ColumnCount = 2,
                RowCount = 2,
                Margin = new Padding(0, 10, 0, 0),
                Padding = Padding.Empty,
            };
            bottomRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            bottomRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            bottomRow.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            bottomRow.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // The three groups are built first and then placed. The views group and the
            // sheet-metal group share the first row, and the profile group spans both columns of
            // the second.
            this.BuildViewsAndSheetsGroup();
            this.BuildProfileGroup();
            this.BuildSheetMetalGroup();

            bottomRow.Controls.Add(m_viewsAndSheetsGroup, 0, 0);
            bottomRow.Controls.Add(m_sheetMetalGroup, 1, 0);
            bottomRow.Controls.Add(m_profileGroup, 0, 1);
            bottomRow.SetColumnSpan(m_profileGroup, 2);

            lowerLayout.Controls.Add(bottomRow, 0, 1);
            optionsLayout.Controls.Add(lowerLayout, 0, 1);

            rootLayout.Controls.Add(optionsLayout, 0, 1);
        }

        /// <summary>
        /// Fills the profile group with two columns. The left column holds the hidden-line,
        /// precision, break-view and scale options; the right column holds the break symbol count,
        /// gap, symbol size and break type.
        /// </summary>
        private void BuildProfileGroup()
        {
            m_profileGroup.Text = "Profile options";
            m_profileGroup.AutoSize = true;
            m_profileGroup.AutoSizeMode = AutoSizeMode.GrowOnly;
            m_profileGroup.Dock = DockStyle.Fill;
            m_profileGroup.Padding = new Padding(8);
            m_profileGroup.Margin = new Padding(0, 0, 8, 0);

            var groupLayout = new TableLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowOnly,
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 4,
                Padding = Padding.Empty,
                Margin = Padding.Empty,
            };
            groupLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            groupLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            groupLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            groupLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            groupLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            groupLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            groupLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // Left column (single column): Hidden lines removed, and below it the
            // precision override (checkbox + combo), followed by the break options.
            m_profilesHiddenLinesCheckBox.AutoSize = true;
            m_profilesHiddenLinesCheckBox.Text = "Hidden lines removed";
            m_profilesHiddenLinesCheckBox.Margin = new Padding(0, 0, 18, 6);
            m_toolTip.SetToolTip(m_profilesHiddenLinesCheckBox, "Only applies if profile.");
            groupLayout.Controls.Add(m_profilesHiddenLinesCheckBox, 0, 0);

            var precisionRow = new FlowLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowOnly,
                WrapContents = false,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
            };
            m_overridePrecisionCheckBox.AutoSize = true;
            m_overridePrecisionCheckBox.Text = "Override dimension precision";
            m_overridePrecisionCheckBox.Checked = true;
            m_overridePrecisionCheckBox.Margin = new Padding(0, 0, 6, 0);
            m_toolTip.SetToolTip(m_overridePrecisionCheckBox, "Only applies if profile.");
            precisionRow.Controls.Add(m_overridePrecisionCheckBox);

            m_precisionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_precisionComboBox.Width = 60;
            // The items are the integers 0 through 4, so a selected index equals the precision
            // value. ApplyMapping and CopyTo rely on that by converting directly between the two.
            for (var precision = 0; precision <= 4; precision++)
            {
                m_precisionComboBox.Items.Add(precision);
            }
            m_precisionComboBox.SelectedIndex = 0;
            m_precisionComboBox.Margin = new Padding(0, 1, 0, 0);
            m_toolTip.SetToolTip(m_precisionComboBox, "Only applies if profile.");
            precisionRow.Controls.Add(m_precisionComboBox);
            // The combo follows the checkbox only when Checked changes. For that reason
            // ApplyMapping also sets Enabled directly after loading a value that may equal the
            // default.
            m_overridePrecisionCheckBox.CheckedChanged += (s, e) => m_precisionComboBox.Enabled = m_overridePrecisionCheckBox.Checked;
            groupLayout.Controls.Add(precisionRow, 0, 1);

            m_breakViewCheckBox.AutoSize = true;
            m_breakViewCheckBox.Text = "Break side view";
            m_breakViewCheckBox.Checked = true;
            m_breakViewCheckBox.Margin = new Padding(0, 0, 18, 6);
            m_toolTip.SetToolTip(m_breakViewCheckBox, "Only applies if profile.");
            groupLayout.Controls.Add(m_breakViewCheckBox, 0, 2);

            m_breakIsoViewCheckBox.AutoSize = true;
            m_breakIsoViewCheckBox.Text = "Also break ISO view";
            m_breakIsoViewCheckBox.Checked = true;
            m_breakIsoViewCheckBox.Margin = new Padding(18, 0, 18, 6);
            m_toolTip.SetToolTip(m_breakIsoViewCheckBox, "Projects the ISO view from the broken side view so the break carries over. If off, the ISO is still projected but its break inheritance (Cut inheritance → Break) is turned off.");
            groupLayout.Controls.Add(m_breakIsoViewCheckBox, 0, 3);
            // The ISO break option only makes sense with a broken side view, so it is disabled
            // while Break side view is off. ApplyMapping sets the initial state itself.
            m_breakViewCheckBox.CheckedChanged += (s, e) => m_breakIsoViewCheckBox.Enabled = m_breakViewCheckBox.Checked;

            m_makeScaleBiggerCheckBox.AutoSize = true;
            m_makeScaleBiggerCheckBox.Text = "Make scale bigger";
            m_makeScaleBiggerCheckBox.Margin = new Padding(0, 0, 18, 0);
            m_toolTip.SetToolTip(m_makeScaleBiggerCheckBox, "Uses the next larger standard scale for broken profile views.");
            groupLayout.Controls.Add(m_makeScaleBiggerCheckBox, 0, 4);

            // Right column: break symbol count and gap stacked vertically.
            var breakOptionsLayout = new TableLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowOnly,
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 4,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
            };
            // A fixed label column keeps the three numeric inputs aligned. The break-type row
            // below spans both columns.
            breakOptionsLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 175F));
            breakOptionsLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            for (var i = 0; i < 4; i++) breakOptionsLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            var symbolCountLabel = new Label { AutoSize = true, Text = "Break symbol count:", Margin = new Padding(0, 4, 6, 0) };
            m_toolTip.SetToolTip(symbolCountLabel, "Only applies if profile.");
            m_breakSymbolCountComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_breakSymbolCountComboBox.Width = 60;
            // The items are 1, 2 and 3, so the selected index is always the symbol count minus
            // one. ApplyMapping and CopyTo convert between the two this way.
            m_breakSymbolCountComboBox.Items.Add(1);
            m_breakSymbolCountComboBox.Items.Add(2);
            m_breakSymbolCountComboBox.Items.Add(3);
            m_breakSymbolCountComboBox.SelectedIndex = 0;
            m_toolTip.SetToolTip(m_breakSymbolCountComboBox, "Only applies if profile.");
            breakOptionsLayout.Controls.Add(symbolCountLabel, 0, 0);
            breakOptionsLayout.Controls.Add(m_breakSymbolCountComboBox, 1, 0);

            var breakGapLabel = new Label { AutoSize = true, Text = "Break gap (mm):", Margin = new Padding(0, 4, 6, 0) };
            m_toolTip.SetToolTip(breakGapLabel, "Only applies if profile.");
            // Assigning a Value outside Minimum and Maximum throws, so ApplyMapping clamps the
            // stored gap into 1 to 50 before setting it.
            m_breakGapNumericUpDown.Minimum = 1;
            m_breakGapNumericUpDown.Maximum = 50;
            m_breakGapNumericUpDown.Value = 7;
            m_breakGapNumericUpDown.DecimalPlaces = 0;
            m_breakGapNumericUpDown.Width = 70;
            m_toolTip.SetToolTip(m_breakGapNumericUpDown, "Only applies if profile.");
            breakOptionsLayout.Controls.Add(breakGapLabel, 0, 1);
            breakOptionsLayout.Controls.Add(m_breakGapNumericUpDown, 1, 1);

            var breakDisplayLevelLabel = new Label { AutoSize = true, Text = "Break symbol size (1-10):", Margin = new Padding(0, 4, 6, 0) };
            m_toolTip.SetToolTip(breakDisplayLevelLabel, "Only applies if profile.");
            // Same rule as the gap: ApplyMapping clamps the stored level into 1 to 10 before
            // assigning it.
            m_breakDisplayLevelNumericUpDown.Minimum = 1;
            m_breakDisplayLevelNumericUpDown.Maximum = 10;
            m_breakDisplayLevelNumericUpDown.Value = 5;
            m_breakDisplayLevelNumericUpDown.DecimalPlaces = 0;
            m_breakDisplayLevelNumericUpDown.Width = 70;
            m_toolTip.SetToolTip(m_breakDisplayLevelNumericUpDown, "Only applies if profile.");
            breakOptionsLayout.Controls.Add(breakDisplayLevelLabel, 0, 2);
            breakOptionsLayout.Controls.Add(m_breakDisplayLevelNumericUpDown, 1, 2);

            m_breakStructuralRadio.AutoSize = true;
            m_breakStructuralRadio.Text = "Structural break";
            m_breakStructuralRadio.Checked = true;
            m_breakStructuralRadio.Margin = new Padding(0, 0, 12, 0);
            m_toolTip.SetToolTip(m_breakStructuralRadio, "Only applies if profile.");
            m_breakRectangularRadio.AutoSize = true;
            m_breakRectangularRadio.Text = "Rectangular break";
            m_breakRectangularRadio.Margin = new Padding(0);
            m_toolTip.SetToolTip(m_breakRectangularRadio, "Only applies if profile.");
            // Holding both break radios in their own FlowLayoutPanel makes them a separate
            // exclusive pair from the scale radios.
            var breakTypeRow = new FlowLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowOnly,
                WrapContents = false,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
            };
            breakTypeRow.Controls.Add(m_breakStructuralRadio);
            breakTypeRow.Controls.Add(m_breakRectangularRadio);
            breakOptionsLayout.Controls.Add(breakTypeRow, 0, 3);
            breakOptionsLayout.SetColumnSpan(breakTypeRow, 2);

            groupLayout.Controls.Add(breakOptionsLayout, 1, 0);
            // The right-hand block spans the four rows of the left column, so it stays beside the
            // whole stack instead of pushing it down.
            groupLayout.SetRowSpan(breakOptionsLayout, 4);

            m_profileGroup.Controls.Add(groupLayout);
        }

        /// <summary>
        /// Builds a single-column group with the sheet-metal hidden-line and flat-pattern options,
        /// both checked by default until ApplyMapping loads the stored values.
        /// </summary>
        private void BuildSheetMetalGroup()
        {
            m_sheetMetalGroup.Text = "Sheet metal options";
            m_sheetMetalGroup.AutoSize = true;
            m_sheetMetalGroup.AutoSizeMode = AutoSizeMode.GrowOnly;
            m_sheetMetalGroup.Dock = DockStyle.Fill;
            m_sheetMetalGroup.Padding = new Padding(8);
            m_sheetMetalGroup.Margin = new Padding(8, 0, 0, 8);

            var sheetMetalLayout = new TableLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowOnly,
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 2,
                Padding = Padding.Empty,
                Margin = Padding.Empty,
            };
            sheetMetalLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            sheetMetalLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            sheetMetalLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            m_sheetMetalHiddenLinesCheckBox.AutoSize = true;
            m_sheetMetalHiddenLinesCheckBox.Text = "Hidden lines removed";
            m_sheetMetalHiddenLinesCheckBox.Checked = true;
            m_sheetMetalHiddenLinesCheckBox.Margin = new Padding(0, 0, 0, 4);
            m_toolTip.SetToolTip(m_sheetMetalHiddenLinesCheckBox, "Only applies if sheet metal.");
            sheetMetalLayout.Controls.Add(m_sheetMetalHiddenLinesCheckBox, 0, 0);

            m_flatPatternViewCheckBox.AutoSize = true;
            m_flatPatternViewCheckBox.Text = "Flat pattern view";
            m_flatPatternViewCheckBox.Checked = true;
            m_flatPatternViewCheckBox.Margin = new Padding(0, 0, 0, 0);
            m_toolTip.SetToolTip(m_flatPatternViewCheckBox, "Only applies if sheet metal.");
            sheetMetalLayout.Controls.Add(m_flatPatternViewCheckBox, 0, 1);

            m_sheetMetalGroup.Controls.Add(sheetMetalLayout);
        }

        /// <summary>
        /// Places the side view, ISO view and parts list checkboxes side by side in one auto-sized
        /// row.
        /// </summary>
        private void BuildViewsAndSheetsGroup()
        {
            m_viewsAndSheetsGroup.Text = "Views and sheets";
            m_viewsAndSheetsGroup.AutoSize = true;
            m_viewsAndSheetsGroup.AutoSizeMode = AutoSizeMode.GrowOnly;
            m_viewsAndSheetsGroup.Dock = DockStyle.Fill;
            m_viewsAndSheetsGroup.Padding = new Padding(8);
            m_viewsAndSheetsGroup.Margin = new Padding(0, 0, 0, 8);

            var viewsAndSheetsLayout = new TableLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowOnly,
                Dock = DockStyle.Fill,
                ColumnCount = 3,
                RowCount = 1,
                Padding = Padding.Empty,
                Margin = Padding.Empty,
            };
            viewsAndSheetsLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            viewsAndSheetsLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            viewsAndSheetsLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            m_createSideViewCheckBox.AutoSize = true;
            m_createSideViewCheckBox.Text = "Create side view";
            m_createSideViewCheckBox.Margin = new Padding(0, 0, 12, 0);
            m_toolTip.SetToolTip(m_createSideViewCheckBox, "Only applies if a base view is placed.");
            viewsAndSheetsLayout.Controls.Add(m_createSideViewCheckBox, 0, 0);

            m_createIsoViewCheckBox.AutoSize = true;
            m_createIsoViewCheckBox.Text = "Create ISO view";
            m_createIsoViewCheckBox.Checked = true;
            m_createIsoViewCheckBox.Margin = new Padding(0, 0, 12, 0);
            viewsAndSheetsLayout.Controls.Add(m_createIsoViewCheckBox, 1, 0);

            m_placePartsListCheckBox.AutoSize = true;
            m_placePartsListCheckBox.Text = "Place parts list";
            m_placePartsListCheckBox.Checked = true;
            m_placePartsListCheckBox.Margin = new Padding(0, 0, 0, 0);
            viewsAndSheetsLayout.Controls.Add(m_placePartsListCheckBox, 2, 0);

            m_viewsAndSheetsGroup.Controls.Add(viewsAndSheetsLayout);
        }

        private void BuildButtonRow(TableLayoutPanel rootLayout)
        {
            // With right-to-left flow, the OK button added first ends up rightmost and Cancel
            // appears to its left.
            var buttonRowLayout = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowOnly,
                Margin = Padding.Empty,
                Padding = Padding.Empty,
            };

            // A button with a DialogResult closes a modal form and returns that result to
            // ShowDialog. No click handlers are needed.
            var cancelButton = new Button
            {
                Text = "Cancel",
                DialogResult = DialogResult.Cancel,
                AutoSize = true,
                Margin = new Padding(8, 0, 0, 0),
            };
            var okButton = new Button
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                AutoSize = true,
                Margin = new Padding(8, 0, 0, 0),
            };

            buttonRowLayout.Controls.Add(okButton);
            buttonRowLayout.Controls.Add(cancelButton);

            // Enter triggers OK and Escape triggers Cancel.
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;

            rootLayout.Controls.Add(buttonRowLayout, 0, 2);
        }

        /// <summary>
        /// Copies every stored setting into the controls. The template display and missing-file
        /// state are refreshed as well, and stored sheet labels that are not in the lists are added
        /// to them.
        /// </summary>
        private void ApplyMapping(CategoryTemplateMapping mapping)
        {
            // A null path is stored as empty, which SetTemplateDisplay and CopyTo both treat as
            // "standard template".
            m_selectedTemplatePath = mapping.TemplatePath ?? string.Empty;
            this.SetTemplateDisplay(m_selectedTemplatePath);

            m_shadedCheckBox.Checked = mapping.BaseViewShaded;
            m_viewLabelVisibilityCheckBox.Checked = mapping.ViewLabelVisibility;
            m_autoDimensionCheckBox.Checked = mapping.AutoDimension;
            m_modelDimensionsCheckBox.Checked = mapping.ModelDimensions;
            m_applyIsoExtentDimensionsCheckBox.Checked = mapping.ApplyIsoExtentDimensions;
            // The match ignores case. Any other value, including null or empty, selects NS-EN ISO,
            // which CopyTo writes back as "NsEnIso".
            if (string.Equals(mapping.LayoutScaleMode, "BestFit", StringComparison.OrdinalIgnoreCase))
            {
                m_bestFitScaleRadio.Checked = true;
            }
            else if (string.Equals(mapping.LayoutScaleMode, "DefinedInDrawing", StringComparison.OrdinalIgnoreCase))
            {
                m_definedInDrawingScaleRadio.Checked = true;
            }
            else
            {
                m_nsEnIsoScaleRadio.Checked = true;
            }

            m_profilesHiddenLinesCheckBox.Checked = mapping.ProfilesHiddenLinesRemoved;
            m_breakViewCheckBox.Checked = mapping.BreakView;
            m_breakIsoViewCheckBox.Checked = mapping.BreakIsoView;
            // Set directly because the CheckedChanged handler does not run when the assigned value
            // equals the built-in default.
            m_breakIsoViewCheckBox.Enabled = mapping.BreakView;
            m_overridePrecisionCheckBox.Checked = mapping.ProfilesOverridePrecision;
            // A stored precision of 7 clamps to index 4 and -1 clamps to index 0, so SelectedIndex
            // never receives an invalid value and never throws.
            m_precisionComboBox.SelectedIndex = Math.Clamp(mapping.ProfilesPrecision, 0, m_precisionComboBox.Items.Count - 1);
            // Inventor's BreakoutSymbolCount is 1-based: 1, 2 or 3 -> display indices 0-2.
            m_breakSymbolCountComboBox.SelectedIndex = Math.Clamp(mapping.ProfilesBreakSymbolCount - 1, 0, m_breakSymbolCountComboBox.Items.Count - 1);
            // A stored gap of 60.4 becomes 50 and 0 becomes 1. The decimal conversion happens
            // before the clamp so that the NumericUpDown bounds can be used directly.
            m_breakGapNumericUpDown.Value = Math.Clamp((decimal)mapping.ProfilesBreakGapMm, m_breakGapNumericUpDown.Minimum, m_breakGapNumericUpDown.Maximum);
            m_breakDisplayLevelNumericUpDown.Value = Math.Clamp(mapping.ProfilesBreakDisplayLevel, (int)m_breakDisplayLevelNumericUpDown.Minimum, (int)m_breakDisplayLevelNumericUpDown.Maximum);
            // Both radios are set explicitly, so the pair is consistent whichever value was
            // stored.
            m_breakStructuralRadio.Checked = mapping.ProfilesBreakStructural;
            m_breakRectangularRadio.Checked = !mapping.ProfilesBreakStructural;
            m_precisionComboBox.Enabled = m_overridePrecisionCheckBox.Checked;

            m_flatPatternViewCheckBox.Checked = mapping.ShowFlatPatternView;
            m_sheetMetalHiddenLinesCheckBox.Checked = mapping.SheetMetalHiddenLinesRemoved;
            m_makeScaleBiggerCheckBox.Checked = mapping.MakeScaleBigger;
            m_createSideViewCheckBox.Checked = mapping.CreateSideView;
            m_createIsoViewCheckBox.Checked = mapping.CreateIsoView;
            m_placePartsListCheckBox.Checked = mapping.PlacePartsList;

            // Runs last so that labels unknown to the lists are appended before selection. A sheet
            // or orientation saved by another configuration is therefore kept on a round trip
            // instead of being lost.
            this.ApplySheetSizeSelection(mapping.SheetSizeLabel);
            this.ApplyOrientationSelection(mapping.OrientationLabel);
        }

        /// <summary>
        /// The inverse of ApplyMapping. It writes every control's current state into the given
        /// mapping and does no validation, because each control can only hold values from its own
        /// range.
        /// </summary>
        internal void CopyTo(CategoryTemplateMapping mapping)
        {
            mapping.TemplatePath = m_selectedTemplatePath;
            // Returns null while the template entry is selected, even when that entry currently
            // shows a discovered size.
            mapping.SheetSizeLabel = this.GetSelectedSheetSizeLabel();
            mapping.OrientationLabel = this.GetSelectedOrientationLabel();
            mapping.ViewLabelVisibility = m_viewLabelVisibilityCheckBox.Checked;
            mapping.BaseViewShaded = m_shadedCheckBox.Checked;
            // The single Shaded checkbox drives both the base-view and ISO-view shading flags.
            mapping.IsoViewShaded = m_shadedCheckBox.Checked;
            mapping.AutoDimension = m_autoDimensionCheckBox.Checked;
            mapping.ModelDimensions = m_modelDimensionsCheckBox.Checked;
            mapping.ApplyIsoExtentDimensions = m_applyIsoExtentDimensionsCheckBox.Checked;
            // Writes exactly the strings ApplyMapping recognises, with NsEnIso as the fallback
            // when neither of the other two radios is checked.
            mapping.LayoutScaleMode = m_bestFitScaleRadio.Checked
                ? "BestFit"
                : (m_definedInDrawingScaleRadio.Checked ? "DefinedInDrawing" : "NsEnIso");

            mapping.ProfilesHiddenLinesRemoved = m_profilesHiddenLinesCheckBox.Checked;
            mapping.BreakView = m_breakViewCheckBox.Checked;
            mapping.BreakIsoView = m_breakIsoViewCheckBox.Checked;
            mapping.ProfilesOverridePrecision = m_overridePrecisionCheckBox.Checked;
            // A missing selection (-1) is saved as precision 0. Otherwise the index is the
            // precision itself.
            mapping.ProfilesPrecision = m_precisionComboBox.SelectedIndex >= 0 ? m_precisionComboBox.SelectedIndex : 0;
            // Display indices 0-2 -> Inventor's 1-based BreakoutSymbolCount.
            mapping.ProfilesBreakSymbolCount = m_breakSymbolCountComboBox.SelectedIndex >= 0 ? m_breakSymbolCountComboBox.SelectedIndex + 1 : 1;
            // The whole-number gap is converted from decimal to double for storage. Whether
            // Rectangular break is chosen is stored only as ProfilesBreakStructural being false.
            mapping.ProfilesBreakGapMm = (double)m_breakGapNumericUpDown.Value;
            mapping.ProfilesBreakDisplayLevel = (int)m_breakDisplayLevelNumericUpDown.Value;
            mapping.ProfilesBreakStructural = m_breakStructuralRadio.Checked;

            mapping.ShowFlatPatternView = m_flatPatternViewCheckBox.Checked;
            mapping.SheetMetalHiddenLinesRemoved = m_sheetMetalHiddenLinesCheckBox.Checked;
            mapping.MakeScaleBigger = m_makeScaleBiggerCheckBox.Checked;
            mapping.CreateSideView = m_createSideViewCheckBox.Checked;
            mapping.CreateIsoView = m_createIsoViewCheckBox.Checked;
            mapping.PlacePartsList = m_placePartsListCheckBox.Checked;
        }

        /// <summary>
        /// Selects a stored sheet label, or the template entry when the label is blank. For
        /// example, "A5" is not among the 18 built-in entries, so it is appended at index 18 and
        /// selected, and CopyTo later returns "A5".
        /// </summary>
        private void ApplySheetSizeSelection(string sheetSizeLabel)
        {
            if (!string.IsNullOrWhiteSpace(sheetSizeLabel))
            {
                // IndexOf uses the items' own equality, so the match is case-sensitive: "a3" would
                // be appended as a new entry instead of selecting "A3".
                var index = m_sheetSizeComboBox.Items.IndexOf(sheetSizeLabel);
                if (index < 0)
                {
                    m_sheetSizeComboBox.Items.Add(sheetSizeLabel);
                    index = m_sheetSizeComboBox.Items.Count - 1;
                }

                m_sheetSizeComboBox.SelectedIndex = index;
                return;
            }

            m_sheetSizeComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Works like ApplySheetSizeSelection, but for orientation: a blank label selects the
        /// template entry, and an unknown one is appended and selected.
        /// </summary>
        private void ApplyOrientationSelection(string orientationLabel)
        {
            var index = 0;
            if (!string.IsNullOrWhiteSpace(orientationLabel))
            {
                var existing = m_orientationComboBox.Items.IndexOf(orientationLabel);
                if (existing < 0)
                {
                    m_orientationComboBox.Items.Add(orientationLabel);
                    existing = m_orientationComboBox.Items.Count - 1;
                }

                index = existing;
            }

            m_orientationComboBox.SelectedIndex = index;
        }

        private string GetSelectedSheetSizeLabel()
        {
            // Both the template entry (0) and no selection (-1) map to null, so a null label in
            // the mapping means "take the size from the template".
            if (m_sheetSizeComboBox.SelectedIndex <= 0)
            {
                return null;
            }

            return m_sheetSizeComboBox.SelectedItem?.ToString();
        }

        /// <summary>
        /// Same rule as for sheet size: index 0 or -1 is saved as null, which means the template's
        /// own orientation.
        /// </summary>
        private string GetSelectedOrientationLabel()
        {
            if (m_orientationComboBox.SelectedIndex <= 0)
            {
                return null;
            }

            return m_orientationComboBox.SelectedItem?.ToString();
        }

        /// <summary>
        /// Shows only the file name, and colours it as an error when the resolved path is not blank
        /// but no file exists there. The tooltip is refreshed to match.
        /// </summary>
        private void SetTemplateDisplay(string templatePath)
        {
            m_templatePathTextBox.Text = GetTemplateDisplayText(templatePath);

            var resolved = DrawingModule.ResolveStoredTemplatePath(templatePath, m_configDirectory);
            // A blank resolution is never flagged as missing. An unset template therefore keeps
            // the normal colour.
            m_templateMissing = !string.IsNullOrWhiteSpace(resolved) && !File.Exists(resolved);
            m_templatePathTextBox.ForeColor = m_templateMissing ? _theme.ErrorForeground : _theme.ContentForeground;
            m_toolTip.SetToolTip(m_templatePathTextBox, BuildTemplateTooltip(templatePath, resolved, m_templateMissing));
        }

        /// <summary>
        /// A blank path gets the standard-template hint, a missing file gets its resolved path, and
        /// any other path is shown as it was stored.
        /// </summary>
        private static string BuildTemplateTooltip(string templatePath, string resolved, bool missing)
        {
            if (string.IsNullOrWhiteSpace(templatePath))
            {
                return "No template configured — the standard Inventor drawing template will be used.";
            }
            return missing ? "Template file does not exist:\n" + resolved : templatePath;
        }

        private static string GetTemplateDisplayText(string templatePath)
        {
            if (!string.IsNullOrWhiteSpace(templatePath))
            {
                // For example, a stored path ending in "\Templates\Part.idw" displays as
                // "Part.idw".
                return Path.GetFileName(templatePath);
            }

            return "Use standard template";
        }

        /// <summary>
        /// On OK, stores the chosen file, refreshes the display and restarts sheet discovery. On
        /// Cancel, nothing changes.
        /// </summary>
        private void BrowseTemplateButton_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Title = "Select a drawing template";
                // The first filter offers .idw and .dwg files together, and a second filter shows
                // all files.
                dialog.Filter = "Drawing template files (*.idw;*.dwg)|*.idw;*.dwg|All files (*.*)|*.*";
                dialog.InitialDirectory = this.GetBrowseInitialDirectory();
                // RestoreDirectory puts the process's current directory back after the dialog
                // closes.
                dialog.RestoreDirectory = true;

                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    m_selectedTemplatePath = dialog.FileName;
                    this.SetTemplateDisplay(m_selectedTemplatePath);
                    this.StartSheetSizeDiscovery(m_selectedTemplatePath);
                }
            }
        }

        /// <summary>
        /// Tries the folder of the selected template, then the configured default folder, then the
        /// active project's templates folder, then Inventor's template option folder, and finally
        /// My Documents. A candidate is taken only if it is not blank and exists.
        /// </summary>
        private string GetBrowseInitialDirectory()
        {
            if (!string.IsNullOrWhiteSpace(m_selectedTemplatePath))
            {
                var selectedDirectory = Path.GetDirectoryName(m_selectedTemplatePath);
                if (!string.IsNullOrWhiteSpace(selectedDirectory) && Directory.Exists(selectedDirectory))
                {
                    return selectedDirectory;
                }
            }

            if (!string.IsNullOrWhiteSpace(m_defaultTemplateDirectory) && Directory.Exists(m_defaultTemplateDirectory))
            {
                return m_defaultTemplateDirectory;
            }

            // Each Inventor lookup is wrapped separately, so an exception while reading the
            // project path still lets the FileOptions path be tried.
            try
            {
                var projectTemplatesPath = m_inventorApp?.DesignProjectManager?.ActiveDesignProject?.TemplatesPath;
                if (!string.IsNullOrWhiteSpace(projectTemplatesPath) && Directory.Exists(projectTemplatesPath))
                {
                    return projectTemplatesPath;
                }
            }
            catch
            {
                // Inventor may not have an active project.
            }

            try
            {
                var defaultTemplatesPath = m_inventorApp?.FileOptions?.TemplatesPath;
                if (!string.IsNullOrWhiteSpace(defaultTemplatesPath) && Directory.Exists(defaultTemplatesPath))
                {
                    return defaultTemplatesPath;
                }
            }
            catch
            {
                // Inventor may not expose template options in the current context.
            }

            // The final fallback does not depend on Inventor or on configuration.
            return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        /// <summary>
        /// Restarting the timer acts as a debounce: several calls within 200 ms collapse into one
        /// tick, which reads the path from the most recent call.
        /// </summary>
        private void StartSheetSizeDiscovery(string templatePath)
        {
            m_sheetSizeTimer.Stop();
            m_sheetSizeTimer.Tag = templatePath;
            m_sheetSizeTimer.Interval = 200;
            m_sheetSizeTimer.Start();
        }

        /// <summary>
        /// Reads the template named by the timer's Tag. When the file exists, the read runs on a
        /// worker thread; when it does not, both template entries go back to their placeholder
        /// text.
        /// </summary>
        private void SheetSizeTimer_Tick(object sender, EventArgs e)
        {
            // Stopping at once makes every start a single tick, which prevents repeated template
            // reads while the dialog stays open.
            m_sheetSizeTimer.Stop();

            var displayPath = m_sheetSizeTimer.Tag as string;
            // A null Tag comes from Clear, which has already reset both entries, so there is
            // nothing left to do.
            if (displayPath == null)
            {
                return;
            }

            // A missing or moved file resets both entries to "Use template" and "As in template"
            // instead of keeping stale sizes from an earlier template.
            if (!File.Exists(displayPath))
            {
                this.SetUseTemplateComboText(null);
                this.SetOrientationTemplateComboText(null);
                return;
            }

            try
            {
                // The template is read off the UI thread so the dialog stays responsive. Any
                // exception in the worker is swallowed, which leaves the entries showing their
                // previous text.
                var worker = new Thread(() =>
                {
                    try
                    {
                        var templateInfo = DrawingModule.GetTemplateSheetInfo(m_inventorApp, displayPath);
                        // After the handle is destroyed, BeginInvoke would throw, so the result is
                        // dropped instead.
                        if (this.IsHandleCreated)
                        {
                            this.BeginInvoke(new Action(() =>
                            {
                                // If Browse or Clear changed the Tag while this read was running,
                                // the old result is ignored. The comparison ignores case to match
                                // Windows paths.
                                if (string.Equals(m_sheetSizeTimer.Tag as string, displayPath, StringComparison.OrdinalIgnoreCase))
                                {
                                    this.SetUseTemplateComboText(templateInfo?.SizeLabel);
                                    this.SetOrientationTemplateComboText(templateInfo?.OrientationLabel);
                                }
                            }));
                        }
                    }
                    catch
                    {
                    }
                });
                // A background thread does not keep the process alive if the dialog and add-in
                // shut down while it is still reading.
                worker.IsBackground = true;
                // The apartment state has to be set before Start; once the thread is running, the
                // call throws.
                worker.SetApartmentState(ApartmentState.STA);
                worker.Start();
            }
            catch
            {
                // If the thread cannot be created or started, the same read runs synchronously on
                // the UI thread and updates both entries directly.
                var templateInfo = DrawingModule.GetTemplateSheetInfo(m_inventorApp, displayPath);
                this.SetUseTemplateComboText(templateInfo?.SizeLabel);
                this.SetOrientationTemplateComboText(templateInfo?.OrientationLabel);
            }
        }

        /// <summary>
        /// Replacing the text of item 0 keeps the current SelectedIndex, so a user's explicit size
        /// choice is not disturbed. Null restores the "Use template" text.
        /// </summary>
        private void SetUseTemplateComboText(string sizeLabel)
        {
            if (m_sheetSizeComboBox.Items.Count > 0)
            {
                m_sheetSizeComboBox.Items[0] = sizeLabel ?? "Use template";
            }
        }

        /// <summary>
        /// Rebuilds the orientation list with the template's orientation first, followed by
        /// whichever of Landscape or Portrait it does not duplicate. For example, with "Portrait"
        /// from the template and Landscape previously chosen, the list becomes Portrait, Landscape,
        /// and index 1 is selected again.
        /// </summary>
        private void SetOrientationTemplateComboText(string orientationLabel)
        {
            var templateEntry = string.IsNullOrWhiteSpace(orientationLabel) ? "As in template" : orientationLabel;
            // The previous choice is remembered by text because Items.Clear resets the selection
            // and the indices shift.
            var previousIndex = m_orientationComboBox.SelectedIndex;
            var previousSelection = m_orientationComboBox.SelectedIndex >= 0
                ? m_orientationComboBox.Items[m_orientationComboBox.SelectedIndex]?.ToString()
                : null;

            m_orientationComboBox.Items.Clear();
            m_orientationComboBox.Items.Add(templateEntry);
            foreach (var staticOption in new[] { "Landscape", "Portrait" })
            {
                if (!string.Equals(staticOption, orientationLabel, StringComparison.OrdinalIgnoreCase))
                {
                    m_orientationComboBox.Items.Add(staticOption);
                }
            }

            // An explicit choice is looked up only after the template entry, and appended again
            // when the rebuild dropped it, so it is never taken for the template entry.
            var restored = 0;
            if (previousIndex > 0 && previousSelection != null)
            {
                restored = -1;
                for (var i = 1; i < m_orientationComboBox.Items.Count; i++)
                {
                    if (string.Equals(m_orientationComboBox.Items[i]?.ToString(), previousSelection))
                    {
                        restored = i;
                        break;
                    }
                }

                if (restored < 0)
                {
                    restored = m_orientationComboBox.Items.Add(previousSelection);
                }
            }

            m_orientationComboBox.SelectedIndex = restored;
        }

        /// <summary>
        /// Colours the form and then every descendant control. The path box is coloured last,
        /// because ThemeControl gives every TextBox the normal foreground and would otherwise hide
        /// the missing-template error colour.
        /// </summary>
        private void ApplyTheme()
        {
            this.BackColor = _theme.FormBackground;
            this.ForeColor = _theme.ContentForeground;

            this.ThemeControl(this);

            m_templatePathTextBox.BackColor = _theme.ContentBackground;
            m_templatePathTextBox.ForeColor = m_templateMissing ? _theme.ErrorForeground : _theme.ContentForeground;
        }

        /// <summary>
        /// Walks the whole control tree depth-first and colours each control by its type. The
        /// Button, CheckBox and RadioButton cases do not overlap, because the latter two are not
        /// Button subclasses.
        /// </summary>
        private void ThemeControl(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                switch (child)
                {
                    case Button button:
                        button.FlatStyle = FlatStyle.Flat;
                        button.BackColor = _theme.ButtonBackground;
                        button.ForeColor = _theme.ButtonForeground;
                        button.FlatAppearance.BorderColor = _theme.ButtonBorder;
                        break;
                    case CheckBox checkBox:
                        checkBox.BackColor = System.Drawing.Color.Transparent;
                        checkBox.ForeColor = _theme.ContentForeground;
                        break;
                    case RadioButton radio:
                        radio.BackColor = System.Drawing.Color.Transparent;
                        radio.ForeColor = _theme.ContentForeground;
                        break;
                    case GroupBox groupBox:
                        groupBox.ForeColor = _theme.ContentForeground;
                        break;
                    case Label label:
                        label.BackColor = System.Drawing.Color.Transparent;
                        label.ForeColor = _theme.ContentForeground;
                        break;
                    case TextBox textBox:
                        textBox.BackColor = _theme.ContentBackground;
                        textBox.ForeColor = _theme.ContentForeground;
                        break;
                    case ComboBox comboBox:
                        comboBox.BackColor = _theme.ContentBackground;
                        comboBox.ForeColor = _theme.ContentForeground;
                        break;
                    // Covers TableLayoutPanel and FlowLayoutPanel, which derive from Panel. Making
                    // them transparent lets the form background show through the layout grid.
                    case Panel panel:
                        panel.BackColor = System.Drawing.Color.Transparent;
                        break;
                    // Any other control, such as a NumericUpDown, only gets the content foreground
                    // and keeps its own background.
                    default:
                        child.ForeColor = _theme.ContentForeground;
                        break;
                }

                // Recursion also reaches controls nested inside group boxes, layout panels and
                // composite controls, so no control in the dialog is skipped.
                this.ThemeControl(child);
            }
        }
    }
}
