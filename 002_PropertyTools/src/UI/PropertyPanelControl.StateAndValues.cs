/*
 * Shows and edits a document's descriptive properties in a panel whose contents are all replaced
 * by SetValues and read back through CurrentValues and the touched-id getters. Each SetValues call
 * runs inside a nested BeginPanelUpdate/EndPanelUpdate pair that suspends layout and window
 * painting, then repaints the whole control tree once at the end. SetMultiSelectTooltip reworks
 * the target-file label pieces that SetValues stored, so it belongs after SetValues for the same
 * selection. Images, fonts, the tooltip, the context menu, the layout timer and the keyboard hook
 * are released when the window handle is destroyed.
 */
using System.Collections.Generic;
using System.Drawing;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PropertyTools.Utilities;
using PropertyTools.Configuration;

namespace PropertyTools.UI;

internal sealed partial class PropertyPanelControl : UserControl
{
    /// <summary>
    /// Message sent by BeginPanelUpdate with false and by EndPanelUpdate with true, to stop and
    /// restart painting of this control while many child properties change.
    /// </summary>
    private const int WM_SETREDRAW = 11;
    /// <summary>
    /// Added to the extended style in CreateParams, so Windows paints this control and its children
    /// double-buffered, in one composited pass.
    /// </summary>
    private const int WS_EX_COMPOSITED = 0x02000000;

    /// <summary>
    /// The bool wParam carries the on/off flag for WM_SETREDRAW; this is the only message this code
    /// sends.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "SendMessage")]
    private static extern int SendMessage(IntPtr hWnd, int wMsg, bool wParam, int lParam);

    /// <summary>
    /// Used after redraw is switched back on, because re-enabling WM_SETREDRAW alone does not
    /// repaint what changed while painting was off.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "RedrawWindow")]
    private static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, uint flags);

    /// <summary>
    /// Holds one entry per combo box, so drop-down widths are kept separately for each editor.
    /// </summary>
    private readonly Dictionary<ComboBox, ComboDropDownWidthCache> m_comboDropDownWidthCache = new();
    /// <summary>
    /// Set to true while SetValues pushes loaded values into the editors, and cleared just before
    /// UpdateApplyState runs.
    /// </summary>
    private bool m_isLoading;
    /// <summary>
    /// Reset to false on every SetValues call; readable through HasUserEditedValues.
    /// </summary>
    private bool m_hasUserEditedValues;
    private bool m_canApply;
    private PropertyEditScope m_selectedScope;
    private bool m_allowEditingReadOnlyFiles = true;
    private bool m_useScopePill = true;
    private bool m_useCategoryColorsForScopePill = true;
    private MandatoryRelaxMode m_relaxMandatoryOnMultiSelect = MandatoryRelaxMode.RelaxWithDialog;
    private bool m_hideScrollbar = true;
    private bool m_group1Expanded = true;
    private bool m_group2Expanded = true;
    private string m_testListFilter = string.Empty;
    /// <summary>
    /// Nesting depth of BeginPanelUpdate calls: only the step from 0 to 1 suspends painting, and
    /// only the step back to 0 resumes it.
    /// </summary>
    private int m_panelUpdateSuspendCount;
    private PanelColors m_currentColors = PanelColors.Light;
    private List<ConfiguredPropertyRow> m_configuredPropertyRows = new();
    private EnterKeyboardHook? m_enterKeyboardHook;
    /// <summary>
    /// Returned as the live set by GetTouchedDefinedYesNoPropertyIds. Unlike the configured set
    /// below, SetValues does not clear it.
    /// </summary>
    private HashSet<int> m_touchedDefinedYesNoPropertyIds = new();
    /// <summary>
    /// Cleared by SetValues and returned as the live set by GetTouchedConfiguredPropertyIds.
    /// </summary>
    private HashSet<int> m_touchedConfiguredPropertyIds = new();
    private readonly HashSet<Label> m_hoveredPropertyLabels = new();
    private readonly Dictionary<Label, bool> m_propertyLabelReadOnlyStates = new();
    private List<ConfiguredGroupRow> m_configuredGroupRows = new();
    private List<bool> m_configuredGroupExpandedStates = new();
    private List<Panel> m_configuredGroupSeparators = new();
    private System.Windows.Forms.Timer? m_layoutRefreshTimer;

    private int m_previewSize = 200;
    private Bitmap? m_updateButtonSourceImage;
    private Bitmap? m_menuButtonSourceImage;
    private Label m_targetFileLabel;
    /// <summary>
    /// Placeholder values for the active-document scope with no document, used until the first
    /// SetValues call.
    /// </summary>
    private PropertyPanelValues m_loadedValues = new PropertyPanelValues(
        PropertyEditScope.ActiveDocument,
        "(Not available)",
        string.Empty,
        string.Empty,
        false,
        false,
        false,
        string.Empty,
        string.Empty,
        string.Empty,
        false,
        false,
        ModelStateInfo.None,
        null,
        Array.Empty<PropertyPanelPropertyValue>(),
        null,
        "");
    /// <summary>
    /// Together with the two suffix fields, this holds the target-file label split into a name and
    /// a model-state or multi-select suffix; SetValues and SetMultiSelectTooltip fill them, then
    /// invalidate the label.
    /// </summary>
    private string m_targetFileBaseName = string.Empty;
    private string m_targetFileMsSuffix = string.Empty;
    private string m_targetFileMsSuffixLong = string.Empty;
    /// <summary>
    /// Readonly and disposed in OnHandleDestroyed unless the handle is being recreated, so they are
    /// never replaced or set to null.
    /// </summary>
    private readonly Font m_propertyLabelRegularFont = new Font("Segoe UI", PropertyLabelFontSize, FontStyle.Regular);
    private readonly Font m_propertyLabelHoverFont = new Font("Segoe UI", PropertyLabelFontSize, FontStyle.Bold);
    private ApplyShortcutTextBox m_authorTextBox;
    private ApplyShortcutTextBox m_descriptionTextBox;
    private TableLayoutPanel m_propertyTable;
    private Panel m_propertyTableHost;
    private ThemedCheckBox m_testBoolCheckBox;
    private ApplyShortcutComboBox m_testComboComboBox;
    private ApplyShortcutComboBox m_testListComboBox;
    private Panel m_massEditorPanel;
    private Label m_massValueLabel;
    private Label m_massLabel;
    private PictureBox m_previewPictureBox;
    private Button m_updateMassButton;
    private Panel m_actionPanel;
    private ContextMenuStrip m_thumbnailContextMenu;
    private ToolTip m_toolTip;
    private Bitmap? m_groupExpandedSourceImage;
    private Bitmap? m_groupCollapsedSourceImage;
    private readonly HashSet<ComboBox> m_notInListCombos = new();
    private readonly Dictionary<int, Bitmap> m_expressionIndicatorImages = new();
    private Panel m_contentPanel;
    private Panel m_noDocumentPanel;
    private IReadOnlyList<string>? m_multiSelectFileNames;
    private string? m_multiSelectMassTooltip;
    private bool m_isMultiSelectLabel;
    private Font? m_targetFileSuffixFont;
    private Font? m_targetFileSuffixRegularFont;
    private Color m_propertyAreaBackground = PanelColors.Light.Background;
    /// <summary>
    /// Null means the user has set no label column width; RestoreLabelColumnWidth stores null for
    /// any width of 0 or less.
    /// </summary>
    private int? m_userLabelColumnWidth;
    private Bitmap? m_applyButtonSourceImage;
    private readonly HashSet<TextBox> m_variesTextBoxes = new();
    private readonly HashSet<ComboBox> m_variesComboBoxes = new();
    private Bitmap? m_expressionIndicatorSourceImage;

    public PropertyPanelControl()
    {
        InitializeComponents();
    }

    public bool ShowDebugGroups { get; set; }

    internal bool ForceRebuildConfiguredRows { get; set; }
    public PropertyPanelValues LoadedValues => m_loadedValues;
    /// <summary>
    /// Builds a new value set from the loaded values, with only the description and the defined
    /// property values taken from the editors. Author, mass, thumbnail and model state always come
    /// from m_loadedValues. If the description box does not exist, the loaded description is used.
    /// </summary>
    public PropertyPanelValues CurrentValues =>
        new PropertyPanelValues(
            scope: m_loadedValues.Scope,
            targetFileName: m_loadedValues.TargetFileName,
            targetFilePath: m_loadedValues.TargetFilePath,
            documentCategory: m_loadedValues.DocumentCategory,
            hasDocument: m_loadedValues.HasDocument,
            canEdit: m_loadedValues.CanEdit,
            isReadOnly: m_loadedValues.IsReadOnly,
            description: m_descriptionTextBox?.Text ?? m_loadedValues.Description,
            author: m_loadedValues.Author,
            massDisplay: m_loadedValues.MassDisplay,
            isPartOrAssembly: m_loadedValues.IsPartOrAssembly,
            physicalPropertiesUpToDate: m_loadedValues.PhysicalPropertiesUpToDate,
            modelState: m_loadedValues.ModelState,
            thumbnail: m_loadedValues.Thumbnail,
            propertyValues: BuildCurrentDefinedPropertyValues(),
            null,
            "");

    /// <summary>
    /// Rebuilt on every access rather than cached, so it always reflects the editors' current
    /// state.
    /// </summary>
    public IReadOnlyList<PropertyPanelPropertyValue> CurrentDefinedPropertyValues => BuildCurrentDefinedPropertyValues();
    internal bool CanApplyPendingChanges => m_canApply;
    internal bool HasUserEditedValues => m_hasUserEditedValues;
    /// <summary>
    /// Returns the field itself, not a copy, so a caller holding it sees later additions and
    /// clears.
    /// </summary>
    public IReadOnlyCollection<int> GetTouchedDefinedYesNoPropertyIds()
    {
        return m_touchedDefinedYesNoPropertyIds;
    }

    public IReadOnlyCollection<int> GetTouchedConfiguredPropertyIds()
    {
        return m_touchedConfiguredPropertyIds;
    }

    public PropertyEditScope SelectedScope => m_selectedScope;

    /// <summary>
    /// For example, a width of 0 clears the stored width, and ApplyBestLabelColumnWidth then
    /// chooses the column width without a user preference.
    /// </summary>
    internal void RestoreLabelColumnWidth(int width)
    {
        m_userLabelColumnWidth = width > 0 ? width : null;
        ApplyBestLabelColumnWidth();
    }

    protected override CreateParams CreateParams
    {
        get
        {
            CreateParams cp = base.CreateParams;
            cp.ExStyle |= WS_EX_COMPOSITED;
            return cp;
        }
    }

    /// <summary>
    /// Replaces the whole panel state in a fixed order: store the values, reset edit tracking, set
    /// the label pieces and editors, then rebuild the configured rows. Theme, indicators and
    /// mandatory accents are applied only after the rows exist, and the apply state is computed
    /// only after loading ends. Each property is written only when it differs from the current
    /// value, which avoids redundant change work while painting is suspended.
    /// </summary>
    public void SetValues(PropertyPanelValues values)
    {
        BeginPanelUpdate();
        try
        {
            m_isLoading = true;
            m_loadedValues = values;
            ApplyPropertyAreaBackgrounds();
            m_hasUserEditedValues = false;
            m_touchedConfiguredPropertyIds.Clear();
            ClearMandatoryAccents();
            // The scope changes without notification, so loading does not behave like a user
            // choosing a scope.
            SetSelectedScope(values.Scope, raiseEvent: false);
            if (string.IsNullOrWhiteSpace(values.TargetFileName))
            {
                m_targetFileBaseName = "(Not available)";
                m_targetFileMsSuffix = string.Empty;
                m_targetFileMsSuffixLong = string.Empty;
            }
            else if (values.ModelState.Scope != ModelStateScopeType.SameAsStored)
            {
                m_targetFileMsSuffix = values.Scope == PropertyEditScope.SelectedComponentOccurrence ? " (All MS)" : " (MS)";
                m_targetFileMsSuffixLong = values.Scope == PropertyEditScope.SelectedComponentOccurrence ? " (All Model States)" : " (Model State)";
                m_targetFileBaseName = values.TargetFileName.EndsWith(m_targetFileMsSuffix, StringComparison.Ordinal)
                    ? values.TargetFileName[..^m_targetFileMsSuffix.Length]
                    : values.TargetFileName;
            }
            else
            {
                m_targetFileBaseName = values.TargetFileName;
                m_targetFileMsSuffix = string.Empty;
                m_targetFileMsSuffixLong = string.Empty;
            }
            m_targetFileLabel.Text = string.Empty;
            m_targetFileLabel.Invalidate();
            UpdateTargetFileMenuState();
            UpdateTargetFileTooltip(values);
            UpdateCategoryLabel(values);
            // The author box is always made read-only, whatever CanEdit says; only the description
            // box follows CanEdit.
            if (!m_authorTextBox.ReadOnly)
            {
                m_authorTextBox.ReadOnly = true;
            }
            if (m_descriptionTextBox.ReadOnly == values.CanEdit)
            {
                m_descriptionTextBox.ReadOnly = !values.CanEdit;
            }
            // The items are reset before the texts are cleared below, so each combo starts from
            // its fixed option list.
            ResetComboItems(m_testListComboBox, s_testListOptions);
            ResetComboItems(m_testComboComboBox, s_testComboOptions);
            string description = values.Description ?? string.Empty;
            if (m_descriptionTextBox.Text != description)
            {
                m_descriptionTextBox.Text = description;
            }
            SetComboText(m_testListComboBox, string.Empty);
            SetComboText(m_testComboComboBox, string.Empty);
            if (m_testBoolCheckBox.Checked)
            {
                m_testBoolCheckBox.Checked = false;
            }

            string author = values.Author ?? string.Empty;
            if (m_authorTextBox.Text != author)
            {
                m_authorTextBox.Text = author;
            }
            // The same normalized text is shown in the label and passed to the mass tooltip.
            string massValueText = NormalizeSingleLineValue(values.MassDisplay);
            m_massValueLabel.Text = massValueText;
            UpdateMassTooltip(massValueText);
            // The update-mass button is enabled only while the physical properties are not up to
            // date.
            if (m_updateMassButton.Enabled != !values.PhysicalPropertiesUpToDate)
            {
                m_updateMassButton.Enabled = !values.PhysicalPropertiesUpToDate;
            }
            if (m_massEditorPanel.Visible != values.IsPartOrAssembly)
            {
                m_massEditorPanel.Visible = values.IsPartOrAssembly;
            }
            if (m_massLabel.Visible != values.IsPartOrAssembly)
            {
                m_massLabel.Visible = values.IsPartOrAssembly;
            }
            // The action panel needs both a document and a part or assembly; the mass editor and
            // its label need only the latter.
            if (m_actionPanel.Visible != (values.HasDocument && values.IsPartOrAssembly))
            {
                m_actionPanel.Visible = values.HasDocument && values.IsPartOrAssembly;
            }
            if (m_propertyTableHost.Visible != values.HasDocument)
            {
                m_propertyTableHost.Visible = values.HasDocument;
            }
            // Always the inverse of the property table host, so exactly one of the two panels is
            // visible.
            if (m_noDocumentPanel.Visible != !values.HasDocument)
            {
                m_noDocumentPanel.Visible = !values.HasDocument;
            }
            m_previewPictureBox.Image = values.Thumbnail;
            // The configured rows must be rebuilt first, because the linked-list refresh, theming,
            // expression indicators and mandatory accents that follow act on those rows.
            UpdateConfiguredPropertyRows();
            RefreshLinkedListRowsFromEditors(null);
            ApplyTheme(m_currentColors);
            RefreshExpressionIndicators();
            UpdatePreviewVisibility();
            ApplyMandatoryAccentToEmptyRows();
            UpdateDocumentCategoryVisibility();
            // Cleared before UpdateApplyState, so the apply state and the button text are computed
            // as they are outside loading.
            m_isLoading = false;
            UpdateApplyState();
            UpdateApplyButtonText();
            UpdateGroupLayout();
        }
        finally
        {
            // Runs even if loading throws, so the category visibility is still updated and the
            // suspend counter stays balanced.
            UpdateDocumentCategoryVisibility();
            EndPanelUpdate();
        }
    }

    /// <summary>
    /// An empty list counts as null. With several files, the earlier base name becomes the suffix
    /// and the label reads "Selected components:". For example, the base name "Bracket" becomes the
    /// suffix " Bracket", and the long suffix is cleared.
    /// </summary>
    public void SetMultiSelectTooltip(IReadOnlyList<string>? fileNames, string? accumulatedMassTooltip = null)
    {
        m_multiSelectFileNames = fileNames is not null && fileNames.Count > 0 ? fileNames : null;
        m_multiSelectMassTooltip = accumulatedMassTooltip;
        UpdateTargetFileMenuState();

        if (m_multiSelectFileNames is not null)
        {
            m_targetFileMsSuffix = m_targetFileBaseName.Length > 0 ? " " + m_targetFileBaseName : string.Empty;
            m_targetFileMsSuffixLong = string.Empty;
            m_targetFileBaseName = "Selected components:";
            m_isMultiSelectLabel = true;
        }
        else
        {
            m_isMultiSelectLabel = false;
        }

        m_targetFileLabel?.Invalidate();
        UpdateTargetFileTooltip(m_loadedValues);
        UpdateMassTooltip(m_massValueLabel?.Text ?? string.Empty);
    }

    /// <summary>
    /// The layout of the table, its host and the content panel is suspended only on the outermost
    /// call. Painting is switched off only if a window handle exists, since no message can be sent
    /// without one.
    /// </summary>
    private void BeginPanelUpdate()
    {
        m_panelUpdateSuspendCount++;
        if (m_panelUpdateSuspendCount != 1)
        {
            return;
        }

        m_propertyTable?.SuspendLayout();
        m_propertyTableHost?.SuspendLayout();
        m_contentPanel?.SuspendLayout();
        if (IsHandleCreated)
        {
            SendMessage(Handle, WM_SETREDRAW, false, 0);
        }
    }

    private void EndPanelUpdate()
    {
        // An End call with no matching Begin is ignored, so the counter never goes below zero.
        if (m_panelUpdateSuspendCount <= 0)
        {
            return;
        }

        m_panelUpdateSuspendCount--;
        if (m_panelUpdateSuspendCount != 0)
        {
            return;
        }

        // The layout is resumed before the combo layout profile is applied. If that changed the
        // maximum drop-down width, the host and content panel are laid out a second time.
        m_propertyTable?.ResumeLayout(true);
        m_propertyTableHost?.ResumeLayout(true);
        m_contentPanel?.ResumeLayout(true);
        bool maxDropDownWidthChanged = ApplyComboLayoutProfile();
        UpdateLabelResizeHandleBounds();
        if (maxDropDownWidthChanged)
        {
            m_propertyTableHost?.PerformLayout();
            m_contentPanel?.PerformLayout();
        }
        if (IsHandleCreated)
        {
            // The combo highlights are suppressed after painting is re-enabled and before the
            // single forced repaint, so that repaint does not show them.
            SendMessage(Handle, WM_SETREDRAW, true, 0);
            SuppressAllComboHighlightsBeforeRedraw();
            RedrawWindow(Handle, IntPtr.Zero, IntPtr.Zero, RDW_ALLCHILDREN | RDW_UPDATENOW | RDW_INVALIDATE);
        }
        // Explicit invalidation runs even without a handle, and the combo invalidation is
        // deferred.
        InvalidateGroupSeparators();
        m_propertyTable?.Invalidate();
        m_propertyTableHost?.Invalidate();
        m_contentPanel?.Invalidate();
        DeferComboInvalidation();
    }

    /// <summary>
    /// The hook is created at most once per handle, because OnHandleDestroyed disposes it and sets
    /// it to null. A recreated handle therefore gets a fresh hook.
    /// </summary>
    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        m_enterKeyboardHook ??= new EnterKeyboardHook(this);
        DeferComboInvalidation();
    }

    /// <summary>
    /// The timer is stopped and its Tick handler removed before it is disposed. The source images,
    /// fonts, tooltip and menu are disposed, and the nullable fields are set to null so that later
    /// null-conditional calls skip them. The base handler runs last.
    /// </summary>
    protected override void OnHandleDestroyed(EventArgs e)
    {
        if (m_layoutRefreshTimer is not null)
        {
            m_layoutRefreshTimer.Stop();
            m_layoutRefreshTimer.Tick -= LayoutRefreshTimer_Tick;
            m_layoutRefreshTimer.Dispose();
            m_layoutRefreshTimer = null;
        }

        m_enterKeyboardHook?.Dispose();
        m_enterKeyboardHook = null;
        m_updateButtonSourceImage?.Dispose();
        m_updateButtonSourceImage = null;
        m_menuButtonSourceImage?.Dispose();
        m_menuButtonSourceImage = null;
        m_applyButtonSourceImage?.Dispose();
        m_applyButtonSourceImage = null;
        m_groupExpandedSourceImage?.Dispose();
        m_groupExpandedSourceImage = null;
        m_groupCollapsedSourceImage?.Dispose();
        m_groupCollapsedSourceImage = null;
        m_expressionIndicatorSourceImage?.Dispose();
        m_expressionIndicatorSourceImage = null;

        if (!RecreatingHandle)
        {
            m_propertyLabelRegularFont?.Dispose();
            m_propertyLabelHoverFont?.Dispose();
        }
        m_toolTip?.Dispose();
        m_toolTip = null;
        m_thumbnailContextMenu?.Dispose();
        m_thumbnailContextMenu = null;
        m_targetFileSuffixFont?.Dispose();
        m_targetFileSuffixFont = null;
        m_targetFileSuffixRegularFont?.Dispose();
        m_targetFileSuffixRegularFont = null;
        base.OnHandleDestroyed(e);
    }
}
