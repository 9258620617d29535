// Stand-in for the CAD host (not rebuilt): a part document. Geometry is plain: a part is its range
// box. Its file holds, besides the property sets, "[part]" (material, mass in kg, volume in cm^3,
// range box min/max in cm, sheetmetal flag, thickness in cm, flat pattern flag) and
// "[parameter <name>]" sections.
using Inventor;

namespace Host
{
    public partial class PartDocument : Document, Inventor.PartDocument
    {
        public const string SheetMetalSubType = "{9C464203-9BAE-11D3-8BAD-0060B0CE6BB4}";
        public const string PartSubType = "{4D29B490-49B2-11D0-93C3-7E0706000000}";

        private PartComponentDefinition m_definition;

        internal PartDocument(Application application) : base(application, DocumentTypeEnum.kPartDocumentObject)
        {
            SubType = PartSubType;
            HostParameters = new Parameters(this);
            MaterialName = "Generic";
        }

        internal override string DefaultBaseName => "Part";

        public bool IsSheetMetal => SubType == SheetMetalSubType;

        public Parameters HostParameters { get; }

        /// <summary>The material, kept in the Design Tracking "Material" property as the host shows it.</summary>
        public string MaterialName
        {
            get => Tracking("Material").Value as string ?? "";
            set => Tracking("Material").SetStoredValue(value ?? "");
        }

        /// <summary>Mass in kg, kept in the Design Tracking "Mass" property.</summary>
        public double Mass
        {
            get => Convert.ToDouble(Tracking("Mass").Value, System.Globalization.CultureInfo.InvariantCulture);
            set => Tracking("Mass").SetStoredValue(value);
        }

        /// <summary>Volume in cm^3, kept in the Design Tracking "Volume" property.</summary>
        public double Volume
        {
            get => Convert.ToDouble(Tracking("Volume").Value, System.Globalization.CultureInfo.InvariantCulture);
            set => Tracking("Volume").SetStoredValue(value);
        }

        private Property Tracking(string name) => HostPropertySets.Find(Host.PropertySets.DesignTrackingProperties).FindByName(name);

        /// <summary>The range box in cm (model space).</summary>
        public double[] RangeMin { get; set; } = { 0, 0, 0 };

        public double[] RangeMax { get; set; } = { 1, 1, 1 };

        public double Thickness { get; set; } = 0.2;

        public bool HasFlatPattern { get; set; }

        /// <summary>The definition; a sheet metal part's also is a SheetMetalComponentDefinition.</summary>
        public Inventor.PartComponentDefinition ComponentDefinition => HostDefinition;

        public PartComponentDefinition HostDefinition
        {
            get
            {
                if (m_definition == null || m_definition is SheetMetalComponentDefinition != IsSheetMetal)
                {
                    m_definition = IsSheetMetal ? new SheetMetalComponentDefinition(this) : new PartComponentDefinition(this);
                }

                return m_definition;
            }
        }

        public virtual void _VtblGap1_13()
        {
        }

        public virtual void _VtblGap2_35()
        {
        }

        public virtual void _VtblGap3_5()
        {
        }

        public virtual void _VtblGap4_63()
        {
        }

        public override IEnumerable<KeyValuePair<string, object>> BrowserItems() =>
            HostParameters.Items.Select(p => new KeyValuePair<string, object>(p.Name + " = " + p.Expression, (object)p));

        internal override void Load(HostFile file)
        {
            base.Load(file);
            HostFileSection part = file.First("part");
            if (part != null)
            {
                MaterialName = part.Text("material", MaterialName);
                Mass = part.Number("mass", Mass);
                Volume = part.Number("volume", Volume);
                RangeMin = part.Numbers("rangemin", 3);
                RangeMax = part.Numbers("rangemax", 3);
                if (part.Flag("sheetmetal"))
                {
                    SubType = SheetMetalSubType;
                }

                Thickness = part.Number("thickness", Thickness);
                HasFlatPattern = part.Flag("flatpattern");
            }

            HostParameters.Load(file);
        }

        internal override void Store(HostFile file, string folder)
        {
            base.Store(file, folder);
            file.Add("part").Set("material", MaterialName).Set("mass", Mass).Set("volume", Volume)
                .Set("rangemin", RangeMin).Set("rangemax", RangeMax).Set("sheetmetal", IsSheetMetal)
                .Set("thickness", Thickness).Set("flatpattern", HasFlatPattern);
            HostParameters.Store(file);
        }
    }

    /// <summary>What parts and assemblies share: parameters, mass, origin work planes.</summary>
    public abstract partial class ComponentDefinition : Inventor.ComponentDefinition
    {
        protected ComponentDefinition(Document document, Parameters parameters)
        {
            HostDocument = document;
            HostParameters = parameters;
            HostWorkPlanes = new WorkPlanes(this);
        }

        public Document HostDocument { get; }

        public object Document => HostDocument;

        public Inventor.Parameters Parameters => HostParameters;

        public Parameters HostParameters { get; }

        public Inventor.WorkPlanes WorkPlanes => HostWorkPlanes;

        public WorkPlanes HostWorkPlanes { get; }

        /// <summary>
        /// MassProperties here only copies the stored mass at the moment it is read, so later mass
        /// changes don't show in an object already taken. Inventor computes mass properties from
        /// the model's bodies and materials.
        /// </summary>
        public Inventor.MassProperties MassProperties => new MassProperties(MassKg);

        public abstract double MassKg { get; }

        public abstract double VolumeCm3 { get; }

        /// <summary>The range box in model space (cm).</summary>
        public abstract Box HostRangeBox { get; }
    }

    public partial class PartComponentDefinition : ComponentDefinition, Inventor.PartComponentDefinition
    {
        internal PartComponentDefinition(PartDocument document) : base(document, document.HostParameters)
        {
            Part = document;
        }

        public PartDocument Part { get; }

        public virtual ObjectTypeEnum Type => (ObjectTypeEnum)83886592;

        public override double MassKg => Part.Mass;

        public override double VolumeCm3 => Part.Volume;

        /// <summary>
        /// The range box is built from the stored RangeMin and RangeMax values (cm), not from any
        /// geometry as in Inventor. A new box is made on every read.
        /// </summary>
        public override Box HostRangeBox => new Box(new Point(Part.RangeMin[0], Part.RangeMin[1], Part.RangeMin[2]), new Point(Part.RangeMax[0], Part.RangeMax[1], Part.RangeMax[2]));

        public Inventor.Box RangeBox => HostRangeBox;

        public virtual void _VtblGap1_11()
        {
        }
    }

    public partial class SheetMetalComponentDefinition : PartComponentDefinition, Inventor.SheetMetalComponentDefinition
    {
        internal SheetMetalComponentDefinition(PartDocument document) : base(document)
        {
        }

        public override ObjectTypeEnum Type => ObjectTypeEnum.kSheetMetalComponentDefinitionObject;

        public bool HasFlatPattern => Part.HasFlatPattern;

        /// <summary>
        /// Unfold here only sets HasFlatPattern, and does nothing when that flag is already set. No
        /// flat pattern geometry is built, whereas Inventor's Unfold creates the flat pattern from
        /// the folded model.
        /// </summary>
        public void Unfold()
        {
            if (!Part.HasFlatPattern)
            {
                Part.Change(() => Part.HasFlatPattern = true);
            }
        }

        public virtual void _VtblGap1_80()
        {
        }

        public virtual void _VtblGap2_9()
        {
        }
    }

    public partial class MassProperties : Inventor.MassProperties
    {
        internal MassProperties(double mass)
        {
            Mass = mass;
        }

        public double Mass { get; }
    }

    public partial class WorkPlanes : HostCollection<WorkPlane>, Inventor.WorkPlanes
    {
        internal WorkPlanes(ComponentDefinition definition)
        {
            Definition = definition;
            m_items.Add(new WorkPlane(this, "YZ Plane", new UnitVector(1, 0, 0)));
            m_items.Add(new WorkPlane(this, "XZ Plane", new UnitVector(0, 1, 0)));
            m_items.Add(new WorkPlane(this, "XY Plane", new UnitVector(0, 0, 1)));
        }

        public ComponentDefinition Definition { get; }

        protected override string NameOf(WorkPlane item) => item.Name;

        public Inventor.WorkPlane this[object Index] => ItemAt(Index);
    }

    /// <summary>An origin work plane (through the origin, normal along an axis).</summary>
    public partial class WorkPlane : Inventor.WorkPlane
    {
        internal WorkPlane(WorkPlanes parent, string name, UnitVector normal)
        {
            Parent = parent;
            Name = name;
            Plane = new Plane(new Point(), normal);
        }

        public WorkPlanes Parent { get; }

        public string Name { get; }

        public Inventor.Plane Plane { get; }
    }

    public partial class Plane : Inventor.Plane
    {
        internal Plane(Point root, UnitVector normal)
        {
            RootPoint = root;
            Normal = normal;
        }

        public Inventor.UnitVector Normal { get; }

        public Inventor.Point RootPoint { get; }

        public double DistanceTo(Inventor.Point Point) =>
            Math.Abs((Point.X - RootPoint.X) * Normal.X + (Point.Y - RootPoint.Y) * Normal.Y + (Point.Z - RootPoint.Z) * Normal.Z);
    }

    public partial class UnitVector : Inventor.UnitVector
    {
        internal UnitVector(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }
    }
}
