/*
 * Stand-in for the CAD host (not rebuilt): what the tools module calls beyond the rest. The active
 * view has a fixed size, and its bitmap is a plain picture of the range boxes (ToolsViewImage);
 * object visibility is a set of flags; a part's oriented minimum box is its range box, longest
 * side first.
 */
namespace Host
{
    public partial class Application
    {
        private View m_activeView;

        public Inventor.View ActiveView => m_activeDocument == null ? null : m_activeView ??= new View(this);
    }

    public partial class View : Inventor.View
    {
        private readonly Application m_application;

        internal View(Application application)
        {
            m_application = application;
        }

        public int Width => 1200;

        public int Height => 800;

        /// <summary>Options: "TransparentBackground" (bool).</summary>
        public void SaveAsBitmapWithOptions(string FullFileName, int Width, int Height, Inventor.NameValueMap Options)
        {
            bool transparent = (Options as NameValueMap)?.get_Value("TransparentBackground") is true;
            IEnumerable<Box> boxes = m_application.ActiveHostDocument switch
            {
                PartDocument part => new[] { part.HostDefinition.HostRangeBox },
                AssemblyDocument assembly => assembly.HostDefinition.HostOccurrences.Items.Select(o => o.HostRangeBox),
                _ => throw HostErrors.Fail("The active document has no model view."),
            };
            ToolsViewImage.SavePng(FullFileName, Width, Height, transparent,
                boxes.Select(b => (b.MinPoint.X, b.MinPoint.Y, b.MaxPoint.X, b.MaxPoint.Y)));
        }
    }

    public partial class ObjectVisibility : Inventor.ObjectVisibility
    {
        public bool AllWorkFeatures { get; set; } = true;

        public bool Sketches { get; set; } = true;

        public bool UCSTriads { get; set; } = true;
    }

    public partial class PartDocument
    {
        public Inventor.ObjectVisibility ObjectVisibility { get; } = new ObjectVisibility();
    }

    public partial class AssemblyDocument
    {
        public Inventor.ObjectVisibility ObjectVisibility { get; } = new ObjectVisibility();
    }

    public partial class PartComponentDefinition
    {
        public Inventor.OrientedBox OrientedMinimumRangeBox => new OrientedBox(HostRangeBox);
    }

    public partial class OrientedBox : Inventor.OrientedBox
    {
        private readonly double[] m_sides;

        internal OrientedBox(Box box)
        {
            m_sides = new[] { box.MaxPoint.X - box.MinPoint.X, box.MaxPoint.Y - box.MinPoint.Y, box.MaxPoint.Z - box.MinPoint.Z }
                .OrderByDescending(s => s).ToArray();
        }

        public Inventor.Vector DirectionOne => new Vector(m_sides[0], 0, 0);

        public Inventor.Vector DirectionTwo => new Vector(0, m_sides[1], 0);

        public Inventor.Vector DirectionThree => new Vector(0, 0, m_sides[2]);
    }
}

namespace Host
{
    /// <summary>
    /// The host's place command: it places the file posted last as a file-name private event into
    /// the active assembly (10 cm further along X for each occurrence there), and stays active, as
    /// for the next click, until it is stopped.
    /// </summary>
    public partial class PlaceComponentCommand : ControlDefinition
    {
        internal PlaceComponentCommand(Application application)
            : base(application, "AssemblyPlaceComponentCmd", "AssemblyPlaceComponentCmd")
        {
            StaysActive = true;
        }

        protected override void OnExecuted()
        {
            List<KeyValuePair<Inventor.PrivateEventTypeEnum, object>> posted = m_application.HostCommandManager.PostedEvents;
            int index = posted.FindLastIndex(e => e.Key == Inventor.PrivateEventTypeEnum.kFileNameEvent);
            if (index < 0 || m_application.ActiveHostDocument is not AssemblyDocument assembly)
            {
                return;
            }

            string file = posted[index].Value as string;
            posted.RemoveAt(index);
            var position = new Matrix();
            position.SetTranslation(new Vector(10 * assembly.HostDefinition.HostOccurrences.Items.Count, 0, 0));
            assembly.ComponentDefinition.Occurrences.Add(file, position);
        }
    }
}
