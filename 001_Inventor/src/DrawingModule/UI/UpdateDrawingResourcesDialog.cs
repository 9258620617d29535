/*
 * Lets the user choose which Update drawing resources preset to apply to the active drawing. The
 * list shows the presets by name; the selected one's template, definitions and the parts it
 * applies are shown beside it with the template's thumbnail.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DrawingModule.UI
{
    /// <summary>
    /// Builds a new modal form on each call and hands back the preset object itself, not a copy.
    /// </summary>
    internal static class UpdateDrawingResourcesDialog
    {
        /// <summary>Returns the chosen preset, or null when there is none or the user cancels.</summary>
        internal static UpdateDrawingResourcePreset SelectPreset(
            List<UpdateDrawingResourcePreset> presets,
            Inventor.Application inventorApp,
            Func<string, string> resolveTemplatePath,
            Func<string, TemplateDefinitionInfo> readDefinitions,
            Func<string, Bitmap> readThumbnail)
        {
            // A null or empty list shows the message and returns null without building the form.
            if (presets == null || presets.Count == 0)
            {
                MessageBox.Show(
                    "No drawing resource presets are configured. Add one on the Drawing settings page.",
                    "Update drawing resources",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return null;
            }

            DialogTheme theme = DialogTheme.Get(inventorApp);
            using var form = new Form
            {
                Text = "Update drawing resources",
                StartPosition = FormStartPosition.CenterParent,
                ShowInTaskbar = false,
                MinimizeBox = false,
                ClientSize = new Size(640, 340),
                Padding = new Padding(8),
                BackColor = theme.FormBackground,
                ForeColor = theme.ContentForeground,
            };
            // DisplayMember makes the list show each preset's Name while its items stay the preset
            // objects.
            var list = new ListBox { Dock = DockStyle.Left, Width = 200, DisplayMember = nameof(UpdateDrawingResourcePreset.Name), BackColor = theme.ContentBackground, ForeColor = theme.ContentForeground };
            var details = new Label { Dock = DockStyle.Fill, Padding = new Padding(8, 0, 0, 0) };
            var preview = new PictureBox { Dock = DockStyle.Right, Width = 180, SizeMode = PictureBoxSizeMode.Zoom };
            var ok = new Button { Text = "Apply", DialogResult = DialogResult.OK, AutoSize = true, BackColor = theme.ButtonBackground, ForeColor = theme.ButtonForeground };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, AutoSize = true, BackColor = theme.ButtonBackground, ForeColor = theme.ButtonForeground };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            list.Items.AddRange(presets.ToArray<object>());

            list.SelectedIndexChanged += (s, e) =>
            {
                if (list.SelectedItem is not UpdateDrawingResourcePreset preset) return;
                // The resolver may map the stored path to a full one. A missing resolver, or one
                // that returns null, falls back to the stored path.
                string templatePath = resolveTemplatePath?.Invoke(preset.TemplatePath) ?? preset.TemplatePath;
                // The definitions and the thumbnail are read only for a template file that exists.
                // Otherwise the details show the stored path marked "(not found)".
                bool templateFound = !string.IsNullOrWhiteSpace(templatePath) && File.Exists(templatePath);
                // Here only FirstSheetSize is used, and a blank size leaves out the sheet size
                // line.
                TemplateDefinitionInfo info = templateFound ? readDefinitions?.Invoke(templatePath) : null;
                details.Text =
                    $"Template: {(templateFound ? templatePath : preset.TemplatePath + " (not found)")}\n" +
                    (info != null && !string.IsNullOrWhiteSpace(info.FirstSheetSize) ? $"Sheet size: {info.FirstSheetSize}\n" : string.Empty) +
                    $"Title block: {(preset.ApplyTitleBlock ? preset.TitleBlockDefinitionName : "unchanged")}\n" +
                    $"Border: {(preset.ApplyBorder ? preset.BorderDefinitionName : "unchanged")}\n" +
                    $"Update styles: {(preset.UpdateStyles ? "yes" : "no")}\n" +
                    $"Apply sheet size: {(preset.ApplySheetSize ? "yes" : "no")}\n" +
                    $"Reposition parts list: {(preset.RepositionPartsList ? "yes" : "no")}";
                // Each selection reads a new bitmap, so the previous one is disposed before it is
                // replaced.
                preview.Image?.Dispose();
                preview.Image = templateFound ? readThumbnail?.Invoke(templatePath) : null;
            };
            // Setting DialogResult closes the modal form, so a double-click acts like Apply.
            list.DoubleClick += (s, e) => form.DialogResult = DialogResult.OK;

            form.AcceptButton = ok;
            form.CancelButton = cancel;
            // The controls are docked in reverse order of adding: buttons at the bottom, the list
            // on the left, the preview on the right, and the details fill what is left.
            form.Controls.Add(details);
            form.Controls.Add(preview);
            form.Controls.Add(list);
            form.Controls.Add(buttons);
            // Selecting the first preset once the form is shown fills the details at once and
            // makes Apply return that preset when nothing else is picked.
            form.Shown += (s, e) => list.SelectedIndex = 0;

            // The selection is read while the form is still alive inside the using scope. Cancel
            // or closing the window gives null.
            return form.ShowDialog() == DialogResult.OK ? list.SelectedItem as UpdateDrawingResourcePreset : null;
        }
    }
}
