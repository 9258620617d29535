/*
 * The colours of the property panel and its dialogs, one palette per host theme. A palette whose
 * Background is dark (brightness below 0.5) counts as the dark palette.
 */
using System.Drawing;

namespace PropertyTools.Utilities
{
    /// <summary>
    /// Holds twenty colours with public setters; Light and Dark are shared static instances, so
    /// assigning a property on either one changes it for every user of that palette.
    /// </summary>
    internal sealed class PanelColors
    {
        /// <summary>
        /// The Background of 245,245,245 gives a brightness of 245/255, about 0.96, so this palette
        /// is never taken for the dark one.
        /// </summary>
        public static readonly PanelColors Light = new PanelColors
        {
            Background = Color.FromArgb(245, 245, 245),
            SurfaceBackground = Color.White,
            HeaderBackground = Color.FromArgb(230, 230, 230),
            ToolbarBackground = Color.FromArgb(238, 238, 238),
            Accent = Color.FromArgb(0, 120, 215),
            LabelText = Color.FromArgb(64, 64, 64),
            ForegroundText = Color.FromArgb(30, 30, 30),
            TextBoxBackground = Color.White,
            TextBoxForeground = Color.FromArgb(30, 30, 30),
            ReadOnlyTextBoxBackground = Color.FromArgb(240, 240, 240),
            ReadOnlyTextBoxForeground = Color.FromArgb(110, 110, 110),
            ComboBoxBackground = Color.White,
            ComboBoxForeground = Color.FromArgb(30, 30, 30),
            ButtonBackground = Color.FromArgb(225, 225, 225),
            ButtonForeground = Color.FromArgb(30, 30, 30),
            ButtonBorder = Color.FromArgb(173, 173, 173),
            ButtonHoverBackground = Color.FromArgb(229, 241, 251),
            ButtonPressedBackground = Color.FromArgb(204, 228, 247),
            EditorBorder = Color.FromArgb(171, 173, 179),
            ReadOnlyEditorBorder = Color.FromArgb(204, 204, 204)
        };

        /// <summary>
        /// The Background of 59,68,83 gives a brightness of (83 + 59) / 2 / 255, about 0.28, which
        /// is below 0.5, so it counts as dark.
        /// </summary>
        public static readonly PanelColors Dark = new PanelColors
        {
            Background = Color.FromArgb(59, 68, 83),
            SurfaceBackground = Color.FromArgb(49, 57, 70),
            HeaderBackground = Color.FromArgb(42, 49, 61),
            ToolbarBackground = Color.FromArgb(52, 60, 74),
            Accent = Color.FromArgb(0, 150, 230),
            LabelText = Color.FromArgb(210, 214, 220),
            ForegroundText = Color.FromArgb(235, 238, 242),
            TextBoxBackground = Color.FromArgb(34, 40, 50),
            TextBoxForeground = Color.FromArgb(235, 238, 242),
            ReadOnlyTextBoxBackground = Color.FromArgb(52, 60, 74),
            ReadOnlyTextBoxForeground = Color.FromArgb(150, 158, 170),
            ComboBoxBackground = Color.FromArgb(34, 40, 50),
            ComboBoxForeground = Color.FromArgb(235, 238, 242),
            ButtonBackground = Color.FromArgb(70, 80, 96),
            ButtonForeground = Color.FromArgb(235, 238, 242),
            ButtonBorder = Color.FromArgb(95, 106, 124),
            ButtonHoverBackground = Color.FromArgb(84, 96, 116),
            ButtonPressedBackground = Color.FromArgb(98, 112, 134),
            EditorBorder = Color.FromArgb(95, 106, 124),
            ReadOnlyEditorBorder = Color.FromArgb(72, 82, 98)
        };

        /// <summary>
        /// This is the only colour the light-or-dark test reads, so a custom palette is classed by
        /// this value alone.
        /// </summary>
        public Color Background { get; set; }
        public Color SurfaceBackground { get; set; }
        public Color HeaderBackground { get; set; }
        public Color ToolbarBackground { get; set; }
        /// <summary>
        /// The Accent is a slightly brighter blue in Dark (0,150,230) than in Light (0,120,215).
        /// </summary>
        public Color Accent { get; set; }
        public Color LabelText { get; set; }
        public Color ForegroundText { get; set; }
        public Color TextBoxBackground { get; set; }
        public Color TextBoxForeground { get; set; }
        /// <summary>
        /// In Light, read-only boxes sit on 240 grey against the white of editable ones; in Dark,
        /// they take the toolbar colour 52,60,74 instead of 34,40,50.
        /// </summary>
        public Color ReadOnlyTextBoxBackground { get; set; }
        public Color ReadOnlyTextBoxForeground { get; set; }
        public Color ComboBoxBackground { get; set; }
        public Color ComboBoxForeground { get; set; }
        /// <summary>
        /// Dark lightens the button as its state advances: 70,80,96 at rest, 84,96,116 on hover and
        /// 98,112,134 when pressed; Light uses pale blues for hover and pressed.
        /// </summary>
        public Color ButtonBackground { get; set; }
        public Color ButtonForeground { get; set; }
        public Color ButtonBorder { get; set; }
        public Color ButtonHoverBackground { get; set; }
        public Color ButtonPressedBackground { get; set; }
        /// <summary>
        /// In Dark, EditorBorder equals ButtonBorder (95,106,124), while ReadOnlyEditorBorder is
        /// dimmer so that read-only fields recede.
        /// </summary>
        public Color EditorBorder { get; set; }
        public Color ReadOnlyEditorBorder { get; set; }
    }
}
