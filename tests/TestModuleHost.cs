/*
 * Minimal module host for module tests: directory lookups come from the given config directory,
 * log messages are dropped, and change suppression gives back null. Tests fire DocumentSaving
 * themselves through RaiseSaving.
 */
using PropertyTools.Modules;

namespace PropertyTools.Tests
{
    /// <summary>The add-in's side of the module contract, as far as the drawing and tools modules use it.</summary>
    internal sealed class TestModuleHost : IModuleHost
    {
        public TestModuleHost(string configDirectory, Inventor.Application app = null)
        {
            ConfigDirectory = configDirectory;
            InventorApp = app;
        }

        public string ConfigDirectory { get; }
        public Inventor.Application InventorApp { get; }
        public string GetConfigDirectory() => ConfigDirectory;
        /// <summary>
        /// With ConfigDirectory "/c" and id "Tools" this gives "/c/Modules/Tools".
        /// </summary>
        public string GetModuleDirectory(string moduleId) => Path.Combine(ConfigDirectory, "Modules", moduleId);
        public void Log(string message, Exception exception = null) { }
        public event EventHandler<DocumentSavingEventArgs> DocumentSaving;
        /// <summary>
        /// A using block over null skips Dispose, so callers that wrap work in this still run.
        /// </summary>
        public IDisposable SuppressDocumentChangeEvents() => null;
        /// <summary>
        /// With no subscribers the null-conditional call does nothing.
        /// </summary>
        public void RaiseSaving(Inventor.Document document) => DocumentSaving?.Invoke(this, new DocumentSavingEventArgs(document));
    }
}
