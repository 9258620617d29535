// Stand-in for the CAD host (not rebuilt): loads the add-in as the host does. PropertyTools.dll is
// read from a folder by reflection (no compile-time reference), PropertyTools.AddInServer is
// created and activated through ApplicationAddInServer with an add-in site; Ready raises OnReady,
// Quit raises OnQuit and deactivates. Tests use it without a window loop.
using System.Reflection;
using Inventor;

namespace Host
{
    public sealed partial class AddInHost : IDisposable
    {
        public const string AddInAssemblyName = "PropertyTools.dll";
        public const string AddInServerTypeName = "PropertyTools.AddInServer";

        private AddInHost(Application application, ApplicationAddInServer server)
        {
            Application = application;
            Server = server;
        }

        public Application Application { get; }

        public ApplicationAddInServer Server { get; }

        public bool IsActive { get; private set; }

        /// <summary>The folder of the host's own assembly (where the build puts the add-in).</summary>
        public static string DefaultFolder => Path.GetDirectoryName(typeof(AddInHost).Assembly.Location);

        /// <summary>Loads the add-in from the folder and activates it (FirstTime = true).</summary>
        public static AddInHost Load(Application application, string folder = null)
        {
            string path = Path.Combine(folder ?? DefaultFolder, AddInAssemblyName);
            Assembly assembly = Assembly.LoadFrom(path);
            Type serverType = assembly.GetType(AddInServerTypeName, throwOnError: true);
            ApplicationAddInServer server = (ApplicationAddInServer)Activator.CreateInstance(serverType);
            AddInHost host = new AddInHost(application, server);
            server.Activate(new ApplicationAddInSite(application), true);
            host.IsActive = true;
            return host;
        }

        /// <summary>The host finished starting: OnReady (kAfter).</summary>
        public void Ready() => Application.HostApplicationEvents.RaiseReady(EventTimingEnum.kAfter);

        /// <summary>The host quits: OnQuit (kBefore), the documents close unsaved, the add-in is deactivated.</summary>
        public void Quit()
        {
            if (!IsActive)
            {
                return;
            }

            Application.HostApplicationEvents.RaiseQuit(EventTimingEnum.kBefore);
            Application.HostDocuments.CloseAll(true);
            Deactivate();
        }

        public void Deactivate()
        {
            if (!IsActive)
            {
                return;
            }

            IsActive = false;
            Server.Deactivate();
        }

        public void Dispose() => Deactivate();
    }
}
