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
            m_userInterfaceManager = new UserInterfaceManager(this);
            m_commandManager = new CommandManager(this);
            m_transactionManager = new TransactionManager(this);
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

        public IntPtr MainFrameHWND => MainWindow?.Handle ?? IntPtr.Zero;

        /// <summary>Makes a document the active one: deactivate/activate events, kBefore then kAfter.</summary>
        public void Activate(Document document)
        {
            if (ReferenceEquals(document, m_activeDocument))
            {
                return;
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
        }

        internal void OnDocumentsChanged() => DocumentsChanged?.Invoke(this, EventArgs.Empty);

        internal void OnDocumentClosed(Document document)
        {
            if (ReferenceEquals(document, m_activeDocument))
            {
                Activate(m_documents.HostItems.LastOrDefault(d => d.Visible));
                if (ReferenceEquals(document, m_activeDocument))
                {
                    m_activeDocument = null;
                    ActiveDocumentChanged?.Invoke(this, EventArgs.Empty);
                }
            }

            OnDocumentsChanged();
        }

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
}
