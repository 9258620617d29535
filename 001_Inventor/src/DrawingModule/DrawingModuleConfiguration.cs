/*
 * The drawing module's settings as kept in Drawing_config.xml: the default template, the save
 * flags, the per-category Make drawing(s) defaults, the Make one drawing defaults and the Update
 * drawing resources presets. DrawingConfigStore reads and writes the file with XmlSerializer.
 */
using System.Xml.Serialization;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PropertyTools.Tests")]

namespace DrawingModule
{
    /// <summary>
    /// The root element XmlSerializer reads and writes. It builds the object with this
    /// parameterless constructor and then sets only the elements present in the file, so a property
    /// missing from the file keeps the initializer value shown here.
    /// </summary>
    public class DrawingModuleConfiguration
    {
        public string TemplatePath { get; set; } = string.Empty;
        public bool UpdateCopiedPropertiesOnSave { get; set; }
        public bool CheckViewLabelPosOnSave { get; set; }
        /// <summary>
        /// This is the one save flag whose initializer is true, so it reads as on when the file
        /// does not mention it.
        /// </summary>
        public bool BatchSaveAfterCreation { get; set; } = true;
        /// <summary>
        /// The list starts empty, so after Load the mappings are just those listed in the file.
        /// </summary>
        public List<CategoryTemplateMapping> CategoryTemplateMappings { get; set; } = new List<CategoryTemplateMapping>();
        /// <summary>
        /// This property has no initializer, so it is null when the file has no such element.
        /// MakeDrawingOptionsDialog replaces null defaults with a fresh CategoryTemplateMapping.
        /// </summary>
        public CategoryTemplateMapping MakeOneDrawingDefaults { get; set; }
        public List<UpdateDrawingResourcePreset> UpdateDrawingResourcePresets { get; set; } = new List<UpdateDrawingResourcePreset>();
    }

    /// <summary>
    /// The Make drawing(s) options of one document category. The defaults are those the category
    /// defaults dialog starts with. A null sheet size or orientation label keeps the template's.
    /// </summary>
    public class CategoryTemplateMapping
    {
        public string CategoryName { get; set; } = string.Empty;
        public string TemplatePath { get; set; } = string.Empty;
        /// <summary>
        /// Kept as text. MakeDrawingOptionsDialog turns it into an option with
        /// DrawingModule.ParseScaleMode and offers NsEnIso, BestFit and DefinedInDrawing.
        /// </summary>
        public string LayoutScaleMode { get; set; } = "NsEnIso";
        public string LayoutSheetName { get; set; } = "Layout";
        public string PresentationSheetName { get; set; } = "Presentation";
        public string SheetSizeLabel { get; set; }
        public string OrientationLabel { get; set; }
        /// <summary>
        /// MakeDrawingOptionsDialog edits this in the range 0 to 6, break symbols in 1 to 3, break
        /// display level in 1 to 10 and break gap in 1 to 50 mm. A stored value outside its range
        /// is only clamped in the box.
        /// </summary>
        public int ProfilesPrecision { get; set; }
        public int ProfilesBreakSymbolCount { get; set; } = 1;
        public int ProfilesBreakDisplayLevel { get; set; } = 5;
        public double ProfilesBreakGapMm { get; set; } = 7;
        public bool BaseViewShaded { get; set; } = true;
        public bool CreateBaseView { get; set; } = true;
        public bool CreateSideView { get; set; }
        public bool IsoViewShaded { get; set; } = true;
        public bool CreateIsoView { get; set; } = true;
        public bool PlacePartsList { get; set; } = true;
        public bool AutoDimension { get; set; } = true;
        public bool ModelDimensions { get; set; }
        public bool ApplyIsoExtentDimensions { get; set; }
        public bool ViewLabelVisibility { get; set; } = true;
        public bool ShowProgress { get; set; } = true;
        public bool MakeIndividualProfileViews { get; set; }
        public bool ProfilesHiddenLinesRemoved { get; set; }
        public bool ProfilesOverridePrecision { get; set; } = true;
        public bool CreatePresentationSheet { get; set; }
        public bool PresentationViewShaded { get; set; }
        public bool PresentationPartsList { get; set; }
        public bool ProfilesBreakStructural { get; set; } = true;
        public bool BreakView { get; set; } = true;
        public bool BreakIsoView { get; set; } = true;
        public bool PlaceSheetMetalViews { get; set; }
        public bool ShowFrontSideView { get; set; } = true;
        public bool ShowFlatPatternView { get; set; } = true;
        public bool SheetMetalHiddenLinesRemoved { get; set; } = true;
        public bool MakeScaleBigger { get; set; }
        public bool PlaceOtherPartViews { get; set; }
        public bool OtherPartsShowFrontSideView { get; set; } = true;
        public bool OtherPartsHiddenLinesRemoved { get; set; }
        public bool OtherPartsShowIsoView { get; set; } = true;
        public bool OtherPartsIsoShaded { get; set; }
        public bool OtherPartsApplyIsoExtentDimensions { get; set; }
        public bool MakeOtherPartScaleBigger { get; set; }
        public bool PlaceAssemblyViews { get; set; }
        public bool AssemblyShowFrontSideView { get; set; } = true;
        public bool AssemblyHiddenLinesRemoved { get; set; }
        public bool AssemblyShowIsoView { get; set; } = true;
        public bool AssemblyIsoShaded { get; set; }
        public bool AssemblyApplyIsoExtentDimensions { get; set; }
        public bool MakeAssemblyScaleBigger { get; set; }

        /// <summary>
        /// Every property is a string, int, double or bool, so the memberwise copy shares nothing
        /// mutable. Editing the copy leaves the original as it was.
        /// </summary>
        public CategoryTemplateMapping Clone() => (CategoryTemplateMapping)MemberwiseClone();
    }

    /// <summary>What Update drawing resources takes from a template, and from which definitions.</summary>
    public class UpdateDrawingResourcePreset
    {
        public string Name { get; set; } = string.Empty;
        public string TemplatePath { get; set; } = string.Empty;
        public string TitleBlockDefinitionName { get; set; } = string.Empty;
        public string BorderDefinitionName { get; set; } = string.Empty;
        public bool UpdateStyles { get; set; }
        public bool ApplySheetSize { get; set; }
        public bool ApplyTitleBlock { get; set; }
        public bool ApplyBorder { get; set; }
        public bool RepositionPartsList { get; set; }

        /// <summary>
        /// Every property is a string or a bool, so this copy is independent of the preset it came
        /// from.
        /// </summary>
        public UpdateDrawingResourcePreset Clone() => (UpdateDrawingResourcePreset)MemberwiseClone();
    }

    /// <summary>The title block and border definitions of a template and what its first sheet uses.</summary>
    public class TemplateDefinitionInfo
    {
        public List<string> TitleBlockNames { get; set; } = new List<string>();
        public List<string> BorderNames { get; set; } = new List<string>();
        public string FirstSheetTitleBlock { get; set; } = string.Empty;
        public string FirstSheetBorder { get; set; } = string.Empty;
        public string FirstSheetSize { get; set; } = string.Empty;
    }

    internal static class DrawingConfigStore
    {
        /// <summary>
        /// Built once and shared by Load and Save, so the format written is the format read.
        /// Building an XmlSerializer for a type is costly, and reusing it avoids that on every
        /// call.
        /// </summary>
        private static readonly XmlSerializer s_serializer = new(typeof(DrawingModuleConfiguration));

        /// <summary>A missing or unreadable file gives the defaults.</summary>
        internal static DrawingModuleConfiguration Load(string configPath)
        {
            // A blank path or an absent file gives the defaults without touching the disk.
            if (string.IsNullOrWhiteSpace(configPath) || !File.Exists(configPath))
            {
                return new DrawingModuleConfiguration();
            }

            // Any failure, such as malformed XML, a read error or a denied access, is swallowed
            // here and gives the defaults, so Load does not throw on a bad file.
            try
            {
                using FileStream stream = File.OpenRead(configPath);
                // Deserialize returns object. A root that comes back as null or as another type
                // also falls back to the defaults.
                return s_serializer.Deserialize(stream) as DrawingModuleConfiguration
                    ?? new DrawingModuleConfiguration();
            }
            catch
            {
                return new DrawingModuleConfiguration();
            }
        }

        internal static void Save(DrawingModuleConfiguration config, string configPath)
        {
            // Both arguments are checked before anything touches the disk.
            ArgumentNullException.ThrowIfNull(config);
            ArgumentException.ThrowIfNullOrWhiteSpace(configPath);

            // GetDirectoryName gives an empty or null result for a bare file name. Such a path
            // skips CreateDirectory and is written relative to the current directory.
            string directory = Path.GetDirectoryName(configPath);
            if (!string.IsNullOrWhiteSpace(directory))
            {
                // This has no effect when the folder already exists and creates any missing parent
                // folders.
                Directory.CreateDirectory(directory);
            }

            using FileStream stream = File.Create(configPath);
            // File.Create truncates an existing file, so each Save rewrites the whole document
            // from config.
            s_serializer.Serialize(stream, config);
        }
    }
}
