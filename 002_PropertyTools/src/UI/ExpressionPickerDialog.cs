/*
 * The modeless picker beside the property panel for writing an expression: it lists the target's
 * own (custom) properties and the host's standard properties; a double-click or Insert hands the
 * property name to the panel, which puts "<name>" at the caret. When a module offers auto-size for
 * the document, the picker also offers to run it and, while it is active, to deactivate it.
 */
using System.Drawing;
using System.Windows.Forms;
using PropertyTools.Utilities;

namespace PropertyTools.UI
{
    internal sealed class ExpressionPickerDialog : Form
    {
        private readonly Action<string> m_onInsert;
        private readonly Func<AutoSizeInfo?> m_autoSizeProbe;
        private readonly Action m_onRunAutoSizeRequested;
        private readonly Action m_onDeactivateAutoSizeRequested;
        private readonly ListBox m_documentList;
        private readonly ListBox m_inventorList;
        /// <summary>The list the user last selected an entry in; Insert takes its entry.</summary>
        private ListBox m_lastSelectedList;
        private readonly Panel m_autoSizePanel;
        private readonly PictureBox m_autoSizeIcon;
        private readonly Button m_runAutoSizeButton;
        private readonly Button m_deactivateAutoSizeButton;

        public ExpressionPickerDialog(
            string propertyDisplayName,
            IReadOnlyList<PropertyEntry> documentProperties,
            IReadOnlyList<PropertyEntry> inventorProperties,
            Action<string> onInsert,
            Func<AutoSizeInfo?> autoSizeProbe,
            PanelColors colors,
            Action onRunAutoSizeRequested,
            Action onDeactivateAutoSizeRequested)
        {
            m_onInsert = onInsert;
            m_autoSizeProbe = autoSizeProbe;
            m_onRunAutoSizeRequested = onRunAutoSizeRequested;
            m_onDeactivateAutoSizeRequested = onDeactivateAutoSizeRequested;
            colors ??= PanelColors.Light;

            Text = string.IsNullOrEmpty(propertyDisplayName) ? "Insert property" : $"Insert property into {propertyDisplayName}";
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            KeyPreview = true;
            Size = new Size(300, 420);
            Font = UiFontCache.Get("Segoe UI", 8.5f);
            BackColor = colors.Background;
            ForeColor = colors.ForegroundText;

            m_documentList = CreateList(colors);
            m_inventorList = CreateList(colors);

            var insertButton = new Button { Text = "Insert", Dock = DockStyle.Bottom, Height = 28, FlatStyle = FlatStyle.Flat, BackColor = colors.ButtonBackground, ForeColor = colors.ButtonForeground };
            insertButton.FlatAppearance.BorderColor = colors.ButtonBorder;
            insertButton.Click += (_, __) => InsertSelected(m_lastSelectedList ?? m_documentList);

            m_autoSizeIcon = new PictureBox { Dock = DockStyle.Left, Width = 20, SizeMode = PictureBoxSizeMode.CenterImage };
            m_runAutoSizeButton = new Button { Text = "Run auto-size", Dock = DockStyle.Left, AutoSize = true, FlatStyle = FlatStyle.Flat, BackColor = colors.ButtonBackground, ForeColor = colors.ButtonForeground };
            m_runAutoSizeButton.Click += (_, __) =>
            {
                m_onRunAutoSizeRequested?.Invoke();
                RefreshAutoSize();
            };
            m_deactivateAutoSizeButton = new Button { Text = "Deactivate", Dock = DockStyle.Left, AutoSize = true, FlatStyle = FlatStyle.Flat, BackColor = colors.ButtonBackground, ForeColor = colors.ButtonForeground };
            m_deactivateAutoSizeButton.Click += (_, __) =>
            {
                m_onDeactivateAutoSizeRequested?.Invoke();
                RefreshAutoSize();
            };
            m_autoSizePanel = new Panel { Dock = DockStyle.Bottom, Height = 30, Padding = new Padding(2), BackColor = colors.ToolbarBackground };
            m_autoSizePanel.Controls.Add(m_deactivateAutoSizeButton);
            m_autoSizePanel.Controls.Add(m_runAutoSizeButton);
            m_autoSizePanel.Controls.Add(m_autoSizeIcon);

            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 4 };
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
            layout.Controls.Add(CreateHeader("Document properties", colors), 0, 0);
            layout.Controls.Add(m_documentList, 0, 1);
            layout.Controls.Add(CreateHeader("Inventor properties", colors), 0, 2);
            layout.Controls.Add(m_inventorList, 0, 3);

            Controls.Add(layout);
            Controls.Add(insertButton);
            Controls.Add(m_autoSizePanel);

            RefreshContent(documentProperties, inventorProperties);
        }

        /// <summary>
        /// One property offered for insertion, shown as "Name = Value".
        /// </summary>
        internal sealed class PropertyEntry
        {
            public PropertyEntry(string name, string value)
            {
                Name = name;
                Value = value;
            }

            public string Name { get; }
            public string Value { get; }

            public override string ToString()
            {
                return string.IsNullOrEmpty(Value) ? Name : $"{Name} = {Value}";
            }
        }

        /// <summary>
        /// What the auto-size module reports for the current document.
        /// </summary>
        internal readonly struct AutoSizeInfo
        {
            public AutoSizeInfo(bool configured, bool isActive, Bitmap smallIcon)
            {
                Configured = configured;
                Active = isActive;
                SmallIcon = smallIcon;
            }

            public bool Configured { get; }
            public bool Active { get; }
            public Bitmap SmallIcon { get; }
        }

        public void RefreshContent(IReadOnlyList<PropertyEntry> documentProperties, IReadOnlyList<PropertyEntry> inventorProperties)
        {
            FillList(m_documentList, documentProperties);
            FillList(m_inventorList, inventorProperties);
            RefreshAutoSize();
        }

        /// <summary>
        /// Puts the picker beside the panel: to its left when the screen has room, else to its
        /// right, top edges aligned.
        /// </summary>
        public void PositionRelativeToPanel(Rectangle screenRect)
        {
            Rectangle workingArea = Screen.FromRectangle(screenRect).WorkingArea;
            int left = screenRect.Left - Width;
            if (left < workingArea.Left)
            {
                left = Math.Min(screenRect.Right, workingArea.Right - Width);
            }

            int top = Math.Max(workingArea.Top, Math.Min(screenRect.Top, workingArea.Bottom - Height));
            Location = new Point(Math.Max(workingArea.Left, left), top);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape)
            {
                Close();
                e.Handled = true;
            }
        }

        private void RefreshAutoSize()
        {
            AutoSizeInfo? info = null;
            try
            {
                info = m_autoSizeProbe?.Invoke();
            }
            catch (Exception ex)
            {
                PropertyToolsLog.Write(nameof(ExpressionPickerDialog), "Auto-size probe failed.", ex);
            }

            bool configured = info.HasValue && info.Value.Configured;
            m_autoSizePanel.Visible = configured;
            if (configured)
            {
                m_autoSizeIcon.Image = info.Value.SmallIcon;
                m_deactivateAutoSizeButton.Enabled = info.Value.Active;
            }
        }

        private void InsertSelected(ListBox list)
        {
            if (list?.SelectedItem is PropertyEntry entry)
            {
                m_onInsert?.Invoke(entry.Name);
            }
        }

        private ListBox CreateList(PanelColors colors)
        {
            var list = new ListBox
            {
                Dock = DockStyle.Fill,
                IntegralHeight = false,
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = colors.TextBoxBackground,
                ForeColor = colors.TextBoxForeground
            };
            list.DoubleClick += (_, __) => InsertSelected(list);
            list.SelectedIndexChanged += (_, __) => m_lastSelectedList = list.SelectedIndex >= 0 ? list : m_lastSelectedList;
            return list;
        }

        private static Label CreateHeader(string text, PanelColors colors)
        {
            return new Label
            {
                Text = text,
                AutoSize = true,
                Margin = new Padding(0, 6, 0, 2),
                Font = UiFontCache.Get("Segoe UI", 8.5f, FontStyle.Bold),
                ForeColor = colors.LabelText
            };
        }

        private static void FillList(ListBox list, IReadOnlyList<PropertyEntry> entries)
        {
            list.BeginUpdate();
            list.Items.Clear();
            foreach (PropertyEntry entry in entries ?? Array.Empty<PropertyEntry>())
            {
                if (entry != null)
                {
                    list.Items.Add(entry);
                }
            }

            list.EndUpdate();
        }
    }
}
