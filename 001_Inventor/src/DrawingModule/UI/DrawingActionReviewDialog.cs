/*
 * Lists proposed drawing changes with a check box each, so the user can clear the ones not wanted
 * before they are applied. Every action starts checked; OK hands back the checked ones in list
 * order, and the caller runs their Apply delegates.
 */
using System.Windows.Forms;

namespace DrawingModule.UI
{
    /// <summary>One proposed change: what it does, why, and the delegate that does it.</summary>
    internal sealed class DrawingProposedAction
    {
        internal DrawingProposedActionKind Kind { get; set; }
        internal string Summary { get; set; } = string.Empty;
        internal string Details { get; set; } = string.Empty;
        internal Action Apply { get; set; }
        internal object Tag { get; set; }
        internal bool IsSelected { get; set; } = true;
    }

    internal sealed class DrawingActionReviewDialog : Form
    {
        private readonly List<DrawingProposedAction> m_actions;
        private readonly CheckedListBox m_list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, HorizontalScrollbar = true };
        private readonly TextBox m_details = new TextBox { Dock = DockStyle.Bottom, Height = 60, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };

        internal DrawingActionReviewDialog(string title, string description, List<DrawingProposedAction> actions)
        {
            m_actions = actions ?? new List<DrawingProposedAction>();
            Text = title;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(720, 420);
            Padding = new Padding(8);

            foreach (DrawingProposedAction action in m_actions)
            {
                m_list.Items.Add(action.Summary, action.IsSelected);
            }

            // The checks are written back to the actions as the user changes them.
            m_list.ItemCheck += (s, e) => m_actions[e.Index].IsSelected = e.NewValue == CheckState.Checked;
            m_list.SelectedIndexChanged += (s, e) =>
                m_details.Text = m_list.SelectedIndex >= 0 ? m_actions[m_list.SelectedIndex].Details : string.Empty;

            var ok = new Button { Text = "Apply", DialogResult = DialogResult.OK, AutoSize = true };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, AutoSize = true };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;

            Controls.Add(m_list);
            Controls.Add(m_details);
            Controls.Add(new Label { Text = description, Dock = DockStyle.Top, AutoSize = false, Height = 36 });
            Controls.Add(buttons);
        }

        /// <summary>The actions still checked, in the order they were proposed.</summary>
        internal IEnumerable<DrawingProposedAction> SelectedActions => m_actions.Where(action => action.IsSelected);
    }
}
