/*
 * Keeps each property row's indicator icons, editor text and label padding in step with its
 * expression and list state, and lays out and paints the rest of the panel. Entering expression
 * edit mode shows the row's ExpressionText in its editor. Leaving it restores the committed
 * TextValue and then recomputes the row's indicators. Resizes are debounced through a timer, and
 * the timer tick re-derives visibility, the scroll range and the invalidations. Group collapse,
 * preview size and the target file label are driven by fields that these methods read and write.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PropertyTools.Configuration;
using PropertyTools.Utilities;
using PropertyTools;
using UiColors = PropertyTools.Utilities.PanelColors;

namespace PropertyTools.UI
{
  internal sealed partial class PropertyPanelControl : UserControl
  {
    /// <summary>
    /// Loads the up or down source bitmap on first use and caches it for reuse. Each call makes a
    /// new 16px copy tinted with the hover or rest color. The old button image is disposed only
    /// after the new one is assigned, so the button never shows a disposed bitmap.
    /// </summary>
    private void RefreshGroupButtonImage(Button button, bool expanded, bool hovered)
    {
      var source = expanded
          ? m_groupExpandedSourceImage ??= ThemeImageHelper.LoadResourceBitmap("Up.png")
          : m_groupCollapsedSourceImage ??= ThemeImageHelper.LoadResourceBitmap("Down.png");
      var color = hovered ? GetHoverIconColor() : GetGroupArrowRestColor();
      var previous = button.Image;
      button.Image = ThemeImageHelper.CreateThemedBitmap(source, 16, color);
      previous?.Dispose();
    }

    /// <summary>
    /// Handles the two fixed groups only. Each header label is visible only while its group is
    /// collapsed. Its text is white on a dark palette and black otherwise.
    /// </summary>
    private void UpdateGroupHeaderButtons()
    {
      ApplyGroupToggleTheme(m_group1ToggleButton, m_group1Expanded);
      ApplyGroupToggleTheme(m_group2ToggleButton, m_group2Expanded);
      var textColor = IsDarkThemePalette() ? Color.White : Color.Black;
      m_group1HeaderLabel.Visible = !m_group1Expanded;
      m_group2HeaderLabel.Visible = !m_group2Expanded;
      m_group1HeaderLabel.ForeColor = textColor;
      m_group2HeaderLabel.ForeColor = textColor;
    }

    /// <summary>
    /// Each visible indicator reserves 16px of right label padding: 15px for the icon plus a 1px
    /// gap. With an expression and a mandatory badge visible, the padding is 2 × 16 = 32px. With
    /// nothing visible, the padding is Padding.Empty.
    /// </summary>
    void UpdateExpressionIndicator(ConfiguredPropertyRow row)
    {
      if (row?.ExpressionIndicator == null)
        return;

      // The type conflict indicator is refreshed first so that its Visible value is current when
      // it is counted below.
      UpdateTypeConflictIndicator(row, null);
      var typeConflictVisible = row.TypeConflictIndicator?.Visible ?? false;

      var notInList = IsValueNotInList(row);
      // Not-in-list takes precedence: a row whose value is missing from the list never shows the
      // expression icon at the same time.
      var hasExpression = !notInList && HasExpressionIndicator(row);
      const int indicatorSize = 15;
      row.ExpressionIndicator.Size = new Size(indicatorSize, indicatorSize);
      row.ExpressionIndicator.Visible = hasExpression;
      var visibleCount = (hasExpression ? 1 : 0) + (notInList ? 1 : 0)
          + (typeConflictVisible ? 1 : 0) + ((row.MandatoryBadge?.Visible ?? false) ? 1 : 0);
      var paddingRight = visibleCount > 0 ? visibleCount * (indicatorSize + 1) : 0;
      row.Label.Padding = paddingRight > 0
          ? new Padding(0, 0, paddingRight, 0)
          : Padding.Empty;
      if (hasExpression)
        ApplyExpressionIndicatorTheme(row.ExpressionIndicator, row.Property.IsReadOnly, row.ExpressionIndicatorHovered);
      // Passing an explicit value makes UpdateNotInListIndicator skip its own padding calculation,
      // which was already done above.
      UpdateNotInListIndicator(row, notInList);
    }

    private void RefreshExpressionIndicators()
    {
      // The probe scope returned here is disposed after every row has been updated, including when
      // an update throws.
      using (CacheAutoSizeProbeForPass())
      {
        foreach (var row in m_configuredPropertyRows)
          UpdateExpressionIndicator(row);
      }
    }


    /// <summary>
    /// When overrideNotInList is null, this is a standalone call, so it recomputes the label
    /// padding with the same 16px-per-indicator rule. It also hides the expression icon whenever
    /// the value is not in the list.
    /// </summary>
    void UpdateNotInListIndicator(ConfiguredPropertyRow row, bool? overrideNotInList = null)
    {
      if (row?.NotInListIndicator == null)
        return;

      var notInList = overrideNotInList ?? IsValueNotInList(row);
      const int indicatorSize = 15;
      row.NotInListIndicator.Size = new Size(indicatorSize, indicatorSize);

      row.NotInListIndicator.Visible = notInList;

      if (overrideNotInList == null)
      {
        var typeConflictVisible = row.TypeConflictIndicator?.Visible ?? false;

        var visibleCount = ((row.ExpressionIndicator?.Visible ?? false)
                            ? 1
                            : 0) + (notInList ? 1 : 0)
                            + (typeConflictVisible ? 1 : 0) + ((row.MandatoryBadge?.Visible ?? false) ? 1 : 0);
        var paddingRight = visibleCount > 0 ? visibleCount * (indicatorSize + 1) : 0;
        row.Label.Padding = paddingRight > 0
            ? new Padding(0, 0, paddingRight, 0)
            : Padding.Empty;
        if (notInList && row.ExpressionIndicator != null)
          row.ExpressionIndicator.Visible = false;
      }

      if (notInList)
      {
        // The icon is assigned only once per row, and all rows share the same cached bitmap
        // instance. If loading returns null, the cache stays null and the next call tries to load
        // it again.
        if (row.NotInListIndicator.Image == null)
        {
          // Exclemation.png is used as the icon for the ! indicator
          var indicatorImage = m_notInListSourceImage ??= ThemeImageHelper.LoadResourceBitmap("Exclemation.png");
          if (indicatorImage != null)
            row.NotInListIndicator.Image = indicatorImage;
        }

        // The not-in-list styling is applied with the row's committed TextValue. The else branch
        // removes it using the row's ListOnly flag.
        ApplyNotInListStylingCombo(row.ComboBox, row.Property.TextValue, true);
      }
      else
        RemoveNotInListStylingCombo(row.ComboBox, row.Property.ListOnly);
    }

    /// <summary>
    /// YesNo rows never show an expression. Otherwise a non-blank committed ExpressionText decides
    /// the result. If there is none, the widget contents are checked.
    /// </summary>
    private static bool HasExpressionIndicator(ConfiguredPropertyRow row)
    {
      if (row == null || row.Property.Type == PropertyPanelPropertyType.YesNo)
        return false;

      // Committed expression text is the source of truth when present;
      // otherwise fall through to widget contents.
      if (!string.IsNullOrWhiteSpace(row.Property.ExpressionText))
          return true;

      // The ?? chain takes the first non-null source, not the first non-empty one. An existing
      // TextBox holding "" stops the chain and gives false, even if TextValue starts with "=".
      var value = row.TextBox?.Text
                  ?? row.TreeDropDown?.SelectedValue
                  ?? row.ComboBox?.Text
                  ?? row.MassValueLabel?.Text
                  ?? row.Property.TextValue
                  ?? string.Empty;

      // Leading whitespace is ignored: "  =Sum(A)" counts as an expression, but "a=b" does not.
      return !string.IsNullOrWhiteSpace(value) && value.TrimStart().StartsWith("=", StringComparison.Ordinal);
    }

    /// <summary>
    /// Does nothing unless the row is in edit mode. The flag is cleared before the editors are
    /// rewritten. The method ends by recomputing the indicators, because ExpressionText may have
    /// been cleared.
    /// </summary>
    private void ExitExpressionEditMode(ConfiguredPropertyRow row)
    {
      if (row == null || !row.IsExpressionEditMode)
        return;

      CloseExpressionPickerDialog();
      row.IsExpressionEditMode = false;

      // Only the TextBox and ComboBox are read here. A tree drop-down row's ExpressionText is
      // never cleared by this step.
      var editorText = row.TextBox?.Text
                       ?? row.ComboBox?.Text;

      // If the editor was emptied, or its text normalizes to nothing, the committed expression is
      // dropped by replacing Property with a copy whose ExpressionText is empty.
      if (editorText != null && NormalizeExpressionTextForCommit(editorText).Length == 0)
        row.Property = row.Property with { ExpressionText = string.Empty };

      var textValue = row.Property.TextValue ?? string.Empty;
      if (row.TextBox != null)
      {
        if (row.TextBox.Text != textValue)
          row.TextBox.Text = textValue;

        row.TextBox.SelectionStart = 0;
        row.TextBox.SelectionLength = 0;
      }
      else if (row.TreeDropDown != null)
      {
        row.TreeDropDown.SelectedValue = textValue;
      }
      else if (row.ComboBox != null)
      {
        // ShowExpressionInRowEditor switches the combo to DropDown so free text can be typed. Here
        // the list-only style is restored before the items and text are reloaded.
        row.ComboBox.DropDownStyle = row.Property.ListOnly
            ? ComboBoxStyle.DropDownList
            : ComboBoxStyle.DropDown;
        ResetComboItems(row.ComboBox, GetListOptions(row.Property));
        SetComboText(row.ComboBox, textValue, true);
      }

      UpdateExpressionIndicator(row);
    }

    /// <summary>
    /// Leaves expression mode on every row and refreshes each row's tooltip. UpdateApplyState is
    /// called once, after all rows have changed.
    /// </summary>
    internal void ExitExpressionEditMode()
    {
      foreach (var row in m_configuredPropertyRows)
      {
        ExitExpressionEditMode(row);
        UpdateConfiguredPropertyRowTooltip(row);
      }
      UpdateApplyState();
    }

    /// <summary>
    /// Puts the committed ExpressionText into the first editor the row has, checked in the order
    /// TextBox, TreeDropDown, ComboBox. The caret goes at the end and the editor takes focus.
    /// </summary>
    private void ShowExpressionInRowEditor(ConfiguredPropertyRow row)
    {
      var expressionText = row.Property.ExpressionText ?? string.Empty;

      if (row.TextBox != null)
      {
        if (row.TextBox.Text != expressionText)
          row.TextBox.Text = expressionText;

        row.TextBox.SelectionStart = row.TextBox.TextLength;
        row.TextBox.SelectionLength = 0;
        row.TextBox.Focus();
        return;
      }

      if (row.TreeDropDown != null)
      {
        row.TreeDropDown.SelectedValue = expressionText;
        row.TreeDropDown.Focus();
        return;
      }

      if (row.ComboBox != null)
      {
        // A DropDownList combo can only show text that matches one of its items, so the combo is
        // switched to DropDown first to let the expression text appear.
        row.ComboBox.DropDownStyle = ComboBoxStyle.DropDown;
        ResetComboItems(row.ComboBox, GetListOptions(row.Property));
        SetComboText(row.ComboBox, expressionText, true);
        row.ComboBox.SelectionStart = row.ComboBox.Text.Length;
        row.ComboBox.SelectionLength = 0;
        row.ComboBox.Focus();
      }
    }

    /// <summary>
    /// A linear scan that matches the control by reference against each row's editing controls and
    /// expression icon, returning the first row that matches. Labels are matched separately by
    /// TryGetConfiguredPropertyRowByLabel.
    /// </summary>
    private bool TryGetConfiguredPropertyRow(Control control, out ConfiguredPropertyRow row)
    {
      foreach (var currentRow in m_configuredPropertyRows)
      {
        if (control == currentRow.ExpressionIndicator ||
            control == currentRow.TextBox ||
            control == currentRow.ComboBox ||
            control == currentRow.TreeDropDown ||
            control == currentRow.CheckBox ||
            control == currentRow.MassValueLabel ||
            control == currentRow.MassUpdateButton)
        {
          row = currentRow;
          return true;
        }
      }

      row = null;
      return false;
    }

    /// <summary>
    /// A null label returns false without scanning the rows.
    /// </summary>
    private bool TryGetConfiguredPropertyRowByLabel(Label label, out ConfiguredPropertyRow row)
    {
      if (label != null)
      {
        foreach (var currentRow in m_configuredPropertyRows)
        {
          if (label == currentRow.Label)
          {
            row = currentRow;
            return true;
          }
        }
      }

      row = null;
      return false;
    }

    private void PropertyPanelControl_Resize(object sender, EventArgs e)
    {
      ScheduleLayoutRefresh();
    }

    /// <summary>
    /// Restarting the timer on each call collapses a burst of resizes into a single refresh, one
    /// interval after the last one. Nothing is scheduled before the timer exists.
    /// </summary>
    private void ScheduleLayoutRefresh()
    {
      if (m_layoutRefreshTimer == null)
        return;

      m_layoutRefreshPending = true;
      m_layoutRefreshTimer.Stop();
      m_layoutRefreshTimer.Start();
    }

    /// <summary>
    /// Stopping the timer makes each tick run at most once. If the handle does not exist yet, the
    /// pending flag stays set and the work is done on a later scheduled tick.
    /// </summary>
    private void LayoutRefreshTimer_Tick(object sender, EventArgs e)
    {
      m_layoutRefreshTimer?.Stop();

      if (!m_layoutRefreshPending || !IsHandleCreated)
        return;

      m_layoutRefreshPending = false;

      // Visibility is updated before the scroll range because UpdateContentScrollRange sums only
      // the sections whose Visible is true.
      UpdatePreviewVisibility();
      UpdateDocumentCategoryVisibility();
      UpdateContentScrollRange();
      ApplyComboLayoutProfile();
      InvalidateGroupSeparators();
      m_propertyTable.Invalidate();
      m_propertyTableHost.Invalidate();
      m_contentPanel.Invalidate();
      DeferComboInvalidation();
    }

    /// <summary>
    /// Sums the heights of the visible sections. The table's height comes from its row styles, so
    /// collapsed rows add 0. For example, table 200 + actions 40 + preview 96 = 336, plus the
    /// panel's vertical padding. The width stays 0, so only vertical scrolling is affected.
    /// </summary>
    private void UpdateContentScrollRange()
    {
      var totalHeight = 0;

      if (m_propertyTableHost.Visible)
        totalHeight += ComputeExpectedPropertyTableHeight();
      if (m_actionPanel.Visible)
        totalHeight += m_actionPanel.Height;
      if (m_documentCategoryLabel.Visible)
        totalHeight += m_documentCategoryLabel.Height;
      if (m_previewContainer.Visible)
        totalHeight += m_previewContainer.Height;

      // With nothing else visible, the "no document" label's preferred height is used so that its
      // message can still be scrolled to.
      if (totalHeight <= 0 && m_noDocumentPanel.Visible)
        totalHeight = m_noDocumentLabel.PreferredHeight + m_noDocumentLabel.Padding.Vertical;

      m_contentPanel.AutoScrollMinSize = totalHeight > 0
          ? new Size(0, totalHeight + m_contentPanel.Padding.Vertical)
          : Size.Empty;
    }

    private void UpdateContentPanelPaddingForScrollbarMode()
    {
      if (m_contentPanel == null)
        return;

      // When the scrollbar is hidden there's nothing to reserve space for, so
      // the right padding collapses to the same 8px as the left and bottom edges.
      var padding = m_hideScrollbar
          ? new Padding(8, 10, 8, 8)
          : new Padding(8, 10, 13, 8);

      // Padding is only written when it differs, so repeated calls do not reassign it.
      if (m_contentPanel.Padding != padding)
        m_contentPanel.Padding = padding;
    }

    private void InvalidateGroupSeparators()
    {
      foreach (var separator in m_configuredGroupSeparators)
        separator.Invalidate();
    }

    /// <summary>
    /// Draws a 3px accent line at y=2, inset 20px from both sides, using m_separator's width rather
    /// than the sender's. Math.Max keeps the end at or past the start: at width 30, 30 − 21 = 9 is
    /// raised to 20, giving a zero-length line.
    /// </summary>
    private void Separator_Paint(object sender, PaintEventArgs e)
    {
      using (var pen = new Pen(m_currentColors.Accent, 3f))
      {
        var inset = 20;
        var y = 2;
        var right = Math.Max(inset, m_separator.ClientSize.Width - inset - 1);
        e.Graphics.DrawLine(pen, inset, y, right, y);
      }
    }

    /// <summary>
    /// The line starts at the label column's width, so it spans only the editor column, at mid
    /// height. For example, width 300 and label column 120 give a line from 120 to 299. Nothing is
    /// drawn when the label column reaches the right edge.
    /// </summary>
    private void GroupSeparator_Paint(object sender, PaintEventArgs e)
    {
      var separator = sender as Panel;
      if (separator == null)
        return;

      var labelWidth = (int)m_propertyTable.ColumnStyles[0].Width;
      var y = separator.ClientSize.Height / 2;
      var right = separator.ClientSize.Width - 1;

      if (labelWidth >= right)
        return;


      using (var pen = new Pen(m_currentColors.Accent, 1f))
        e.Graphics.DrawLine(pen, labelWidth, y, right, y);
    }

    /// <summary>
    /// Without a suffix, the base name is centered and ends with an ellipsis. Otherwise the base
    /// name and the suffix are measured and drawn as a centered pair, so the suffix stays whole and
    /// only the base name is shortened.
    /// </summary>
    private void TargetFileLabel_Paint(object sender, PaintEventArgs e)
    {
      var rect = m_targetFileLabel.ClientRectangle;
      var fore = m_targetFileLabel.ForeColor;
      var font = m_targetFileLabel.Font;

      if (string.IsNullOrEmpty(m_targetFileMsSuffix))
      {
        TextRenderer.DrawText(e.Graphics, m_targetFileBaseName, font, rect, fore,
            TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
        return;
      }

      // The suffix font is italic for a single selection and regular for a multi-select label.
      var boldFont = m_isMultiSelectLabel
          ? GetOrCreateRegularSuffixFont(font)
          : GetOrCreateSuffixFont(font);
      var baseSize = TextRenderer.MeasureText(
          e.Graphics,
          m_targetFileBaseName,
          font,
          new Size(int.MaxValue, rect.Height),
          TextFormatFlags.NoPadding | TextFormatFlags.SingleLine);

      var suffix = m_targetFileMsSuffix;
      if (!string.IsNullOrEmpty(m_targetFileMsSuffixLong))
      {
        var longSuffixSize = TextRenderer.MeasureText(
            e.Graphics,
            m_targetFileMsSuffixLong,
            boldFont,
            new Size(int.MaxValue, rect.Height),
            TextFormatFlags.NoPadding | TextFormatFlags.SingleLine);
        // The long suffix is used only if the whole pair fits. For example, at width 200 with a
        // base of 150, a long suffix of 70 gives 220, so the short suffix of 30 is used, giving
        // 180.
        if (baseSize.Width + longSuffixSize.Width <= rect.Width)
          suffix = m_targetFileMsSuffixLong;
      }

      var suffixSize = TextRenderer.MeasureText(
          e.Graphics,
          suffix,
          boldFont,
          new Size(int.MaxValue, rect.Height),
          TextFormatFlags.NoPadding | TextFormatFlags.SingleLine);

      var totalWidth = baseSize.Width + suffixSize.Width;
      var availableWidth = rect.Width;
      var baseText = m_targetFileBaseName;

      if (totalWidth > availableWidth)
      {
        // Truncate the base so the trailing suffix stays on screen,
        // then re-measure the pair.
        var maxBaseWidth = availableWidth - suffixSize.Width;
        baseText = TruncateTextWithEllipsis(e.Graphics, m_targetFileBaseName, font, maxBaseWidth);
        baseSize = TextRenderer.MeasureText(
            e.Graphics,
            baseText,
            font,
            new Size(int.MaxValue, rect.Height),
            TextFormatFlags.NoPadding | TextFormatFlags.SingleLine);
        totalWidth = baseSize.Width + suffixSize.Width;
      }

      var combinedHeight = Math.Max(baseSize.Height, suffixSize.Height);
      // The pair is centered horizontally. In the 180-in-200 example, startX is 10. Math.Max pins
      // the start to 0 when the pair still overflows.
      var startX = Math.Max(0, (availableWidth - totalWidth) / 2);
      var startY = Math.Max(0, (rect.Height - combinedHeight) / 2);

      TextRenderer.DrawText(
          e.Graphics,
          baseText,
          font,
          new Point(startX, startY),
          fore,
          TextFormatFlags.NoPadding | TextFormatFlags.SingleLine);
      TextRenderer.DrawText(
          e.Graphics,
          suffix,
          boldFont,
          new Point(startX + baseSize.Width, startY),
          fore,
          TextFormatFlags.NoPadding | TextFormatFlags.SingleLine);
    }

    /// <summary>
    /// The font is cached and rebuilt only when the source family name or size changes. The
    /// previous instance is disposed when it is replaced.
    /// </summary>
    private Font GetOrCreateSuffixFont(Font boldFont)
    {
      if (m_targetFileSuffixFont == null
          || m_targetFileSuffixFont.FontFamily.Name != boldFont.FontFamily.Name
          || m_targetFileSuffixFont.Size != boldFont.Size)
      {
        m_targetFileSuffixFont?.Dispose();
        m_targetFileSuffixFont = new Font(boldFont.FontFamily, boldFont.Size, FontStyle.Italic, boldFont.Unit);
      }
      return m_targetFileSuffixFont;
    }

    /// <summary>
    /// The same caching rule applies to the regular-style font used for multi-select labels.
    /// </summary>
    private Font GetOrCreateRegularSuffixFont(Font boldFont)
    {
      if (m_targetFileSuffixRegularFont == null
          || m_targetFileSuffixRegularFont.FontFamily.Name != boldFont.FontFamily.Name
          || m_targetFileSuffixRegularFont.Size != boldFont.Size)
      {
        m_targetFileSuffixRegularFont?.Dispose();
        m_targetFileSuffixRegularFont = new Font(boldFont.FontFamily, boldFont.Size, FontStyle.Regular, boldFont.Unit);
      }
      return m_targetFileSuffixRegularFont;
    }

    /// <summary>
    /// Returns the longest prefix of the text plus "..." that fits within maxWidth. If not even the
    /// ellipsis fits, it returns "..." alone.
    /// </summary>
    private static string TruncateTextWithEllipsis(Graphics g, string text, Font font, int maxWidth)
    {
      if (maxWidth <= 0)
        return "...";

      var fullSize = TextRenderer.MeasureText(
          g,
          text,
          font,
          Size.Empty,
          TextFormatFlags.NoPadding | TextFormatFlags.SingleLine);

      if (fullSize.Width <= maxWidth)
        return text;

      var ellipsisSize = TextRenderer.MeasureText(
          g,
          "...",
          font,
          Size.Empty,
          TextFormatFlags.NoPadding | TextFormatFlags.SingleLine);

      var availableWidth = maxWidth - ellipsisSize.Width;
      if (availableWidth <= 0)
        return "...";

      // Binary-search the longest prefix that still fits the truncation budget.
      var low = 0;
      var high = text.Length;

      while (low < high)
      {
        var mid = (low + high + 1) / 2;
        var candidate = text.Substring(0, mid);
        var candidateSize = TextRenderer.MeasureText(
            g,
            candidate,
            font,
            Size.Empty,
            TextFormatFlags.NoPadding | TextFormatFlags.SingleLine);

        if (candidateSize.Width <= availableWidth)
          low = mid;
        else
          high = mid - 1;
      }

      return text.Substring(0, low) + "...";
    }

    private void Separator_Resize(object sender, EventArgs e)
    {
      m_separator.Invalidate();
    }

    /// <summary>
    /// A group with no stored state is treated as collapsed. Bounds checks skip rows and labels
    /// beyond m_configuredPropertyRows. Collapsing hides each row's label and editor and sets its
    /// row height to 0, which also shrinks ComputeExpectedPropertyTableHeight.
    /// </summary>
    private void ApplyConfiguredGroupStates()
    {
      var textColor = IsDarkThemePalette() ? Color.White : Color.Black;

      for (var groupIndex = 0; groupIndex < m_configuredGroupRows.Count; groupIndex++)
      {
        var group = m_configuredGroupRows[groupIndex];
        var expanded = groupIndex < m_configuredGroupExpandedStates.Count
            ? m_configuredGroupExpandedStates[groupIndex]
            : false;
        var firstLabel = group.FirstPropertyRowGlobalIndex < m_configuredPropertyRows.Count
            ? m_configuredPropertyRows[group.FirstPropertyRowGlobalIndex].Label
            : null;
        // The toggle button is moved onto the first row's label, or onto null when that row does
        // not exist.
        ReparentGroupButton(group.ToggleButton, firstLabel, group.TableRowIndex, expanded);
        SetGroupHeaderState(group.TableRowIndex, expanded);

        group.HeaderLabel.Visible = !expanded;
        group.HeaderLabel.ForeColor = textColor;

        var rowEnd = group.FirstPropertyRowGlobalIndex + group.PropertyRowCount;
        for (var i = group.FirstPropertyRowGlobalIndex; i < rowEnd && i < m_configuredPropertyRows.Count; i++)
        {
          var row = m_configuredPropertyRows[i];
          row.Label.Visible = expanded;
          row.EditorHost.Visible = expanded;
          m_propertyTable.RowStyles[row.RowIndex].Height = expanded
              ? GetConfiguredPropertyRowHeight(row.Property)
              : 0;
        }

        ApplyGroupToggleTheme(group.ToggleButton, expanded);
        SetToolTip(group.ToggleButton, expanded
            ? "Collapse " + group.HeaderLabel.Text + " property group"
            : "Expand " + group.HeaderLabel.Text + " property group");
      }
    }

    /// <summary>
    /// Throws on null values. The tooltips are set only for a non-blank category, so a blank
    /// category leaves any earlier tooltip in place.
    /// </summary>
    private void UpdateCategoryLabel(PropertyPanelValues values)
    {
      if (values == null) throw new ArgumentNullException("values");

      if (m_documentCategoryLabel == null)
        return;

      m_documentCategoryLabel.Text = values.DocumentCategory ?? string.Empty;

      if (!string.IsNullOrWhiteSpace(values.DocumentCategory))
      {
        var tip = "Document category: " + values.DocumentCategory;
        SetToolTip(m_documentCategoryLabel, tip);
        if (m_separator != null) SetToolTip(m_separator, tip);
      }
    }

    /// <summary>
    /// Does nothing when the size is unchanged. A size of 0 means no preview and leaves the
    /// container height as it is. UpdatePreviewLayout is posted with BeginInvoke when a handle
    /// exists, so it runs after the pending layout. Without a handle it runs directly, since
    /// BeginInvoke needs one. ShowPreviewChanged is raised last.
    /// </summary>
    private void SetPreviewSize(int size)
    {
      if (m_previewSize == size)
        return;

      m_previewSize = size;
      if (m_previewSize > 0)
        m_previewContainer.Height = m_previewSize;

      UpdatePreviewMenuChecks();
      UpdatePreviewVisibility();
      UpdateDocumentCategoryVisibility();
      UpdateContentScrollRange();
      m_contentPanel?.PerformLayout();
      m_contentPanel?.Invalidate();

      if (IsHandleCreated)
        BeginInvoke(new Action(UpdatePreviewLayout));
      else
        UpdatePreviewLayout();

      ShowPreviewChanged?.Invoke(this, EventArgs.Empty);
    }

    private void UpdateDocumentCategoryVisibility()
    {
      if (m_documentCategoryLabel == null)
        return;

      // Hidden when explicitly disabled or when no document is loaded.
      m_documentCategoryLabel.Visible = m_showDocumentCategory && m_loadedValues?.HasDocument == true;
    }

    /// <summary>
    /// Each menu item is checked when the size equals its constant. Size 0 checks the "none" item.
    /// </summary>
    private void UpdatePreviewMenuChecks()
    {
      if (m_previewLargeMenuItem == null)
        return;

      m_previewLargeMenuItem.Checked = m_previewSize == PreviewSizeLarge;
      m_previewMediumMenuItem.Checked = m_previewSize == PreviewSizeMedium;
      m_previewSmallMenuItem.Checked = m_previewSize == PreviewSizeSmall;
      m_previewNoneMenuItem.Checked = m_previewSize == 0;
    }

    /// <summary>
    /// The preview is shown only when a size is chosen and an image is loaded.
    /// </summary>
    private void UpdatePreviewVisibility()
    {
      m_previewContainer.Visible = m_previewSize > 0 && m_previewPictureBox.Image != null;
      if (m_previewContainer.Visible)
        UpdatePreviewLayout();
    }

    /// <summary>
    /// The label fills the left gap, which is the user's column width if set and otherwise the
    /// table's first column width. The label is centered vertically. The picture box is a square as
    /// tall as the container: with height 96 and gap 120, it sits at x=120 and is 96×96.
    /// </summary>
    private void UpdatePreviewLayout()
    {
      if (m_previewPictureBox == null || m_previewContainer == null)
        return;

      var gapWidth = m_userLabelColumnWidth ?? (int)m_propertyTable.ColumnStyles[0].Width;

      if (m_thumbnailLabel != null)
      {
        m_thumbnailLabel.Left = 0;
        m_thumbnailLabel.Top = Math.Max(0, (m_previewContainer.ClientSize.Height - m_thumbnailLabel.Height) / 2);
        m_thumbnailLabel.Width = gapWidth;
      }

      m_previewPictureBox.Top = 0;
      m_previewPictureBox.Left = gapWidth;
      m_previewPictureBox.Height = m_previewContainer.ClientSize.Height;
      m_previewPictureBox.Width = m_previewContainer.ClientSize.Height;
    }

    /// <summary>
    /// Adds the table's vertical padding to the Height value of every row style. Rows of collapsed
    /// groups have height 0.
    /// </summary>
    private int ComputeExpectedPropertyTableHeight()
    {
      var height = m_propertyTable.Padding.Vertical;

      for (var i = 0; i < m_propertyTable.RowStyles.Count; i++)
        height += (int)m_propertyTable.RowStyles[i].Height;

      return height;
    }


    private void UpdatePreviewSpacer()
    {
    }
    /// <summary>
    /// Writes the message through PropertyToolsLog, tagged with this class's name.
    /// </summary>
    private static void DebugLog(string message)
    {
        PropertyToolsLog.Write(nameof(PropertyPanelControl), message);
    }
  }
}
