/*
 * Stores per-user string settings in the registry so the last drawing and dimension commands
 * survive between sessions. LoadString and SaveString each open and dispose the key on every call,
 * and share only the fixed key path and value names.
 */
using System;
using System.Runtime.Versioning;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using DrawingModule.UI;
using Inventor;
using PropertyTools;
using PropertyTools.Modules;
using Point2d = Inventor.Point2d;
using Screen = System.Windows.Forms.Screen;
using TextBox = System.Windows.Forms.TextBox;

namespace DrawingModule
{
    internal static class DrawingRegistryOptions
    {
        // Per-user settings under the PropertyExtensions registry key.
        private const string RegistryRootPath = @"Software\Autodesk\InventorConfig\PropertyExtensions\DrawingModule";

        internal const string LastUsedMakeDrawingButtonValueName = "LastUsedMakeDrawingButton";
        internal const string LastUsedDimensionButtonValueName = "LastUsedDimensionButton";

        /// <summary>
        /// Never throws: a missing key, a missing or non-string value, or any read error all return
        /// an empty string.
        /// </summary>
        internal static string LoadString(string valueName)
        {
            try
            {
                using var registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegistryRootPath);
                return registryKey?.GetValue(valueName) as string ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        internal static void SaveString(string valueName, string value)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(valueName);

            // Blank values are skipped, so an earlier stored choice is never overwritten with
            // nothing.
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            // CreateSubKey opens the key or creates it on first save; unlike LoadString, errors
            // here reach the caller.
            using var registryKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistryRootPath);
            registryKey?.SetValue(valueName, value, Microsoft.Win32.RegistryValueKind.String);
        }
    }
}
