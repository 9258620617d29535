// Stand-in for the CAD host (not rebuilt): the collection of open documents. Open reads a
// stand-in document file (HostFile), Add creates one (from a template file when given); both
// raise the host's open/new events (kBefore with no document, kAfter with it) and activate a
// visible document between the two. Opening a file that is already open returns the same object.
using Inventor;

namespace Host
{
    public partial class Documents : HostCollection<Document>, Inventor.Documents
    {
        private readonly Application m_application;
        private readonly Dictionary<DocumentTypeEnum, int> m_newCounters = new Dictionary<DocumentTypeEnum, int>();

        internal Documents(Application application)
        {
            m_application = application;
        }

        public IReadOnlyList<Document> HostItems => m_items;

        public Inventor._Document this[int Index] => ItemAt(Index);

        protected override string NameOf(Document item) => item.FullFileName;

        public Inventor.DocumentsEnumerator VisibleDocuments => new DocumentsEnumerator(m_items.Where(d => d.Visible));

        public static DocumentTypeEnum TypeOfFile(string fileName)
        {
            switch (Path.GetExtension(fileName ?? "").ToLowerInvariant())
            {
                case ".ipt": return DocumentTypeEnum.kPartDocumentObject;
                case ".iam": return DocumentTypeEnum.kAssemblyDocumentObject;
                case ".idw":
                case ".dwg": return DocumentTypeEnum.kDrawingDocumentObject;
                case ".ipn": return DocumentTypeEnum.kPresentationDocumentObject;
                default: throw HostErrors.InvalidArgument("Not a document file: " + fileName);
            }
        }

        public static string ExtensionOf(DocumentTypeEnum type)
        {
            switch (type)
            {
                case DocumentTypeEnum.kPartDocumentObject: return ".ipt";
                case DocumentTypeEnum.kAssemblyDocumentObject: return ".iam";
                case DocumentTypeEnum.kDrawingDocumentObject: return ".idw";
                case DocumentTypeEnum.kPresentationDocumentObject: return ".ipn";
                default: throw HostErrors.InvalidArgument("Unsupported document type " + type + ".");
            }
        }

        internal Document Create(DocumentTypeEnum type)
        {
            switch (type)
            {
                case DocumentTypeEnum.kPartDocumentObject: return new PartDocument(m_application);
                case DocumentTypeEnum.kAssemblyDocumentObject: return new AssemblyDocument(m_application);
                case DocumentTypeEnum.kDrawingDocumentObject: return new DrawingDocument(m_application);
                case DocumentTypeEnum.kPresentationDocumentObject: return new PresentationDocument(m_application);
                default: throw HostErrors.InvalidArgument("Unsupported document type " + type + ".");
            }
        }

        public Document FindOpen(string fullFileName)
        {
            if (string.IsNullOrEmpty(fullFileName))
            {
                return null;
            }

            string full = Path.GetFullPath(fullFileName);
            return m_items.FirstOrDefault(d => d.FullFileName.Length > 0 && string.Equals(Path.GetFullPath(d.FullFileName), full, StringComparison.Ordinal));
        }

        public Inventor._Document Open(string FullDocumentName, bool OpenVisible = true) => OpenDocument(FullDocumentName, OpenVisible);

        /// <summary>Opens a stand-in document file (or returns the open one) and activates it when visible.</summary>
        public Document OpenDocument(string fullDocumentName, bool openVisible = true)
        {
            if (string.IsNullOrWhiteSpace(fullDocumentName))
            {
                throw HostErrors.InvalidArgument("No file name.");
            }

            string full = Path.GetFullPath(fullDocumentName);
            Document document = FindOpen(full);
            if (document == null)
            {
                if (!File.Exists(full))
                {
                    throw HostErrors.Fail("File not found: " + full);
                }

                DocumentTypeEnum type = TypeOfFile(full);
                m_application.HostApplicationEvents.RaiseOpenDocument(null, full, EventTimingEnum.kBefore);
                document = Create(type);
                document.FullFileName = full;
                document.Visible = openVisible;
                document.Load(HostFile.Read(full));
                document.Dirty = false;
                m_items.Add(document);
                m_application.OnDocumentsChanged();

                // A visible document is active by the time the host reports it opened.
                if (openVisible)
                {
                    m_application.Activate(document);
                }

                m_application.HostApplicationEvents.RaiseOpenDocument(document, full, EventTimingEnum.kAfter);
                return document;
            }

            // Activating shows a hidden document first.
            if (openVisible)
            {
                m_application.Activate(document);
            }

            return document;
        }

        public Inventor._Document Add(DocumentTypeEnum DocumentType, string TemplateFileName = "", bool CreateVisible = true) =>
            AddDocument(DocumentType, TemplateFileName, CreateVisible);

        /// <summary>Creates a new unsaved document, from a stand-in template file when one is named.</summary>
        public Document AddDocument(DocumentTypeEnum documentType, string templateFileName = "", bool createVisible = true)
        {
            Document document = Create(documentType);
            if (!string.IsNullOrEmpty(templateFileName))
            {
                if (!File.Exists(templateFileName))
                {
                    throw HostErrors.Fail("Template not found: " + templateFileName);
                }

                if (TypeOfFile(templateFileName) != documentType)
                {
                    throw HostErrors.InvalidArgument("The template is not a " + documentType + ".");
                }
            }

            m_newCounters.TryGetValue(documentType, out int counter);
            m_newCounters[documentType] = ++counter;
            m_application.HostApplicationEvents.RaiseNewDocument(null, EventTimingEnum.kBefore);
            // With no template file the new document starts empty in this stub, unlike Inventor,
            // which builds it from the default template for its type.
            if (!string.IsNullOrEmpty(templateFileName))
            {
                document.Load(HostFile.Read(templateFileName));
            }

            document.FullFileName = "";
            document.DisplayName = document.DefaultBaseName + counter;
            document.Visible = createVisible;
            document.Dirty = true;
            m_items.Add(document);
            m_application.OnDocumentsChanged();
            if (createVisible)
            {
                m_application.Activate(document);
            }

            m_application.HostApplicationEvents.RaiseNewDocument(document, EventTimingEnum.kAfter);
            return document;
        }

        internal void Remove(Document document) => m_items.Remove(document);

        public void CloseAll(bool SkipSave = false)
        {
            foreach (Document document in m_items.ToList())
            {
                document.Close(SkipSave);
            }
        }
    }

    public partial class DocumentsEnumerator : HostCollection<Document>, Inventor.DocumentsEnumerator
    {
        public DocumentsEnumerator(IEnumerable<Document> documents)
        {
            m_items.AddRange(documents);
        }

        public Inventor.Document this[int Index] => ItemAt(Index);
    }
}
