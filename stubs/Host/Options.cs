// Stand-in for the CAD host (not rebuilt): the application's options and settings objects:
// general options (user name), file options and the active design project (templates folder),
// the theme, the software version and the material asset library.
using Inventor;

namespace Host
{
    public partial class Application
    {
        private GeneralOptions m_generalOptions;
        private FileOptions m_fileOptions;
        private DesignProjectManager m_designProjectManager;
        private ThemeManager m_themeManager;
        private AssetLibraries m_assetLibraries;

        public object GeneralOptions => m_generalOptions ??= new GeneralOptions();

        public Inventor.FileOptions FileOptions => m_fileOptions ??= new FileOptions(this);

        public Inventor.DesignProjectManager DesignProjectManager => m_designProjectManager ??= new DesignProjectManager(this);

        public Inventor.ThemeManager ThemeManager => m_themeManager ??= new ThemeManager();

        public Inventor.AssetLibraries AssetLibraries => m_assetLibraries ??= new AssetLibraries();

        public Inventor.SoftwareVersion SoftwareVersion { get; } = new SoftwareVersion();

        /// <summary>The templates folder; the stand-in writes an empty template of each kind there when missing.</summary>
        public string TemplatesPath
        {
            get
            {
                string path = m_templatesPath ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates");
                EnsureTemplates(path);
                return path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            }
            set => m_templatesPath = value;
        }

        private string m_templatesPath;

        private void EnsureTemplates(string folder)
        {
            try
            {
                Directory.CreateDirectory(folder);
                foreach (DocumentTypeEnum type in new[] { DocumentTypeEnum.kPartDocumentObject, DocumentTypeEnum.kAssemblyDocumentObject, DocumentTypeEnum.kDrawingDocumentObject, DocumentTypeEnum.kPresentationDocumentObject })
                {
                    string file = Path.Combine(folder, "Standard" + Host.Documents.ExtensionOf(type));
                    if (!File.Exists(file))
                    {
                        HostFile template = new HostFile();
                        m_documents.Create(type).Store(template, folder);
                        template.Write(file);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>Switches the theme as the user does in the options: option change kBefore/kAfter.</summary>
        public void SetTheme(string name) => ChangeOptions(() => ((ThemeManager)ThemeManager).ActiveThemeName = name);
    }

    public partial class GeneralOptions
    {
        public string UserName { get; set; } = System.Environment.UserName;
    }

    public partial class FileOptions : Inventor.FileOptions
    {
        private readonly Application m_application;

        internal FileOptions(Application application)
        {
            m_application = application;
        }

        public string TemplatesPath => m_application.TemplatesPath;
    }

    public partial class DesignProjectManager : Inventor.DesignProjectManager
    {
        internal DesignProjectManager(Application application)
        {
            ActiveDesignProject = new DesignProject(application);
        }

        public ObjectTypeEnum Type => (ObjectTypeEnum)50360576;

        public Inventor.DesignProject ActiveDesignProject { get; }
    }

    public partial class DesignProject : Inventor.DesignProject
    {
        private readonly Application m_application;

        internal DesignProject(Application application)
        {
            m_application = application;
        }

        public ObjectTypeEnum Type => (ObjectTypeEnum)50360832;

        public string TemplatesPath
        {
            get => m_application.TemplatesPath;
            set => m_application.TemplatesPath = value;
        }
    }

    public partial class ThemeManager : Inventor.ThemeManager
    {
        private readonly Dictionary<string, Theme> m_themes = new Dictionary<string, Theme>();

        public string ActiveThemeName { get; set; } = "LightTheme";

        public Inventor.Theme ActiveTheme
        {
            get
            {
                if (!m_themes.TryGetValue(ActiveThemeName, out Theme theme))
                {
                    theme = new Theme(ActiveThemeName);
                    m_themes.Add(ActiveThemeName, theme);
                }

                return theme;
            }
        }
    }

    public partial class Theme : Inventor.Theme
    {
        internal Theme(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public partial class SoftwareVersion : Inventor.SoftwareVersion
    {
        public string DisplayVersion { get; set; } = "2025.2";
    }

    public partial class AssetLibraries : HostCollection<AssetLibrary>, Inventor.AssetLibraries
    {
        internal AssetLibraries()
        {
            m_items.Add(new AssetLibrary("Inventor Material Library",
                "Aluminum 6061", "Brass, Soft Yellow", "Copper", "Generic", "Rubber", "ABS Plastic",
                "Stainless Steel", "Steel", "Steel, Galvanized", "Steel, Mild", "Wood (Pine)"));
        }

        protected override string NameOf(AssetLibrary item) => item.DisplayName;

        public Inventor.AssetLibrary this[object Index] => ItemAt(Index);
    }

    public partial class AssetLibrary : Inventor.AssetLibrary
    {
        internal AssetLibrary(string displayName, params string[] materials)
        {
            DisplayName = displayName;
            MaterialAssets = new AssetsEnumerator(materials.Select(m => new Asset(m)));
        }

        public string DisplayName { get; }

        public Inventor.AssetsEnumerator MaterialAssets { get; }
    }

    public partial class AssetsEnumerator : HostCollection<Asset>, Inventor.AssetsEnumerator
    {
        internal AssetsEnumerator(IEnumerable<Asset> assets)
        {
            m_items.AddRange(assets);
        }

        protected override string NameOf(Asset item) => item.DisplayName;

        public Inventor.Asset this[object Index] => ItemAt(Index);
    }

    public partial class Asset : Inventor.Asset
    {
        internal Asset(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; }
    }
}
