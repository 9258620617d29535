/*
 * Shows a modal summary after a PNG export and lets the user open the result or its folder. A
 * per-user option skips the summary for successful exports. Callers go through the static
 * ShowIfNeeded, which checks the suppression flag and only then builds the dialog, because the
 * constructor is private. The flag is a DWORD under a fixed key in HKEY_CURRENT_USER, read by
 * IsSuppressed and written by SetSuppressed. The checkbox writes it the moment it is toggled
 * rather than when the dialog closes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ToolsModule.UI
{
    internal sealed class ExportPngReportDialog : Form
    {
        /// <summary>
        /// Both the read and the write use this key under HKEY_CURRENT_USER, so the setting applies
        /// per Windows user.
        /// </summary>
        private const string RegistryKeyPath = @"Software\Property-tools\Tools\ExportPng";
        private const string SuppressReportValueName = "SuppressReport";

        internal static bool IsSuppressed()
        {
            // Only a DWORD equal to 1 counts as suppressed. A missing key or value, another value
            // type, or any read error returns false, so the report is shown.
            try
            {
                using RegistryKey? key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath);
                object? value = key?.GetValue(SuppressReportValueName);
                return value is int i && i == 1;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Forwards to SetSuppressed so code outside the dialog can change the same flag.
        /// </summary>
        internal static void SetSuppressedPublic(bool suppressed)
        {
            SetSuppressed(suppressed);
        }

        private static void SetSuppressed(bool suppressed)
        {
            try
            {
                using RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath)!;
                key.SetValue(SuppressReportValueName, suppressed ? 1 : 0, RegistryValueKind.DWord);
            }
            catch
            {
                // Never block UI due to registry write failure.
            }
        }

        internal static void ShowIfNeeded(
            bool ok,
            string outputPath,
            string targetFolder,
            bool transparentRequested,
            int widthPixels,
            int heightPixels,
            bool sceneEffectsDisabled,
            bool hideWorkFeaturesRequested,
            bool hideWorkFeaturesApplied,
            TimeSpan elapsed,
            string? errorMessage,
            Inventor.Application? invApp = null)
        {
            // Only successful exports can be suppressed; a failure is always reported, whatever
            // the flag says.
            if (ok && IsSuppressed())
            {
                return;
            }

            using ExportPngReportDialog dialog = new(ok, outputPath, targetFolder, transparentRequested, widthPixels, heightPixels, sceneEffectsDisabled, hideWorkFeaturesRequested, hideWorkFeaturesApplied, elapsed, errorMessage, invApp);
            // Shown without an owner and centered on the screen; the result is discarded because
            // closing is the only outcome.
            _ = dialog.ShowDialog();
        }

        private readonly CheckBox m_suppressCheckBox = new();

        private ExportPngReportDialog(
            bool ok,
            string outputPath,
            string targetFolder,
            bool transparentRequested,
            int widthPixels,
            int heightPixels,
            bool sceneEffectsDisabled,
            bool hideWorkFeaturesRequested,
            bool hideWorkFeaturesApplied,
            TimeSpan elapsed,
            string? errorMessage,
            Inventor.Application? invApp)
        {
            Text = "PNG Export – Report";
            // The form is sizable: the report label stretches horizontally and the bottom controls
            // follow the lower edge through their anchors. MinimumSize keeps the form from
            // shrinking below its initial layout.
            FormBorderStyle = FormBorderStyle.Sizable;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            MinimumSize = new Size(580, 260);
            ClientSize = new Size(580, 260);
            ShowInTaskbar = false;

            DialogTheme theme = DialogTheme.Get(invApp);
            BackColor = theme.FormBackground;
            ForeColor = theme.ContentForeground;

            InitializeLayout(ok, outputPath, targetFolder, transparentRequested, widthPixels, heightPixels, sceneEffectsDisabled, hideWorkFeaturesRequested, hideWorkFeaturesApplied, elapsed, errorMessage, theme);
        }

        private void InitializeLayout(
            bool ok,
            string outputPath,
            string targetFolder,
            bool transparentRequested,
            int widthPixels,
            int heightPixels,
            bool sceneEffectsDisabled,
            bool hideWorkFeaturesRequested,
            bool hideWorkFeaturesApplied,
            TimeSpan elapsed,
            string? errorMessage,
            DialogTheme t)
        {
            string status = ok ? "STATUS: OK" : "STATUS: FAILED";
            string file = string.IsNullOrWhiteSpace(outputPath) ? "File: (not created)" : $"File: {outputPath}";
            string background = $"Requested background: {(transparentRequested ? "Transparent" : "Included")}";
            string resolution = $"Resolution: {widthPixels} x {heightPixels} px (computed)";
            string effects = $"Scene effects disabled for export: {(sceneEffectsDisabled ? "Yes" : "No")}";
            string workFeatures = $"Hide work features requested: {(hideWorkFeaturesRequested ? "Yes" : "No")} (applied: {(hideWorkFeaturesApplied ? "Yes" : "No")})";
            // Zero or negative elapsed time omits the line; for example, 1.234 seconds prints as
            // "Time: 1.23 s".
            string elapsedLine = elapsed > TimeSpan.Zero ? $"Time: {elapsed.TotalSeconds:0.00} s" : string.Empty;

            // String.Join writes null entries as empty strings, so an omitted trailing line leaves
            // extra newlines that the TrimEnd below removes. The error text carries its own
            // leading newline so it appears after a blank line. Only the success layout includes
            // the time line.
            string reportText = string.Join("\n", ok
                ? new[] { status, file, background, resolution, effects, workFeatures, string.IsNullOrWhiteSpace(elapsedLine) ? null : elapsedLine, string.IsNullOrWhiteSpace(errorMessage) ? null : "\n" + errorMessage }
                : new[] { status, file, background, resolution, effects, workFeatures, string.IsNullOrWhiteSpace(errorMessage) ? null : "\n" + errorMessage });
            reportText = reportText.TrimEnd('\n');

            Label reportLabel = new()
            {
                Text = reportText,
                Location = new Point(12, 12),
                Size = new Size(556, 160),
                AutoSize = false,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                ForeColor = t.ContentForeground
            };

            // Failed exports draw the whole report in the theme's error color.
            reportLabel.ForeColor = ok ? t.ContentForeground : t.ErrorForeground;

            m_suppressCheckBox.Text = "Do not show this again";
            m_suppressCheckBox.Location = new Point(12, 180);
            m_suppressCheckBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            m_suppressCheckBox.AutoSize = true;
            // The initial state is set before the CheckedChanged handler is attached, so loading
            // it does not trigger a registry write.
            m_suppressCheckBox.Checked = IsSuppressed();
            // The checkbox is disabled for failures, which are always reported regardless of the
            // flag.
            m_suppressCheckBox.Enabled = ok;
            m_suppressCheckBox.ForeColor = t.ContentForeground;
            m_suppressCheckBox.BackColor = t.FormBackground;
            m_suppressCheckBox.AccessibleName = "Suppress future export reports";
            m_suppressCheckBox.AccessibleDescription = "When checked, the report dialog is skipped for successful exports.";
            m_suppressCheckBox.CheckedChanged += (_, _) => SetSuppressed(m_suppressCheckBox.Checked);

            Button btnOpenPng = CreateButton("Open PNG", new Point(12, 220), new Size(110, 28), t);
            btnOpenPng.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            // The file's existence is checked once, while the dialog is built; a file removed
            // afterwards still leaves the button enabled and ends in TryOpenFile's warning.
            btnOpenPng.Enabled = ok && !string.IsNullOrWhiteSpace(outputPath) && File.Exists(outputPath);
            btnOpenPng.AccessibleName = "Open exported PNG file";
            btnOpenPng.Click += (_, _) => TryOpenFile(outputPath);

            Button btnOpenFolder = CreateButton("Open folder (Explorer)", new Point(130, 220), new Size(155, 28), t);
            btnOpenFolder.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnOpenFolder.AccessibleName = "Open export folder in Explorer";
            btnOpenFolder.Click += (_, _) =>
            {
                // After a successful export whose file still exists, Explorer opens with that file
                // selected; otherwise it opens the target folder, which also covers failed
                // exports.
                if (ok && !string.IsNullOrWhiteSpace(outputPath) && File.Exists(outputPath))
                {
                    TryOpenExplorerSelect(outputPath);
                    return;
                }

                TryOpenExplorerFolder(targetFolder);
            };

            Button btnClose = CreateButton("Close", new Point(478, 220), new Size(90, 28), t);
            btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            // Close returns OK and is the Enter key target; no CancelButton is set, so Esc does
            // not close this dialog.
            btnClose.DialogResult = DialogResult.OK;
            btnClose.AccessibleName = "Close report";

            AcceptButton = btnClose;

            Controls.AddRange(new Control[]
            {
                reportLabel,
                m_suppressCheckBox,
                btnOpenPng,
                btnOpenFolder,
                btnClose
            });
        }

        private static Button CreateButton(string text, Point location, Size size, DialogTheme t)
        {
            Button btn = new()
            {
                Text = text,
                Location = location,
                Size = size,
                FlatStyle = FlatStyle.Flat,
                BackColor = t.ButtonBackground,
                ForeColor = t.ButtonForeground,
            };
            btn.FlatAppearance.BorderColor = t.ButtonBorder;
            return btn;
        }

        private static void TryOpenFile(string path)
        {
            try
            {
                // UseShellExecute hands the path to the Windows shell, which opens it with the
                // associated program; any failure appears as a warning box instead of propagating.
                _ = Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show("Unable to open file:\n" + ex.Message, "PNG Export", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private static void TryOpenExplorerSelect(string path)
        {
            try
            {
                // The /select switch opens the containing folder with the file highlighted; the
                // path is quoted so spaces in it survive as one argument.
                _ = Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{path}\"") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show("Unable to open Explorer:\n" + ex.Message, "PNG Export", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private static void TryOpenExplorerFolder(string folder)
        {
            try
            {
                // The folder is quoted so a path with spaces stays a single argument; a
                // nonexistent or empty folder is left to Explorer to handle.
                _ = Process.Start(new ProcessStartInfo("explorer.exe", $"\"{folder}\"") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show("Unable to open Explorer:\n" + ex.Message, "PNG Export", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
