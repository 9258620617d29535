/*
 * Builds a settings tab that edits the AutoSize section of a shared configuration file and writes
 * it back only when a value differs. The constructor builds every control in InitializeLayout,
 * then fills them from disk in LoadValues; that order matters because loading selects combo-box
 * items by index and toggles the Enabled check box, which relies on the dependent-control array
 * built during layout. Save reloads the file, builds a fresh AutoSizeOptions from the controls
 * with blank text replaced by defaults, and compares it field by field with the stored section.
 * The Enabled check box gates every other AutoSize control through
 * UpdateAutoSizeDependentControls.
 */
using System;
using System.Windows.Forms;

using PropertyTools.Modules;

namespace ToolsModule.UI;

/// <summary>
/// Configuration dialog content for the Tools module's application-wide
/// settings, shown as an extra tab in the Settings window.
///
/// Today this page holds only the AutoSize settings — 'Copy with mates' and 'Edit
/// with mates' have no configurable options, so the page only shows a note for them.
///
/// Root-level content uses Dock=Top controls with AutoSize=true +
/// AutoSizeMode=GrowAndShrink. Dependent AutoSize controls are indented via
/// Margin.Left and are enabled only while AutoSize is enabled.
/// </summary>
public sealed class ToolsOverflowSettingsPage : UserControl, IModuleSettingsPage
{
    /// <summary>
    /// Never null or blank after construction; both LoadValues and Save reopen the file through
    /// this path rather than keeping a loaded configuration around.
    /// </summary>
    private readonly string m_configPath;

    // AutoSize fields — the only settings this page holds today.
    private readonly CheckBox m_enabledCheckBox = new CheckBox();
    private readonly CheckBox m_useObbCheckBox = new CheckBox();
    /// <summary>
    /// The three radio buttons share one FlowLayoutPanel parent, so Windows Forms treats them as
    /// one group and checking one clears the others.
    /// </summary>
    private readonly RadioButton m_saveModeNeverRadio = new RadioButton();
    private readonly RadioButton m_saveModeOnDirtyRadio = new RadioButton();
    private readonly RadioButton m_saveModeAlwaysRadio = new RadioButton();
    /// <summary>
    /// Text boxes may hold padding or be empty; Save trims them and substitutes the default names,
    /// so what is stored never ends up blank.
    /// </summary>
    private readonly TextBox m_paramXTextBox = new TextBox();
    private readonly TextBox m_paramYTextBox = new TextBox();
    private readonly TextBox m_paramZTextBox = new TextBox();
    private readonly TextBox m_activatedPropertyTextBox = new TextBox();
    /// <summary>
    /// Holds the fixed units list plus, at most, one extra stored unit that LoadValues appends when
    /// it is not in the list.
    /// </summary>
    private readonly System.Windows.Forms.ComboBox m_formatUnitsComboBox = new System.Windows.Forms.ComboBox();
    /// <summary>
    /// Items are "0" through "8" in order, so SelectedIndex equals the number of decimal places and
    /// Save reads the index, not the text.
    /// </summary>
    private readonly System.Windows.Forms.ComboBox m_formatPrecisionComboBox = new System.Windows.Forms.ComboBox();
    private readonly CheckBox m_formatUnitsStringCheckBox = new CheckBox();
    private readonly CheckBox m_formatLeadingZerosCheckBox = new CheckBox();
    private readonly CheckBox m_formatTrailingZerosCheckBox = new CheckBox();
    private readonly CheckBox m_deleteParamsOnDeactivationCheckBox = new CheckBox();
    /// <summary>
    /// Null until InitializeLayout assigns it; the null check in UpdateAutoSizeDependentControls
    /// covers a CheckedChanged raised before that point.
    /// </summary>
    private System.Windows.Forms.Control[]? m_autoSizeDependentControls;

    /// <summary>
    /// Create page for an AutoSize-only overflow settings dialog.
    /// </summary>
    /// <param name="configPath">Path to the shared config file.</param>
    internal ToolsOverflowSettingsPage(string configPath)
    {
        // Throws for a null, empty or whitespace-only path, so no later Load or Save sees one.
        ArgumentException.ThrowIfNullOrWhiteSpace(configPath);

        m_configPath = configPath;
        Dock = DockStyle.Fill;
        AutoScroll = true;
        Padding = new System.Windows.Forms.Padding(8);

        // Must run before LoadValues: the combo boxes are empty until layout fills them, and
        // setting SelectedIndex on an empty list would throw.
        InitializeLayout();
        LoadValues();
    }

    /// <summary>
    /// Save dialog contents to config.
    /// </summary>
    public void Save()
    {
        // Reloading here, instead of reusing what LoadValues read, means every section other than
        // AutoSize is written back exactly as it is currently stored.
        var configuration = ToolsConfigStore.Load(m_configPath);

        // Empty or whitespace fields fall back to defaults; a null SelectedItem becomes an empty
        // string and then "mm"; a SelectedIndex of -1 (no selection) is clamped to precision 0.
        var newAutoSize = new AutoSizeOptions
        {
            Enabled = m_enabledCheckBox.Checked,
            UseOrientedBoundingBox = m_useObbCheckBox.Checked,
            UpdateOnSaveMode = GetSelectedSaveMode(),
            ParameterNameX = StringOrDefault(m_paramXTextBox.Text, "AutoSizeX"),
            ParameterNameY = StringOrDefault(m_paramYTextBox.Text, "AutoSizeY"),
            ParameterNameZ = StringOrDefault(m_paramZTextBox.Text, "AutoSizeZ"),
            ActivatedPropertyName = StringOrDefault(m_activatedPropertyTextBox.Text, "AutoSizeActivated"),
            ParameterFormatUnits = StringOrDefault(m_formatUnitsComboBox.SelectedItem?.ToString() ?? string.Empty, "mm"),
            ParameterFormatPrecision = Math.Clamp(m_formatPrecisionComboBox.SelectedIndex, 0, 8),
            ParameterFormatShowUnitsString = m_formatUnitsStringCheckBox.Checked,
            ParameterFormatShowLeadingZeros = m_formatLeadingZerosCheckBox.Checked,
            ParameterFormatShowTrailingZeros = m_formatTrailingZerosCheckBox.Checked,
            DeleteParametersOnDeactivation = m_deleteParamsOnDeactivationCheckBox.Checked,
        };

        // Skips the write when nothing changed. For example, a stored " AutoSizeX " against the
        // new "AutoSizeX" compares equal after trimming, so the file is left untouched.
        if (!AutoSizeOptionsEqual(configuration.AutoSize, newAutoSize))
        {
            configuration.AutoSize = newAutoSize;
            // Writes the whole configuration object, with only the AutoSize section replaced.
            ToolsConfigStore.Save(configuration, m_configPath);
        }
    }

    /// <summary>
    /// A null stored section, such as a file with no AutoSize entry, is compared against a freshly
    /// constructed AutoSizeOptions. Names are trimmed but compared ordinally, so "autosizex"
    /// against "AutoSizeX" counts as a change and triggers a save.
    /// </summary>
    private static bool AutoSizeOptionsEqual(AutoSizeOptions? l, AutoSizeOptions r)
    {
        l ??= new AutoSizeOptions();
        return l.Enabled == r.Enabled
            && l.UseOrientedBoundingBox == r.UseOrientedBoundingBox
            && l.UpdateOnSaveMode == r.UpdateOnSaveMode
            && string.Equals(l.ParameterNameX?.Trim(), r.ParameterNameX?.Trim(), StringComparison.Ordinal)
            && string.Equals(l.ParameterNameY?.Trim(), r.ParameterNameY?.Trim(), StringComparison.Ordinal)
            && string.Equals(l.ParameterNameZ?.Trim(), r.ParameterNameZ?.Trim(), StringComparison.Ordinal)
            && string.Equals(l.ActivatedPropertyName?.Trim(), r.ActivatedPropertyName?.Trim(), StringComparison.Ordinal)
            && string.Equals(l.ParameterFormatUnits?.Trim(), r.ParameterFormatUnits?.Trim(), StringComparison.Ordinal)
            && l.ParameterFormatPrecision == r.ParameterFormatPrecision
            && l.ParameterFormatShowUnitsString == r.ParameterFormatShowUnitsString
            && l.ParameterFormatShowLeadingZeros == r.ParameterFormatShowLeadingZeros
            && l.ParameterFormatShowTrailingZeros == r.ParameterFormatShowTrailingZeros
            && l.DeleteParametersOnDeactivation == r.DeleteParametersOnDeactivation;
    }

    /// <summary>
    /// Checks run in order Always, then OnDirty, and fall back to Never when neither of those is
    /// checked, including the case where no radio button is checked at all.
    /// </summary>
    private AutoSizeUpdateOnSaveMode GetSelectedSaveMode()
    {
        if (m_saveModeAlwaysRadio.Checked)
        {
            return AutoSizeUpdateOnSaveMode.OnEverySave;
        }

        if (m_saveModeOnDirtyRadio.Checked)
        {
            return AutoSizeUpdateOnSaveMode.OnDirtySaveOnly;
        }

        return AutoSizeUpdateOnSaveMode.Never;
    }

    /// <summary>
    /// Tolerates null input. "  " returns the default, while " Foo " returns "Foo".
    /// </summary>
    private static string StringOrDefault(string value, string defaultValue)
    {
        var trimmed = value?.Trim() ?? string.Empty;
        return !string.IsNullOrEmpty(trimmed) ? trimmed : defaultValue;
    }

    private void InitializeLayout()
    {
        // The Copy/Edit with mates group contains only a read-only note; none of its controls feed
        // Save.
        var copyWithMatesGroup = new System.Windows.Forms.GroupBox
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Text = "Copy with mates / Edit with mates",
            Padding = new System.Windows.Forms.Padding(12, 8, 12, 8),
        };

        // Nothing configurable for this module — show a "no configurable
        // options" note so the user doesn't think the page is missing a
        // control. The label is the only child inside a FlowLayoutPanel so the
        // GroupBox sizes naturally without empty vertical space.
        var copyWithMatesNoteLabel = new System.Windows.Forms.Label
        {
            AutoSize = true,
            Text = "Copy with mates and Edit with mates have no configurable options.",
            Margin = new System.Windows.Forms.Padding(0, 3, 0, 3),
        };

        var copyWithMatesFlow = new System.Windows.Forms.FlowLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            FlowDirection = System.Windows.Forms.FlowDirection.TopDown,
            WrapContents = false,
            Margin = System.Windows.Forms.Padding.Empty,
            Padding = System.Windows.Forms.Padding.Empty,
        };
        copyWithMatesFlow.Controls.Add(copyWithMatesNoteLabel);
        // The FlowLayoutPanel is the group's only child, so the group's height follows the label's
        // height.
        copyWithMatesGroup.Controls.Add(copyWithMatesFlow);

        // MinimumSize width 560 keeps the group from shrinking below a usable width when the page
        // is narrow; a height of 0 leaves the height to AutoSize.
        var autoSizeGroup = new System.Windows.Forms.GroupBox
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Text = "AutoSize properties",
            Padding = new System.Windows.Forms.Padding(16, 10, 16, 10),
            MinimumSize = new System.Drawing.Size(560, 0),
        };

        m_enabledCheckBox.AutoSize = true;
        m_enabledCheckBox.Text = "Show AutoSize button in Tools ribbon panel";
        m_enabledCheckBox.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
        m_enabledCheckBox.AccessibleName = "Enable AutoSize";
        m_enabledCheckBox.AccessibleDescription = "When checked, the AutoSize button is shown in the Tools ribbon panel.";
        // Toggling the check box re-enables or disables the dependent controls immediately,
        // without waiting for a save.
        m_enabledCheckBox.CheckedChanged += (_, _) => UpdateAutoSizeDependentControls();

        m_useObbCheckBox.AutoSize = true;
        m_useObbCheckBox.Text = "Attempt to find optimal minimum bounding box (parts only)";
        // The left margin of 20 indents this and the other dependent controls under the Enabled
        // check box.
        m_useObbCheckBox.Margin = new System.Windows.Forms.Padding(20, 0, 0, 3);
        m_useObbCheckBox.AccessibleName = "Use oriented minimum bounding box";
        m_useObbCheckBox.AccessibleDescription = "When checked, parts use an oriented minimum bounding box; X=longest, Z=shortest. Falls back to axis-aligned box on failure or for assemblies.";

        // The group sits inside the dependent list, so disabling it also disables the three radio
        // buttons it contains.
        var saveModeGroup = new System.Windows.Forms.GroupBox
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Text = "When to recompute AutoSize parameters",
            Margin = new System.Windows.Forms.Padding(20, 6, 0, 3),
            Padding = new System.Windows.Forms.Padding(16, 8, 16, 8),
            MinimumSize = new System.Drawing.Size(540, 0),
        };

        m_saveModeNeverRadio.AutoSize = true;
        m_saveModeNeverRadio.Text = "Never — only when the AutoSize ribbon button is pressed";
        m_saveModeNeverRadio.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
        m_saveModeNeverRadio.AccessibleName = "Never recompute on save";

        m_saveModeOnDirtyRadio.AutoSize = true;
        m_saveModeOnDirtyRadio.Text = "Only when the document has unsaved changes (recommended)";
        m_saveModeOnDirtyRadio.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
        m_saveModeOnDirtyRadio.AccessibleName = "Recompute only when document is dirty";
        m_saveModeOnDirtyRadio.AccessibleDescription = "Recomputes AutoSize parameters during save only if the document has unsaved changes. Avoids touching the file on unrelated saves.";

        m_saveModeAlwaysRadio.AutoSize = true;
        m_saveModeAlwaysRadio.Text = "On every save (while AutoSize is activated on the document)";
        m_saveModeAlwaysRadio.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
        m_saveModeAlwaysRadio.AccessibleName = "Recompute on every save";

        var saveModeFlow = new System.Windows.Forms.FlowLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            FlowDirection = System.Windows.Forms.FlowDirection.TopDown,
            WrapContents = false,
            Margin = System.Windows.Forms.Padding.Empty,
            Padding = System.Windows.Forms.Padding.Empty,
        };
        // Adding order sets the visual order from top to bottom: Never, OnDirty, Always.
        saveModeFlow.Controls.Add(m_saveModeNeverRadio);
        saveModeFlow.Controls.Add(m_saveModeOnDirtyRadio);
        saveModeFlow.Controls.Add(m_saveModeAlwaysRadio);
        saveModeGroup.Controls.Add(saveModeFlow);

        // Column 0 auto-sizes to the widest label, and column 1 takes the remaining width, so the
        // text boxes stretch while the labels stay aligned.
        var autoSizeParametersGrid = new System.Windows.Forms.TableLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            ColumnCount = 2,
            Margin = new System.Windows.Forms.Padding(20, 6, 0, 0),
            Padding = System.Windows.Forms.Padding.Empty,
        };
        autoSizeParametersGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
        autoSizeParametersGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));

        // Rows 0 to 3 are fixed; AddNameRow places the label in column 0 and the text box in
        // column 1 of each row.
        AddNameRow(autoSizeParametersGrid, 0, "X parameter:", m_paramXTextBox, "AutoSize X parameter name");
        AddNameRow(autoSizeParametersGrid, 1, "Y parameter:", m_paramYTextBox, "AutoSize Y parameter name");
        AddNameRow(autoSizeParametersGrid, 2, "Z parameter:", m_paramZTextBox, "AutoSize Z parameter name");
        AddNameRow(autoSizeParametersGrid, 3, "Activated property:", m_activatedPropertyTextBox, "AutoSize activated custom iProperty name");

        var formatGroup = new System.Windows.Forms.GroupBox
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Text = "X / Y / Z custom property format",
            Margin = new System.Windows.Forms.Padding(20, 6, 0, 3),
            Padding = new System.Windows.Forms.Padding(12, 6, 12, 6),
        };
        // Four columns hold units label, units combo, precision label and precision combo; only
        // the last one stretches.
        var formatGrid = new System.Windows.Forms.TableLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            ColumnCount = 4,
            Margin = System.Windows.Forms.Padding.Empty,
            Padding = System.Windows.Forms.Padding.Empty,
        };
        formatGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
        formatGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
        formatGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
        formatGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));

        var unitsLabel = CreateLabel("Units:");
        m_formatUnitsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        m_formatUnitsComboBox.Width = 90;
        m_formatUnitsComboBox.Margin = new System.Windows.Forms.Padding(0, 3, 16, 3);
        m_formatUnitsComboBox.AccessibleName = "AutoSize parameter units";
        m_formatUnitsComboBox.AccessibleDescription = "Units applied to the X/Y/Z parameters' Custom Property Format.";
        // Index 0, "mm", is the initial selection and matches the fallback that Save uses when
        // nothing is selected.
        m_formatUnitsComboBox.Items.AddRange(new object[] { "mm", "cm", "m", "in", "ft" });
        m_formatUnitsComboBox.SelectedIndex = 0;

        var precisionLabel = CreateLabel("Precision:");
        m_formatPrecisionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        m_formatPrecisionComboBox.Width = 55;
        m_formatPrecisionComboBox.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
        m_formatPrecisionComboBox.AccessibleName = "AutoSize parameter precision";
        m_formatPrecisionComboBox.AccessibleDescription = "Number of decimal places (0-8) applied to the X/Y/Z parameters' Custom Property Format.";
        // The loop bound matches the clamp range 0 to 8 used in both LoadValues and Save.
        for (int i = 0; i <= 8; i++)
        {
            m_formatPrecisionComboBox.Items.Add(i.ToString());
        }
        m_formatPrecisionComboBox.SelectedIndex = 0;

        formatGrid.Controls.Add(unitsLabel, 0, 0);
        formatGrid.Controls.Add(m_formatUnitsComboBox, 1, 0);
        formatGrid.Controls.Add(precisionLabel, 2, 0);
        formatGrid.Controls.Add(m_formatPrecisionComboBox, 3, 0);

        // Wrapping lets the three flag check boxes move onto another line when the group is
        // narrower than their combined width.
        var formatFlagsFlow = new System.Windows.Forms.FlowLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            FlowDirection = System.Windows.Forms.FlowDirection.LeftToRight,
            WrapContents = true,
            Margin = new System.Windows.Forms.Padding(0, 3, 0, 0),
            Padding = System.Windows.Forms.Padding.Empty,
        };

        m_formatUnitsStringCheckBox.AutoSize = true;
        m_formatUnitsStringCheckBox.Text = "Units String";
        m_formatUnitsStringCheckBox.Margin = new System.Windows.Forms.Padding(0, 3, 16, 3);
        m_formatUnitsStringCheckBox.AccessibleName = "Show units string";

        m_formatLeadingZerosCheckBox.AutoSize = true;
        m_formatLeadingZerosCheckBox.Text = "Leading Zeros";
        m_formatLeadingZerosCheckBox.Margin = new System.Windows.Forms.Padding(0, 3, 16, 3);
        m_formatLeadingZerosCheckBox.AccessibleName = "Show leading zeros";

        m_formatTrailingZerosCheckBox.AutoSize = true;
        m_formatTrailingZerosCheckBox.Text = "Trailing Zeros";
        m_formatTrailingZerosCheckBox.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
        m_formatTrailingZerosCheckBox.AccessibleName = "Show trailing zeros";

        formatFlagsFlow.Controls.Add(m_formatUnitsStringCheckBox);
        formatFlagsFlow.Controls.Add(m_formatLeadingZerosCheckBox);
        formatFlagsFlow.Controls.Add(m_formatTrailingZerosCheckBox);

        var formatContent = new System.Windows.Forms.FlowLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            FlowDirection = System.Windows.Forms.FlowDirection.TopDown,
            WrapContents = false,
            Margin = System.Windows.Forms.Padding.Empty,
            Padding = System.Windows.Forms.Padding.Empty,
        };
        formatContent.Controls.Add(formatGrid);
        formatContent.Controls.Add(formatFlagsFlow);
        formatGroup.Controls.Add(formatContent);

        // Deletion of the AutoSize parameters is itself a per-document action
        // gated by the activated flag, but the policy flag is application-wide
        // (like every other AutoSize behavior setting), so it lives on this page.
        m_deleteParamsOnDeactivationCheckBox.AutoSize = true;
        m_deleteParamsOnDeactivationCheckBox.Text = "Delete the AutoSize parameters on deactivation";
        m_deleteParamsOnDeactivationCheckBox.Margin = new System.Windows.Forms.Padding(20, 6, 0, 3);
        m_deleteParamsOnDeactivationCheckBox.AccessibleName = "Delete AutoSize parameters on deactivation";
        m_deleteParamsOnDeactivationCheckBox.AccessibleDescription = "When checked, the X/Y/Z AutoSize parameters are deleted when AutoSize is deactivated on a document. When unchecked, only the activated flag is cleared.";

        // The Enabled check box is left out so it can always switch the rest back on. Disabling a
        // container disables its children, so the grid's text boxes and the format combos and
        // flags follow their parents.
        m_autoSizeDependentControls = new System.Windows.Forms.Control[]
        {
            m_useObbCheckBox, saveModeGroup, autoSizeParametersGrid, formatGroup,
            m_deleteParamsOnDeactivationCheckBox,
        };

        // Stacks the Enabled check box above its dependents in one top-down column inside the
        // AutoSize group.
        var autoSizeContent = new System.Windows.Forms.FlowLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            FlowDirection = System.Windows.Forms.FlowDirection.TopDown,
            WrapContents = false,
            Margin = System.Windows.Forms.Padding.Empty,
            Padding = System.Windows.Forms.Padding.Empty,
        };
        autoSizeContent.Controls.Add(m_enabledCheckBox);
        autoSizeContent.Controls.Add(m_useObbCheckBox);
        autoSizeContent.Controls.Add(saveModeGroup);
        autoSizeContent.Controls.Add(autoSizeParametersGrid);
        autoSizeContent.Controls.Add(formatGroup);
        autoSizeContent.Controls.Add(m_deleteParamsOnDeactivationCheckBox);
        autoSizeGroup.Controls.Add(autoSizeContent);

        var pageNote = new System.Windows.Forms.Label
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            Text = "Additional Tools settings that don't fit on the main Tools tab.",
            Padding = new System.Windows.Forms.Padding(0, 8, 0, 8),
        };

        // With Dock=Top, the control added last docks nearest the top, so the page reads from top
        // to bottom as pageNote, the Copy/Edit with mates group, then the AutoSize group.
        AutoScroll = true;
        Controls.Add(autoSizeGroup);
        Controls.Add(copyWithMatesGroup);
        Controls.Add(pageNote);
    }

    private void LoadValues()
    {
        var configuration = ToolsConfigStore.Load(m_configPath);
        // A configuration without an AutoSize section shows whatever a new AutoSizeOptions holds.
        var autoSize = configuration.AutoSize ?? new AutoSizeOptions();

        m_enabledCheckBox.Checked = autoSize.Enabled;
        m_useObbCheckBox.Checked = autoSize.UseOrientedBoundingBox;
        // OnDirtySaveOnly and any value not named here select the OnDirty radio button.
        switch (autoSize.UpdateOnSaveMode)
        {
            case AutoSizeUpdateOnSaveMode.Never:
                m_saveModeNeverRadio.Checked = true;
                break;
            case AutoSizeUpdateOnSaveMode.OnEverySave:
                m_saveModeAlwaysRadio.Checked = true;
                break;
            default:
                m_saveModeOnDirtyRadio.Checked = true;
                break;
        }

        // A blank stored name shows the default, so saving without edits writes the default name
        // rather than the blank.
        m_paramXTextBox.Text = string.IsNullOrWhiteSpace(autoSize.ParameterNameX) ? "AutoSizeX" : autoSize.ParameterNameX;
        m_paramYTextBox.Text = string.IsNullOrWhiteSpace(autoSize.ParameterNameY) ? "AutoSizeY" : autoSize.ParameterNameY;
        m_paramZTextBox.Text = string.IsNullOrWhiteSpace(autoSize.ParameterNameZ) ? "AutoSizeZ" : autoSize.ParameterNameZ;
        m_activatedPropertyTextBox.Text = string.IsNullOrWhiteSpace(autoSize.ActivatedPropertyName) ? "AutoSizeActivated" : autoSize.ActivatedPropertyName;

        var units = string.IsNullOrWhiteSpace(autoSize.ParameterFormatUnits) ? "mm" : autoSize.ParameterFormatUnits;
        // FindStringExact matches a whole item case-insensitively and returns -1 when nothing
        // matches.
        var unitsIndex = m_formatUnitsComboBox.FindStringExact(units);
        // For example, a stored "dm" is not among the five items, so it is appended as the sixth
        // item at index 5 and selected, and Save writes "dm" back unchanged.
        if (unitsIndex < 0)
        {
            // Preserve an out-of-range stored unit by adding it rather than
            // silently defaulting, so a custom user-edited config round-trips.
            m_formatUnitsComboBox.Items.Add(units);
            unitsIndex = m_formatUnitsComboBox.FindStringExact(units);
        }
        // Falls back to index 0 ("mm") if the appended unit still cannot be found.
        m_formatUnitsComboBox.SelectedIndex = unitsIndex >= 0 ? unitsIndex : 0;
        // Stored values outside 0 to 8 are clamped: 12 shows as 8 and -3 as 0. Save then writes
        // the clamped value, which counts as a change even if the user edited nothing.
        m_formatPrecisionComboBox.SelectedIndex = Math.Clamp(autoSize.ParameterFormatPrecision, 0, 8);
        m_formatUnitsStringCheckBox.Checked = autoSize.ParameterFormatShowUnitsString;
        m_formatLeadingZerosCheckBox.Checked = autoSize.ParameterFormatShowLeadingZeros;
        m_formatTrailingZerosCheckBox.Checked = autoSize.ParameterFormatShowTrailingZeros;
        m_deleteParamsOnDeactivationCheckBox.Checked = autoSize.DeleteParametersOnDeactivation;

        // Called explicitly because CheckedChanged fires only on an actual change; a stored
        // Enabled of false leaves the check box at its initial false, raises no event, and would
        // otherwise leave the dependents enabled.
        UpdateAutoSizeDependentControls();
    }

    /// <summary>
    /// Copies the Enabled state onto every control in m_autoSizeDependentControls; it does nothing
    /// while the array is still null.
    /// </summary>
    private void UpdateAutoSizeDependentControls()
    {
        var enabled = m_enabledCheckBox.Checked;
        if (m_autoSizeDependentControls != null)
        {
            foreach (var control in m_autoSizeDependentControls)
            {
                control.Enabled = enabled;
            }
        }
    }

    /// <summary>
    /// Places a label in column 0 and the given text box in column 1 of the requested row, and sets
    /// the text box's docking, margin and accessible name.
    /// </summary>
    private static void AddNameRow(System.Windows.Forms.TableLayoutPanel grid, int row, string label, System.Windows.Forms.TextBox textBox, string accessibleName)
    {
        // The label is anchored left and right so it fills column 0, and its extra top margin of 6
        // lowers the text to sit beside the text box, whose top margin is 3.
        var labelControl = new System.Windows.Forms.Label
        {
            AutoSize = true,
            Text = label,
            Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right,
            Margin = new System.Windows.Forms.Padding(0, 6, 12, 3),
        };

        // Dock Fill makes the text box span the whole stretching column 1.
        textBox.Dock = DockStyle.Fill;
        textBox.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
        textBox.AccessibleName = accessibleName;

        grid.Controls.Add(labelControl, 0, row);
        grid.Controls.Add(textBox, 1, row);
    }

    /// <summary>
    /// Builds a left-anchored, auto-sized label with the same margins as the name-row labels, used
    /// for the Units and Precision captions.
    /// </summary>
    private static System.Windows.Forms.Label CreateLabel(string text)
    {
        return new System.Windows.Forms.Label
        {
            AutoSize = true,
            Text = text,
            Anchor = System.Windows.Forms.AnchorStyles.Left,
            Margin = new System.Windows.Forms.Padding(0, 6, 12, 3),
        };
    }
}
