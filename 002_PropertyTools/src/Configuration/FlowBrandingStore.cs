/*
 * Branding settings, read from the Branding element of the main configuration file
 * (<Branding AboutPath="..."/>): for now only the path of a branded About text, which
 * AboutMarkdownResolver probes before its built-in candidates.
 */
using System.Xml;

namespace PropertyTools.Configuration
{
    public class FlowBranding
    {
        /// <summary>As written in the file; blank when not set.</summary>
        public string AboutPath { get; set; } = string.Empty;
    }

    public static class FlowBrandingStore
    {
        /// <summary>A missing or unreadable file gives empty branding, so the About lookup falls through.</summary>
        public static FlowBranding Load()
        {
            var branding = new FlowBranding();
            try
            {
                branding.AboutPath = PropertyToolsConfigurationStore.Load().BrandingAboutPath;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is XmlException || ex is FormatException)
            {
                PropertyTools.Utilities.PropertyToolsLog.Write("FlowBrandingStore", "Branding could not be read.", ex);
            }

            return branding;
        }

        /// <summary>A relative path is taken from the configuration folder; blank stays blank.</summary>
        public static string ResolveToAbsolutePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return string.Empty;
            return Path.IsPathRooted(path) ? path : Path.GetFullPath(Path.Combine(PropertyToolsConfigurationStore.ConfigDirectory, path));
        }
    }
}
