/*
 * Picks one of two fixed color palettes for the add-in's dialogs from the host's active theme and
 * returns it as an immutable value. Each dialog calls Get once while it builds itself and paints
 * its form and controls from the returned fields, so a theme change in the host only affects
 * dialogs opened afterwards. The dark palette is chosen only when the active theme's name contains
 * "dark" in any letter case. A null application, or any failure while reading the theme, gives the
 * light palette.
 */
using System;
using System.Drawing;

namespace ToolsModule.UI
{
    /// <summary>
    /// Resolved Colors set for a dialog, chosen according to the host
    /// Inventor's active theme, including Dark UI mode.
    /// </summary>
    internal readonly struct DialogTheme
    {
        internal Color FormBackground { get; init; }
        internal Color ContentBackground { get; init; }
        internal Color ContentForeground { get; init; }
        internal Color InputBackground { get; init; }
        internal Color SectionHeaderForeground { get; init; }
        internal Color ErrorForeground { get; init; }
        internal Color ButtonBackground { get; init; }
        internal Color ButtonForeground { get; init; }
        internal Color ButtonBorder { get; init; }
        internal Color RowAltBackground { get; init; }
        internal Color RowAltForeground { get; init; }
        /// <summary>
        /// Lets callers derive colors the palette does not hold, such as the window icon tint in
        /// the PNG options dialog.
        /// </summary>
        internal bool IsDarkMode { get; init; }

        internal static DialogTheme Get(Inventor.Application? invApp)
        {
            if (!IsDark(invApp))
            {
                // In the light palette, button colors follow the Windows system colors instead of
                // fixed values.
                return new DialogTheme
                {
                    IsDarkMode = false,
                    FormBackground = Color.FromArgb(245, 245, 245),
                    ContentBackground = Color.White,
                    ContentForeground = Color.FromArgb(32, 32, 32),
                    InputBackground = Color.White,
                    SectionHeaderForeground = Color.FromArgb(32, 32, 32),
                    ErrorForeground = Color.FromArgb(180, 0, 0),
                    ButtonBackground = SystemColors.Control,
                    ButtonForeground = SystemColors.ControlText,
                    ButtonBorder = SystemColors.ControlDark,
                    RowAltBackground = Color.FromArgb(230, 239, 250),
                    RowAltForeground = Color.FromArgb(32, 32, 32)
                };
            }

            return new DialogTheme
            {
                IsDarkMode = true,
                FormBackground = Color.FromArgb(53, 61, 75),
                ContentBackground = Color.FromArgb(72, 80, 95),
                ContentForeground = Color.FromArgb(220, 220, 220),
                InputBackground = Color.FromArgb(64, 72, 87),
                SectionHeaderForeground = Color.FromArgb(180, 200, 230),
                ErrorForeground = Color.FromArgb(255, 100, 100),
                ButtonBackground = Color.FromArgb(72, 80, 95),
                ButtonForeground = Color.FromArgb(235, 235, 235),
                ButtonBorder = Color.FromArgb(96, 104, 120),
                RowAltBackground = Color.FromArgb(80, 88, 104),
                RowAltForeground = Color.FromArgb(235, 235, 235)
            };
        }

        private static bool IsDark(Inventor.Application? invApp)
        {
            // Any exception raised while reading the theme counts as not dark, so the dialog still
            // opens with the light palette.
            try
            {
                // A null application gives an empty name and therefore the light palette.
                string? themeName = invApp?.ThemeManager.ActiveTheme.Name ?? string.Empty;
                // This is a substring match at any position, so every theme whose name merely
                // includes "dark" is treated as dark.
                return themeName.IndexOf("dark", StringComparison.OrdinalIgnoreCase) >= 0;
            }
            catch
            {
                return false;
            }
        }
    }
}
