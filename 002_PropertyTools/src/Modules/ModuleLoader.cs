/*
 * Loads the add-in's modules from Modules/<Name>/*.dll beside the add-in and is their host: it
 * initializes each module with itself as IModuleHost, turns the modules' button descriptors into
 * host button definitions, enables them per document, passes the before-save event on and disposes
 * the modules at unload.
 */
using System.Drawing;
using System.Reflection;
using Inventor;
using PropertyTools.Configuration;
using PropertyTools.Utilities;

namespace PropertyTools.Modules
{
    internal sealed class ModuleLoader : IModuleHost, IDisposable
    {
        private const string LogSource = "ModuleLoader";

        private readonly Func<IDisposable> m_suppressDocumentChangeEvents;
        private readonly string m_clientId;
        private readonly string m_modulesDirectory;
        private readonly List<IPropertyToolsModule> m_modules = new List<IPropertyToolsModule>();
        private readonly Dictionary<string, string> m_moduleDirectories = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<(ModuleButtonDescriptor, ButtonDefinition)> m_buttons = new List<(ModuleButtonDescriptor, ButtonDefinition)>();
        private readonly List<(ButtonDefinition, ButtonDefinitionSink_OnExecuteEventHandler)> m_executeHandlers = new List<(ButtonDefinition, ButtonDefinitionSink_OnExecuteEventHandler)>();

        public ModuleLoader(Inventor.Application application, string clientId, string addInDirectory, Func<IDisposable> suppressDocumentChangeEvents)
        {
            m_suppressDocumentChangeEvents = suppressDocumentChangeEvents;
            InventorApp = application;
            m_clientId = clientId;
            m_modulesDirectory = Path.Combine(addInDirectory, "Modules");
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
            LoadModules();
            ReloadButtons();
        }

        public event EventHandler<DocumentSavingEventArgs> DocumentSaving;

        public Inventor.Application InventorApp { get; }

        public IReadOnlyList<IPropertyToolsModule> Modules => m_modules;

        /// <summary>
        /// Every module button with its host definition, split children included; RibbonSetup
        /// places the top-level ones and groups the children under their parent.
        /// </summary>
        public IReadOnlyList<(ModuleButtonDescriptor, ButtonDefinition)> ModuleButtons => m_buttons;

        public string GetConfigDirectory() => PropertyToolsConfigurationStore.ConfigDirectory;

        public string GetModuleDirectory(string moduleId)
        {
            return m_moduleDirectories.TryGetValue(moduleId ?? string.Empty, out string directory)
                ? directory
                : Path.Combine(m_modulesDirectory, moduleId ?? string.Empty);
        }

        public void Log(string message, Exception exception = null)
        {
            PropertyToolsLog.Write("Module", message, exception);
        }

        /// <summary>AddInServer's pause of the document-change refresh.</summary>
        public IDisposable SuppressDocumentChangeEvents() => m_suppressDocumentChangeEvents();

        /// <summary>Loads every IPropertyToolsModule of every DLL one folder below Modules/.</summary>
        private void LoadModules()
        {
            if (!Directory.Exists(m_modulesDirectory))
            {
                PropertyToolsLog.Write(LogSource, $"No modules folder at {m_modulesDirectory}.");
                return;
            }

            foreach (string moduleDirectory in Directory.GetDirectories(m_modulesDirectory).OrderBy(d => d, StringComparer.Ordinal))
            {
                foreach (string dllPath in Directory.GetFiles(moduleDirectory, "*.dll").OrderBy(f => f, StringComparer.Ordinal))
                {
                    LoadModulesFrom(moduleDirectory, dllPath);
                }
            }
        }

        private void LoadModulesFrom(string moduleDirectory, string dllPath)
        {
            Type[] types;
            try
            {
                // A DLL whose assembly is already loaded (the add-in's own dependencies copied
                // beside a module) is not loaded a second time.
                string assemblyName = AssemblyName.GetAssemblyName(dllPath).Name;
                Assembly assembly = FindLoadedAssembly(assemblyName) ?? Assembly.LoadFrom(dllPath);
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                types = exception.Types.Where(t => t != null).ToArray();
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write(LogSource, $"Loading {dllPath} failed.", exception);
                return;
            }

            foreach (Type type in types.Where(t => t.IsClass && !t.IsAbstract && typeof(IPropertyToolsModule).IsAssignableFrom(t)))
            {
                try
                {
                    var module = (IPropertyToolsModule)Activator.CreateInstance(type);
                    m_moduleDirectories[module.ModuleId] = moduleDirectory;
                    module.Initialize(this);
                    m_modules.Add(module);
                    PropertyToolsLog.Write(LogSource, $"Module loaded: {module.ModuleId} ({type.FullName}) from {dllPath}.");
                }
                catch (Exception exception)
                {
                    PropertyToolsLog.Write(LogSource, $"Creating module {type.FullName} failed.", exception);
                }
            }
        }

        /// <summary>
        /// A module's reference to the add-in or the host API resolves to the copy already loaded,
        /// so that both sides share one type for each interface.
        /// </summary>
        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            return FindLoadedAssembly(new AssemblyName(args.Name).Name);
        }

        private static Assembly FindLoadedAssembly(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
        }

        /// <summary>Deletes the module button definitions and makes them again from the descriptors.</summary>
        public void ReloadButtons()
        {
            DeleteButtons();

            foreach (IPropertyToolsModule module in m_modules)
            {
                IReadOnlyList<ModuleButtonDescriptor> descriptors;
                try
                {
                    descriptors = module.GetRibbonButtons() ?? Array.Empty<ModuleButtonDescriptor>();
                }
                catch (Exception exception)
                {
                    PropertyToolsLog.Write(LogSource, $"Module {module.ModuleId} ribbon buttons failed.", exception);
                    continue;
                }

                foreach (ModuleButtonDescriptor descriptor in descriptors)
                {
                    AddButton(descriptor);
                    foreach (ModuleButtonDescriptor child in descriptor.SplitSubButtons ?? Array.Empty<ModuleButtonDescriptor>())
                    {
                        AddButton(child);
                    }
                }
            }

            PropertyToolsLog.Write(LogSource, $"Module buttons: {string.Join(", ", m_buttons.Select(b => b.Item1.InternalName))}");
        }

        private void AddButton(ModuleButtonDescriptor descriptor)
        {
            try
            {
                ButtonDefinition button = InventorApp.CommandManager.ControlDefinitions.AddButtonDefinition(
                    descriptor.Label,
                    descriptor.InternalName,
                    CommandTypesEnum.kQueryOnlyCmdType,
                    m_clientId,
                    descriptor.Description,
                    descriptor.Tooltip,
                    LoadIcon(descriptor.IconFilePath, 16),
                    LoadIcon(descriptor.IconFilePath, 32),
                    ButtonDisplayEnum.kDisplayTextInLearningMode);
                ButtonDefinitionSink_OnExecuteEventHandler handler = context => OnButtonExecute(descriptor);
                button.OnExecute += handler;
                m_executeHandlers.Add((button, handler));
                m_buttons.Add((descriptor, button));
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write(LogSource, $"Creating button {descriptor.InternalName} failed.", exception);
            }
        }

        private void OnButtonExecute(ModuleButtonDescriptor descriptor)
        {
            try
            {
                descriptor.Execute?.Invoke();
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write(LogSource, $"Command {descriptor.InternalName} failed.", exception);
            }
        }

        /// <summary>The descriptor's icon file at the given size; a missing file gives no icon.</summary>
        private static Bitmap LoadIcon(string iconFilePath, int size)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(iconFilePath) || !System.IO.File.Exists(iconFilePath))
                {
                    return null;
                }

                using (var image = Image.FromFile(iconFilePath))
                {
                    return new Bitmap(image, size, size);
                }
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write(LogSource, $"Loading icon {iconFilePath} failed.", exception);
                return null;
            }
        }

        /// <summary>Sets each button's icons again from its file, as after a theme change.</summary>
        public void RefreshButtonAppearance()
        {
            foreach ((ModuleButtonDescriptor descriptor, ButtonDefinition button) in m_buttons)
            {
                button.StandardIcon = LoadIcon(descriptor.IconFilePath, 16);
                button.LargeIcon = LoadIcon(descriptor.IconFilePath, 32);
            }
        }

        /// <summary>Enables each button that its module enables for the document (null: none open).</summary>
        public void UpdateButtonStates(_Document document)
        {
            foreach ((ModuleButtonDescriptor descriptor, ButtonDefinition button) in m_buttons)
            {
                try
                {
                    button.Enabled = descriptor.ShouldEnable?.Invoke(document) ?? true;
                }
                catch (Exception exception)
                {
                    PropertyToolsLog.Write(LogSource, $"Button state of {descriptor.InternalName} failed.", exception);
                }
            }
        }

        /// <summary>Tells each module in turn that the document is about to be saved.</summary>
        public void RaiseDocumentSaving(Document document)
        {
            EventHandler<DocumentSavingEventArgs> handlers = DocumentSaving;
            if (handlers == null)
            {
                return;
            }

            var e = new DocumentSavingEventArgs(document);
            foreach (EventHandler<DocumentSavingEventArgs> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(this, e);
                }
                catch (Exception exception)
                {
                    PropertyToolsLog.Write(LogSource, "A module's save handler failed.", exception);
                }
            }
        }

        private void DeleteButtons()
        {
            foreach ((ButtonDefinition button, ButtonDefinitionSink_OnExecuteEventHandler handler) in m_executeHandlers)
            {
                try
                {
                    button.OnExecute -= handler;
                    button.Delete();
                }
                catch (Exception exception)
                {
                    PropertyToolsLog.Write(LogSource, "Deleting a module button failed.", exception);
                }
            }

            m_executeHandlers.Clear();
            m_buttons.Clear();
        }

        public void Dispose()
        {
            DeleteButtons();
            foreach (IPropertyToolsModule module in m_modules)
            {
                try
                {
                    module.Dispose();
                }
                catch (Exception exception)
                {
                    PropertyToolsLog.Write(LogSource, $"Disposing module {module.ModuleId} failed.", exception);
                }
            }

            m_modules.Clear();
            AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolve;
        }
    }
}
