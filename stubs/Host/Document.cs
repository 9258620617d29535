// Stand-in for the CAD host (not rebuilt): what every document kind shares: file name, display
// name, property sets, selection, dirty flag, activate/save/close with the host's events, and the
// property-set part of the stand-in file format ("[document]" and "[propertyset <name>]").
using Inventor;

namespace Host
{
    public abstract partial class Document : Inventor.Document
    {
        private readonly Application m_application;
        private string m_fullFileName = "";
        private string m_displayName;
        private bool m_displayNameOverridden;

        protected Document(Application application, DocumentTypeEnum type)
        {
            m_application = application;
            DocumentType = type;
            HostPropertySets = new PropertySets(this);
            HostSelectSet = new SelectSet(this);
        }

        public Application HostApplication => m_application;

        public Inventor.Application Parent => m_application;

        public DocumentTypeEnum DocumentType { get; }

        internal abstract string DefaultBaseName { get; }

        public string SubType { get; set; } = "";

        public bool Visible { get; set; } = true;

        public bool Dirty { get; set; }

        public PropertySets HostPropertySets { get; }

        public Inventor.PropertySets PropertySets => HostPropertySets;

        public SelectSet HostSelectSet { get; }

        public Inventor.SelectSet SelectSet => HostSelectSet;

        /// <summary>The host's object type number for this kind of object.</summary>
        public virtual ObjectTypeEnum Type => (ObjectTypeEnum)(50331648 + (int)DocumentType);

        /// <summary>A part's or assembly's picture of its range boxes, drawn as a view's bitmap is (the host hands a COM picture); none for other documents.</summary>
        public object Thumbnail
        {
            get
            {
                IEnumerable<Box> boxes = this switch
                {
                    PartDocument part => new[] { part.HostDefinition.HostRangeBox },
                    AssemblyDocument assembly => assembly.HostDefinition.HostOccurrences.Items.Select(o => o.HostRangeBox),
                    _ => null,
                };
                return boxes == null ? null : ToolsViewImage.Draw(128, 128, true, boxes.Select(b => (b.MinPoint.X, b.MinPoint.Y, b.MaxPoint.X, b.MaxPoint.Y)));
            }
        }

        /// <summary>Recomputes the document: nothing to compute in the stand-in, so it only ends RequiresUpdate.</summary>
        public virtual void Update()
        {
            RequiresUpdate = false;
        }

        public string FullFileName
        {
            get => m_fullFileName;
            set => m_fullFileName = value ?? "";
        }

        public string DisplayName
        {
            get => m_displayNameOverridden || m_fullFileName.Length == 0 ? m_displayName ?? DefaultBaseName : Path.GetFileName(m_fullFileName);
            set
            {
                m_displayName = value;
                m_displayNameOverridden = m_fullFileName.Length > 0;
            }
        }

        public string FileName => m_fullFileName;

        public void Activate() => m_application.Activate(this);

        /// <summary>Raises OnDocumentChange (kBefore, change, kAfter) and marks the document dirty.</summary>
        public void Change(Action change = null, CommandTypesEnum reasons = default)
        {
            m_application.HostApplicationEvents.RaiseDocumentChange(this, EventTimingEnum.kBefore, reasons);
            change?.Invoke();
            Dirty = true;
            m_application.HostApplicationEvents.RaiseDocumentChange(this, EventTimingEnum.kAfter, reasons);
            m_application.OnDocumentChanged(this);
        }

        public void Save()
        {
            if (m_fullFileName.Length == 0)
            {
                throw HostErrors.Fail("The document has no file name yet; use SaveAs.");
            }

            SaveTo(m_fullFileName);
        }

        public void SaveAs(string FileName, bool SaveCopyAs)
        {
            if (string.IsNullOrWhiteSpace(FileName))
            {
                throw HostErrors.InvalidArgument("No file name.");
            }

            string full = Path.GetFullPath(FileName);
            // This stub refuses a path whose extension names another format, while Inventor's
            // SaveAs with SaveCopyAs true exports through a translator to formats such as STEP or
            // PDF.
            if (Documents.TypeOfFile(full) != DocumentType)
            {
                throw HostErrors.InvalidArgument("The extension does not fit a " + DocumentType + ".");
            }

            if (SaveCopyAs)
            {
                HostFile copy = new HostFile();
                Store(copy, Path.GetDirectoryName(full));
                copy.Write(full);
                return;
            }

            m_fullFileName = full;
            m_displayNameOverridden = false;
            SaveTo(full);
            m_application.OnDocumentsChanged();
        }

        private void SaveTo(string path)
        {
            m_application.HostApplicationEvents.RaiseSaveDocument(this, EventTimingEnum.kBefore);
            HostFile file = new HostFile();
            Store(file, Path.GetDirectoryName(path));
            file.Write(path);
            Dirty = false;
            m_application.HostApplicationEvents.RaiseSaveDocument(this, EventTimingEnum.kAfter);
        }

        public void Close(bool SkipSave = false)
        {
            if (!m_application.HostDocuments.Items.Contains(this))
            {
                throw HostErrors.Fail("The document is closed.");
            }

            // The active document hands over to the last other visible one before it closes.
            if (ReferenceEquals(m_application.ActiveHostDocument, this))
            {
                m_application.Activate(m_application.HostDocuments.HostItems.LastOrDefault(d => d != this && d.Visible));
            }

            string name = m_fullFileName;
            m_application.HostApplicationEvents.RaiseCloseDocument(this, name, EventTimingEnum.kBefore);
            if (!SkipSave && Dirty && name.Length > 0)
            {
                Save();
            }

            HostSelectSet.Clear();
            m_application.HostDocuments.Remove(this);
            m_application.HostApplicationEvents.RaiseCloseDocument(this, name, EventTimingEnum.kAfter);
            m_application.OnDocumentClosed(this);
        }

        /// <summary>The items that the start program lists for this document (occurrences, views...).</summary>
        public virtual IEnumerable<KeyValuePair<string, object>> BrowserItems() => Enumerable.Empty<KeyValuePair<string, object>>();

        internal virtual void Load(HostFile file)
        {
            HostFileSection header = file.First("document");
            if (header != null)
            {
                SubType = header.Text("subtype", SubType);
            }

            foreach (HostFileSection section in file.All("propertyset"))
            {
                HostPropertySets.Load(section);
            }

            HostModelStates.Load(file);
        }

        internal virtual void Store(HostFile file, string folder)
        {
            file.Add("document").Set("type", DocumentType.ToString()).Set("subtype", SubType);
            HostPropertySets.Store(file);
            HostModelStates.Store(file);
        }

        /// <summary>A referenced file's path as stored: relative to the document's folder when below it.</summary>
        protected static string RelativePath(string folder, string path)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(folder))
            {
                return path ?? "";
            }

            string prefix = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(prefix, StringComparison.Ordinal) ? full.Substring(prefix.Length) : full;
        }

        protected string ResolvePath(string stored)
        {
            if (string.IsNullOrEmpty(stored) || Path.IsPathRooted(stored) || m_fullFileName.Length == 0)
            {
                return stored ?? "";
            }

            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(m_fullFileName), stored));
        }

        /// <summary>Opens a referenced document invisibly (or returns the open one); a missing file gives an empty document of that name.</summary>
        protected Document OpenReferenced(string path)
        {
            Document open = m_application.HostDocuments.FindOpen(path);
            if (open != null)
            {
                return open;
            }

            if (File.Exists(path))
            {
                return m_application.HostDocuments.OpenDocument(path, false);
            }

            Document missing = m_application.HostDocuments.Create(Documents.TypeOfFile(path));
            missing.FullFileName = path;
            missing.Visible = false;
            missing.IsMissing = true;
            return missing;
        }

        /// <summary>True for a referenced file that was not found.</summary>
        public bool IsMissing { get; private set; }

        public override string ToString() => DisplayName;
    }

    public partial class SelectSet : HostCollection<object>, Inventor.SelectSet
    {
        private readonly Document m_document;

        internal SelectSet(Document document)
        {
            m_document = document;
        }

        public Inventor._Document Parent => m_document;

        public object this[int Index] => ItemAt(Index);

        public void Select(object Entity)
        {
            if (Entity != null && !m_items.Contains(Entity))
            {
                m_items.Add(Entity);
            }
        }

        public void Remove(object Entity) => m_items.Remove(Entity);

        public void Clear() => m_items.Clear();
    }
}
