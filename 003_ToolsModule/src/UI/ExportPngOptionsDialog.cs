/*
 * Modal form that collects PNG export settings: background mode, target width, save folder and
 * whether to hide work features. It is prefilled from an ExportPngOptions value, and the caller
 * reads the choices back through the read-only properties after ShowDialog returns. The
 * constructor sets fixed form chrome, resolves the theme once, tries to set a tinted window icon,
 * then places every control at absolute positions inside a fixed 520 by 258 client area. OK and
 * Cancel close the form through their DialogResult values; no validation runs on close apart from
 * the range the width spinner enforces.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace ToolsModule.UI
{
    internal sealed class ExportPngOptionsDialog : Form
    {
        private readonly RadioButton m_rbIncludeBackground = new();
        private readonly RadioButton m_rbTransparentBackground = new();
        private readonly NumericUpDown m_widthNumericUpDown = new();
        private readonly TextBox m_folderTextBox = new();
        private readonly CheckBox m_hideWorkFeaturesCheckBox = new();

        /// <summary>
        /// Both radio buttons share the form as their container, so checking one unchecks the
        /// other, and exactly one is checked after construction.
        /// </summary>
        internal bool TransparentBackground => m_rbTransparentBackground.Checked;
        /// <summary>
        /// The spinner keeps the value between 100 and 20000, so the cast always fits in an int;
        /// any fraction is truncated toward zero.
        /// </summary>
        internal int WidthPixels => (int)m_widthNumericUpDown.Value;
        /// <summary>
        /// The text is trimmed on read, so leading or trailing spaces typed or pasted into the box
        /// never reach the caller; an empty box returns an empty string.
        /// </summary>
        internal string TargetFolder => m_folderTextBox.Text.Trim();

        internal bool HideWorkFeatures => m_hideWorkFeaturesCheckBox.Checked;

        internal ExportPngOptionsDialog(ExportPngOptions defaults, Inventor.Application? invApp = null)
        {
            // Fails fast on a null defaults object before any control is configured.
            ArgumentNullException.ThrowIfNull(defaults);

            Text = "PNG Export Options";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            AutoSize = false;
            // Every control position below is absolute and computed against this client size, so
            // changing it means revisiting the layout offsets.
            ClientSize = new Size(520, 258);
            ShowInTaskbar = false;

            DialogTheme theme = DialogTheme.Get(invApp);
            BackColor = theme.FormBackground;
            ForeColor = theme.ContentForeground;

            // Runs before the layout, so a missing or unreadable image only leaves the default
            // window icon in place.
            TrySetDialogIcon("ExportPNG.png", theme);

            InitializeLayout(defaults, theme);
        }

        private void TrySetDialogIcon(string imageFileName, DialogTheme theme)
        {
            // Null means the image was found in none of the probed folders, and the form keeps its
            // default icon.
            string? imagePath = ResolveImagePath(imageFileName);
            if (imagePath is null)
            {
                return;
            }

            try
            {
                using Bitmap source = new(imagePath);
                // The tint mirrors the text contrast: light gray on the dark palette, dark gray on
                // the light one.
                Color iconColor = theme.IsDarkMode ? Color.FromArgb(220, 220, 220) : Color.FromArgb(60, 60, 60);
                using Bitmap iconBitmap = CreateThemedButtonBitmap(source, 16, iconColor);
                // GetHicon creates a separate icon handle, so disposing both bitmaps at the end of
                // the block does not affect the window icon.
                IntPtr iconHandle = iconBitmap.GetHicon();
                Icon = Icon.FromHandle(iconHandle);
            }
            catch
            {
                // Window icon must never block dialog open.
            }
        }

        private void InitializeLayout(ExportPngOptions defaults, DialogTheme t)
        {
            // A 16 px margin on each side gives a usable width of 520 - 32 = 488.
            int contentLeft = 16;
            int contentWidth = ClientSize.Width - (contentLeft * 2);

            Label backgroundLabel = SectionLabel("Background", new Point(contentLeft, 12), t);

            m_rbIncludeBackground.Text = "Include background";
            m_rbIncludeBackground.Location = new Point(16, 30);
            m_rbIncludeBackground.AutoSize = true;
            m_rbIncludeBackground.ForeColor = t.ContentForeground;
            m_rbIncludeBackground.BackColor = t.FormBackground;
            m_rbIncludeBackground.AccessibleName = "Include background";

            m_rbTransparentBackground.Text = "Transparent background";
            m_rbTransparentBackground.Location = new Point(16, 52);
            m_rbTransparentBackground.AutoSize = true;
            m_rbTransparentBackground.ForeColor = t.ContentForeground;
            m_rbTransparentBackground.BackColor = t.FormBackground;
            m_rbTransparentBackground.AccessibleName = "Transparent background";

            // One radio button is always checked up front, so TransparentBackground reflects the
            // defaults even if the user never touches the group.
            if (defaults.TransparentBackground)
            {
                m_rbTransparentBackground.Checked = true;
            }
            else
            {
                m_rbIncludeBackground.Checked = true;
            }

            Label resolutionLabel = SectionLabel("Resolution", new Point(16, 82), t);

            Label widthLabel = new()
            {
                Text = "Width (px):",
                Location = new Point(16, 102),
                AutoSize = true,
                ForeColor = t.ContentForeground
            };

            m_widthNumericUpDown.Location = new Point(100, 99);
            m_widthNumericUpDown.Size = new Size(100, 23);
            // Minimum and Maximum are set before Value because assigning a value outside the
            // current range throws. The clamp applies the same range to the defaults: for example,
            // a stored width of 50 becomes 100 and 30000 becomes 20000.
            m_widthNumericUpDown.Minimum = 100;
            m_widthNumericUpDown.Maximum = 20000;
            // The arrows step by 100 px, while any typed value within the range is kept.
            m_widthNumericUpDown.Increment = 100;
            m_widthNumericUpDown.Value = Math.Clamp(defaults.WidthPixels, 100, 20000);
            m_widthNumericUpDown.AccessibleName = "PNG width pixels";
            m_widthNumericUpDown.BackColor = t.InputBackground;
            m_widthNumericUpDown.ForeColor = t.ContentForeground;
            m_widthNumericUpDown.BorderStyle = BorderStyle.FixedSingle;

            Label heightLabel = new()
            {
                Text = "Height: auto (preserves aspect ratio)",
                Location = new Point(210, 102),
                AutoSize = true,
                ForeColor = t.ContentForeground
            };

            Label folderLabel = new()
            {
                Text = "Save folder:",
                Location = new Point(16, 140),
                AutoSize = true,
                ForeColor = t.ContentForeground
            };

            m_folderTextBox.Text = defaults.TargetFolder;
            m_folderTextBox.Location = new Point(100, 137);
            // A width of 488 - 84 - 38 = 366 leaves room for the browse button, which starts at
            // 100 + 366 + 4 = 470 and ends at 500, 20 px from the right edge.
            m_folderTextBox.Size = new Size(contentWidth - 84 - 38, 23);
            m_folderTextBox.AccessibleName = "PNG save folder";
            m_folderTextBox.BackColor = t.InputBackground;
            m_folderTextBox.ForeColor = t.ContentForeground;
            m_folderTextBox.BorderStyle = BorderStyle.FixedSingle;

            Button btnBrowse = CreateButton("…", new Point(100 + m_folderTextBox.Width + 4, 136), new Size(30, 25), t);
            btnBrowse.AccessibleName = "Browse save folder";
            btnBrowse.Click += BtnBrowse_Click;

            m_hideWorkFeaturesCheckBox.Text = "Hide work features (Object Visibility) during export";
            m_hideWorkFeaturesCheckBox.Location = new Point(16, 172);
            m_hideWorkFeaturesCheckBox.AutoSize = true;
            m_hideWorkFeaturesCheckBox.Checked = defaults.HideWorkFeatures;
            m_hideWorkFeaturesCheckBox.ForeColor = t.ContentForeground;
            m_hideWorkFeaturesCheckBox.BackColor = t.FormBackground;
            m_hideWorkFeaturesCheckBox.AccessibleName = "Hide work features during export";
            m_hideWorkFeaturesCheckBox.AccessibleDescription = "Temporarily hides all work features, sketches and UCS items during export.";
            // OK sits at 520 - 16 - 196 = 308 and Cancel at 406; each is 90 px wide, leaving an 8
            // px gap and a right edge at 496.
            Button btnOk = CreateButton("OK", new Point(ClientSize.Width - 16 - 196, 223), new Size(90, 28), t);
            btnOk.DialogResult = DialogResult.OK;
            btnOk.AccessibleName = "OK";
            Button btnCancel = CreateButton("Cancel", new Point(ClientSize.Width - 16 - 98, 223), new Size(90, 28), t);
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.AccessibleName = "Cancel";

            // Enter triggers OK and Esc triggers Cancel, matching the DialogResult each button
            // sets.
            AcceptButton = btnOk;
            CancelButton = btnCancel;

            // Controls are added in visual order, which also becomes their default tab order.
            Controls.AddRange(new Control[]
            {
                backgroundLabel,
                m_rbIncludeBackground,
                m_rbTransparentBackground,
                resolutionLabel,
                widthLabel,
                m_widthNumericUpDown,
                heightLabel,
                folderLabel,
                m_folderTextBox,
                btnBrowse,
                m_hideWorkFeaturesCheckBox,
                btnOk,
                btnCancel
            });
        }

        private static Label SectionLabel(string text, Point location, DialogTheme t)
        {
            // Each call creates a bold copy of the default system font for its own label.
            return new Label
            {
                Text = text,
                Location = location,
                AutoSize = true,
                Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold),
                ForeColor = t.SectionHeaderForeground
            };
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
            // Flat style is what makes FlatAppearance.BorderColor apply, so the border follows the
            // palette.
            btn.FlatAppearance.BorderColor = t.ButtonBorder;
            return btn;
        }

        /// <summary>
        /// Starts the picker at the typed folder when it exists, otherwise at My Documents. The
        /// text box changes only when the user confirms with OK, so cancelling keeps whatever was
        /// typed.
        /// </summary>
        private void BtnBrowse_Click(object? sender, EventArgs e)
        {
            using FolderBrowserDialog dialog = new()
            {
                Description = "Select PNG save folder",
                UseDescriptionForTitle = true,
                SelectedPath = Directory.Exists(m_folderTextBox.Text)
                    ? m_folderTextBox.Text
                    : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
            };

            // Passing this form as owner keeps the picker above it and blocks the form while the
            // picker is open.
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                m_folderTextBox.Text = dialog.SelectedPath;
            }
        }

        private static string? ResolveImagePath(string imageFileName)
        {
            // Probes three locations in order and returns the first hit: the application base
            // folder, its Modules\Tools subfolder, then the folder of this assembly; it returns
            // null when none has the file.
            string outputPath = Path.Combine(AppContext.BaseDirectory, imageFileName);
            if (File.Exists(outputPath))
            {
                return outputPath;
            }

            string moduleFolderPath = Path.Combine(AppContext.BaseDirectory, "Modules", "Tools", imageFileName);
            if (File.Exists(moduleFolderPath))
            {
                return moduleFolderPath;
            }

            // Falls back to the base folder when the assembly location has no directory part.
            string assemblyFolder = Path.GetDirectoryName(typeof(ExportPngOptionsDialog).Assembly.Location) ?? AppContext.BaseDirectory;
            string alternatePath = Path.Combine(assemblyFolder, imageFileName);
            return File.Exists(alternatePath) ? alternatePath : null;
        }

        private static Bitmap CreateThemedButtonBitmap(Bitmap source, int size, Color iconColor)
        {
            // The output is always size by size in 32-bit ARGB, whatever the source's dimensions
            // or format; the caller owns and disposes it.
            Bitmap output = new(size, size, PixelFormat.Format32bppArgb);
            using Graphics graphics = Graphics.FromImage(output);
            using ImageAttributes attributes = new();

            // The matrix removes every contribution of the source's red, green and blue, keeps its
            // alpha, and adds the target color through the translation row, so the image becomes a
            // one-color silhouette. Example: with iconColor 220,220,220 each translation term is
            // 220 / 255 ≈ 0.863, so every pixel comes out as 220,220,220 with its original alpha.
            ColorMatrix matrix = new()
            {
                Matrix00 = 0f,
                Matrix11 = 0f,
                Matrix22 = 0f,
                Matrix33 = 1f,
                Matrix40 = iconColor.R / 255f,
                Matrix41 = iconColor.G / 255f,
                Matrix42 = iconColor.B / 255f,
                Matrix44 = 1f
            };

            attributes.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
            // Clearing to transparent keeps pixels outside the source's opaque shape see-through.
            graphics.Clear(Color.Transparent);
            // Bicubic high-quality interpolation keeps edges smooth when a larger source is shrunk
            // to 16 px.
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            // The whole source rectangle is stretched into the square target, so a non-square
            // source is distorted rather than letterboxed.
            graphics.DrawImage(source,
                new Rectangle(0, 0, size, size),
                0,
                0,
                source.Width,
                source.Height,
                GraphicsUnit.Pixel,
                attributes);
            return output;
        }
    }
}
