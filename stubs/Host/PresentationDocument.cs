// Stand-in for the CAD host (not rebuilt): a presentation document (.ipn) with its exploded views
// ("[explodedview <name>]" sections; the first is active unless one says active=true).
using Inventor;

namespace Host
{
    public partial class PresentationDocument : Document, Inventor.PresentationDocument
    {
        private readonly PresentationExplodedViews m_views;

        internal PresentationDocument(Application application) : base(application, DocumentTypeEnum.kPresentationDocumentObject)
        {
            SubType = "{76283A80-50DD-11D3-A7E3-00C04F79D7BC}";
            m_views = new PresentationExplodedViews();
        }

        internal override string DefaultBaseName => "Presentation";

        public PresentationExplodedView HostActiveExplodedView { get; set; }

        public Inventor.PresentationExplodedView ActiveExplodedView => HostActiveExplodedView;

        public Inventor.PresentationExplodedViews PresentationExplodedViews => m_views;

        public override IEnumerable<KeyValuePair<string, object>> BrowserItems() =>
            m_views.Items.Select(v => new KeyValuePair<string, object>(v.Name, (object)v));

        internal override void Load(HostFile file)
        {
            base.Load(file);
            foreach (HostFileSection section in file.All("explodedview"))
            {
                PresentationExplodedView view = new PresentationExplodedView(section.Name);
                m_views.Items.Add(view);
                if (section.Flag("active") || HostActiveExplodedView == null)
                {
                    HostActiveExplodedView = view;
                }
            }

            if (m_views.Count == 0)
            {
                HostActiveExplodedView = new PresentationExplodedView("Scene1");
                m_views.Items.Add(HostActiveExplodedView);
            }
        }

        internal override void Store(HostFile file, string folder)
        {
            base.Store(file, folder);
            foreach (PresentationExplodedView view in m_views.Items)
            {
                file.Add("explodedview", view.Name).Set("active", view == HostActiveExplodedView);
            }
        }
    }

    public partial class PresentationExplodedViews : HostCollection<PresentationExplodedView>, Inventor.PresentationExplodedViews
    {
        protected override string NameOf(PresentationExplodedView item) => item.Name;

        public Inventor.PresentationExplodedView this[object Index] => ItemAt(Index);
    }

    public partial class PresentationExplodedView : Inventor.PresentationExplodedView
    {
        /// <summary>
        /// A view here carries only a name. Inventor's exploded views also hold the tweaked
        /// component positions and the camera.
        /// </summary>
        internal PresentationExplodedView(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
