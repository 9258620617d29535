/*
 * The tools module as the add-in loads it: its configuration file in the add-in's configuration
 * folder, one ribbon button per command (those with an Enabled option only while it is on), both
 * settings pages on one tab control, and the save hook. The commands live in the other parts of
 * this partial class.
 */
using System.Windows.Forms;
using Inventor;
using PropertyTools.Modules;
using ToolsModule.UI;

namespace ToolsModule;

public sealed partial class ToolsModuleMain : IPropertyToolsModule
{
    /// <summary>
    /// Combined with the host's configuration folder in Initialize; every command loads this file
    /// again on each run.
    /// </summary>
    private const string ModuleConfigFileName = "Tools_config.xml";
    private const string ToolsPanelDisplayName = "Tools";
    private const string ToolsPanelInternalName = "Tools:Tools:Panel";

    /// <summary>
    /// Null until Initialize runs. Dispose, Run, CreateSettingsPage and GetRibbonIconPath check for
    /// that case.
    /// </summary>
    private IModuleHost m_host;
    private string m_configPath;

    public string ModuleId => "Tools";

    public string DisplayName => "Tools";

    /// <summary>
    /// Must run before any button or command: it sets the configuration path they load from and
    /// hooks the save event that writes mass and AutoSize values.
    /// </summary>
    public void Initialize(IModuleHost host)
    {
        ArgumentNullException.ThrowIfNull(host);
        m_host = host;
        m_configPath = System.IO.Path.Combine(host.GetConfigDirectory(), ModuleConfigFileName);
        m_host.Log($"Tools module loaded. Config at {m_configPath}");
        host.DocumentSaving += OnDocumentSaving;
    }

    /// <summary>
    /// Unhooks the save event and closes the modeless Place from tabs window if it is still open,
    /// so neither outlives the module.
    /// </summary>
    public void Dispose()
    {
        if (m_host is not null)
            m_host.DocumentSaving -= OnDocumentSaving;
        if (m_placeFromTabsDialog is { IsDisposed: false })
            m_placeFromTabsDialog.Close();
    }

    /// <summary>
    /// The configuration is read when the buttons are requested, so an Enabled change shows on the
    /// next request. A missing section counts as enabled (?? true). Export PNG, Replace with
    /// selected and Create independent have no Enabled check and are always added.
    /// </summary>
    public IReadOnlyList<ModuleButtonDescriptor> GetRibbonButtons()
    {
        ToolsModuleConfiguration config = ToolsConfigStore.Load(m_configPath);
        var buttons = new List<ModuleButtonDescriptor>();

        if (config.PlaceFromTabs?.Enabled ?? true)
        {
            // This button goes on the Component panel; the others use the default Tools panel.
            buttons.Add(Button("PlaceFromTabs", "Place from tabs",
                "Places one of the other open parts or assemblies as a component.",
                "PlaceTab.png", PlaceFromTabs, IsAssembly, "Component", "Tools:Assembly:ComponentPanel"));
        }

        buttons.Add(Button("ExportPng", "Export PNG",
            "Saves the active view as a PNG image of the chosen width.",
            "ExportPNG.png", ExportPng, IsPartOrAssembly));
        buttons.Add(Button("ReplaceWithSelected", "Replace with selected",
            "Replaces every occurrence of the first selected component by the second selected one.",
            "ReplaceWithSelected.png", ReplaceWithSelected, IsAssembly));
        buttons.Add(Button("CreateIndependent", "Create independent",
            "Gives the selected component, and its drawing, a file of its own.",
            "CreateIndependent.png", CreateIndependent, IsAssembly));

        if (config.AutoSize?.Enabled ?? true)
        {
            buttons.Add(Button("AutoSize", "AutoSize",
                "Writes the bounding box size into the AutoSize parameters and activates AutoSize on the document.",
                "AutoSize.png", AutoSizeActiveDocument, IsPartOrAssembly));
        }
        if (config.CopyWithMates?.Enabled ?? true)
        {
            buttons.Add(Button("CopyWithMates", "Copy with mates",
                "Copies the selected component together with its constraints.",
                "CopyWithMates.png", CopyWithMates, IsAssembly));
        }

        if (config.EditWithMates?.Enabled ?? true)
        {
            buttons.Add(Button("EditWithMates", "Edit with mates",
                "Edits the values of the selected component's constraints.",
                "EditWithMates.png", EditWithMates, IsAssembly));
        }

        return buttons;
    }

    public Control CreateSettingsPage()
    {
        return new ToolsSettingsTabs(m_configPath, m_host?.InventorApp);
    }

    /// <summary>
    /// Every command is wrapped in Run, the tooltip doubles as the description, and the icon is
    /// null when its file is missing. The enable callback receives whatever document hint the host
    /// passes.
    /// </summary>
    private ModuleButtonDescriptor Button(
        string name, string label, string tooltip, string icon, Action execute, Func<object, bool> enable,
        string panelName = ToolsPanelDisplayName, string panelInternalName = ToolsPanelInternalName)
    {
        return new ModuleButtonDescriptor
        {
            InternalName = "Tools:Tools:" + name,
            Label = label,
            Tooltip = tooltip,
            Description = tooltip,
            IconFilePath = GetRibbonIconPath(icon),
            RibbonPanelName = panelName,
            RibbonPanelInternalName = panelInternalName,
            Execute = () => Run(label, execute),
            ShouldEnable = enable,
        };
    }

    /// <summary>Runs a command; a failure is logged and shown instead of reaching the host.</summary>
    private void Run(string label, Action execute)
    {
        // Any exception from a command ends here: it is logged and shown as a warning, so a failed
        // command does not reach the host.
        try
        {
            execute();
        }
        catch (Exception ex)
        {
            m_host?.Log(label + " failed.", ex);
            MessageBox.Show(ex.Message, label, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    private string GetRibbonIconPath(string fileName)
    {
        // Without a host the path is the bare file name, checked against the current directory.
        string path = System.IO.Path.Combine(m_host?.GetModuleDirectory(ModuleId) ?? string.Empty, fileName);
        return System.IO.File.Exists(path) ? path : null;
    }

    /// <summary>The file of the component an occurrence places.</summary>
    private static string FileOf(ComponentOccurrence occurrence) => ((Document)occurrence.Definition.Document).FullFileName;

    /// <summary>
    /// A hint that is not a Document gives null, which compares unequal, so the button is disabled.
    /// </summary>
    private static bool IsAssembly(object documentHint) =>
        (documentHint as Document)?.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject;

    /// <summary>
    /// A null type fails the pattern, so a hint that is not a Document also disables the button.
    /// </summary>
    private static bool IsPartOrAssembly(object documentHint) =>
        (documentHint as Document)?.DocumentType is DocumentTypeEnum.kPartDocumentObject or DocumentTypeEnum.kAssemblyDocumentObject;

    /// <summary>
    /// Both settings pages on one control for the add-in's settings window: Save saves each page,
    /// and each page writes back only its own sections.
    /// </summary>
    private sealed class ToolsSettingsTabs : TabControl, IModuleSettingsPage
    {
        private readonly ToolsSettingsPage m_toolsPage;
        private readonly ToolsOverflowSettingsPage m_autoSizePage;

        internal ToolsSettingsTabs(string configPath, Inventor.Application invApp)
        {
            Dock = DockStyle.Fill;
            m_toolsPage = new ToolsSettingsPage(configPath, invApp);
            m_autoSizePage = new ToolsOverflowSettingsPage(configPath);
            var toolsTab = new TabPage("Tools");
            toolsTab.Controls.Add(m_toolsPage);
            var autoSizeTab = new TabPage("AutoSize");
            autoSizeTab.Controls.Add(m_autoSizePage);
            TabPages.Add(toolsTab);
            TabPages.Add(autoSizeTab);
        }

        /// <summary>
        /// The Tools page saves first; if it throws, the AutoSize page is not saved.
        /// </summary>
        public void Save()
        {
            m_toolsPage.Save();
            m_autoSizePage.Save();
        }
    }
}
