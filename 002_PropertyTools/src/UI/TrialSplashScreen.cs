/*
 * A small borderless window shown while the add-in starts, telling what the licence check found:
 * the working state, the trial start date and the licence expiry. AddInServer closes it through
 * CompleteStartup once the host is ready; a click closes it earlier.
 */
using System.Drawing;
using System.Windows.Forms;
using PropertyTools.Utilities;

namespace PropertyTools.UI
{
    internal sealed class TrialSplashScreen : Form
    {
        private readonly Label m_statusLabel;

        public TrialSplashScreen()
        {
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ControlBox = false;
            Text = "PropertyTools";
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            ClientSize = new Size(360, 110);

            m_statusLabel = new Label
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(12),
                Text = BuildStatusText()
            };
            m_statusLabel.Click += (sender, e) => Close();
            Controls.Add(m_statusLabel);

            // What the splash has shown, the nag need not repeat today.
            TrialNagService.NoteStatusShown();
        }

        /// <summary>Called when the host is ready: the start is over.</summary>
        public void CompleteStartup()
        {
            if (!IsDisposed) Close();
        }

        /// <summary>
        /// The lines both the splash and the nag show. Reading the trial start date records it in
        /// both registry places on first use and keeps them equal.
        /// </summary>
        internal static string BuildStatusText()
        {
            var lines = new List<string> { "Working state: " + LicenseHelper.GetWorkingStateDisplayLabel() };
            lines.Add("Trial started: " + LicenseHelper.GetOrCreateTrialStartDate().ToString("yyyy-MM-dd"));

            var licence = LicenseHelper.LastLoadedLicense;
            if (LicenseHelper.DaysUntilLicenseExpiry >= 0)
                lines.Add($"Licence valid until {licence.ValidUntil:yyyy-MM-dd} ({LicenseHelper.DaysUntilLicenseExpiry} days left)");
            else if (licence.IsExpired)
                lines.Add($"Licence expired on {licence.ValidUntil:yyyy-MM-dd}");

            return string.Join(System.Environment.NewLine, lines);
        }
    }
}
