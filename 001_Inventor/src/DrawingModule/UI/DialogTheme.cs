/*
 * Chooses one of two fixed colour palettes for dialogs, light or dark, by checking whether the
 * host application's active theme name contains "dark". Get reads the theme through late binding
 * and passes the result to FromDark. FromDark can also be called directly with a known flag, and
 * the returned struct cannot be changed after it is built.
 */
using System;
using System.Drawing;

namespace DrawingModule.UI;

internal readonly struct DialogTheme
{
    internal Color FormBackground { get; init; }
    internal Color ContentBackground { get; init; }
    internal Color ContentForeground { get; init; }
    internal Color SectionHeaderForeground { get; init; }
    internal Color SuccessForeground { get; init; }
    internal Color InProgressForeground { get; init; }
    internal Color ErrorForeground { get; init; }
    internal Color ButtonBackground { get; init; }
    internal Color ButtonForeground { get; init; }
    internal Color ButtonBorder { get; init; }
    internal bool IsDarkMode { get; init; }

    /// <summary>
    /// Never throws: if reading the host theme fails for any reason, IsDark returns false and the
    /// light palette is used.
    /// </summary>
    internal static DialogTheme Get(object invApp) => FromDark(IsDark(invApp));

    internal static DialogTheme FromDark(bool dark)
    {
        // The light palette takes its button colours from the Windows system colours, while the
        // dark palette uses fixed RGB values throughout.
        if (!dark)
            return new DialogTheme
            {
                FormBackground = Color.FromArgb(245, 245, 245),
                ContentBackground = Color.White,
                ContentForeground = Color.FromArgb(32, 32, 32),
                SectionHeaderForeground = Color.FromArgb(32, 32, 32),
                SuccessForeground = Color.Green,
                InProgressForeground = Color.FromArgb(100, 160, 255),
                ErrorForeground = Color.FromArgb(180, 0, 0),
                ButtonBackground = SystemColors.Control,
                ButtonForeground = SystemColors.ControlText,
                ButtonBorder = SystemColors.ControlDark,
                IsDarkMode = false
            };

        return new DialogTheme
        {
            FormBackground = Color.FromArgb(53, 61, 75),
            ContentBackground = Color.FromArgb(72, 80, 95),
            ContentForeground = Color.FromArgb(220, 220, 220),
            SectionHeaderForeground = Color.FromArgb(180, 200, 230),
            SuccessForeground = Color.FromArgb(140, 220, 140),
            InProgressForeground = Color.FromArgb(150, 200, 255),
            ErrorForeground = Color.FromArgb(255, 175, 140),
            ButtonBackground = Color.FromArgb(72, 80, 95),
            ButtonForeground = Color.FromArgb(235, 235, 235),
            ButtonBorder = Color.FromArgb(96, 104, 120),
            IsDarkMode = true
        };
    }

    private static bool IsDark(object invApp)
    {
        try
        {
            dynamic app = invApp;
            // The match ignores case and looks anywhere in the name, so a theme named "Dark Blue"
            // gives index 0 and counts as dark. A null name becomes empty, so IndexOf returns -1
            // and the light palette is chosen.
            return ((string)(app.ThemeManager.ActiveTheme.Name ?? string.Empty))
                .IndexOf("dark", StringComparison.OrdinalIgnoreCase) >= 0;
        }
        catch
        {
            return false;
        }
    }
}
