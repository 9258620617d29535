/*
 * The contract between the add-in and the modules it loads from its Modules folder: a module
 * implements IPropertyToolsModule, gets an IModuleHost in Initialize, describes its ribbon buttons
 * with ModuleButtonDescriptor and may hand the settings dialog a page implementing
 * IModuleSettingsPage.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PropertyTools.Modules
{
    /// <summary>
    /// A module loaded by the add-in. The loader creates it, calls Initialize with itself as host,
    /// asks it for its ribbon buttons and its settings page, and disposes it at unload.
    /// </summary>
    public interface IPropertyToolsModule : IDisposable
    {
        string ModuleId { get; }
        string DisplayName { get; }
        void Initialize(IModuleHost host);
        IReadOnlyList<ModuleButtonDescriptor> GetRibbonButtons();
        Control CreateSettingsPage();
    }

    /// <summary>
    /// What the add-in offers its modules: the host application, the configuration and module
    /// folders, the log, the save notification and a pause of the document-change refresh.
    /// </summary>
    public interface IModuleHost
    {
        Inventor.Application InventorApp { get; }
        string GetConfigDirectory();
        string GetModuleDirectory(string moduleId);
        void Log(string message, Exception exception = null);
        event EventHandler<DocumentSavingEventArgs> DocumentSaving;
        IDisposable SuppressDocumentChangeEvents();
    }

    /// <summary>Raised to the modules before a document is saved.</summary>
    public class DocumentSavingEventArgs : EventArgs
    {
        public DocumentSavingEventArgs(Inventor.Document document)
        {
            Document = document;
        }

        public Inventor.Document Document { get; }
    }

    /// <summary>The environment tabs a button placed in them is limited to.</summary>
    public enum DocumentTabFilter
    {
        AllDocuments,
        DrawingDocument,
    }

    /// <summary>
    /// A ribbon button a module asks for; the loader turns each into a host button definition.
    /// ShouldEnable and ShouldDisplayInRibbon get the active document, or null when none is open.
    /// </summary>
    public class ModuleButtonDescriptor
    {
        public string InternalName { get; set; }
        public string Label { get; set; }
        public string Tooltip { get; set; }
        public string Description { get; set; }
        public string IconFilePath { get; set; }
        public string RibbonPanelName { get; set; }
        public string RibbonPanelInternalName { get; set; }
        public bool UseLargeIcon { get; set; }
        public bool PlaceInEnvironmentTabs { get; set; }
        public DocumentTabFilter EnvironmentTabFilter { get; set; }
        public Action Execute { get; set; }
        public Func<object, bool> ShouldEnable { get; set; }
        public Func<object, bool> ShouldDisplayInRibbon { get; set; }
        public string PreferredSplitChildInternalName { get; set; }
        public string PreferredSplitChildRegistryValueName { get; set; }
        public IReadOnlyList<ModuleButtonDescriptor> SplitSubButtons { get; set; } = Array.Empty<ModuleButtonDescriptor>();
    }

    /// <summary>A module's settings page; the settings dialog calls Save when the user accepts.</summary>
    public interface IModuleSettingsPage
    {
        void Save();
    }

    /// <summary>
    /// Implemented by a module that offers AutoSize; the expression picker of the property panel
    /// probes it for the panel's current document.
    /// </summary>
    public interface IAutoSizeCapable
    {
        (bool configured, bool isActive) GetAutoSizeInfo(Inventor.Document document);
        Bitmap GetAutoSizeSmallIcon();
        void RunAutoSize(Inventor.Document document);
        void DeactivateAutoSize(Inventor.Document document);
    }
}
