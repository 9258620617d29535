// Stand-in for the CAD host (not rebuilt): an assembly document. Its file holds, besides the
// property sets and parameters, "[occurrence <name>]" sections (file relative to the assembly,
// transform as 16 numbers, grounded) and "[constraint <name>]" sections (type mate/flush/angle,
// entity one and two as "<occurrence>/<work plane>", offset expression).
// Opening an assembly opens its parts invisibly.
using System.Globalization;
using Inventor;

namespace Host
{
    public partial class AssemblyDocument : Document, Inventor.AssemblyDocument
    {
        internal AssemblyDocument(Application application) : base(application, DocumentTypeEnum.kAssemblyDocumentObject)
        {
            SubType = "{E60F81E1-49B3-11D0-93C3-7E0706000000}";
            HostParameters = new Parameters(this);
            HostDefinition = new AssemblyComponentDefinition(this);
            HostBrowserPanes = new BrowserPanes(this, HostDefinition.HostOccurrences.Items);
            PropertySet tracking = HostPropertySets.Find(Host.PropertySets.DesignTrackingProperties);
            tracking.FindByName("Mass").Provider = () => HostDefinition.MassKg;
            tracking.FindByName("Volume").Provider = () => HostDefinition.VolumeCm3;
        }

        internal override string DefaultBaseName => "Assembly";

        public Parameters HostParameters { get; }

        public AssemblyComponentDefinition HostDefinition { get; }

        public Inventor.AssemblyComponentDefinition ComponentDefinition => HostDefinition;

        public BrowserPanes HostBrowserPanes { get; }

        public Inventor.BrowserPanes BrowserPanes => HostBrowserPanes;

        public override IEnumerable<KeyValuePair<string, object>> BrowserItems() =>
            HostDefinition.HostOccurrences.Items.Select(o => new KeyValuePair<string, object>(o.Name, (object)o))
                .Concat(HostDefinition.HostConstraints.Items.Select(c => new KeyValuePair<string, object>("  " + c.Name, (object)c)));

        internal override void Load(HostFile file)
        {
            base.Load(file);
            HostParameters.Load(file);
            foreach (HostFileSection section in file.All("occurrence"))
            {
                Document referenced = OpenReferenced(ResolvePath(section.Text("file")));
                ComponentOccurrence occurrence = new ComponentOccurrence(HostDefinition.HostOccurrences, section.Name, referenced,
                    Matrix.From(section.Numbers("transform", 16)), section.Flag("grounded"));
                HostDefinition.HostOccurrences.Items.Add(occurrence);
            }

            foreach (HostFileSection section in file.All("constraint"))
            {
                HostDefinition.HostConstraints.Load(section);
            }
        }

        internal override void Store(HostFile file, string folder)
        {
            base.Store(file, folder);
            HostParameters.Store(file);
            foreach (ComponentOccurrence occurrence in HostDefinition.HostOccurrences.Items)
            {
                file.Add("occurrence", occurrence.Name).Set("file", RelativePath(folder, occurrence.ReferencedDocument.FullFileName))
                    .Set("transform", occurrence.HostTransformation.Cells).Set("grounded", occurrence.Grounded);
            }

            foreach (AssemblyConstraint constraint in HostDefinition.HostConstraints.Items)
            {
                constraint.Store(file.Add("constraint", constraint.Name));
            }
        }
    }

    public partial class AssemblyComponentDefinition : ComponentDefinition, Inventor.AssemblyComponentDefinition
    {
        internal AssemblyComponentDefinition(AssemblyDocument document) : base(document, document.HostParameters)
        {
            Assembly = document;
            HostOccurrences = new ComponentOccurrences(this);
            HostConstraints = new AssemblyConstraints(this);
            HostBOM = new BOM(this);
        }

        public AssemblyDocument Assembly { get; }

        public ObjectTypeEnum Type => (ObjectTypeEnum)100675072;

        public ComponentOccurrences HostOccurrences { get; }

        public Inventor.ComponentOccurrences Occurrences => HostOccurrences;

        public AssemblyConstraints HostConstraints { get; }

        public Inventor.AssemblyConstraints Constraints => HostConstraints;

        public BOM HostBOM { get; }

        public Inventor.BOM BOM => HostBOM;

        public override double MassKg => HostOccurrences.Items.Sum(o => o.HostDefinition?.MassKg ?? 0);

        public override double VolumeCm3 => HostOccurrences.Items.Sum(o => o.HostDefinition?.VolumeCm3 ?? 0);

        public override Box HostRangeBox
        {
            get
            {
                List<Box> boxes = HostOccurrences.Items.Select(o => o.HostRangeBox).ToList();
                if (boxes.Count == 0)
                {
                    return new Box(new Point(), new Point());
                }

                return new Box(
                    new Point(boxes.Min(b => b.MinPoint.X), boxes.Min(b => b.MinPoint.Y), boxes.Min(b => b.MinPoint.Z)),
                    new Point(boxes.Max(b => b.MaxPoint.X), boxes.Max(b => b.MaxPoint.Y), boxes.Max(b => b.MaxPoint.Z)));
            }
        }

        public Inventor.Box RangeBox => HostRangeBox;
    }

    public partial class ComponentOccurrences : HostCollection<ComponentOccurrence>, Inventor.ComponentOccurrences
    {
        internal ComponentOccurrences(AssemblyComponentDefinition definition)
        {
            Definition = definition;
        }

        public AssemblyComponentDefinition Definition { get; }

        protected override string NameOf(ComponentOccurrence item) => item.Name;

        public Inventor.ComponentOccurrence this[int Index] => ItemAt(Index);

        public ComponentOccurrence Find(string name) => m_items.FirstOrDefault(o => o.Name == name);

        /// <summary>Places a component (opened invisibly); the name is the file's base name and the next free ":n".</summary>
        public Inventor.ComponentOccurrence Add(string FullDocumentName, Inventor.Matrix Position)
        {
            if (string.IsNullOrWhiteSpace(FullDocumentName) || !File.Exists(FullDocumentName))
            {
                throw HostErrors.Fail("File not found: " + FullDocumentName);
            }

            Document referenced = Definition.Assembly.HostApplication.HostDocuments.OpenDocument(FullDocumentName, false);
            if (referenced is not PartDocument && referenced is not AssemblyDocument || ReferenceEquals(referenced, Definition.Assembly))
            {
                throw HostErrors.InvalidArgument("Only parts and other assemblies can be placed.");
            }

            Matrix matrix = Matrix.From((Position as Matrix)?.Cells);
            ComponentOccurrence occurrence = new ComponentOccurrence(this, NextName(referenced), referenced, matrix, grounded: m_items.Count == 0);
            Definition.Assembly.Change(() => m_items.Add(occurrence));
            return occurrence;
        }

        internal string NextName(Document referenced)
        {
            string baseName = Path.GetFileNameWithoutExtension(referenced.FullFileName);
            int number = 1;
            while (m_items.Any(o => o.Name == baseName + ":" + number))
            {
                number++;
            }

            return baseName + ":" + number;
        }
    }

    public partial class ComponentOccurrence : Inventor.ComponentOccurrence
    {
        private readonly ComponentOccurrences m_parent;
        private readonly Dictionary<object, GeometryProxy> m_proxies = new Dictionary<object, GeometryProxy>();
        private string m_name;
        private bool m_grounded;

        internal ComponentOccurrence(ComponentOccurrences parent, string name, Document referenced, Matrix transformation, bool grounded)
        {
            m_parent = parent;
            m_name = name;
            ReferencedDocument = referenced;
            HostTransformation = transformation;
            m_grounded = grounded;
        }

        public AssemblyDocument ParentDocument => m_parent.Definition.Assembly;

        public Document ReferencedDocument { get; private set; }

        public string Name
        {
            get => m_name;
            set
            {
                if (string.IsNullOrWhiteSpace(value) || (value != m_name && m_parent.Find(value) != null))
                {
                    throw HostErrors.InvalidArgument("The occurrence name '" + value + "' is taken or not valid.");
                }

                ParentDocument.Change(() => m_name = value);
            }
        }

        public Matrix HostTransformation { get; private set; }

        /// <summary>Reading gives a copy; setting moves the occurrence.</summary>
        public Inventor.Matrix Transformation
        {
            get => Matrix.From(HostTransformation.Cells);
            set => ParentDocument.Change(() => HostTransformation = Matrix.From((value as Matrix)?.Cells));
        }

        public bool Grounded
        {
            get => m_grounded;
            set => ParentDocument.Change(() => m_grounded = value);
        }

        public ComponentDefinition HostDefinition => ReferencedDocument switch
        {
            PartDocument part => part.HostDefinition,
            AssemblyDocument assembly => assembly.HostDefinition,
            _ => null,
        };

        public Inventor.ComponentDefinition Definition => HostDefinition;

        /// <summary>The definition's box moved by the occurrence's translation.</summary>
        public Box HostRangeBox
        {
            get
            {
                Box box = HostDefinition?.HostRangeBox ?? new Box(new Point(), new Point());
                // Only the translation cells 3, 7 and 11 shift the box, and rotation is left out
                // in this stub; Inventor's occurrence RangeBox bounds the rotated geometry in
                // assembly space.
                double[] c = HostTransformation.Cells;
                return new Box(new Point(box.MinPoint.X + c[3], box.MinPoint.Y + c[7], box.MinPoint.Z + c[11]),
                    new Point(box.MaxPoint.X + c[3], box.MaxPoint.Y + c[7], box.MaxPoint.Z + c[11]));
            }
        }

        public Inventor.Box RangeBox => HostRangeBox;

        /// <summary>The same proxy object for the same geometry.</summary>
        public void CreateGeometryProxy(object Geometry, out object Result)
        {
            if (Geometry == null)
            {
                throw HostErrors.InvalidArgument("No geometry.");
            }

            if (!m_proxies.TryGetValue(Geometry, out GeometryProxy proxy))
            {
                proxy = new GeometryProxy(Geometry, this);
                m_proxies.Add(Geometry, proxy);
            }

            Result = proxy;
        }

        public void Replace(string FileName, bool ReplaceAll)
        {
            if (string.IsNullOrWhiteSpace(FileName) || !File.Exists(FileName))
            {
                throw HostErrors.Fail("File not found: " + FileName);
            }

            Document replacement = ParentDocument.HostApplication.HostDocuments.OpenDocument(FileName, false);
            Document previous = ReferencedDocument;
            ParentDocument.Change(() =>
            {
                foreach (ComponentOccurrence occurrence in ReplaceAll ? m_parent.Items.Where(o => o.ReferencedDocument == previous).ToList() : new List<ComponentOccurrence> { this })
                {
                    occurrence.ReferencedDocument = replacement;
                    occurrence.m_proxies.Clear();
                }
            });
        }

        public override string ToString() => m_name;
    }

    /// <summary>A geometry of a component seen through an occurrence.</summary>
    public partial class GeometryProxy : Inventor.GeometryProxy
    {
        internal GeometryProxy(object nativeObject, ComponentOccurrence occurrence)
        {
            NativeObject = nativeObject;
            HostOccurrence = occurrence;
        }

        public object NativeObject { get; }

        public ComponentOccurrence HostOccurrence { get; }

        public string Name => (NativeObject as WorkPlane)?.Name ?? NativeObject.ToString();
    }

    public partial class AssemblyConstraints : HostCollection<AssemblyConstraint>, Inventor.AssemblyConstraints
    {
        internal AssemblyConstraints(AssemblyComponentDefinition definition)
        {
            Definition = definition;
        }

        public AssemblyComponentDefinition Definition { get; }

        protected override string NameOf(AssemblyConstraint item) => item.Name;

        public Inventor.AssemblyConstraint this[object Index] => ItemAt(Index);

        /// <summary>
        /// The inferred types, bias points, solution type and reference vector are ignored in this
        /// stub, while Inventor uses them to choose how the constraint is solved.
        /// </summary>
        public Inventor.MateConstraint AddMateConstraint(object EntityOne, object EntityTwo, object Offset, object EntityOneInferredType = null, object EntityTwoInferredType = null, object BiasPointOne = null, object BiasPointTwo = null) =>
            (MateConstraint)Add("mate", EntityOne, EntityTwo, Offset);

        public Inventor.FlushConstraint AddFlushConstraint(object EntityOne, object EntityTwo, object Offset, object BiasPointOne = null, object BiasPointTwo = null) =>
            (FlushConstraint)Add("flush", EntityOne, EntityTwo, Offset);

        public Inventor.AngleConstraint AddAngleConstraint(object EntityOne, object EntityTwo, object Angle, object SolutionType = null, object ReferenceVectorEntity = null, object BiasPointOne = null, object BiasPointTwo = null) =>
            (AngleConstraint)Add("angle", EntityOne, EntityTwo, Angle);

        private AssemblyConstraint Add(string kind, object entityOne, object entityTwo, object offset)
        {
            GeometryProxy one = entityOne as GeometryProxy;
            GeometryProxy two = entityTwo as GeometryProxy;
            if (entityOne == null || entityTwo == null || (one != null && two != null && one.HostOccurrence == two.HostOccurrence))
            {
                throw HostErrors.InvalidArgument("A constraint needs two entities of different components.");
            }

            // A number is taken here as millimetres, or as degrees for an angle, while Inventor
            // reads a numeric offset or angle in its database units, centimetres and radians.
            string expression = offset switch
            {
                null => "0",
                string text => text,
                _ => UnitsEvaluator.Expression(Convert.ToDouble(offset, CultureInfo.InvariantCulture), kind == "angle" ? "deg" : "mm"),
            };
            AssemblyConstraint constraint = Create(kind, NextName(kind), entityOne, entityTwo, expression);
            Definition.Assembly.Change(() => m_items.Add(constraint));
            return constraint;
        }

        private AssemblyConstraint Create(string kind, string name, object one, object two, string expression)
        {
            switch (kind)
            {
                case "flush": return new FlushConstraint(this, name, one, two, expression);
                case "angle": return new AngleConstraint(this, name, one, two, expression);
                default: return new MateConstraint(this, name, one, two, expression);
            }
        }

        private string NextName(string kind)
        {
            string baseName = char.ToUpperInvariant(kind[0]) + kind.Substring(1) + ":";
            int number = 1;
            while (m_items.Any(c => c.Name == baseName + number))
            {
                number++;
            }

            return baseName + number;
        }

        internal void Load(HostFileSection section)
        {
            object one = Resolve(section.Text("one"));
            object two = Resolve(section.Text("two"));
            AssemblyConstraint constraint = Create(section.Text("type", "mate"), section.Name, one, two, section.Text("offset", "0"));
            m_items.Add(constraint);
        }

        /// <summary>"&lt;occurrence&gt;/&lt;work plane&gt;" as a proxy, or a work plane of the assembly itself.</summary>
        private object Resolve(string reference)
        {
            int slash = reference.LastIndexOf('/');
            string occurrenceName = slash < 0 ? "" : reference.Substring(0, slash);
            string planeName = reference.Substring(slash + 1);
            if (occurrenceName.Length == 0)
            {
                return Definition.HostWorkPlanes.Items.FirstOrDefault(p => p.Name == planeName) ?? (object)planeName;
            }

            ComponentOccurrence occurrence = Definition.HostOccurrences.Find(occurrenceName);
            object plane = occurrence?.HostDefinition?.HostWorkPlanes.Items.FirstOrDefault(p => p.Name == planeName);
            if (occurrence == null || plane == null)
            {
                return reference;
            }

            occurrence.CreateGeometryProxy(plane, out object proxy);
            return proxy;
        }
    }

    /// <summary>A constraint between two entities.</summary>
    public abstract partial class AssemblyConstraint : Inventor.AssemblyConstraint
    {
        private readonly AssemblyConstraints m_parent;
        private string m_name;

        protected AssemblyConstraint(AssemblyConstraints parent, string name, object one, object two, string expression, string parameterUnits)
        {
            m_parent = parent;
            m_name = name;
            EntityOne = one;
            EntityTwo = two;
            // The parameter is named "d_" plus the constraint name in this stub, while Inventor
            // numbers its model parameters as d0, d1 and so on.
            HostValue = new Parameter(parent.Definition.HostParameters, "d_" + name, parameterUnits, false);
            HostValue.LoadExpression(expression);
            HostValue.Recompute();
        }

        protected abstract string Kind { get; }

        public abstract ObjectTypeEnum Type { get; }

        public Parameter HostValue { get; }

        public string Name
        {
            get => m_name;
            set => m_parent.Definition.Assembly.Change(() => m_name = value);
        }

        public object EntityOne { get; }

        public object EntityTwo { get; }

        public ComponentOccurrence HostOccurrenceOne => (EntityOne as GeometryProxy)?.HostOccurrence;

        public ComponentOccurrence HostOccurrenceTwo => (EntityTwo as GeometryProxy)?.HostOccurrence;

        public Inventor.ComponentOccurrence OccurrenceOne => HostOccurrenceOne;

        public Inventor.ComponentOccurrence OccurrenceTwo => HostOccurrenceTwo;

        private static string Reference(object entity) => entity switch
        {
            GeometryProxy proxy => proxy.HostOccurrence.Name + "/" + proxy.Name,
            WorkPlane plane => plane.Name,
            _ => entity?.ToString() ?? "",
        };

        internal void Store(HostFileSection section)
        {
            section.Set("type", Kind).Set("one", Reference(EntityOne)).Set("two", Reference(EntityTwo))
                .Set("offset", HostValue.Expression);
        }
    }

    public partial class MateConstraint : AssemblyConstraint, Inventor.MateConstraint
    {
        internal MateConstraint(AssemblyConstraints parent, string name, object one, object two, string expression)
            : base(parent, name, one, two, expression, "mm")
        {
        }

        protected override string Kind => "mate";

        public override ObjectTypeEnum Type => (ObjectTypeEnum)100674560;

        public Inventor.Parameter Offset => HostValue;
    }

    public partial class FlushConstraint : AssemblyConstraint, Inventor.FlushConstraint
    {
        internal FlushConstraint(AssemblyConstraints parent, string name, object one, object two, string expression)
            : base(parent, name, one, two, expression, "mm")
        {
        }

        protected override string Kind => "flush";

        public override ObjectTypeEnum Type => (ObjectTypeEnum)100674304;

        public Inventor.Parameter Offset => HostValue;
    }

    public partial class AngleConstraint : AssemblyConstraint, Inventor.AngleConstraint
    {
        internal AngleConstraint(AssemblyConstraints parent, string name, object one, object two, string expression)
            : base(parent, name, one, two, expression, "deg")
        {
        }

        protected override string Kind => "angle";

        public override ObjectTypeEnum Type => (ObjectTypeEnum)100674816;

        public Inventor.Parameter Angle => HostValue;
    }
}
