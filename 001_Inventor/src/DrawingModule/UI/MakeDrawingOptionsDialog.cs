/*
 * The options of one Make drawing run, seeded from a category's (or the Make one drawing)
 * defaults: template, scale mode, sheet size and orientation, sheet names, and the view, dimension
 * and extra-sheet switches grouped as layout, profiles, sheet metal, other parts, assemblies and
 * presentation. The edits go to a copy of the defaults, which the getters read and CopyTo writes
 * back. With restrictContextSpecificOptions, the switches that do not apply to the active model
 * (the extra sheets of an assembly, the flat pattern of a non-sheet-metal part, a presentation
 * sheet without a presentation document) are greyed out and read as off.
 */
using System.Reflection;
using System.Windows.Forms;

namespace DrawingModule.UI
{
    /// <summary>
    /// The constructor binds each editor to a private copy of the defaults. Every change writes
    /// straight into that copy, whether the user ends with OK or Cancel, so a caller must check
    /// DialogResult before it reads the getters or calls CopyTo.
    /// </summary>
    internal sealed class MakeDrawingOptionsDialog : Form
    {
        /// <summary>
        /// These follow the "Use template" entry added at index 0, so the combo index of a size is
        /// one more than its index here. For example, "A3" is at index 4 here and at combo index 5.
        /// </summary>
        private static readonly string[] s_sheetSizes = ["A0", "A1", "A2", "A3", "A4", "A", "B", "C", "D", "E", "F", "9x12 in", "12x18 in", "18x24 in", "24x36 in", "36x48 in", "30x42 in"];

        /// <summary>The switches by group; each is a bool property of CategoryTemplateMapping.</summary>
        private static readonly (string Group, string[] Names)[] s_switches =
        [
            ("Layout", ["CreateSideView", "CreateIsoView", "BaseViewShaded", "IsoViewShaded", "PlacePartsList", "AutoDimension", "ModelDimensions", "ApplyIsoExtentDimensions", "ViewLabelVisibility", "MakeScaleBigger", "ShowProgress"]),
            ("Profiles", ["MakeIndividualProfileViews", "ProfilesHiddenLinesRemoved", "ProfilesOverridePrecision", "BreakView", "BreakIsoView", "ProfilesBreakStructural"]),
            ("Sheet metal", ["PlaceSheetMetalViews", "ShowFrontSideView", "ShowFlatPatternView", "SheetMetalHiddenLinesRemoved"]),
            ("Other parts", ["PlaceOtherPartViews", "OtherPartsShowFrontSideView", "OtherPartsHiddenLinesRemoved", "OtherPartsShowIsoView", "OtherPartsIsoShaded", "OtherPartsApplyIsoExtentDimensions", "MakeOtherPartScaleBigger"]),
            ("Assemblies", ["PlaceAssemblyViews", "AssemblyShowFrontSideView", "AssemblyHiddenLinesRemoved", "AssemblyShowIsoView", "AssemblyIsoShaded", "AssemblyApplyIsoExtentDimensions", "MakeAssemblyScaleBigger"]),
            ("Presentation", ["CreatePresentationSheet", "PresentationViewShaded", "PresentationPartsList"]),
        ];

        /// <summary>
        /// The working copy. It is the only mapping the dialog edits.
        /// </summary>
        private readonly CategoryTemplateMapping m_mapping;
        /// <summary>
        /// The names of the switches shown greyed out. They match property names exactly, hence the
        /// ordinal comparison.
        /// </summary>
        private readonly HashSet<string> m_unavailable = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// This is the only combo left in the default DropDown style, so the user may type a
        /// template path that is not in the list.
        /// </summary>
        private readonly ComboBox m_templateComboBox = new ComboBox { Width = 420 };
        private readonly ComboBox m_scaleModeComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly ComboBox m_sheetSizeComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly ComboBox m_orientationComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly TextBox m_layoutSheetNameTextBox = new TextBox { Width = 160 };
        private readonly TextBox m_presentationSheetNameTextBox = new TextBox { Width = 160 };

        internal MakeDrawingOptionsDialog(
            bool hasPresentationDocument,
            IReadOnlyList<string> templatePaths,
            CategoryTemplateMapping defaults,
            bool isAssemblyContext = false,
            bool restrictContextSpecificOptions = false,
            PartDocumentKind activePartKind = PartDocumentKind.Generic,
            Inventor.Application inventorApp = null)
        {
            // Cloning keeps the caller's defaults unchanged until CopyTo. Null defaults give the
            // initializer values of a new mapping.
            m_mapping = (defaults ?? new CategoryTemplateMapping()).Clone();
            // The three presentation switches are disabled whenever there is no presentation
            // document, whatever restrictContextSpecificOptions says.
            if (!hasPresentationDocument)
                m_unavailable.UnionWith(["CreatePresentationSheet", "PresentationViewShaded", "PresentationPartsList"]);
            if (restrictContextSpecificOptions && !isAssemblyContext)
            {
                // This leaves only the Layout and Presentation groups enabled. For a generic part
                // with restriction on, every Profiles, Sheet metal, Other parts and Assemblies
                // switch is greyed out.
                m_unavailable.UnionWith(s_switches.Where(g => g.Group != "Layout" && g.Group != "Presentation").SelectMany(g => g.Names));
                // Only the flat pattern switch comes back for a sheet-metal part.
                // PlaceSheetMetalViews, ShowFrontSideView and SheetMetalHiddenLinesRemoved stay
                // greyed out.
                if (activePartKind == PartDocumentKind.SheetMetal) m_unavailable.Remove("ShowFlatPatternView");
            }

            DialogTheme theme = DialogTheme.Get(inventorApp);
            Text = "Make drawing";
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(1180, 620);
            Padding = new Padding(8);
            BackColor = theme.FormBackground;
            ForeColor = theme.ContentForeground;

            // AddRange takes object[], hence the ToArray<object>. A null list gives an empty
            // drop-down.
            m_templateComboBox.Items.AddRange((templatePaths ?? Array.Empty<string>()).ToArray<object>());
            // Each handler is attached after its control is filled, so setting up the dialog
            // writes nothing back into the mapping.
            m_templateComboBox.Text = m_mapping.TemplatePath ?? string.Empty;
            m_templateComboBox.TextChanged += (s, e) => m_mapping.TemplatePath = m_templateComboBox.Text;
            m_scaleModeComboBox.Items.AddRange(["NsEnIso", "BestFit", "DefinedInDrawing"]);
            // ToString of the parsed option is looked up among the three names. A name not in the
            // list gives -1, which Math.Max turns into index 0 (NsEnIso). The stored string stays
            // untouched until the user picks another mode.
            m_scaleModeComboBox.SelectedIndex = Math.Max(0, m_scaleModeComboBox.Items.IndexOf(DrawingModule.ParseScaleMode(m_mapping.LayoutScaleMode).ToString()));
            m_scaleModeComboBox.SelectedIndexChanged += (s, e) => m_mapping.LayoutScaleMode = (string)m_scaleModeComboBox.SelectedItem;
            m_sheetSizeComboBox.Items.Add("Use template");
            m_sheetSizeComboBox.Items.AddRange(s_sheetSizes);
            // A blank label selects "Use template". A label not in the list is appended and
            // selected, so an unusual stored size survives the dialog.
            SelectLabel(m_sheetSizeComboBox, m_mapping.SheetSizeLabel);
            // Index 0 stores null, meaning the template's size. Any other index stores its text;
            // choosing "A3" stores "A3".
            m_sheetSizeComboBox.SelectedIndexChanged += (s, e) => m_mapping.SheetSizeLabel = m_sheetSizeComboBox.SelectedIndex > 0 ? (string)m_sheetSizeComboBox.SelectedItem : null;
            m_orientationComboBox.Items.AddRange(["As in template", "Landscape", "Portrait"]);
            SelectLabel(m_orientationComboBox, m_mapping.OrientationLabel);
            // As for sheet size: "As in template" at index 0 stores null, and "Landscape" or
            // "Portrait" stores that text.
            m_orientationComboBox.SelectedIndexChanged += (s, e) => m_mapping.OrientationLabel = m_orientationComboBox.SelectedIndex > 0 ? (string)m_orientationComboBox.SelectedItem : null;
            m_layoutSheetNameTextBox.Text = m_mapping.LayoutSheetName;
            m_layoutSheetNameTextBox.TextChanged += (s, e) => m_mapping.LayoutSheetName = m_layoutSheetNameTextBox.Text;
            m_presentationSheetNameTextBox.Text = m_mapping.PresentationSheetName;
            m_presentationSheetNameTextBox.TextChanged += (s, e) => m_mapping.PresentationSheetName = m_presentationSheetNameTextBox.Text;

            // TopDown with wrapping lays the controls out in columns that wrap when the height
            // runs out.
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = true, AutoScroll = true };
            panel.Controls.Add(Row("Template", m_templateComboBox));
            panel.Controls.Add(Row("Scale", m_scaleModeComboBox));
            panel.Controls.Add(Row("Sheet size", m_sheetSizeComboBox));
            panel.Controls.Add(Row("Orientation", m_orientationComboBox));
            panel.Controls.Add(Row("Layout sheet", m_layoutSheetNameTextBox));
            panel.Controls.Add(Row("Presentation sheet", m_presentationSheetNameTextBox));
            // Each box is tied to its mapping property by name through reflection.
            panel.Controls.Add(Row("Profile precision", NumberBox(nameof(CategoryTemplateMapping.ProfilesPrecision), 0, 6)));
            panel.Controls.Add(Row("Break symbols", NumberBox(nameof(CategoryTemplateMapping.ProfilesBreakSymbolCount), 1, 3)));
            panel.Controls.Add(Row("Break gap (mm)", NumberBox(nameof(CategoryTemplateMapping.ProfilesBreakGapMm), 1, 50)));
            panel.Controls.Add(Row("Break display level", NumberBox(nameof(CategoryTemplateMapping.ProfilesBreakDisplayLevel), 1, 10)));
            // The break after the last number row starts the switch groups in a new column.
            panel.SetFlowBreak(panel.Controls[panel.Controls.Count - 1], true);
            foreach ((string group, string[] names) in s_switches)
            {
                panel.Controls.Add(new Label { Text = group, AutoSize = true, ForeColor = theme.SectionHeaderForeground, Font = new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold), Margin = new Padding(0, 8, 0, 2) });
                foreach (string name in names)
                {
                    // Each name in s_switches must be an exact bool property of
                    // CategoryTemplateMapping. Otherwise GetProperty returns null and the next
                    // line throws.
                    PropertyInfo property = typeof(CategoryTemplateMapping).GetProperty(name);
                    // A greyed-out box still shows the stored value, although Get reads that
                    // switch as off.
                    var checkBox = new CheckBox { Text = SplitWords(name), AutoSize = true, Checked = (bool)property.GetValue(m_mapping), Enabled = !m_unavailable.Contains(name) };
                    // Each foreach pass has its own property and checkBox variables, so every
                    // handler writes its own switch.
                    checkBox.CheckedChanged += (s, e) => property.SetValue(m_mapping, checkBox.Checked);
                    panel.Controls.Add(checkBox);
                }
            }

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, AutoSize = true, BackColor = theme.ButtonBackground, ForeColor = theme.ButtonForeground };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, AutoSize = true, BackColor = theme.ButtonBackground, ForeColor = theme.ButtonForeground };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;
            // The buttons panel is added last, so WinForms docks it first at the bottom and the
            // Fill panel takes the space above it.
            Controls.Add(panel);
            Controls.Add(buttons);
        }

        internal string TemplatePath => m_mapping.TemplatePath;
        /// <summary>
        /// Parsed again on each read, so an unrecognised stored string gives whatever
        /// ParseScaleMode returns for it.
        /// </summary>
        internal DrawingScaleModeOption LayoutScaleMode => DrawingModule.ParseScaleMode(m_mapping.LayoutScaleMode);
        internal string SheetSizeLabel => m_mapping.SheetSizeLabel;
        internal string OrientationLabel => m_mapping.OrientationLabel;
        internal string LayoutSheetName => m_mapping.LayoutSheetName;
        internal string PresentationSheetName => m_mapping.PresentationSheetName;
        internal int ProfilesPrecision => m_mapping.ProfilesPrecision;
        internal int ProfilesBreakSymbolCount => m_mapping.ProfilesBreakSymbolCount;
        internal double ProfilesBreakGapMm => m_mapping.ProfilesBreakGapMm;
        internal int ProfilesBreakDisplayLevel => m_mapping.ProfilesBreakDisplayLevel;
        /// <summary>
        /// Every switch getter goes through Get, so it reads false when the switch is greyed out
        /// for the active model.
        /// </summary>
        internal bool BaseViewShaded => Get(nameof(BaseViewShaded));
        internal bool CreateSideView => Get(nameof(CreateSideView));
        internal bool IsoViewShaded => Get(nameof(IsoViewShaded));
        internal bool CreateIsoView => Get(nameof(CreateIsoView));
        internal bool PlacePartsList => Get(nameof(PlacePartsList));
        internal bool AutoDimension => Get(nameof(AutoDimension));
        internal bool ModelDimensions => Get(nameof(ModelDimensions));
        internal bool ApplyIsoExtentDimensions => Get(nameof(ApplyIsoExtentDimensions));
        internal bool ViewLabelVisibility => Get(nameof(ViewLabelVisibility));
        internal bool ShowProgress => Get(nameof(ShowProgress));
        internal bool MakeIndividualProfileViews => Get(nameof(MakeIndividualProfileViews));
        internal bool ProfilesHiddenLinesRemoved => Get(nameof(ProfilesHiddenLinesRemoved));
        internal bool ProfilesOverridePrecision => Get(nameof(ProfilesOverridePrecision));
        internal bool ProfilesBreakStructural => Get(nameof(ProfilesBreakStructural));
        /// <summary>
        /// The dialog names this property differently from the mapping, so the mapping's property
        /// name is passed.
        /// </summary>
        internal bool ProfilesBreakView => Get(nameof(CategoryTemplateMapping.BreakView));
        internal bool ProfilesBreakIsoView => Get(nameof(CategoryTemplateMapping.BreakIsoView));
        internal bool CreatePresentationSheet => Get(nameof(CreatePresentationSheet));
        internal bool PresentationViewShaded => Get(nameof(PresentationViewShaded));
        internal bool PresentationPartsList => Get(nameof(PresentationPartsList));
        internal bool PlaceSheetMetalViews => Get(nameof(PlaceSheetMetalViews));
        internal bool ShowFrontSideView => Get(nameof(ShowFrontSideView));
        internal bool ShowFlatPatternView => Get(nameof(ShowFlatPatternView));
        internal bool SheetMetalHiddenLinesRemoved => Get(nameof(SheetMetalHiddenLinesRemoved));
        internal bool MakeScaleBigger => Get(nameof(MakeScaleBigger));
        internal bool PlaceOtherPartViews => Get(nameof(PlaceOtherPartViews));
        internal bool OtherPartsShowFrontSideView => Get(nameof(OtherPartsShowFrontSideView));
        internal bool OtherPartsHiddenLinesRemoved => Get(nameof(OtherPartsHiddenLinesRemoved));
        internal bool OtherPartsShowIsoView => Get(nameof(OtherPartsShowIsoView));
        internal bool OtherPartsIsoShaded => Get(nameof(OtherPartsIsoShaded));
        internal bool OtherPartsApplyIsoExtentDimensions => Get(nameof(OtherPartsApplyIsoExtentDimensions));
        internal bool MakeOtherPartScaleBigger => Get(nameof(MakeOtherPartScaleBigger));
        internal bool PlaceAssemblyViews => Get(nameof(PlaceAssemblyViews));
        internal bool AssemblyShowFrontSideView => Get(nameof(AssemblyShowFrontSideView));
        internal bool AssemblyHiddenLinesRemoved => Get(nameof(AssemblyHiddenLinesRemoved));
        internal bool AssemblyShowIsoView => Get(nameof(AssemblyShowIsoView));
        internal bool AssemblyIsoShaded => Get(nameof(AssemblyIsoShaded));
        internal bool AssemblyApplyIsoExtentDimensions => Get(nameof(AssemblyApplyIsoExtentDimensions));
        internal bool MakeAssemblyScaleBigger => Get(nameof(MakeAssemblyScaleBigger));

        /// <summary>Writes the edited values into the mapping, all but its category name.</summary>
        internal void CopyTo(CategoryTemplateMapping mapping)
        {
            // This copies the raw working values, unlike the getters, and does not apply
            // m_unavailable. A greyed-out switch stored as true is copied as true.
            foreach (PropertyInfo property in typeof(CategoryTemplateMapping).GetProperties())
            {
                // The target keeps its own category name, so one dialog result can be written into
                // any category's mapping.
                if (property.Name != nameof(CategoryTemplateMapping.CategoryName))
                    property.SetValue(mapping, property.GetValue(m_mapping));
            }
        }

        /// <summary>A switch greyed out for the active model reads as off.</summary>
        private bool Get(string name) =>
            !m_unavailable.Contains(name) && (bool)typeof(CategoryTemplateMapping).GetProperty(name).GetValue(m_mapping);

        /// <summary>
        /// Convert.ToDecimal accepts both the int and the double properties. The clamp matters
        /// because NumericUpDown.Value throws outside Minimum and Maximum. A stored break gap of 0
        /// shows as 1, while the mapping keeps 0 until the user edits the box.
        /// </summary>
        private NumericUpDown NumberBox(string name, int minimum, int maximum)
        {
            PropertyInfo property = typeof(CategoryTemplateMapping).GetProperty(name);
            decimal value = Convert.ToDecimal(property.GetValue(m_mapping));
            var box = new NumericUpDown { Minimum = minimum, Maximum = maximum, Width = 60, Value = Math.Clamp(value, minimum, maximum) };
            // ChangeType converts the decimal back to the property's int or double type. With the
            // default of no decimal places, the box gives whole numbers only.
            box.ValueChanged += (s, e) => property.SetValue(m_mapping, Convert.ChangeType(box.Value, property.PropertyType));
            return box;
        }

        /// <summary>
        /// The fixed caption width lines up the editors of all rows.
        /// </summary>
        private static Control Row(string caption, Control editor)
        {
            var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0, 2, 0, 2) };
            row.Controls.Add(new Label { Text = caption, Width = 130, TextAlign = System.Drawing.ContentAlignment.MiddleLeft });
            row.Controls.Add(editor);
            return row;
        }

        private static void SelectLabel(ComboBox comboBox, string label)
        {
            if (string.IsNullOrWhiteSpace(label))
            {
                // Index 0 is each combo's "template" entry, which the change handlers store as
                // null.
                comboBox.SelectedIndex = 0;
                return;
            }

            // The unknown label goes to the end of the list and is selected there.
            if (comboBox.Items.IndexOf(label) < 0) comboBox.Items.Add(label);
            comboBox.SelectedIndex = comboBox.Items.IndexOf(label);
        }

        /// <summary>"OtherPartsIsoShaded" reads "Other parts iso shaded".</summary>
        private static string SplitWords(string name) =>
            string.Concat(name.Select((c, i) => i > 0 && char.IsUpper(c) ? " " + char.ToLowerInvariant(c) : c.ToString()));
    }
}
