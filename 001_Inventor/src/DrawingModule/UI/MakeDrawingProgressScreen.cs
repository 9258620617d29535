/*
 * A small modeless window that shows the step Make drawing is working on and how many of the
 * expected steps are done. Each reported step is also handed to StatusCallback, so the caller can
 * mirror it elsewhere (the host's status bar).
 */
using System.Windows.Forms;

namespace DrawingModule.UI
{
    internal sealed class MakeDrawingProgressScreen : Form
    {
        private readonly Label m_stepLabel = new Label { Dock = DockStyle.Top, Height = 40, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
        private readonly ProgressBar m_progressBar = new ProgressBar { Dock = DockStyle.Top, Height = 20 };

        internal MakeDrawingProgressScreen(int totalSteps)
        {
            Text = "Making drawing";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            ControlBox = false;
            ClientSize = new System.Drawing.Size(420, 80);
            Padding = new Padding(10);
            // At least one step, so the bar has a range even when nothing was counted.
            m_progressBar.Maximum = Math.Max(1, totalSteps);
            Controls.Add(m_progressBar);
            Controls.Add(m_stepLabel);
        }

        internal Action<string> StatusCallback { private get; set; }

        /// <summary>Shows the step, advances the bar (never past its end) and passes the step on.</summary>
        internal void ReportStep(string step)
        {
            m_stepLabel.Text = step ?? string.Empty;
            m_progressBar.Value = Math.Min(m_progressBar.Maximum, m_progressBar.Value + 1);
            StatusCallback?.Invoke(step);
            Refresh();
        }
    }
}
