/*
 * Picks the About markdown path by probing an ordered list of locations through the supplied
 * fileExists check, returning the first match or an empty string.
 */
namespace PropertyTools.UI;

using System;
using System.IO;

internal static class AboutMarkdownResolver
{
    /// <summary>
    /// configurationDirectory may be null or blank; its two candidates then become empty strings
    /// and are skipped, so only the Resources paths are probed.
    /// </summary>
    internal static string ResolveMarkdownPath(string addInDirectory, string configurationDirectory, Func<string, bool> fileExists)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(addInDirectory);
        ArgumentNullException.ThrowIfNull(fileExists);

        // The branded path is checked before any candidate, so an existing branded file overrides
        // even a configuration About2.md.
        string brandedPath = Configuration.FlowBrandingStore.ResolveToAbsolutePath(
            Configuration.FlowBrandingStore.Load().AboutPath);
        if (!string.IsNullOrWhiteSpace(brandedPath) && fileExists(brandedPath))
        {
            return brandedPath;
        }

        string resourcesDirectory = Path.Combine(addInDirectory, "Resources");
        string[] candidates =
        {
            string.IsNullOrWhiteSpace(configurationDirectory) ? string.Empty : Path.Combine(configurationDirectory, "About2.md"),
            Path.Combine(resourcesDirectory, "About2.md"),
            string.IsNullOrWhiteSpace(configurationDirectory) ? string.Empty : Path.Combine(configurationDirectory, "About.md"),
            Path.Combine(resourcesDirectory, "About.md")
        };

        foreach (string candidate in candidates)
        {
            if (!string.IsNullOrWhiteSpace(candidate) && fileExists(candidate))
            {
                return candidate;
            }
        }

        return string.Empty;
    }
}
