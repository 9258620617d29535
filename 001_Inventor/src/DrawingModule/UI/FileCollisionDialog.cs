/*
 * Shows a modal list of new drawing paths that clash with existing files and records the user's
 * choice in Resolution. The constructor loads a theme from the Inventor application, builds the
 * controls, then colours them. ApplyTheme must run after InitializeComponent because it walks the
 * controls that InitializeComponent creates. Overwrite and Rename close with OK, and Cancel closes
 * with Cancel.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace DrawingModule.UI
{
    internal sealed class CollisionInfo
    {
        internal string ProposedPath { get; }
        internal string ExistingPath { get; }
        /// <summary>
        /// The list shows only this file name, and the folder of ProposedPath goes in the second
        /// column; ExistingPath is never displayed.
        /// </summary>
        internal string DisplayName => Path.GetFileName(ProposedPath);

        internal CollisionInfo(string proposedPath, string existingPath)
        {
            ProposedPath = proposedPath;
            ExistingPath = existingPath;
        }
    }

    internal sealed class FileCollisionDialog : Form
    {
        private readonly DialogTheme _theme;
        private readonly IReadOnlyList<CollisionInfo> _collisions;
        private readonly ListView m_listView = new ListView();
        private readonly Button m_overwriteButton = new Button();
        private readonly Button m_renameButton = new Button();
        private readonly Button m_cancelButton = new Button();
        private readonly Label m_summaryLabel = new Label();
        private readonly ToolTip m_toolTip = new ToolTip();

        /// <summary>
        /// Only the Overwrite and Rename click handlers set this. After Cancel, Esc or closing the
        /// window it keeps its default value, so check DialogResult first.
        /// </summary>
        internal CollisionResolution Resolution { get; private set; }

        internal FileCollisionDialog(Inventor.Application inventorApp,
            IReadOnlyList<CollisionInfo> collisions)
        {
            ArgumentNullException.ThrowIfNull(inventorApp);
            ArgumentNullException.ThrowIfNull(collisions);

            _theme = DialogTheme.Get(inventorApp);
            _collisions = collisions;

            Text = "File collisions detected";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimizeBox = false;
            MaximizeBox = true;
            MinimumSize = new Size(520, 340);
            ClientSize = new Size(600, 400);
            ShowInTaskbar = false;

            InitializeComponent();
            ApplyTheme();
        }

        /// <summary>
        /// The right-to-left button panel shows buttons in reverse order of adding, so Cancel sits
        /// rightmost and Overwrite leftmost. Enter picks Overwrite all and Esc cancels.
        /// </summary>
        private void InitializeComponent()
        {
            var layout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 3,
                Padding = new Padding(12),
                Margin = Padding.Empty,
            };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));  // summary
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100)); // list
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));  // buttons

            m_summaryLabel.AutoSize = true;
            m_summaryLabel.MaximumSize = new Size(560, 0);
            m_summaryLabel.Text = _collisions.Count == 1
                ? "1 drawing file already exists. Choose how to resolve the collision:"
                : $"{_collisions.Count} drawing files already exist. Choose how to resolve the collisions:";
            m_summaryLabel.Margin = new Padding(0, 0, 0, 10);
            layout.Controls.Add(m_summaryLabel, 0, 0);

            m_listView.Dock = DockStyle.Fill;
            m_listView.View = View.Details;
            m_listView.FullRowSelect = true;
            m_listView.MultiSelect = false;
            m_listView.GridLines = true;
            m_listView.Columns.Add("File", 280);
            m_listView.Columns.Add("Location", 280);

            foreach (CollisionInfo c in _collisions)
            {
                var item = new ListViewItem(c.DisplayName);
                item.SubItems.Add(Path.GetDirectoryName(c.ProposedPath) ?? string.Empty);
                m_listView.Items.Add(item);
            }
            layout.Controls.Add(m_listView, 0, 1);

            var buttonPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                FlowDirection = FlowDirection.RightToLeft,
                WrapContents = false,
                Margin = new Padding(0, 10, 0, 0),
                Padding = Padding.Empty,
            };

            m_overwriteButton.AutoSize = true;
            m_overwriteButton.MinimumSize = new Size(100, 30);
            m_overwriteButton.Text = "Overwrite all";
            m_overwriteButton.DialogResult = DialogResult.OK;
            m_overwriteButton.Click += (s, e) => Resolution = CollisionResolution.OverwriteAll;
            m_overwriteButton.AccessibleName = "Overwrite all";

            m_renameButton.AutoSize = true;
            m_renameButton.MinimumSize = new Size(100, 30);
            m_renameButton.Text = "Rename all";
            m_renameButton.DialogResult = DialogResult.OK;
            m_renameButton.Click += (s, e) => Resolution = CollisionResolution.RenameAll;
            m_renameButton.AccessibleName = "Rename all";

            m_cancelButton.AutoSize = true;
            m_cancelButton.MinimumSize = new Size(100, 30);
            m_cancelButton.Text = "Cancel";
            m_cancelButton.DialogResult = DialogResult.Cancel;
            m_cancelButton.AccessibleName = "Cancel";

            buttonPanel.Controls.Add(m_cancelButton);
            buttonPanel.Controls.Add(m_renameButton);
            buttonPanel.Controls.Add(m_overwriteButton);
            layout.Controls.Add(buttonPanel, 0, 2);

            Controls.Add(layout);
            AcceptButton = m_overwriteButton;
            CancelButton = m_cancelButton;

            m_toolTip.SetToolTip(m_overwriteButton, "Overwrite existing files with the new drawings.");
            m_toolTip.SetToolTip(m_renameButton, "Create new files with a numeric suffix (e.g. _2) to avoid overwriting.");
            m_toolTip.SetToolTip(m_cancelButton, "Cancel the operation. No drawings will be created.");
        }

        /// <summary>
        /// Top-level controls are passed only as parents, so their own colours come from the form,
        /// and ThemeControl styles what lies beneath them.
        /// </summary>
        private void ApplyTheme()
        {
            BackColor = _theme.FormBackground;
            ForeColor = _theme.ContentForeground;

            foreach (Control control in Controls)
            {
                ThemeControl(control);
            }
            // Set here because ThemeControl skips list views.
            m_listView.BackColor = _theme.ContentBackground;
            m_listView.ForeColor = _theme.ContentForeground;
        }

        private void ThemeControl(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                if (control is Button btn)
                {
                    btn.FlatStyle = FlatStyle.Flat;
                    btn.BackColor = _theme.ButtonBackground;
                    btn.ForeColor = _theme.ButtonForeground;
                    btn.FlatAppearance.BorderColor = _theme.ButtonBorder;
                }
                else if (control is Label lbl)
                {
                    lbl.BackColor = Color.Transparent;
                    lbl.ForeColor = _theme.ContentForeground;
                }
                else if (control is ListView)
                {
                    // colours set in ApplyTheme
                }
                else
                {
                    control.ForeColor = _theme.ContentForeground;
                }
                // Recursing into every child reaches controls nested in panels at any depth.
                ThemeControl(control);
            }
        }
    }
}
