/*
 * Recolours the property panel whenever a new palette arrives, and rebuilds the tinted icons that
 * depend on it. ApplyTheme is the entry point. It stores the palette in m_currentColors, derives
 * m_propertyAreaBackground from it, themes the fixed controls, and then hands the dynamically
 * configured rows to ApplyConfiguredPropertyTheme. Most helpers read m_currentColors and
 * m_propertyAreaBackground instead of taking them as arguments, so both must be set before any
 * helper runs. Dark or light is decided in one place, by testing the background's HSL brightness
 * against 0.5. Colour variants such as muted read-only text come from BlendColor, a linear RGB
 * mix.
 */
using System;
using System.Linq;
using PropertyTools.Utilities;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace PropertyTools.UI
{
    internal sealed partial class PropertyPanelControl : UserControl
    {
        /// <summary>
        /// Null leaves the panel exactly as it was. Otherwise the order matters. The palette is
        /// stored first because GetPropertyAreaBackground reads m_currentColors. The area
        /// background is computed before any label or editor helper runs, because those helpers
        /// paint with it. Cached indicator icons are thrown away so they are regenerated in the new
        /// colours.
        /// </summary>
        public void ApplyTheme(PanelColors? colors)
        {
            if (colors == null)
            {
                return;
            }

            m_currentColors = colors;
            m_propertyAreaBackground = GetPropertyAreaBackground();
            // The images are detached from every row's PictureBox before they are disposed. A
            // control is therefore never left pointing at a disposed bitmap.
            // ApplyConfiguredPropertyTheme later repopulates the cache through
            // GetExpressionIndicatorImage.
            if (m_expressionIndicatorImages.Count > 0)
            {
                foreach (var row in m_configuredPropertyRows)
                {
                    if (row.ExpressionIndicator != null)
                    {
                        row.ExpressionIndicator.Image = null;
                    }
                }

                foreach (var image in m_expressionIndicatorImages.Values)
                {
                    image?.Dispose();
                }

                m_expressionIndicatorImages.Clear();
            }

            BackColor = colors.Background;
            m_headerPanel.BackColor = colors.HeaderBackground;
            m_headerAccentPanel.BackColor = colors.Accent;
            m_toolPanel.BackColor = colors.ToolbarBackground;
            m_bottomPanel.BackColor = colors.ToolbarBackground;
            m_separator.BackColor = m_propertyAreaBackground;
            m_contentPanel.BackColor = m_propertyAreaBackground;
            m_previewContainer.BackColor = m_propertyAreaBackground;
            m_propertyTable.BackColor = m_propertyAreaBackground;
            m_propertyTableHost.BackColor = m_propertyAreaBackground;
            m_noDocumentPanel.BackColor = m_propertyAreaBackground;
            m_noDocumentLabel.BackColor = m_propertyAreaBackground;
            m_noDocumentLabel.ForeColor = colors.ReadOnlyTextBoxForeground;
            m_targetFileLabel.BackColor = colors.ToolbarBackground;
            m_targetFileLabel.ForeColor = colors.ForegroundText;
            m_targetFileLabel.BorderStyle = BorderStyle.None;
            m_labelResizeHandle.BackColor = m_propertyAreaBackground;
            if (m_documentCategoryLabel != null)
            {
                m_documentCategoryLabel.BackColor = m_propertyAreaBackground;
                m_documentCategoryLabel.ForeColor = colors.ForegroundText;
            }

            // The author label is always styled as read-only, matching the read-only author text
            // box themed further down.
            ApplyLabelTheme(m_authorLabel, colors, readOnly: true);
            ApplyLabelTheme(m_descriptionLabel, colors);
            ApplyLabelTheme(m_testBoolLabel, colors);
            ApplyLabelTheme(m_testComboLabel, colors);
            ApplyLabelTheme(m_testListLabel, colors);
            ApplyLabelTheme(m_massLabel, colors);
            if (m_thumbnailLabel != null)
            {
                ApplyLabelTheme(m_thumbnailLabel, colors);
            }

            ApplyUpdateButtonTheme(m_updateButton, colors);
            ApplyMenuButtonTheme(m_menuButton, colors);
            ApplyButtonTheme(m_applyButton, colors);
            // Runs after ApplyButtonTheme has given the apply button its generic colours, so
            // whatever it sets is not overwritten.
            UpdateApplyButtonAppearance();
            ApplyScopeToggleColors(colors);

            m_testBoolCheckBox.BackColor = m_propertyAreaBackground;
            m_testBoolCheckBox.ForeColor = colors.ForegroundText;
            m_testBoolCheckBox.FlatAppearance.BorderColor = colors.EditorBorder;
            // The checked background stays white in both themes. Only the border and hover colours
            // follow the palette.
            m_testBoolCheckBox.FlatAppearance.CheckedBackColor = Color.White;
            m_testBoolCheckBox.FlatAppearance.MouseOverBackColor = colors.ButtonHoverBackground;

            m_massValueLabel.BackColor = colors.ReadOnlyTextBoxBackground;
            m_massValueLabel.ForeColor = colors.ReadOnlyTextBoxForeground;
            m_massEditorPanel.BackColor = colors.EditorBorder;
            // A 1-pixel frame with an extra pixel at the bottom. The panel's background shows
            // through the padding as the editor border.
            m_massEditorPanel.Padding = new Padding(1, 1, 1, 2);
            ApplyButtonTheme(m_updateMassButton, colors);
            m_actionPanel.BackColor = m_propertyAreaBackground;

            ApplyTextBoxTheme(m_descriptionTextBox, colors, readOnly: false);
            ApplyTextBoxTheme(m_authorTextBox, colors, readOnly: true);
            // Each host panel's 1-pixel padding is drawn in its background colour, which forms the
            // visible frame around the editor. The colour depends on whether the hosted editor is
            // read-only.
            m_descriptionEditorPanel.BackColor = GetEditorBorderColor(false);
            m_descriptionEditorPanel.Padding = new Padding(1);
            m_authorEditorPanel.BackColor = GetEditorBorderColor(true);
            m_authorEditorPanel.Padding = new Padding(1);
            m_testListEditorPanel.BackColor = GetEditorBorderColor(false);
            m_testListEditorPanel.Padding = new Padding(1);
            m_testComboEditorPanel.BackColor = GetEditorBorderColor(false);
            m_testComboEditorPanel.Padding = new Padding(1);
            ApplyComboTheme(m_testListComboBox, colors);
            ApplyComboTheme(m_testComboComboBox, colors);
            ApplyConfiguredPropertyTheme();

            // Forces a repaint so the controls redraw with the colours that were just assigned.
            m_testListComboBox.Invalidate();
            m_testComboComboBox.Invalidate();
            m_separator.Invalidate();
        }

        /// <summary>
        /// Returns early when there is no palette or no scope toggle. The radio buttons are then
        /// left untouched too.
        /// </summary>
        private void ApplyScopeToggleColors(PanelColors? colors)
        {
            if (colors == null || m_scopeToggle == null)
            {
                return;
            }

            var inactiveTrack = Color.FromArgb(205, 205, 205);
            var activeFallback = Color.FromArgb(30, 30, 30);
            // With category colours, the active pill uses the accent colour. Its text is the fixed
            // dark colour if the accent is bright (HSL lightness above 0.6), otherwise white. For
            // example, accent (0,120,215) has lightness (215+0)/2/255 ≈ 0.42, so the text is
            // white. Without category colours, the pill is a fixed light grey with dark text in
            // both themes.
            var activeBackground = m_useCategoryColorsForScopePill
                ? colors.Accent
                : inactiveTrack;
            var activeForeground = m_useCategoryColorsForScopePill
                ? (colors.Accent.GetBrightness() > 0.6f ? activeFallback : Color.White)
                : activeFallback;

            m_scopeToggle.BackColor = colors.ToolbarBackground;
            m_scopeToggle.TrackBackground = colors.SurfaceBackground;
            m_scopeToggle.TrackBorder = colors.ButtonBorder;
            m_scopeToggle.ActiveBackground = activeBackground;
            m_scopeToggle.ActiveForeground = activeForeground;
            // Inactive text is the foreground colour pulled 35% toward the toolbar background,
            // which makes it dimmer than the active label.
            m_scopeToggle.InactiveForeground = BlendColor(
                colors.ForegroundText,
                colors.ToolbarBackground,
                0.35f);
            m_scopeToggle.HoverBackground = colors.ButtonHoverBackground;

            if (m_activeDocumentRadioButton != null)
            {
                m_activeDocumentRadioButton.BackColor = colors.ToolbarBackground;
                m_activeDocumentRadioButton.ForeColor = colors.ForegroundText;
            }

            if (m_selectedComponentRadioButton != null)
            {
                m_selectedComponentRadioButton.BackColor = colors.ToolbarBackground;
                m_selectedComponentRadioButton.ForeColor = colors.ForegroundText;
            }
        }

        /// <summary>
        /// Dark palettes always use the plain background. Light palettes also use it when the
        /// loaded values are read-only. Only an editable light panel gets the separate surface
        /// colour, so the read-only state changes the area colour only in light mode.
        /// </summary>
        private Color GetPropertyAreaBackground()
        {
            if (IsDarkThemePalette() || m_loadedValues.IsReadOnly)
            {
                return m_currentColors.Background;
            }

            return m_currentColors.SurfaceBackground;
        }

        /// <summary>
        /// Recomputes the area background and repaints only the controls that use it. It is used
        /// when the read-only state can change without a new palette, and it leaves foreground
        /// colours alone. Like ApplyTheme, it needs m_currentColors to be set already.
        /// </summary>
        private void ApplyPropertyAreaBackgrounds()
        {
            m_propertyAreaBackground = GetPropertyAreaBackground();
            m_separator.BackColor = m_propertyAreaBackground;
            m_contentPanel.BackColor = m_propertyAreaBackground;
            m_previewContainer.BackColor = m_propertyAreaBackground;
            m_propertyTable.BackColor = m_propertyAreaBackground;
            m_propertyTableHost.BackColor = m_propertyAreaBackground;
            m_noDocumentPanel.BackColor = m_propertyAreaBackground;
            m_noDocumentLabel.BackColor = m_propertyAreaBackground;
            m_labelResizeHandle.BackColor = m_propertyAreaBackground;
            if (m_documentCategoryLabel != null)
            {
                m_documentCategoryLabel.BackColor = m_propertyAreaBackground;
            }
            ApplyMassEditorTheme(m_massEditorPanel, m_massValueLabel);
            if (m_actionPanel != null)
            {
                m_actionPanel.BackColor = m_propertyAreaBackground;
            }

            if (m_testBoolCheckBox != null)
            {
                m_testBoolCheckBox.BackColor = m_propertyAreaBackground;
            }
        }

        /// <summary>
        /// Themes every dynamically built property row, group header and group separator in one
        /// pass. The whole pass sits inside the scope returned by CacheAutoSizeProbeForPass, which
        /// is disposed only after all three loops finish.
        /// </summary>
        private void ApplyConfiguredPropertyTheme()
        {
            using (CacheAutoSizeProbeForPass())
            {
                foreach (var row in m_configuredPropertyRows)
                {
                    ApplyLabelTheme(
                        row.Label,
                        m_currentColors,
                        row.Property.IsReadOnly,
                        m_hoveredPropertyLabels.Contains(row.Label));
                    // Indicator images come from the shared cache, so rows with the same icon
                    // colour reuse one bitmap. The rows must not dispose it themselves.
                    ApplyExpressionIndicatorTheme(
                        row.ExpressionIndicator,
                        row.Property.IsReadOnly,
                        row.ExpressionIndicatorHovered);

                    // The editor branches are tested in a fixed order: text box, tree drop-down,
                    // combo box, material pair, mass label, check box. A row that holds more than
                    // one editor is themed only by the first match.
                    if (row.TextBox != null)
                    {
                        ApplyTextBoxTheme(row.TextBox, m_currentColors, row.TextBox.ReadOnly);
                        row.EditorHost.BackColor = GetEditorBorderColor(row.TextBox.ReadOnly);
                        row.EditorHost.Padding = new Padding(1, 1, 1, 2);
                        // Re-evaluates the type conflict marker with no pending typed value, so it
                        // reflects only the stored value under the new colours.
                        UpdateTypeConflictIndicator(row, overrideTextValue: null);
                    }
                    else if (row.TreeDropDown != null)
                    {
                        var isReadOnly = row.TreeDropDown.IsReadOnly;
                        row.TreeDropDown.TextBackColor = m_currentColors.ComboBoxBackground;
                        row.TreeDropDown.TextForeColor = m_currentColors.ComboBoxForeground;
                        row.TreeDropDown.ReadOnlyBackColor = m_currentColors.ReadOnlyTextBoxBackground;
                        row.TreeDropDown.ReadOnlyForeColor = GetReadOnlyEditorTextColor(m_currentColors);
                        row.TreeDropDown.SelectionBackColor = m_currentColors.ButtonHoverBackground;
                        row.TreeDropDown.SelectionForeColor = m_currentColors.ButtonForeground;
                        row.TreeDropDown.Invalidate();
                        row.EditorHost.BackColor = GetEditorBorderColor(isReadOnly);
                        row.EditorHost.Padding = new Padding(1, 1, 1, 2);
                    }
                    else if (row.ComboBox != null)
                    {
                        var combo = row.ComboBox;
                        var isReadOnly = combo?.IsReadOnly == true;
                        var toggle = row.ComboBox;
                        if (toggle != null)
                        {
                            toggle.HasCategoryItems = HasCategoryItems(row.Property.ListItems);
                        }
                        var targetBackground = isReadOnly
                            ? m_currentColors.ReadOnlyTextBoxBackground
                            : m_currentColors.ComboBoxBackground;
                        var targetForeground = isReadOnly
                            ? GetReadOnlyEditorTextColor(m_currentColors)
                            : m_currentColors.ComboBoxForeground;
                        // The combo is rethemed only when its current colours differ from the
                        // target, which avoids repainting unchanged combos on every pass.
                        if (row.ComboBox.BackColor != targetBackground ||
                            row.ComboBox.ForeColor != targetForeground)
                        {
                            ApplyComboTheme(row.ComboBox, m_currentColors);
                        }
                        row.EditorHost.BackColor = GetEditorBorderColor(isReadOnly);
                        row.EditorHost.Padding = new Padding(1, 1, 1, 2);
                    }
                    else if (row.MaterialLibraryComboBox != null && row.MaterialComboBox != null)
                    {
                        var isReadOnly = row.MaterialLibraryComboBox.IsReadOnly;
                        ApplyComboTheme(row.MaterialLibraryComboBox, m_currentColors);
                        ApplyComboTheme(row.MaterialComboBox, m_currentColors);
                        row.EditorHost.BackColor = GetEditorBorderColor(isReadOnly);
                        row.EditorHost.Padding = new Padding(1);
                    }
                    else if (row.MassValueLabel != null)
                    {
                        // Mass rows share the fixed mass editor's look: a read-only border colour
                        // and read-only value colours.
                        ApplyMassEditorTheme(row.EditorHost, row.MassValueLabel);
                        row.MassValueLabel.ForeColor = m_currentColors.ReadOnlyTextBoxForeground;
                        if (row.MassUpdateButton != null)
                        {
                            ApplyMassUpdateButtonTheme(row.MassUpdateButton, m_currentColors);
                        }
                    }
                    else if (row.CheckBox != null)
                    {
                        row.EditorHost.BackColor = m_propertyAreaBackground;
                        row.CheckBox.BackColor = m_propertyAreaBackground;
                        row.CheckBox.ForeColor = m_currentColors.ForegroundText;
                        row.CheckBox.FlatAppearance.BorderColor = m_currentColors.EditorBorder;
                        row.CheckBox.FlatAppearance.CheckedBackColor = Color.White;
                        row.CheckBox.FlatAppearance.MouseOverBackColor = m_currentColors.ButtonHoverBackground;
                    }
                }

                // Group headers use pure white or black, not the palette's foreground colour.
                var boolSubtitleColor = IsDarkThemePalette() ? Color.White : Color.Black;
                foreach (var row in m_configuredGroupRows)
                {
                    // A group whose index is beyond the stored expanded states is treated as
                    // collapsed.
                    var expanded = row.GroupIndex < m_configuredGroupExpandedStates.Count && m_configuredGroupExpandedStates[row.GroupIndex];
                    ApplyGroupToggleTheme(row.ToggleButton, expanded);
                    row.HeaderLabel.BackColor = m_propertyAreaBackground;
                    row.HeaderLabel.ForeColor = boolSubtitleColor;
                }
                foreach (var separator in m_configuredGroupSeparators)
                {
                    separator.BackColor = m_propertyAreaBackground;
                    separator.Invalidate();
                }
            }
        }

        /// <summary>
        /// Records each label's read-only flag in m_propertyLabelReadOnlyStates every time it is
        /// themed. Hover colour takes precedence over the read-only colour. Non-hovered read-only
        /// text is grey pulled 25% toward the label colour. With LabelText (0,0,0), gray
        /// (128,128,128) becomes 128 − 128×0.25 = 96, giving (96,96,96).
        /// </summary>
        private void ApplyLabelTheme(
            Label label,
            PanelColors colors,
            bool readOnly = false,
            bool hovered = false)
        {
            m_propertyLabelReadOnlyStates[label] = readOnly;
            label.BackColor = m_propertyAreaBackground;
            label.ForeColor = hovered
                ? GetHoveredPropertyLabelColor(readOnly)
                : readOnly
                    ? BlendColor(Color.Gray, colors.LabelText, 0.25f)
                    : colors.LabelText;
            if (hovered)
            {
                label.Font = m_propertyLabelHoverFont;
            }
            else if (ReferenceEquals(label.Font, m_propertyLabelHoverFont))
            {
                label.Font = m_propertyLabelRegularFont;
            }
        }

        /// <summary>
        /// In a dark theme the toggle uses the plain background rather than the area background.
        /// Hover and press colours equal the resting colour, so the button shows no flat-style
        /// feedback. The expanded state moves it 5 pixels down instead of 2 and selects its image.
        /// </summary>
        private void ApplyGroupToggleTheme(Button button, bool expanded)
        {
            var backgroundColor = IsDarkThemePalette() ? m_currentColors.Background : m_propertyAreaBackground;
            button.BackColor = backgroundColor;
            button.FlatStyle = FlatStyle.Flat;
            button.FlatAppearance.BorderSize = 0;
            button.FlatAppearance.BorderColor = backgroundColor;
            button.FlatAppearance.MouseOverBackColor = backgroundColor;
            button.FlatAppearance.MouseDownBackColor = backgroundColor;
            button.Text = string.Empty;
            button.ImageAlign = ContentAlignment.MiddleCenter;
            button.Padding = Padding.Empty;
            button.Left = 0;
            button.Top = expanded ? 5 : 2;
            RefreshGroupButtonImage(button, expanded, hovered: false);
        }

        /// <summary>
        /// In a dark theme, read-only text is lifted 30% toward the normal text-box foreground. In
        /// a light theme the palette's read-only foreground is used unchanged.
        /// </summary>
        private Color GetReadOnlyEditorTextColor(PanelColors colors)
        {
            return IsDarkThemePalette()
                ? BlendColor(
                    colors.ReadOnlyTextBoxForeground,
                    colors.TextBoxForeground,
                    0.30f)
                : colors.ReadOnlyTextBoxForeground;
        }

        /// <summary>
        /// In a dark theme the frame takes the editor's own background colour, read-only or normal.
        /// In a light theme it takes the area background. In both cases the 1-pixel host padding
        /// blends into its surroundings instead of drawing a contrasting line.
        /// </summary>
        private Color GetEditorBorderColor(bool readOnly)
        {
            return IsDarkThemePalette()
                ? readOnly ? m_currentColors.ReadOnlyTextBoxBackground : m_currentColors.TextBoxBackground
                : m_propertyAreaBackground;
        }

        /// <summary>
        /// Does nothing unless both the host and the label exist. This lets callers pass fields or
        /// row members that may not have been created.
        /// </summary>
        private void ApplyMassEditorTheme(Panel? editorHost, Label? valueLabel)
        {
            if (editorHost == null || valueLabel == null)
                return;

            editorHost.BackColor = m_currentColors.ReadOnlyEditorBorder;
            editorHost.Padding = new Padding(1, 1, 1, 2);
            valueLabel.BackColor = m_currentColors.ReadOnlyTextBoxBackground;
            valueLabel.ForeColor = m_currentColors.ReadOnlyTextBoxForeground;
        }

        private void ApplyExpressionIndicatorTheme(
            PictureBox? indicator,
            bool readOnly,
            bool hovered = false)
        {
            if (indicator == null)
            {
                return;
            }

            indicator.BackColor = Color.Transparent;

            // Colour precedence is hover, then the auto-size state of the current document, then
            // the label's base colour. Hovering therefore hides the auto-size highlight.
            var autoSizeActive = !hovered &&
                IsAutoSizeActiveForCurrentDocument();
            var iconColor = hovered
                ? GetHoverIconColor()
                : autoSizeActive
                    ? s_autoSizeActiveIndicatorColor
                    : GetPropertyLabelBaseColor(readOnly);
            indicator.Image = GetExpressionIndicatorImage(iconColor.ToArgb(), iconColor);
        }

        /// <summary>
        /// Keyed by the colour's ARGB value, so each distinct colour is tinted once and shared
        /// until ApplyTheme clears the cache. The source image is loaded once and kept across theme
        /// changes. Only the tinted copies are discarded.
        /// </summary>
        private Bitmap GetExpressionIndicatorImage(int iconArgb, Color iconColor)
        {
            if (m_expressionIndicatorImages.TryGetValue(iconArgb, out var cachedImage))
            {
                return cachedImage;
            }

            m_expressionIndicatorSourceImage ??= ThemeImageHelper.LoadResourceBitmap("Fx1515.png");
            var themedImage = ThemeImageHelper.CreateThemedBitmapAtNativeSize(
                m_expressionIndicatorSourceImage,
                iconColor,
                forceOpaque: true);
            m_expressionIndicatorImages[iconArgb] = themedImage;
            return themedImage;
        }

        /// <summary>
        /// Editable labels use the label colour in both themes. Read-only labels get the grey blend
        /// in a dark theme and the palette's read-only foreground in a light one. This is also the
        /// indicator's resting colour, so icon and label match.
        /// </summary>
        private Color GetPropertyLabelBaseColor(bool readOnly)
        {
            if (!readOnly)
            {
                return m_currentColors.LabelText;
            }

            return IsDarkThemePalette()
                ? BlendColor(Color.Gray, m_currentColors.LabelText, 0.25f)
                : m_currentColors.ReadOnlyTextBoxForeground;
        }

        /// <summary>
        /// Moves the base colour 70% of the way to the foreground. For example, base (96,96,96)
        /// toward white (255,255,255) gives 96 + 159×0.7 ≈ 207.3, which rounds to (207,207,207).
        /// </summary>
        private Color GetHoveredPropertyLabelColor(bool readOnly)
        {
            return BlendColor(
                GetPropertyLabelBaseColor(readOnly),
                m_currentColors.ForegroundText,
                0.7f);
        }

        private void ApplyTextBoxTheme(TextBox textBox, PanelColors colors, bool readOnly)
        {
            textBox.BackColor = readOnly ? colors.ReadOnlyTextBoxBackground : colors.TextBoxBackground;
            textBox.ForeColor = readOnly ? GetReadOnlyEditorTextColor(colors) : colors.TextBoxForeground;
        }

        /// <summary>
        /// Static and purely palette-driven, so it needs no current-state fields. Border, hover and
        /// pressed colours all come from the button entries of the palette.
        /// </summary>
        private static void ApplyButtonTheme(Button button, PanelColors colors)
        {
            button.BackColor = colors.ButtonBackground;
            button.ForeColor = colors.ButtonForeground;
            button.FlatStyle = FlatStyle.Flat;
            button.FlatAppearance.BorderColor = colors.ButtonBorder;
            button.FlatAppearance.MouseOverBackColor = colors.ButtonHoverBackground;
            button.FlatAppearance.MouseDownBackColor = colors.ButtonPressedBackground;
        }

        /// <summary>
        /// Every interaction state uses the toolbar colour and there is no border, so the button
        /// appears only as its icon. Hover feedback comes from the icon colour chosen in
        /// UpdateButtonImages.
        /// </summary>
        private void ApplyUpdateButtonTheme(Button button, PanelColors colors)
        {
            button.BackColor = colors.ToolbarBackground;
            button.FlatStyle = FlatStyle.Flat;
            button.FlatAppearance.BorderSize = 0;
            button.FlatAppearance.BorderColor = colors.ToolbarBackground;
            button.FlatAppearance.CheckedBackColor = colors.ToolbarBackground;
            button.FlatAppearance.MouseOverBackColor = colors.ToolbarBackground;
            button.FlatAppearance.MouseDownBackColor = colors.ToolbarBackground;
            button.Text = string.Empty;
            button.ImageAlign = ContentAlignment.MiddleCenter;
            button.Padding = Padding.Empty;
        }

        /// <summary>
        /// Static, so it tests darkness from the passed palette using the same 0.5 brightness
        /// threshold as IsDarkThemePalette. Light themes fall back to the ordinary button theme.
        /// Dark themes get fixed greys with a 1-pixel border.
        /// </summary>
        private static void ApplyMassUpdateButtonTheme(Button button, PanelColors colors)
        {
            var isDarkTheme = colors.Background.GetBrightness() < 0.5f;
            if (!isDarkTheme)
            {
                ApplyButtonTheme(button, colors);
                return;
            }

            button.BackColor = Color.FromArgb(90, 97, 110);
            button.ForeColor = Color.FromArgb(232, 232, 232);
            button.FlatStyle = FlatStyle.Flat;
            button.FlatAppearance.BorderSize = 1;
            button.FlatAppearance.BorderColor = Color.FromArgb(140, 148, 162);
            button.FlatAppearance.CheckedBackColor = Color.FromArgb(90, 97, 110);
            button.FlatAppearance.MouseOverBackColor = Color.FromArgb(104, 112, 126);
            button.FlatAppearance.MouseDownBackColor = Color.FromArgb(82, 89, 102);
        }

        /// <summary>
        /// Accepts a null button and then does nothing. Otherwise it styles the menu button like
        /// the update button but sets the foreground to the label colour.
        /// </summary>
        private void ApplyMenuButtonTheme(Button? button, PanelColors colors)
        {
            if (button == null)
            {
                return;
            }

            button.BackColor = colors.ToolbarBackground;
            button.ForeColor = colors.LabelText;
            button.FlatStyle = FlatStyle.Flat;
            button.FlatAppearance.BorderSize = 0;
            button.FlatAppearance.BorderColor = colors.ToolbarBackground;
            button.FlatAppearance.CheckedBackColor = colors.ToolbarBackground;
            button.FlatAppearance.MouseOverBackColor = colors.ToolbarBackground;
            button.FlatAppearance.MouseDownBackColor = colors.ToolbarBackground;
            button.Text = string.Empty;
            button.ImageAlign = ContentAlignment.MiddleCenter;
            button.Padding = Padding.Empty;
        }

        /// <summary>
        /// Rebuilds the tinted toolbar icons for the current hover state and palette. Hovered icons
        /// use the high-contrast hover colour and are forced opaque. The apply button gets its icon
        /// only while applying is possible.
        /// </summary>
        private void UpdateButtonImages()
        {
            var updateIconColor = m_isUpdateButtonHovered
                ? GetHoverIconColor()
                : m_currentColors.LabelText;
            var settingsIconColor = m_isMenuButtonHovered
                ? GetHoverIconColor()
                : m_currentColors.LabelText;

            AssignButtonImage(
                m_updateButton,
                ref m_updateButtonSourceImage,
                "Update.png",
                22,
                updateIconColor,
                preserveText: false,
                forceOpaque: m_isUpdateButtonHovered);
            AssignButtonImage(
                m_menuButton,
                ref m_menuButtonSourceImage,
                "Settingswheel.png",
                22,
                settingsIconColor,
                preserveText: true,
                forceOpaque: m_isMenuButtonHovered);

            if (m_canApply)
            {
                // The icon height follows the button height less 10 pixels, but never drops
                // below 14 pixels.
                AssignButtonImage(
                    m_applyButton,
                    ref m_applyButtonSourceImage,
                    "Apply.png",
                    Math.Max(14, m_applyButton.Height - 10),
                    m_currentColors.ButtonForeground,
                    preserveText: true);
            }
            else
            {
                // The image is detached before it is disposed, so the button never paints a
                // disposed bitmap.
                var existingImage = m_applyButton.Image;
                m_applyButton.Image = null;
                existingImage?.Dispose();
            }
        }

        /// <summary>
        /// The source bitmap is loaded once into the caller's field through the ref parameter and
        /// reused on later calls. Each call creates a new tinted bitmap. The new one is assigned
        /// before the old one is disposed, so the button always holds a live image.
        /// </summary>
        private void AssignButtonImage(
            Button button,
            ref Bitmap? sourceImage,
            string fileName,
            int targetHeight,
            Color iconColor,
            bool preserveText,
            bool forceOpaque = false)
        {
            sourceImage ??= ThemeImageHelper.LoadResourceBitmap(fileName);
            // When the resource cannot be loaded, any image is removed. A button that does not
            // preserve its text gets fallback text: "Update" for the update button and "Open" for
            // any other.
            if (sourceImage == null)
            {
                if (!preserveText)
                {
                    button.Text = button == m_updateButton ? "Update" : "Open";
                }

                button.Image?.Dispose();
                button.Image = null;
                return;
            }

            var previousImage = button.Image;
            button.Image = ThemeImageHelper.CreateThemedBitmap(
                sourceImage,
                targetHeight,
                iconColor,
                forceOpaque: forceOpaque);
            previousImage?.Dispose();

            // When an image is shown, the button text is cleared so only the icon appears. Buttons
            // that preserve their text keep it alongside the image.
            if (!preserveText)
            {
                button.Text = string.Empty;
            }
        }

        private Color GetHoverIconColor()
        {
            return IsDarkThemePalette()
                ? Color.White
                : Color.Black;
        }

        /// <summary>
        /// Uses HSL lightness, (max + min) / 2 / 255 across R, G and B. A background of (30,30,30)
        /// gives about 0.12, which counts as dark. A background of (240,240,240) gives about 0.94,
        /// which counts as light.
        /// </summary>
        private bool IsDarkThemePalette()
        {
            return m_currentColors.Background.GetBrightness() < 0.5f;
        }

        /// <summary>
        /// A linear mix in which an amount of 0 returns the base colour and 1 returns the overlay.
        /// The amount is clamped, so every channel stays within 0–255. The result is always fully
        /// opaque, because the inputs' alpha values are ignored.
        /// </summary>
        private static Color BlendColor(Color baseColor, Color overlayColor, float amount)
        {
            var clampedAmount = Math.Clamp(amount, 0f, 1f);
            // Math.Round uses round-half-to-even by default, so an exact .5 goes to the nearest
            // even integer.
            var red = (int)Math.Round(baseColor.R + ((overlayColor.R - baseColor.R) * clampedAmount));
            var green = (int)Math.Round(baseColor.G + ((overlayColor.G - baseColor.G) * clampedAmount));
            var blue = (int)Math.Round(baseColor.B + ((overlayColor.B - baseColor.B) * clampedAmount));
            return Color.FromArgb(red, green, blue);
        }
    }
}
