/*
 * Builds the panel's whole control tree in code: a header, a tool strip with refresh, options
 * menu, scope switch and target-file label, a separator, a scrolling content area and an Apply
 * bar. The content area holds a no-document message, a two-column property table split into two
 * collapsible groups, a hidden action row, a category caption and a thumbnail preview. Option menu
 * items copy their checked state into properties and raise matching changed events, so the backing
 * fields must hold their saved values before InitializeComponents runs. It ends by loading the
 * list options and values, applying the light theme and running every layout pass once.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PropertyTools.Utilities;

namespace PropertyTools.UI
{
    internal sealed partial class PropertyPanelControl : UserControl
    {
        /// <summary>
        /// Runs once during construction; every field it assigns is used by the event handlers and
        /// layout methods it wires up, so none of those may run before this method completes.
        /// </summary>
        private void InitializeComponents()
        {
            Dock = DockStyle.Fill;
            Padding = new Padding(0);
            MinimumSize = new Size(220, 276);
            // A second Resize handler is added near the end of this method; both run on each
            // resize, this one first.
            Resize += PropertyPanelControl_Resize;

            // A Windows Forms Timer starts out disabled, so no Tick fires until something calls
            // Start or sets Enabled; once running it ticks every 180 ms on the UI thread.
            m_layoutRefreshTimer = new System.Windows.Forms.Timer
            {
                Interval = 180
            };
            m_layoutRefreshTimer.Tick += LayoutRefreshTimer_Tick;

            // With zero height the header still holds its place in the top dock order but takes up
            // no space.
            m_headerPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 0,
                Padding = new Padding(10, 0, 10, 0)
            };

            m_headerLabel = new Label
            {
                Text = "CALRIVAN Property Editor",
                Dock = DockStyle.Fill,
                Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleLeft
            };
            m_headerPanel.Controls.Add(m_headerLabel);

            m_headerAccentPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 0
            };

            m_toolPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 72,
                Padding = new Padding(8, 8, 8, 6)
            };

            // With OwnerDraw set, the tooltip shows only what ToolTip_Draw paints, and
            // ToolTip_Popup runs before each show, so both handlers are needed for any tooltip on
            // this panel to appear.
            m_toolTip = new ToolTip();
            m_toolTip.OwnerDraw = true;
            m_toolTip.ShowAlways = true;
            m_toolTip.InitialDelay = 400;
            m_toolTip.Popup += ToolTip_Popup;
            m_toolTip.Draw += ToolTip_Draw;

            // The fixed location is only a starting point; UpdateButtonPositions and
            // UpdateToolPanelLayout run at the end of this method.
            m_updateButton = new Button
            {
                Size = new Size(26, 26),
                Location = new Point(2, 34),
                AccessibleName = "Refresh property panel",
                AccessibleDescription = "Refreshes the property values from the current Inventor target."
            };
            m_toolTip.SetToolTip(m_updateButton, "Refresh values in property edit panel");
            m_updateButton.TabStop = false;
            m_updateButton.Click += UpdateButton_Click;
            m_updateButton.MouseEnter += UpdateButton_MouseEnter;
            m_updateButton.MouseLeave += UpdateButton_MouseLeave;

            m_menuContextMenu = new ContextMenuStrip();

            // Preview sizes
            m_previewLargeMenuItem = new ToolStripMenuItem("Large thumbnail")
            {
                CheckOnClick = true,
                Checked = true
            };

            m_previewMediumMenuItem = new ToolStripMenuItem("Medium thumbnail")
            {
                CheckOnClick = true
            };

            m_previewSmallMenuItem = new ToolStripMenuItem("Small thumbnail")
            {
                CheckOnClick = true
            };

            m_previewNoneMenuItem = new ToolStripMenuItem("No thumbnail")
            {
                CheckOnClick = true
            };

            // CheckOnClick flips only the clicked item; nothing in this method clears the other
            // three size items, so keeping the checks consistent is up to SetPreviewSize or the
            // menu's owner. A value of 0 means no thumbnail.
            m_previewLargeMenuItem.Click += (s, e) => SetPreviewSize(PreviewSizeLarge);
            m_previewMediumMenuItem.Click += (s, e) => SetPreviewSize(PreviewSizeMedium);
            m_previewSmallMenuItem.Click += (s, e) => SetPreviewSize(PreviewSizeSmall);
            m_previewNoneMenuItem.Click += (s, e) => SetPreviewSize(0);

            // Document Category visibility
            m_showDocumentCategoryMenuItem = new ToolStripMenuItem("Show Document Category")
            {
                CheckOnClick = true,
                Checked = m_showDocumentCategory
            };

            // CheckOnClick toggles Checked before Click is raised, so the handler reads the new
            // state; the property is set before the event so listeners see the updated value.
            m_showDocumentCategoryMenuItem.Click += (s, e) =>
            {
                ShowDocumentCategory = m_showDocumentCategoryMenuItem.Checked;
                ShowDocumentCategoryChanged?.Invoke(this, EventArgs.Empty);
            };

            // Hide scrollbar toggle
            m_hideScrollbarMenuItem = new ToolStripMenuItem("Hide scrollbar")
            {
                CheckOnClick = true,
                Checked = m_hideScrollbar
            };

            // Same pattern as above: set the property from the already-toggled check, then raise
            // the changed event.
            m_hideScrollbarMenuItem.Click += (s, e) =>
            {
                HideScrollbar = m_hideScrollbarMenuItem.Checked;
                HideScrollbarChanged?.Invoke(this, EventArgs.Empty);
            };

            m_applyPropertiesAutomaticallyMenuItem = new ToolStripMenuItem("Apply properties automatically")
            {
                CheckOnClick = true,
                Checked = m_applyPropertiesAutomatically
            };

            m_applyPropertiesAutomaticallyMenuItem.Click += (s, e) =>
            {
                ApplyPropertiesAutomatically = m_applyPropertiesAutomaticallyMenuItem.Checked;
                ApplyPropertiesAutomaticallyChanged?.Invoke(this, EventArgs.Empty);
            };

            m_allowScrollWheelInListsMenuItem = new ToolStripMenuItem("Allow scroll wheel in property lists")
            {
                CheckOnClick = true,
                Checked = m_allowScrollWheelInLists
            };

            m_allowScrollWheelInListsMenuItem.Click += (s, e) =>
            {
                AllowScrollWheelInLists = m_allowScrollWheelInListsMenuItem.Checked;
                AllowScrollWheelInListsChanged?.Invoke(this, EventArgs.Empty);
            };

            m_useScopePillMenuItem = new ToolStripMenuItem("Use pill-style scope switch")
            {
                CheckOnClick = true,
                Checked = m_useScopePill
            };

            m_useScopePillMenuItem.Click += (s, e) =>
            {
                UseScopePill = m_useScopePillMenuItem.Checked;
                UseScopePillChanged?.Invoke(this, EventArgs.Empty);
            };

            // Enabled is taken from m_useScopePill only here; the pill toggle's Click handler in
            // this method does not update it.
            m_useCategoryColorsForScopePillMenuItem = new ToolStripMenuItem("Use category colours on scope switch")
            {
                CheckOnClick = true,
                Checked = m_useCategoryColorsForScopePill,
                Enabled = m_useScopePill
            };

            m_useCategoryColorsForScopePillMenuItem.Click += (s, e) =>
            {
                UseCategoryColorsForScopePill = m_useCategoryColorsForScopePillMenuItem.Checked;
                UseCategoryColorsForScopePillChanged?.Invoke(this, EventArgs.Empty);
            };

            // Menu order: scope switch style, then thumbnail sizes, then display and editing
            // toggles, then the configure command, with separators between the groups.
            m_menuContextMenu.Items.Add(m_useScopePillMenuItem);
            m_menuContextMenu.Items.Add(m_useCategoryColorsForScopePillMenuItem);
            m_menuContextMenu.Items.Add(new ToolStripSeparator());

            m_menuContextMenu.Items.Add(m_previewLargeMenuItem);
            m_menuContextMenu.Items.Add(m_previewMediumMenuItem);
            m_menuContextMenu.Items.Add(m_previewSmallMenuItem);
            m_menuContextMenu.Items.Add(m_previewNoneMenuItem);
            m_menuContextMenu.Items.Add(new ToolStripSeparator());
            m_menuContextMenu.Items.Add(m_showDocumentCategoryMenuItem);
            m_menuContextMenu.Items.Add(m_hideScrollbarMenuItem);
            m_menuContextMenu.Items.Add(m_applyPropertiesAutomaticallyMenuItem);
            m_menuContextMenu.Items.Add(m_allowScrollWheelInListsMenuItem);
            m_menuContextMenu.Items.Add(new ToolStripSeparator());

            var configurePropertiesMenuItem = new ToolStripMenuItem("Configure Properties...");
            // Only raises ConfigurePropertiesRequested; the panel itself opens no dialog.
            configurePropertiesMenuItem.Click += (s, e) => ConfigurePropertiesRequested?.Invoke(this, EventArgs.Empty);
            m_menuContextMenu.Items.Add(configurePropertiesMenuItem);

            m_menuButton = new Button
            {
                Text = "☰",
                Size = new Size(26, 26),
                Location = new Point(52, 34),
                AccessibleName = "Property panel options",
                AccessibleDescription = "Open property panel options menu."
            };

            m_menuButton.Click += MenuButton_Click;
            m_menuButton.MouseEnter += MenuButton_MouseEnter;
            m_menuButton.MouseLeave += MenuButton_MouseLeave;
            m_toolTip.SetToolTip(m_menuButton, "Configure user options");

            // The segmented toggle and the two radio buttons below sit at nearly the same spot and
            // offer the same Active/Selected choice; UpdateScopeControlVisibility, called once all
            // are added, decides which of them is shown.
            m_scopeToggle = new ThemedSegmentedToggle
            {
                Segments = new[]
                {
                    "Active",
                    "Selected"
                },
                Location = new Point(180, 39),
                Font = UiFontCache.Get("Segoe UI", 8.5f),
                AccessibleName = "Property edit scope",
                AccessibleDescription = "Choose whether to edit the active document or the selected component occurrence."
            };
            // The index is set before SelectedScopeChanged is subscribed, so this initial choice
            // raises no scope change.
            m_scopeToggle.SelectedIndex = 0;
            m_scopeToggle.SelectedScopeChanged += ScopeToggle_SelectedScopeChanged;

            m_activeDocumentRadioButton = new RadioButton
            {
                Text = "Active",
                AutoSize = true,
                Location = new Point(180, 40),
                AccessibleName = "Edit active document",
                AccessibleDescription = "Edits the properties of the active Inventor document."
            };
            m_activeDocumentRadioButton.CheckedChanged += ScopeRadioButton_CheckedChanged;

            m_selectedComponentRadioButton = new RadioButton
            {
                Text = "Selected",
                AutoSize = true,
                Location = new Point(250, 40),
                AccessibleName = "Edit selected component",
                AccessibleDescription = "Edits the properties of the selected component occurrence when available."
            };
            m_selectedComponentRadioButton.CheckedChanged += ScopeRadioButton_CheckedChanged;
            // Unlike the toggle above, this is set after CheckedChanged is subscribed, so
            // ScopeRadioButton_CheckedChanged runs once during construction. The two radio buttons
            // exclude each other because they end up in the same parent, m_toolPanel.
            m_activeDocumentRadioButton.Checked = true;

            m_targetFileContextMenu = new ContextMenuStrip();
            m_copyFileNameMenuItem = new ToolStripMenuItem("Copy file name");
            m_copyFilePathOnlyMenuItem = new ToolStripMenuItem("Copy file path");
            m_copyFilePathMenuItem = new ToolStripMenuItem("Copy file Path and name");
            m_openInExplorerMenuItem = new ToolStripMenuItem("Open in file explorer");
            m_propertiesCopyMenuItem = new ToolStripMenuItem("Properties Copy");
            m_propertiesPasteMenuItem = new ToolStripMenuItem("Properties Paste...");
            m_copyFileNameMenuItem.Click += CopyFileNameMenuItem_Click;
            m_copyFilePathOnlyMenuItem.Click += CopyFilePathOnlyMenuItem_Click;
            m_copyFilePathMenuItem.Click += CopyFilePathMenuItem_Click;
            m_openInExplorerMenuItem.Click += OpenInExplorerMenuItem_Click;
            m_propertiesCopyMenuItem.Click += PropertiesCopyMenuItem_Click;
            m_propertiesPasteMenuItem.Click += PropertiesPasteMenuItem_Click;
            // Copy, paste and open actions are grouped by separators;
            // TargetFileContextMenu_Opening runs each time before the menu shows.
            m_openIPropertiesMenuItem = new ToolStripMenuItem("Open iProperties");
            m_openIPropertiesMenuItem.ToolTipText = "Open Inventor's standard iProperties dialog for the current target.";
            m_openIPropertiesMenuItem.Click += OpenIPropertiesMenuItem_Click;
            m_targetFileContextMenu.Items.Add(m_copyFileNameMenuItem);
            m_targetFileContextMenu.Items.Add(m_copyFilePathOnlyMenuItem);
            m_targetFileContextMenu.Items.Add(m_copyFilePathMenuItem);
            m_targetFileContextMenu.Items.Add(m_openInExplorerMenuItem);
            m_targetFileContextMenu.Items.Add(new ToolStripSeparator());
            m_targetFileContextMenu.Items.Add(m_propertiesCopyMenuItem);
            m_targetFileContextMenu.Items.Add(m_propertiesPasteMenuItem);
            m_targetFileContextMenu.Items.Add(new ToolStripSeparator());
            m_targetFileContextMenu.Items.Add(m_openIPropertiesMenuItem);
            m_targetFileContextMenu.Opening += TargetFileContextMenu_Opening;

            m_targetFileLabel = new Label
            {
                Location = new Point(8, 6),
                Size = new Size(252, 22),
                Text = "(No document open)",
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Segoe UI", 8.5f, FontStyle.Bold),
                ContextMenuStrip = m_targetFileContextMenu,
                AccessibleName = "Target file",
                AccessibleDescription = "Displays the current target file and provides file actions on right click."
            };
            // The tooltip text starts empty; the hover and leave handlers below deal with the
            // label's tooltip.
            m_toolTip.SetToolTip(m_targetFileLabel, string.Empty);
            m_targetFileLabel.Paint += TargetFileLabel_Paint;
            m_targetFileLabel.MouseHover += TargetFileLabel_MouseHover;
            m_targetFileLabel.MouseLeave += TargetFileLabel_MouseLeave;

            m_toolPanel.Resize += ToolPanel_Resize;
            m_toolPanel.Controls.Add(m_updateButton);
            m_toolPanel.Controls.Add(m_menuButton);
            m_toolPanel.Controls.Add(m_scopeToggle);
            m_toolPanel.Controls.Add(m_activeDocumentRadioButton);
            m_toolPanel.Controls.Add(m_selectedComponentRadioButton);
            m_toolPanel.Controls.Add(m_targetFileLabel);
            // Called only after both scope controls are in m_toolPanel, so it can act on either
            // one.
            UpdateScopeControlVisibility();

            m_separator = new Panel
            {
                Dock = DockStyle.Top,
                Height = 7
            };
            m_separator.Paint += Separator_Paint;
            m_separator.Resize += Separator_Resize;

            // Docked to the bottom, so the content panel fills the space between the separator and
            // the Apply bar.
            m_bottomPanel = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 40,
                Padding = new Padding(8, 6, 8, 8)
            };

            m_applyButton = new Button
            {
                Text = "Apply",
                AccessibleName = "Apply property changes",
                AccessibleDescription = "Writes the edited properties to the current Inventor target when pending changes exist."
            };
            m_applyButton.ImageAlign = ContentAlignment.MiddleLeft;
            m_applyButton.TextAlign = ContentAlignment.MiddleCenter;
            m_applyButton.TextImageRelation = TextImageRelation.Overlay;
            m_applyButton.Padding = new Padding(6, 0, 6, 0);
            // A separate bold-italic font derived from the button's current font; it is not
            // assigned here, only kept for later use.
            m_applyButtonPendingFont = new Font(m_applyButton.Font, FontStyle.Bold | FontStyle.Italic);
            m_applyButton.Click += ApplyButton_Click;
            m_bottomPanel.Controls.Add(m_applyButton);
            m_bottomPanel.Resize += BottomPanel_Resize;

            m_contentPanel = new ScrollbarVisibilityPanel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                Padding = new Padding(8, 10, 13, 8)
            };
            // The padding set just above is the starting value this call works from.
            UpdateContentPanelPaddingForScrollbarMode();

            // The panel starts in its no-document state: this message is visible and the property
            // table host below is hidden.
            m_noDocumentPanel = new Panel
            {
                Dock = DockStyle.Fill,
                Visible = true
            };

            m_noDocumentLabel = new Label
            {
                Text = "No document open.",
                AutoSize = false,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.TopLeft,
                Font = UiFontCache.Get("Segoe UI", 8.5f),
                Padding = new Padding(4, 8, 0, 0)
            };
            m_noDocumentPanel.Controls.Add(m_noDocumentLabel);

            m_propertyTableHost = new Panel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Visible = false
            };

            // RowCount 8 covers rows 0 to 7 filled below: two group header rows and six property
            // rows.
            m_propertyTable = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 2,
                RowCount = ConfiguredPropertiesStartRowIndex,
                Margin = new Padding(0),
                Padding = new Padding(0, 2, 0, 2)
            };
            // The label column starts at a fixed 108 px and the value column takes all remaining
            // width; ApplyBestLabelColumnWidth runs at the end.
            m_propertyTable.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, LabelColumnWidth));
            m_propertyTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));

            // Create section header controls: toggle button + header text label per group
            m_group1ToggleButton = CreateGroupToggleButton();
            m_group1ToggleButton.Click += Group1ToggleButton_Click;
            m_group1ToggleButton.MouseEnter += GroupToggleButton_MouseEnter;
            m_group1ToggleButton.MouseLeave += GroupToggleButton_MouseLeave;
            m_group1HeaderLabel = CreateGroupHeaderLabel("Test Group 1");

            m_group2ToggleButton = CreateGroupToggleButton();
            m_group2ToggleButton.Click += Group2ToggleButton_Click;
            m_group2ToggleButton.MouseEnter += GroupToggleButton_MouseEnter;
            m_group2ToggleButton.MouseLeave += GroupToggleButton_MouseLeave;
            m_group2HeaderLabel = CreateGroupHeaderLabel("Test Group 2");

            m_descriptionLabel = CreatePropertyLabel("Description");
            m_descriptionTextBox = CreateSingleLineTextBox();
            m_descriptionTextBox.ApplyShortcutRequested += EditorApplyShortcutRequested;
            m_descriptionTextBox.TextChanged += EditorValueChanged;
            m_descriptionEditorPanel = CreateTextEditorHost(m_descriptionTextBox);

            // Author is read-only, skipped in tab order and not wired to EditorValueChanged, so it
            // never marks changes as pending.
            m_authorLabel = CreatePropertyLabel("Author");
            m_authorTextBox = CreateSingleLineTextBox();
            m_authorTextBox.ReadOnly = true;
            m_authorTextBox.TabStop = false;
            m_authorEditorPanel = CreateTextEditorHost(m_authorTextBox);

            // DropDownList allows only listed items, so only SelectedIndexChanged marks a change.
            m_testListLabel = CreatePropertyLabel("test_list");
            m_testListComboBox = CreateComboBox();
            m_testListComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_testListComboBox.ApplyShortcutRequested += EditorApplyShortcutRequested;
            m_testListComboBox.DrawItem += ComboBox_DrawItem;
            m_testListComboBox.SelectedIndexChanged += EditorValueChanged;
            m_testListEditorPanel = CreateComboEditorHost(m_testListComboBox);

            // DropDown allows free text, so both TextChanged and SelectedIndexChanged are wired;
            // picking an item can fire both and call EditorValueChanged twice.
            m_testComboLabel = CreatePropertyLabel("test_combo");
            m_testComboComboBox = CreateComboBox();
            m_testComboComboBox.DropDownStyle = ComboBoxStyle.DropDown;
            m_testComboComboBox.ApplyShortcutRequested += EditorApplyShortcutRequested;
            m_testComboComboBox.DrawItem += ComboBox_DrawItem;
            m_testComboComboBox.TextChanged += EditorValueChanged;
            m_testComboComboBox.SelectedIndexChanged += EditorValueChanged;
            m_testComboEditorPanel = CreateComboEditorHost(m_testComboComboBox);

            m_testBoolLabel = CreatePropertyLabel("test_bool");
            // The checkbox gets only CheckBox_KeyDown, not ApplyShortcutRequested like the text
            // and combo editors.
            m_testBoolCheckBox = new ThemedCheckBox
            {
                Anchor = AnchorStyles.Left,
                Margin = new Padding(0, 2, 0, 2),
                Text = string.Empty
            };
            m_testBoolCheckBox.CheckedChanged += EditorValueChanged;
            m_testBoolCheckBox.KeyDown += CheckBox_KeyDown;

            m_massLabel = CreatePropertyLabel("Mass");
            m_massValueLabel = new Label
            {
                AutoSize = false,
                AutoEllipsis = true,
                Dock = DockStyle.Fill,
                Font = UiFontCache.Get("Segoe UI", 8.5f),
                TextAlign = ContentAlignment.MiddleLeft,
                Margin = Padding.Empty,
                Text = string.Empty
            };
            // Docked right and added after the Fill label; docking runs from the last-added
            // control, so the button claims the right edge first and the label fills what is left.
            m_updateMassButton = new Button
            {
                Text = "⟳",
                Size = new Size(24, 22),
                Dock = DockStyle.Right,
                FlatStyle = FlatStyle.Flat,
                TabStop = false,
                Margin = new Padding(2, 0, 0, 0),
                AccessibleName = "Update mass calculation",
                AccessibleDescription = "Forces Inventor to recalculate the physical mass."
            };
            m_updateMassButton.Click += UpdateMassButton_Click;
            m_toolTip.SetToolTip(m_updateMassButton, "Update physical properties");
            // The getter lambda reads the label text when the menu item is used, not now, so later
            // mass updates are copied.
            m_massValueLabel.ContextMenuStrip = CreateMassCopyContextMenu(() => m_massValueLabel.Text, m_updateMassButton);

            m_massEditorPanel = new Panel
            {
                Dock = DockStyle.Fill,
                Height = 23,
                Margin = new Padding(0, 2, 0, 2),
                Padding = new Padding(1, 1, 1, 2)
            };
            m_massEditorPanel.Controls.Add(m_massValueLabel);
            m_massEditorPanel.Controls.Add(m_updateMassButton);

            // Test Group 1: header then Description, Author
            AddGroupHeaderRow(Group1HeaderRowIndex, m_group1ToggleButton, m_group1HeaderLabel);
            AddPropertyRow(DescriptionRowIndex, m_descriptionLabel, m_descriptionEditorPanel);
            m_descriptionLabel.Controls.Add(m_group1ToggleButton);
            m_group1ToggleButton.BringToFront();
            AddPropertyRow(AuthorRowIndex, m_authorLabel, m_authorEditorPanel);

            // Test Group 2: header then test_list, test_combo, test_bool, Mass
            AddGroupHeaderRow(Group2HeaderRowIndex, m_group2ToggleButton, m_group2HeaderLabel);
            AddPropertyRow(TestListRowIndex, m_testListLabel, m_testListEditorPanel);
            m_testListLabel.Controls.Add(m_group2ToggleButton);
            m_group2ToggleButton.BringToFront();
            AddPropertyRow(TestComboRowIndex, m_testComboLabel, m_testComboEditorPanel);
            AddPropertyRow(TestBoolRowIndex, m_testBoolLabel, m_testBoolCheckBox);
            AddPropertyRow(MassRowIndex, m_massLabel, m_massEditorPanel);
            // Only the six property labels are listed; group header labels and the thumbnail label
            // are left out.
            m_propertyLabels = new[]
            {
                m_descriptionLabel,
                m_authorLabel,
                m_testListLabel,
                m_testComboLabel,
                m_testBoolLabel,
                m_massLabel
            };

            // An 8 px splitter handle with a vertical-split cursor; the mouse handlers let the
            // user drag, or double-click, to change the label column width.
            m_labelResizeHandle = new Panel
            {
                Cursor = Cursors.VSplit,
                Width = LabelResizeHandleWidth,
                Anchor = AnchorStyles.Top | AnchorStyles.Left,
                TabStop = false
            };
            m_labelResizeHandle.MouseDown += LabelResizeHandle_MouseDown;
            m_labelResizeHandle.MouseDoubleClick += LabelResizeHandle_MouseDoubleClick;
            m_labelResizeHandle.MouseMove += LabelResizeHandle_MouseMove;
            m_labelResizeHandle.MouseUp += LabelResizeHandle_MouseUp;

            m_propertyTableHost.Controls.Add(m_propertyTable);
            m_propertyTableHost.Controls.Add(m_labelResizeHandle);
            m_propertyTableHost.Resize += PropertyTableHost_Resize;

            // Action row: hidden
            m_actionPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = true,
                Padding = new Padding(LabelColumnWidth, 6, 0, 4),
                Margin = new Padding(0),
                Visible = false
            };

            m_previewSpacer = new Panel
            {
                Dock = DockStyle.Top,
                Height = 0,
                Visible = false
            };

            // Dock None lets UpdatePreviewLayout place and size the picture box inside the
            // container; Zoom keeps the image's aspect ratio.
            m_previewPictureBox = new PictureBox
            {
                Dock = DockStyle.None,
                BackColor = Color.Transparent,
                SizeMode = PictureBoxSizeMode.Zoom,
                Margin = Padding.Empty,
                Visible = true
            };

            // A second set of size items for right-clicking the thumbnail; they call the same
            // SetPreviewSize as the options menu.
            m_thumbnailContextMenu = new ContextMenuStrip();
            var thumbLarge = new ToolStripMenuItem("Large thumbnail") { CheckOnClick = true };
            var thumbMedium = new ToolStripMenuItem("Medium thumbnail") { CheckOnClick = true };
            var thumbSmall = new ToolStripMenuItem("Small thumbnail") { CheckOnClick = true };
            var thumbNone = new ToolStripMenuItem("No thumbnail") { CheckOnClick = true };

            thumbLarge.Click += (s, e) => SetPreviewSize(PreviewSizeLarge);
            thumbMedium.Click += (s, e) => SetPreviewSize(PreviewSizeMedium);
            thumbSmall.Click += (s, e) => SetPreviewSize(PreviewSizeSmall);
            thumbNone.Click += (s, e) => SetPreviewSize(0);

            m_thumbnailContextMenu.Items.Add(thumbLarge);
            m_thumbnailContextMenu.Items.Add(thumbMedium);
            m_thumbnailContextMenu.Items.Add(thumbSmall);
            m_thumbnailContextMenu.Items.Add(thumbNone);

            // Checks are recomputed from m_previewSize on every opening, so this menu always
            // reflects the current size, e.g. m_previewSize equal to PreviewSizeMedium leaves only
            // Medium checked; a value matching none of the four leaves all unchecked.
            m_thumbnailContextMenu.Opening += (s, e) =>
            {
                thumbLarge.Checked = m_previewSize == PreviewSizeLarge;
                thumbMedium.Checked = m_previewSize == PreviewSizeMedium;
                thumbSmall.Checked = m_previewSize == PreviewSizeSmall;
                thumbNone.Checked = m_previewSize == 0;
            };

            m_previewPictureBox.ContextMenuStrip = m_thumbnailContextMenu;

            m_thumbnailLabel = CreatePropertyLabel("Thumbnail");
            m_thumbnailLabel.Dock = DockStyle.None;
            m_thumbnailLabel.Margin = Padding.Empty;
            m_thumbnailLabel.Padding = new Padding(0, 0, 10, 0);

            m_documentCategoryLabel = new Label
            {
                Dock = DockStyle.Top,
                Height = 22,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Segoe UI", 9f, FontStyle.Italic),
                Visible = false
            };

            // Starts at the large preview height and hidden; UpdatePreviewLayout reruns whenever
            // the container is resized.
            m_previewContainer = new Panel
            {
                Dock = DockStyle.Top,
                Height = PreviewSizeLarge,
                Visible = false,
                Padding = Padding.Empty
            };

            m_previewContainer.Controls.Add(m_previewPictureBox);
            m_previewContainer.Controls.Add(m_thumbnailLabel);
            m_previewContainer.Resize += (s, e) => UpdatePreviewLayout();

            // Dock runs from the last-added control, so the top-docked items stack as property
            // table, action row, category caption, then preview, and the Fill no-document panel
            // takes whatever remains below.
            m_contentPanel.Controls.Add(m_noDocumentPanel);
            m_contentPanel.Controls.Add(m_previewContainer);
            m_contentPanel.Controls.Add(m_documentCategoryLabel);
            m_contentPanel.Controls.Add(m_actionPanel);
            m_contentPanel.Controls.Add(m_propertyTableHost);

            // Runs after PropertyPanelControl_Resize on every resize, so preview visibility is
            // rechecked against the new size.
            Resize += (s, e) => UpdatePreviewVisibility();

            // Same docking rule at the top level: the header docks first, then accent, tools and
            // separator, the bottom bar takes the lower edge, and the Fill content panel, added
            // first, gets the rest.
            Controls.Add(m_contentPanel);
            Controls.Add(m_bottomPanel);
            Controls.Add(m_separator);
            Controls.Add(m_toolPanel);
            Controls.Add(m_headerAccentPanel);
            Controls.Add(m_headerPanel);

            // The option lists are filled before SetValues so the values it assigns can find their
            // matching entries.
            ResetComboItems(m_testListComboBox, s_testListOptions);
            ResetComboItems(m_testComboComboBox, s_testComboOptions);
            UpdateGroupLayout();
            SetValues(m_loadedValues);
            // The theme is applied before the button, tool panel and combo layout passes, and the
            // label column width is computed last, after fonts and texts are set.
            ApplyTheme(PanelColors.Light);
            UpdateButtonPositions();
            UpdateToolPanelLayout();
            ApplyComboLayoutProfile();
            ApplyBestLabelColumnWidth();
        }
    }
}
