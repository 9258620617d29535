/*
 * Edits the Tools module defaults stored in the configuration file at the given path, plus the
 * separately stored flag that suppresses the PNG export report. The constructor builds every
 * control in InitializeLayout before LoadValues fills them, because loading relies on the numeric
 * range, combo items and dependent-control arrays set up there. Checkbox and combo events keep
 * dependent controls enabled or disabled and refresh the mass format preview while the user edits.
 * Vault numbering schemes are fetched on a background thread only the first time the scheme
 * drop-down opens. Save rebuilds a configuration from the controls and writes it only when
 * ConfigurationsEqual finds a difference from the file on disk.
 */
using System;
using System.IO;
using System.Windows.Forms;
using PropertyTools.Modules;

namespace ToolsModule.UI;

/// <summary>
/// All editable state lives in the controls themselves; Save reads back from them instead of
/// keeping a configuration object alive between load and save.
/// </summary>
public sealed class ToolsSettingsPage : UserControl, IModuleSettingsPage
{
    /// <summary>
    /// Passed to every ToolsConfigStore Load and Save call, so Save and the Vault callback both
    /// read the file again rather than relying on what LoadValues saw.
    /// </summary>
    private readonly string m_configPath;
    /// <summary>
    /// Used only for the Vault scheme lookup; when null, RequestVaultSchemes never starts it and
    /// the scheme combo keeps just its placeholder entry.
    /// </summary>
    private readonly Inventor.Application m_invApp;
    /// <summary>
    /// Assigned in InitializeLayout; UpdateMassControlsEnabled null-checks it because a handler
    /// could run before the array exists.
    /// </summary>
    private Control[] m_massDependentControls;
    /// <summary>
    /// Controls that follow the "Allow Vault numbering" checkbox; also assigned in InitializeLayout
    /// and null-checked by UpdateVaultDependentControls.
    /// </summary>
    private Control[] m_vaultDependentControls;
    /// <summary>
    /// One-shot flag, set before the load starts, so the scheme lookup runs at most once per page
    /// even when it fails or returns nothing.
    /// </summary>
    private bool m_vaultSchemesRequested;

    private readonly TextBox m_targetFolderTextBox = new() { MinimumSize = new System.Drawing.Size(320, 0) };
    private readonly NumericUpDown m_widthNumericUpDown = new();
    private readonly CheckBox m_transparentBackgroundCheckBox = new();
    private readonly CheckBox m_hideWorkFeaturesCheckBox = new();
    private readonly CheckBox m_disableReportCheckBox = new();
    private readonly CheckBox m_placeFromTabsEnabledCheckBox = new();
    private readonly CheckBox m_saveMassEnabledCheckBox = new();
    private readonly TextBox m_massPropertyNameTextBox = new();
    private readonly ComboBox m_massDecimalsComboBox = new();
    private readonly ComboBox m_massUnitComboBox = new();
    private readonly CheckBox m_massShowUnitCheckBox = new();
    private readonly Label m_massExampleLabel = new();
    private readonly CheckBox m_allowVaultNumberingCheckBox = new();
    private readonly CheckBox m_useVaultNumberingByDefaultCheckBox = new();
    private readonly CheckBox m_keepCopiedDrawingOpenCheckBox = new();
    private readonly ComboBox m_defaultVaultSchemeComboBox = new();

    /// <summary>
    /// configPath must be non-blank: ThrowIfNullOrWhiteSpace throws for null, empty or whitespace.
    /// invApp may be null, which only disables the Vault scheme lookup.
    /// </summary>
    internal ToolsSettingsPage(string configPath, Inventor.Application invApp = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(configPath);
        m_configPath = configPath;
        m_invApp = invApp;
        Dock = DockStyle.Fill;
        AutoScroll = true;
        Padding = new Padding(8);

        // Layout must come first: LoadValues sets NumericUpDown values, combo indexes and
        // FindStringExact lookups that only work once the ranges and items exist.
        InitializeLayout();
        LoadValues();
    }

    /// <summary>
    /// The Decimals value is the combo's SelectedIndex clamped to 0–4, so no selection (-1) is
    /// saved as 0. A missing unit falls back to "kilogram", and the scheme name is the text the
    /// combo shows, or empty while its placeholder at index 0 is selected.
    /// </summary>
    public void Save()
    {
        var updated = new ToolsModuleConfiguration
        {
            ExportPng = new ExportPngOptions
            {
                TargetFolder = m_targetFolderTextBox.Text.Trim(),
                WidthPixels = (int)m_widthNumericUpDown.Value,
                TransparentBackground = m_transparentBackgroundCheckBox.Checked,
                HideWorkFeatures = m_hideWorkFeaturesCheckBox.Checked
            },
            PlaceFromTabs = new PlaceFromTabsOptions
            {
                Enabled = m_placeFromTabsEnabledCheckBox.Checked
            },
            MassToCustomProperty = new MassToCustomPropertyOptions
            {
                Enabled = m_saveMassEnabledCheckBox.Checked,
                CustomPropertyName = m_massPropertyNameTextBox.Text.Trim(),
                Decimals = Math.Clamp(m_massDecimalsComboBox.SelectedIndex, 0, 4),
                Unit = m_massUnitComboBox.SelectedItem?.ToString() ?? "kilogram",
                ShowUnit = m_massShowUnitCheckBox.Checked
            },
            CreateIndependent = new CreateIndependentOptions
            {
                AllowVaultNumbering = m_allowVaultNumberingCheckBox.Checked,
                UseVaultNumberingByDefault = m_useVaultNumberingByDefaultCheckBox.Checked,
                // Index 0 is the "(Vault default)" placeholder, stored as no scheme.
                DefaultVaultSchemeName = m_defaultVaultSchemeComboBox.SelectedIndex > 0
                    ? m_defaultVaultSchemeComboBox.SelectedItem?.ToString() ?? string.Empty
                    : string.Empty,
                KeepCopiedDrawingOpen = m_keepCopiedDrawingOpenCheckBox.Checked
            }
        };

        // The file is read again here, not taken from LoadValues, so the comparison is against the
        // current contents on disk.
        var existing = ToolsConfigStore.Load(m_configPath);
        // AutoSize and Copy/Edit with mates have no control on this page; copying them from the
        // file keeps their stored values when the rest of the configuration is rewritten.
        updated.AutoSize = existing.AutoSize;
        updated.CopyWithMates = existing.CopyWithMates;
        updated.EditWithMates = existing.EditWithMates;

        // Writing only on a difference means opening the page and pressing Save without edits
        // leaves the file untouched.
        if (!ConfigurationsEqual(existing, updated))
        {
            ToolsConfigStore.Save(updated, m_configPath);
        }

        // The report flag is kept by ExportPngReportDialog rather than in the configuration, so it
        // gets its own compare-then-set step independent of the file write.
        bool disableReport = m_disableReportCheckBox.Checked;
        if (disableReport != ExportPngReportDialog.IsSuppressed())
        {
            ExportPngReportDialog.SetSuppressedPublic(disableReport);
        }
    }

    /// <summary>
    /// Compares only the fields this page edits, section by section, returning false at the first
    /// difference. A null section is replaced by a freshly constructed default, so a missing
    /// section and one holding default values compare equal.
    /// </summary>
    private static bool ConfigurationsEqual(ToolsModuleConfiguration left, ToolsModuleConfiguration right)
    {
        var leftExportPng = left.ExportPng ?? new ExportPngOptions();
        var rightExportPng = right.ExportPng ?? new ExportPngOptions();

        // Folder paths are trimmed and compared ignoring case, so "C:\Out " and "c:\out" count as
        // unchanged and do not trigger a write.
        if (!string.Equals(leftExportPng.TargetFolder?.Trim(), rightExportPng.TargetFolder?.Trim(), StringComparison.OrdinalIgnoreCase) ||
            leftExportPng.WidthPixels != rightExportPng.WidthPixels ||
            leftExportPng.TransparentBackground != rightExportPng.TransparentBackground ||
            leftExportPng.HideWorkFeatures != rightExportPng.HideWorkFeatures)
        {
            return false;
        }

        var leftPlaceFromTabs = left.PlaceFromTabs ?? new PlaceFromTabsOptions();
        var rightPlaceFromTabs = right.PlaceFromTabs ?? new PlaceFromTabsOptions();
        if (leftPlaceFromTabs.Enabled != rightPlaceFromTabs.Enabled)
        {
            return false;
        }

        var leftMass = left.MassToCustomProperty ?? new MassToCustomPropertyOptions();
        var rightMass = right.MassToCustomProperty ?? new MassToCustomPropertyOptions();
        // Property names are trimmed and compared ignoring case; the unit is compared ignoring
        // case but not trimmed; decimals and the two flags must match exactly.
        if (leftMass.Enabled != rightMass.Enabled
            || !string.Equals(leftMass.CustomPropertyName?.Trim(), rightMass.CustomPropertyName?.Trim(), StringComparison.OrdinalIgnoreCase)
            || leftMass.Decimals != rightMass.Decimals
            || !string.Equals(leftMass.Unit, rightMass.Unit, StringComparison.OrdinalIgnoreCase)
            || leftMass.ShowUnit != rightMass.ShowUnit)
        {
            return false;
        }

        var leftCI = left.CreateIndependent ?? new CreateIndependentOptions();
        var rightCI = right.CreateIndependent ?? new CreateIndependentOptions();
        // The scheme name is compared ignoring case but without trimming, unlike the folder and
        // property names above.
        return leftCI.AllowVaultNumbering == rightCI.AllowVaultNumbering
            && leftCI.UseVaultNumberingByDefault == rightCI.UseVaultNumberingByDefault
            && leftCI.KeepCopiedDrawingOpen == rightCI.KeepCopiedDrawingOpen
            && string.Equals(leftCI.DefaultVaultSchemeName, rightCI.DefaultVaultSchemeName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns the trimmed value, or defaultValue when the value is null, empty or only whitespace:
    /// "  a " gives "a", while "   " gives defaultValue.
    /// </summary>
    private static string StringOrDefault(string? value, string defaultValue)
    {
        string trimmed = value?.Trim() ?? string.Empty;
        return string.IsNullOrEmpty(trimmed) ? defaultValue : trimmed;
    }

    /// <summary>
    /// Builds the groups top to bottom in code, then adds them to the page in reverse order (see
    /// the end of this method). Events are attached after each control's initial selection is set,
    /// so no handler fires while construction is still running.
    /// </summary>
    private void InitializeLayout()
    {
        var gap = new Label
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            Text = "Configure defaults for the Tools module.",
            Padding = new Padding(0, 8, 0, 8)
        };

        var exportPngGroup = new GroupBox
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            Text = "Export PNG",
            Padding = new Padding(12, 8, 12, 8)
        };

        // Column 0 sizes itself to the widest label; column 1 takes the remaining width for the
        // folder row and the options row.
        var layout = new TableLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            ColumnCount = 2,
            RowCount = 3,
            Margin = Padding.Empty,
            Padding = Padding.Empty
        };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));

        var folderLabel = CreateLabel("PNG folder:");
        m_targetFolderTextBox.Dock = DockStyle.Fill;
        m_targetFolderTextBox.Margin = new Padding(0, 3, 4, 3);
        m_targetFolderTextBox.AccessibleName = "PNG export folder";
        m_targetFolderTextBox.AccessibleDescription = "Default folder where Export PNG saves generated image files.";

        var browseButton = new Button
        {
            AutoSize = true,
            Text = "Browse...",
            Margin = new Padding(0, 3, 0, 3),
            AccessibleName = "Browse PNG export folder",
            AccessibleDescription = "Select the default folder where Export PNG saves generated image files."
        };
        // Only fills the text box; the value is not persisted until Save runs.
        browseButton.Click += BrowseButton_Click;

        var folderRow = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            AutoSize = true,
            FlowDirection = FlowDirection.LeftToRight,
            WrapContents = false,
            Margin = Padding.Empty,
            Padding = Padding.Empty
        };
        folderRow.Controls.Add(m_targetFolderTextBox);
        folderRow.Controls.Add(browseButton);

        var widthLabel = CreateLabel("Width (px):");
        // Range 100–20000 in steps of 100. LoadValues clamps the stored width into this range
        // because NumericUpDown.Value throws for values outside Minimum and Maximum.
        m_widthNumericUpDown.Minimum = 100;
        m_widthNumericUpDown.Maximum = 20000;
        m_widthNumericUpDown.Increment = 100;
        m_widthNumericUpDown.Margin = new Padding(0, 3, 8, 3);
        m_widthNumericUpDown.AccessibleName = "Default PNG export width";
        m_widthNumericUpDown.AccessibleDescription = "Default image width in pixels. Height is calculated from the active view aspect ratio.";

        m_transparentBackgroundCheckBox.AutoSize = true;
        m_transparentBackgroundCheckBox.Text = "Transparent background";
        m_transparentBackgroundCheckBox.Margin = new Padding(12, 3, 12, 3);
        m_transparentBackgroundCheckBox.AccessibleName = "Default: transparent PNG background";
        m_transparentBackgroundCheckBox.AccessibleDescription = "Default setting for transparent background in the export options dialog.";

        m_hideWorkFeaturesCheckBox.AutoSize = true;
        m_hideWorkFeaturesCheckBox.Text = "Hide work features during export";
        m_hideWorkFeaturesCheckBox.Margin = new Padding(0, 3, 0, 3);
        m_hideWorkFeaturesCheckBox.AccessibleName = "Default: hide work features during PNG export";
        m_hideWorkFeaturesCheckBox.AccessibleDescription = "Default setting for hiding work features in the export options dialog.";

        var optionsRow = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            AutoSize = true,
            FlowDirection = FlowDirection.LeftToRight,
            WrapContents = true,
            Margin = Padding.Empty,
            Padding = Padding.Empty
        };
        optionsRow.Controls.Add(m_widthNumericUpDown);
        optionsRow.Controls.Add(m_transparentBackgroundCheckBox);
        optionsRow.Controls.Add(m_hideWorkFeaturesCheckBox);

        m_disableReportCheckBox.AutoSize = true;
        m_disableReportCheckBox.Text = "Disable report after export";
        m_disableReportCheckBox.Margin = new Padding(0, 3, 8, 3);
        m_disableReportCheckBox.AccessibleName = "Disable export report dialog";
        m_disableReportCheckBox.AccessibleDescription = "When checked, the PNG Export Report dialog is skipped after a successful export.";

        layout.Controls.Add(folderLabel, 0, 0);
        layout.Controls.Add(folderRow, 1, 0);
        layout.Controls.Add(widthLabel, 0, 1);
        layout.Controls.Add(optionsRow, 1, 1);
        // The report checkbox spans both columns of row 2, so it is not indented under the label
        // column.
        layout.SetColumnSpan(m_disableReportCheckBox, 2);
        layout.Controls.Add(m_disableReportCheckBox, 0, 2);
        exportPngGroup.Controls.Add(layout);

        var placeFromTabsGroup = new GroupBox
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Text = "Place from tab",
            Padding = new Padding(12, 8, 12, 8)
        };

        m_placeFromTabsEnabledCheckBox.AutoSize = true;
        m_placeFromTabsEnabledCheckBox.Text = "Enable \"Place from tabs\" in assembly Component panel";
        m_placeFromTabsEnabledCheckBox.Margin = new Padding(0, 3, 0, 3);
        m_placeFromTabsEnabledCheckBox.AccessibleName = "Enable Place from tabs";
        m_placeFromTabsEnabledCheckBox.AccessibleDescription = "When checked, a 'Place from tabs' button is shown in the assembly ribbon for placing open documents as components.";

        var placeFromTabsLayout = new FlowLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            FlowDirection = FlowDirection.TopDown,
            WrapContents = false,
            Margin = Padding.Empty,
            Padding = Padding.Empty
        };
        placeFromTabsLayout.Controls.Add(m_placeFromTabsEnabledCheckBox);
        placeFromTabsGroup.Controls.Add(placeFromTabsLayout);

        var massGroup = new GroupBox
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Text = "Mass to custom property",
            Padding = new Padding(12, 8, 12, 8)
        };

        m_saveMassEnabledCheckBox.AutoSize = true;
        m_saveMassEnabledCheckBox.Text = "Save mass to custom property on document save";
        m_saveMassEnabledCheckBox.Margin = new Padding(0, 3, 0, 2);
        m_saveMassEnabledCheckBox.AccessibleName = "Save mass to custom property on document save";
        m_saveMassEnabledCheckBox.AccessibleDescription = "When enabled, the mass is written to the specified custom property each time a Part or Assembly is saved.";
        // Toggles the property name, decimals and format controls together with this checkbox.
        m_saveMassEnabledCheckBox.CheckedChanged += SaveMassEnabledCheckBox_CheckedChanged;

        var vaultMassHint = new Label
        {
            AutoSize = true,
            Text = "If the intention is to index weight in Autodesk Vault, consider using the\r\nMass (g) function in Vault 2027 and newer for best performance.",
            Margin = new Padding(20, 0, 0, 6),
            ForeColor = System.Drawing.Color.FromArgb(130, 130, 130),
            Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont, System.Drawing.FontStyle.Italic)
        };

        var massFormatTable = new TableLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            ColumnCount = 2,
            Margin = Padding.Empty,
            Padding = Padding.Empty
        };
        massFormatTable.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        massFormatTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));

        var massPropertyNameLabel = CreateLabel("Custom property:");
        massPropertyNameLabel.Margin = new Padding(0, 6, 12, 3);

        m_massPropertyNameTextBox.Dock = DockStyle.Fill;
        m_massPropertyNameTextBox.Margin = new Padding(0, 3, 0, 3);
        m_massPropertyNameTextBox.AccessibleName = "Custom property name";
        m_massPropertyNameTextBox.AccessibleDescription = "Name of the custom iProperty to write the mass value to on document save.";

        var decimalsLabel = CreateLabel("Decimals:");
        decimalsLabel.Margin = new Padding(0, 6, 12, 3);

        var formatRow = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            AutoSize = true,
            FlowDirection = FlowDirection.LeftToRight,
            WrapContents = false,
            Margin = Padding.Empty,
            Padding = Padding.Empty
        };

        m_massDecimalsComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        m_massDecimalsComboBox.Width = 55;
        m_massDecimalsComboBox.Margin = new Padding(0, 1, 0, 0);
        m_massDecimalsComboBox.AccessibleName = "Decimals";
        m_massDecimalsComboBox.AccessibleDescription = "Number of decimal places written to the custom property (0–4).";
        // The items are "0" through "4", so SelectedIndex equals the number of decimals; Save and
        // UpdateMassExample both rely on this mapping.
        for (int i = 0; i <= 4; i++) m_massDecimalsComboBox.Items.Add(i.ToString());
        // Default of one decimal, set before the handler is attached so no preview update runs
        // before all controls exist.
        m_massDecimalsComboBox.SelectedIndex = 1;
        m_massDecimalsComboBox.SelectedIndexChanged += MassFormatControl_Changed;

        var unitsLabel = CreateLabel("Units:");
        unitsLabel.Margin = new Padding(12, 4, 6, 0);

        m_massUnitComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        m_massUnitComboBox.Width = 120;
        m_massUnitComboBox.Margin = new Padding(0, 1, 0, 0);
        m_massUnitComboBox.AccessibleName = "Mass unit";
        m_massUnitComboBox.AccessibleDescription = "Unit used when writing mass to the custom property.";
        // These exact strings are saved as Unit and matched in UpdateMassExample; an unknown unit
        // would fall back to kilograms there.
        m_massUnitComboBox.Items.Add("kilogram");
        m_massUnitComboBox.Items.Add("gram");
        m_massUnitComboBox.Items.Add("lbmass");
        m_massUnitComboBox.Items.Add("slug");
        m_massUnitComboBox.SelectedIndex = 0;
        m_massUnitComboBox.SelectedIndexChanged += MassFormatControl_Changed;

        m_massShowUnitCheckBox.AutoSize = true;
        m_massShowUnitCheckBox.Text = "Show units";
        m_massShowUnitCheckBox.Margin = new Padding(12, 1, 0, 0);
        m_massShowUnitCheckBox.AccessibleName = "Show units";
        m_massShowUnitCheckBox.AccessibleDescription = "When checked, the unit suffix is appended to the value written to the custom property.";
        m_massShowUnitCheckBox.CheckedChanged += MassFormatControl_Changed;

        m_massExampleLabel.AutoSize = true;
        m_massExampleLabel.Margin = new Padding(12, 2, 0, 0);
        m_massExampleLabel.ForeColor = System.Drawing.SystemColors.GrayText;

        formatRow.Controls.Add(m_massDecimalsComboBox);
        formatRow.Controls.Add(unitsLabel);
        formatRow.Controls.Add(m_massUnitComboBox);
        formatRow.Controls.Add(m_massShowUnitCheckBox);
        formatRow.Controls.Add(m_massExampleLabel);

        massFormatTable.Controls.Add(massPropertyNameLabel, 0, 0);
        massFormatTable.Controls.Add(m_massPropertyNameTextBox, 1, 0);
        massFormatTable.Controls.Add(decimalsLabel, 0, 1);
        massFormatTable.Controls.Add(formatRow, 1, 1);

        // Disabling formatRow also disables the combos and checkbox inside it, since a WinForms
        // child is disabled whenever its parent is.
        m_massDependentControls =
        [
            massPropertyNameLabel,
            m_massPropertyNameTextBox,
            decimalsLabel,
            formatRow
        ];

        var massLayout = new FlowLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            FlowDirection = FlowDirection.TopDown,
            WrapContents = false,
            Margin = Padding.Empty,
            Padding = Padding.Empty
        };
        massLayout.Controls.Add(m_saveMassEnabledCheckBox);
        massLayout.Controls.Add(vaultMassHint);
        massLayout.Controls.Add(massFormatTable);
        massGroup.Controls.Add(massLayout);

        var createIndepGroup = new GroupBox
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Text = "Create independent",
            Padding = new Padding(12, 8, 12, 8)
        };

        m_allowVaultNumberingCheckBox.AutoSize = true;
        m_allowVaultNumberingCheckBox.Text = "Allow \"Create independent\" to use Vault file number generator";
        m_allowVaultNumberingCheckBox.Margin = new Padding(0, 3, 0, 3);
        m_allowVaultNumberingCheckBox.AccessibleName = "Allow Vault file number generator";
        m_allowVaultNumberingCheckBox.AccessibleDescription = "When checked, the Vault numbering scheme option is available in the Create independent dialog.";
        m_allowVaultNumberingCheckBox.CheckedChanged += AllowVaultNumberingCheckBox_CheckedChanged;

        m_useVaultNumberingByDefaultCheckBox.AutoSize = true;
        m_useVaultNumberingByDefaultCheckBox.Text = "Use vault numbering scheme by default";
        m_useVaultNumberingByDefaultCheckBox.Margin = new Padding(20, 0, 0, 3);
        m_useVaultNumberingByDefaultCheckBox.AccessibleName = "Use Vault numbering by default";
        m_useVaultNumberingByDefaultCheckBox.AccessibleDescription = "When checked, the Vault numbering scheme checkbox in the Create independent dialog is ticked by default.";

        var schemeRowLabel = CreateLabel("Default scheme:");
        schemeRowLabel.Margin = new Padding(20, 6, 12, 3);

        m_defaultVaultSchemeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        m_defaultVaultSchemeComboBox.Width = 260;
        m_defaultVaultSchemeComboBox.Margin = new Padding(0, 3, 0, 3);
        m_defaultVaultSchemeComboBox.AccessibleName = "Default Vault numbering scheme";
        m_defaultVaultSchemeComboBox.AccessibleDescription = "The Vault numbering scheme pre-selected when opening the Create independent dialog.";
        // Placeholder entry; real scheme names are appended later by LoadVaultSchemesAsync, so at
        // construction this is the only item.
        m_defaultVaultSchemeComboBox.Items.Add("(Vault default)");
        m_defaultVaultSchemeComboBox.SelectedIndex = 0;
        // The scheme lookup is deferred until the user opens the list, so the page opens without
        // waiting on Vault.
        m_defaultVaultSchemeComboBox.DropDown += (_, _) => RequestVaultSchemes();

        var schemeRow = new FlowLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            FlowDirection = FlowDirection.LeftToRight,
            WrapContents = false,
            Margin = Padding.Empty,
            Padding = Padding.Empty
        };
        schemeRow.Controls.Add(schemeRowLabel);
        schemeRow.Controls.Add(m_defaultVaultSchemeComboBox);

        // These three controls are enabled only while the "Allow Vault numbering" checkbox is
        // checked.
        m_vaultDependentControls = [m_useVaultNumberingByDefaultCheckBox, schemeRowLabel, m_defaultVaultSchemeComboBox];

        m_keepCopiedDrawingOpenCheckBox.AutoSize = true;
        m_keepCopiedDrawingOpenCheckBox.Text = "Keep copied drawing open after creation";
        m_keepCopiedDrawingOpenCheckBox.Margin = new Padding(0, 6, 0, 3);
        m_keepCopiedDrawingOpenCheckBox.AccessibleName = "Keep copied drawing open";
        m_keepCopiedDrawingOpenCheckBox.AccessibleDescription = "When checked, the copied drawing is left open in Inventor after Create independent completes.";

        var createIndepLayout = new FlowLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            FlowDirection = FlowDirection.TopDown,
            WrapContents = false,
            Margin = Padding.Empty,
            Padding = Padding.Empty
        };
        createIndepLayout.Controls.Add(m_allowVaultNumberingCheckBox);
        createIndepLayout.Controls.Add(m_useVaultNumberingByDefaultCheckBox);
        createIndepLayout.Controls.Add(schemeRow);
        createIndepLayout.Controls.Add(m_keepCopiedDrawingOpenCheckBox);
        createIndepGroup.Controls.Add(createIndepLayout);

        var replaceWithGroup = new GroupBox
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Text = "Replace with selected",
            Padding = new Padding(12, 8, 12, 8)
        };

        var replaceWithNote = new Label
        {
            AutoSize = true,
            Text = "Replace with selected has no configurable options.",
            Margin = new Padding(0, 3, 0, 3)
        };

        var replaceWithLayout = new FlowLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            FlowDirection = FlowDirection.TopDown,
            WrapContents = false,
            Margin = Padding.Empty,
            Padding = Padding.Empty
        };
        replaceWithLayout.Controls.Add(replaceWithNote);
        replaceWithGroup.Controls.Add(replaceWithLayout);

        AutoScroll = true;
        // With Dock Top, the control added last is placed topmost, so adding in reverse puts the
        // intro label first and "Replace with selected" last on screen.
        Controls.Add(replaceWithGroup);
        Controls.Add(createIndepGroup);
        Controls.Add(massGroup);
        Controls.Add(placeFromTabsGroup);
        Controls.Add(exportPngGroup);
        Controls.Add(gap);
    }

    /// <summary>
    /// Fills controls from the stored configuration, substituting defaults for missing sections and
    /// blank strings, then brings enabled states and the preview in line with the loaded values.
    /// </summary>
    private void LoadValues()
    {
        var config = ToolsConfigStore.Load(m_configPath);
        var exportPng = config.ExportPng ?? new ExportPngOptions();

        // A blank stored folder shows the ExportPngOptions default instead of an empty box.
        m_targetFolderTextBox.Text = string.IsNullOrWhiteSpace(exportPng.TargetFolder)
            ? new ExportPngOptions().TargetFolder
            : exportPng.TargetFolder;
        // Example: a stored width of 50 shows as 100 and 30000 shows as 20000; the clamped value
        // is what Save then writes back.
        m_widthNumericUpDown.Value = Math.Clamp(
            exportPng.WidthPixels,
            (int)m_widthNumericUpDown.Minimum,
            (int)m_widthNumericUpDown.Maximum);
        m_transparentBackgroundCheckBox.Checked = exportPng.TransparentBackground;
        m_hideWorkFeaturesCheckBox.Checked = exportPng.HideWorkFeatures;
        m_disableReportCheckBox.Checked = ExportPngReportDialog.IsSuppressed();
        // A missing PlaceFromTabs section loads as enabled.
        m_placeFromTabsEnabledCheckBox.Checked = config.PlaceFromTabs?.Enabled ?? true;

        var massOptions = config.MassToCustomProperty ?? new MassToCustomPropertyOptions();
        m_saveMassEnabledCheckBox.Checked = massOptions.Enabled;
        m_massPropertyNameTextBox.Text = string.IsNullOrWhiteSpace(massOptions.CustomPropertyName)
            ? new MassToCustomPropertyOptions().CustomPropertyName
            : massOptions.CustomPropertyName;
        // Out-of-range decimals map to the nearest end: -2 selects "0", 7 selects "4".
        m_massDecimalsComboBox.SelectedIndex = Math.Clamp(massOptions.Decimals, 0, 4);
        string savedUnit = string.IsNullOrWhiteSpace(massOptions.Unit) ? "kilogram" : massOptions.Unit;
        // FindStringExact ignores case, so "Gram" matches "gram"; a unit not in the list selects
        // kilogram at index 0.
        int unitIndex = m_massUnitComboBox.FindStringExact(savedUnit);
        m_massUnitComboBox.SelectedIndex = unitIndex >= 0 ? unitIndex : 0;
        m_massShowUnitCheckBox.Checked = massOptions.ShowUnit;

        var ciOptions = config.CreateIndependent ?? new CreateIndependentOptions();
        m_allowVaultNumberingCheckBox.Checked = ciOptions.AllowVaultNumbering;
        m_useVaultNumberingByDefaultCheckBox.Checked = ciOptions.UseVaultNumberingByDefault;
        m_keepCopiedDrawingOpenCheckBox.Checked = ciOptions.KeepCopiedDrawingOpen;
        // At this point the combo holds only the placeholder, so a saved scheme name is added as
        // an item of its own to be selected; LoadVaultSchemesAsync skips it when the list arrives.
        string savedScheme = ciOptions.DefaultVaultSchemeName ?? string.Empty;
        if (!string.IsNullOrWhiteSpace(savedScheme) && m_defaultVaultSchemeComboBox.FindStringExact(savedScheme) < 0)
        {
            m_defaultVaultSchemeComboBox.Items.Add(savedScheme);
        }
        int schemeIndex = string.IsNullOrWhiteSpace(savedScheme)
            ? 0
            : Math.Max(0, m_defaultVaultSchemeComboBox.FindStringExact(savedScheme));
        // Keeps the index within the current item count, falling back to the placeholder.
        m_defaultVaultSchemeComboBox.SelectedIndex = schemeIndex < m_defaultVaultSchemeComboBox.Items.Count ? schemeIndex : 0;

        // Called explicitly because the CheckedChanged handlers fire only when a value actually
        // changes, not when the loaded value equals the control's initial state.
        UpdateVaultDependentControls();
        UpdateMassControlsEnabled();
        UpdateMassExample();
    }

    /// <summary>
    /// Fetches schemes on a background STA thread and marshals the result back to the UI thread
    /// with BeginInvoke. Lookup errors become an empty list, so the combo simply keeps its
    /// placeholder.
    /// </summary>
    private void LoadVaultSchemesAsync()
    {
        // The thread works on this local copy of the application reference.
        var invApp = m_invApp;
        try
        {
            var thread = new System.Threading.Thread(() =>
            {
                System.Collections.Generic.IReadOnlyList<VaultScheme> schemes;
                try
                {
                    // Runs off the UI thread, so the page stays responsive while Vault is queried.
                    schemes = CreateIndependentService.GetAvailableVaultSchemes(invApp, null);
                }
                catch
                {
                    schemes = Array.Empty<VaultScheme>();
                }

                // BeginInvoke needs a window handle, so results are dropped when the page has no
                // handle.
                if (!IsHandleCreated) return;
                BeginInvoke(() =>
                {
                    foreach (var s in schemes)
                    {
                        // Skips names already present, so the placeholder text or a repeated
                        // scheme name is never listed twice.
                        if (!m_defaultVaultSchemeComboBox.Items.Contains(s.Name))
                        {
                            m_defaultVaultSchemeComboBox.Items.Add(s.Name);
                        }
                    }

                    // Reselects only while the placeholder (0) or nothing (-1) is selected, so a
                    // scheme the user has already picked is not overwritten.
                    if (m_defaultVaultSchemeComboBox.SelectedIndex <= 0)
                    {
                        // The saved name is read from the file again here, in case the file
                        // changed after LoadValues.
                        string savedName = ToolsConfigStore.Load(m_configPath).CreateIndependent?.DefaultVaultSchemeName ?? string.Empty;
                        int savedIdx = string.IsNullOrWhiteSpace(savedName)
                            ? -1
                            : m_defaultVaultSchemeComboBox.Items.IndexOf(savedName);
                        if (savedIdx >= 0) m_defaultVaultSchemeComboBox.SelectedIndex = savedIdx;
                    }
                });
            }) { IsBackground = true };
            // SetApartmentState must be called before Start; IsBackground lets the process exit
            // without waiting for this thread.
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
        }
        catch { /* Non-fatal: settings page works without Vault scheme list */ }
    }

    private void AllowVaultNumberingCheckBox_CheckedChanged(object? sender, EventArgs e)
        => UpdateVaultDependentControls();

    /// <summary>
    /// Starts the lookup only once, only when an Inventor application was supplied, and only while
    /// Vault numbering is allowed. If the box is unchecked at the first open, a later open after
    /// checking it still triggers the load.
    /// </summary>
    private void RequestVaultSchemes()
    {
        if (m_vaultSchemesRequested) return;
        if (m_invApp == null) return;
        if (!m_allowVaultNumberingCheckBox.Checked) return;

        // Set before the load starts, so a slow or failing lookup is never started a second time.
        m_vaultSchemesRequested = true;
        LoadVaultSchemesAsync();
    }

    private void SaveMassEnabledCheckBox_CheckedChanged(object? sender, EventArgs e)
        => UpdateMassControlsEnabled();

    /// <summary>
    /// Mirrors the "Allow Vault numbering" state onto the scheme controls; the null check covers
    /// calls made before InitializeLayout has built the array.
    /// </summary>
    private void UpdateVaultDependentControls()
    {
        bool allowed = m_allowVaultNumberingCheckBox.Checked;
        if (m_vaultDependentControls != null)
        {
            foreach (var ctrl in m_vaultDependentControls)
                ctrl.Enabled = allowed;
        }
    }

    private void MassFormatControl_Changed(object? sender, EventArgs e)
        => UpdateMassExample();

    /// <summary>
    /// Enables or disables the mass format controls together, then refreshes the preview.
    /// </summary>
    private void UpdateMassControlsEnabled()
    {
        bool enabled = m_saveMassEnabledCheckBox.Checked;
        if (m_massDependentControls != null)
        {
            foreach (var ctrl in m_massDependentControls)
                ctrl.Enabled = enabled;
        }
        m_massShowUnitCheckBox.Enabled = enabled;
        m_massExampleLabel.Enabled = enabled;
        UpdateMassExample();
    }

    /// <summary>
    /// Shows how a fixed sample mass would be written with the chosen decimals, unit and suffix.
    /// Example: gram, 2 decimals, units shown gives 1.23456789 × 1000 → "1234.57 g"; lbmass, 1
    /// decimal gives 1.23456789 / 0.45359237 ≈ 2.72 → "2.7".
    /// </summary>
    private void UpdateMassExample()
    {
        int dec = Math.Clamp(m_massDecimalsComboBox.SelectedIndex, 0, 4);
        string unitKey = m_massUnitComboBox.SelectedItem?.ToString() ?? "kilogram";
        bool showUnit = m_massShowUnitCheckBox.Checked;
        // Kilograms per pound-mass and per slug; dividing the kilogram sample by these converts it
        // to those units.
        const double kgPerLb = 0.45359237;
        const double kgPerSlug = 14.593903;
        const double rawKgExample = 1.23456789;
        // Units are matched case-insensitively; anything not recognised is treated as kilograms
        // with the "kg" suffix.
        double converted = unitKey.ToLowerInvariant() switch
        {
            "gram"   => rawKgExample * 1000.0,
            "lbmass" => rawKgExample / kgPerLb,
            "slug"   => rawKgExample / kgPerSlug,
            _        => rawKgExample
        };
        string sfx = unitKey.ToLowerInvariant() switch
        {
            "gram"   => "g",
            "lbmass" => "lbmass",
            "slug"   => "slug",
            _        => "kg"
        };
        // "F" plus the decimal count gives fixed-point output with that many places, using the
        // current culture's separator, so 1 decimal of the sample reads "1.2" or "1,2" depending
        // on the user's locale.
        string numPart = converted.ToString("F" + dec.ToString(), System.Globalization.CultureInfo.CurrentCulture);
        string result = showUnit ? numPart + " " + sfx : numPart;
        m_massExampleLabel.Text = "Example: " + result;
    }

    /// <summary>
    /// Opens the folder picker at the current folder when it exists, otherwise at the user's
    /// Documents folder; Cancel leaves the text box unchanged.
    /// </summary>
    private void BrowseButton_Click(object? sender, EventArgs e)
    {
        using var dialog = new FolderBrowserDialog
        {
            Description = "Select PNG export folder",
            UseDescriptionForTitle = true,
            SelectedPath = Directory.Exists(m_targetFolderTextBox.Text)
                ? m_targetFolderTextBox.Text
                : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
        };

        if (dialog.ShowDialog(this) == DialogResult.OK)
        {
            m_targetFolderTextBox.Text = dialog.SelectedPath;
        }
    }

    /// <summary>
    /// Anchoring only to the left keeps the label vertically centred in its table cell. The top
    /// margin of 6 lines the text up with the inputs, which use a top margin of 3; callers override
    /// the margin where a row needs different spacing.
    /// </summary>
    private static Label CreateLabel(string text)
    {
        return new Label
        {
            AutoSize = true,
            Text = text,
            Anchor = AnchorStyles.Left,
            Margin = new Padding(0, 6, 12, 3)
        };
    }
}
