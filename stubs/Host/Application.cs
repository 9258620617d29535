// Stand-in for the CAD host (not rebuilt): the application object. It owns the open documents, the
// active document, the event sources, the user interface manager and the command manager. Create
// it with `new Application()` (tests need no window), open or add documents through Documents,
// make one active with Activate, and save through the document.
using Inventor;

namespace Host
{
    public partial class Application : Inventor.Application
    {
        private readonly Documents m_documents;
        private readonly ApplicationEvents m_applicationEvents = new ApplicationEvents();
        private readonly UserInterfaceManager m_userInterfaceManager;
        private readonly CommandManager m_commandManager;
        private readonly TransientGeometry m_transientGeometry = new TransientGeometry();
        private readonly TransientObjects m_transientObjects = new TransientObjects();
        private readonly TransactionManager m_transactionManager;
        private Document m_activeDocument;

        public Application()
        {
            m_documents = new Documents(this);
            m_userInterfaceManager = new UserInterfaceManager();
            m_commandManager = new CommandManager(this);
            m_transactionManager = new TransactionManager();
        }

        /// <summary>The window whose handle is MainFrameHWND; set by the start program.</summary>
        public System.Windows.Forms.IWin32Window MainWindow { get; set; }

        /// <summary>Raised after the active document changed (the start program follows it).</summary>
        public event EventHandler ActiveDocumentChanged;

        /// <summary>Raised after a document was opened, added or closed.</summary>
        public event EventHandler DocumentsChanged;

        public Inventor.Document ActiveDocument => m_activeDocument;

        public Document ActiveHostDocument => m_activeDocument;

        public Inventor.Documents Documents => m_documents;

        public Documents HostDocuments => m_documents;

        public Inventor.ApplicationEvents ApplicationEvents => m_applicationEvents;

        public ApplicationEvents HostApplicationEvents => m_applicationEvents;

        public Inventor.UserInterfaceManager UserInterfaceManager => m_userInterfaceManager;

        public UserInterfaceManager HostUserInterfaceManager => m_userInterfaceManager;

        public Inventor.CommandManager CommandManager => m_commandManager;

        public CommandManager HostCommandManager => m_commandManager;

        public Inventor.TransientGeometry TransientGeometry => m_transientGeometry;

        public Inventor.TransientObjects TransientObjects => m_transientObjects;

        public Inventor.TransactionManager TransactionManager => m_transactionManager;

        public bool SilentOperation { get; set; }

        public string StatusBarText { get; set; } = "";

        /// <summary>
        /// Gives zero whenever no MainWindow has been set, while Inventor's MainFrameHWND is the
        /// handle of its own main window.
        /// </summary>
        public IntPtr MainFrameHWND => MainWindow?.Handle ?? IntPtr.Zero;

        /// <summary>Makes a document the active one: deactivate/activate events, kBefore then kAfter.</summary>
        public void Activate(Document document)
        {
            if (ReferenceEquals(document, m_activeDocument))
            {
                return;
            }

            if (document != null && !m_documents.HostItems.Contains(document))
            {
                throw HostErrors.Fail("The document is closed.");
            }

            if (document != null && !document.Visible)
            {
                document.Visible = true;
                OnDocumentsChanged();
            }

            Document previous = m_activeDocument;
            if (previous != null)
            {
                m_applicationEvents.RaiseDeactivateDocument(previous, EventTimingEnum.kBefore);
            }

            if (document != null)
            {
                m_applicationEvents.RaiseActivateDocument(document, EventTimingEnum.kBefore);
            }

            m_activeDocument = document;
            if (previous != null)
            {
                m_applicationEvents.RaiseDeactivateDocument(previous, EventTimingEnum.kAfter);
            }

            if (document != null)
            {
                m_applicationEvents.RaiseActivateDocument(document, EventTimingEnum.kAfter);
            }

            ActiveDocumentChanged?.Invoke(this, EventArgs.Empty);
            ChangeEnvironment(Environment.For(document));
        }

        private Environment m_environment = Environment.For(null);

        private void ChangeEnvironment(Environment environment)
        {
            if (environment.InternalName == m_environment.InternalName)
            {
                return;
            }

            UserInterfaceEvents events = m_userInterfaceManager.HostUserInterfaceEvents;
            events.RaiseEnvironmentChange(environment, EnvironmentStateEnum.kActivateEnvironmentState, EventTimingEnum.kBefore);
            m_environment = environment;
            events.RaiseEnvironmentChange(environment, EnvironmentStateEnum.kActivateEnvironmentState, EventTimingEnum.kAfter);
        }

        /// <summary>Sets what the user selected in the active document: OnUnSelect for what left the selection, OnSelect for what joined it.</summary>
        public void Select(IEnumerable<object> selection)
        {
            Document document = m_activeDocument ?? throw HostErrors.Fail("No active document.");
            List<object> wanted = selection?.Where(o => o != null).Distinct().ToList() ?? new List<object>();
            List<object> removed = document.HostSelectSet.Items.Where(o => !wanted.Contains(o)).ToList();
            List<object> added = wanted.Where(o => !document.HostSelectSet.Items.Contains(o)).ToList();
            foreach (object item in removed)
            {
                document.HostSelectSet.Remove(item);
            }

            if (removed.Count > 0)
            {
                m_commandManager.HostUserInputEvents.RaiseUnSelect(removed);
            }

            foreach (object item in added)
            {
                document.HostSelectSet.Select(item);
            }

            if (added.Count > 0)
            {
                m_commandManager.HostUserInputEvents.RaiseSelect(added);
            }
        }

        /// <summary>The user points at an item (null: at nothing): OnPreSelect or OnStopPreSelect.</summary>
        public void PreSelect(object item)
        {
            if (item == null)
            {
                m_commandManager.HostUserInputEvents.RaiseStopPreSelect();
            }
            else
            {
                m_commandManager.HostUserInputEvents.RaisePreSelect(item);
            }
        }

        /// <summary>Raised after a document changed (its items, values or dirty flag).</summary>
        public event EventHandler<DocumentEventArgs> DocumentChanged;

        internal void OnDocumentsChanged() => DocumentsChanged?.Invoke(this, EventArgs.Empty);

        internal void OnDocumentChanged(Document document) => DocumentChanged?.Invoke(this, new DocumentEventArgs(document));

        internal void OnDocumentClosed(Document document) => OnDocumentsChanged();

        /// <summary>Tells the add-in that an application option changed (kBefore, kAfter).</summary>
        public void ChangeOptions(Action change = null)
        {
            m_applicationEvents.RaiseApplicationOptionChange(EventTimingEnum.kBefore);
            change?.Invoke();
            m_applicationEvents.RaiseApplicationOptionChange(EventTimingEnum.kAfter);
        }
    }

    public partial class ApplicationAddInSite : Inventor.ApplicationAddInSite
    {
        private readonly Application m_application;

        public ApplicationAddInSite(Application application)
        {
            m_application = application;
        }

        public Inventor.Application Application => m_application;
    }

    /// <summary>An environment of the host (ZeroDoc, Part, Assembly, Drawing, Presentation).</summary>
    public partial class Environment : Inventor.Environment
    {
        private static readonly Dictionary<string, Environment> s_environments = new Dictionary<string, Environment>();

        private Environment(string internalName, string displayName)
        {
            InternalName = internalName;
            DisplayName = displayName;
        }

        public string InternalName { get; }

        public string DisplayName { get; }

        public static Environment For(Inventor._Document document)
        {
            (string name, string display) = document?.DocumentType switch
            {
                DocumentTypeEnum.kPartDocumentObject => ("PMxPartEnvironment", "Part"),
                DocumentTypeEnum.kAssemblyDocumentObject => ("AMxAssemblyEnvironment", "Assembly"),
                DocumentTypeEnum.kDrawingDocumentObject => ("DLxDrawingEnvironment", "Drawing"),
                DocumentTypeEnum.kPresentationDocumentObject => ("PRxPresentationEnvironment", "Presentation"),
                _ => ("ZRxZeroDocEnvironment", "ZeroDoc"),
            };
            lock (s_environments)
            {
                if (!s_environments.TryGetValue(name, out Environment environment))
                {
                    environment = new Environment(name, display);
                    s_environments.Add(name, environment);
                }

                return environment;
            }
        }
    }

    public sealed partial class DocumentEventArgs : EventArgs
    {
        public DocumentEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }
}
