// Stand-in for the CAD host (not rebuilt): transient geometry (points, vectors, matrices, boxes),
// transient objects (name-value maps, object collections) and the transaction manager.
namespace Host
{
    public partial class Point : Inventor.Point
    {
        public Point(double x = 0, double y = 0, double z = 0)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public void GetPointData(ref double[] Coords) => Coords = new[] { X, Y, Z };

        public virtual void _VtblGap1_1()
        {
        }

        public override string ToString() => "(" + X + ", " + Y + ", " + Z + ")";
    }

    public partial class Point2d : Inventor.Point2d
    {
        public Point2d(double x = 0, double y = 0)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public void GetPointData(ref double[] Coords) => Coords = new[] { X, Y };

        public virtual void _VtblGap1_1()
        {
        }

        public override string ToString() => "(" + X + ", " + Y + ")";
    }

    public partial class Vector : Inventor.Vector
    {
        /// <summary>
        /// This Vector carries only its three coordinates, unlike Inventor's Vector, which also
        /// offers operations such as length, dot and cross products.
        /// </summary>
        public Vector(double x = 0, double y = 0, double z = 0)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }
    }

    /// <summary>A 4x4 placement; only the translation is kept besides the identity rotation.</summary>
    public partial class Matrix : Inventor.Matrix
    {
        public double[] Cells { get; } = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        public Inventor.Vector Translation => new Vector(Cells[3], Cells[7], Cells[11]);

        public void SetTranslation(Inventor.Vector Translation, bool ZeroOut = false)
        {
            if (ZeroOut)
            {
                double[] identity = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
                identity.CopyTo(Cells, 0);
            }

            Cells[3] = Translation.X;
            Cells[7] = Translation.Y;
            Cells[11] = Translation.Z;
        }

        public static Matrix From(double[] cells)
        {
            Matrix matrix = new Matrix();
            if (cells != null && cells.Length == 16)
            {
                cells.CopyTo(matrix.Cells, 0);
            }

            return matrix;
        }
    }

    public partial class Box : Inventor.Box
    {
        /// <summary>
        /// This Box only holds its two corner points, unlike Inventor's Box, which can also be
        /// extended, copied and tested for containment.
        /// </summary>
        public Box(Point min, Point max)
        {
            MinPoint = min;
            MaxPoint = max;
        }

        public Inventor.Point MinPoint { get; }

        public Inventor.Point MaxPoint { get; }
    }

    public partial class Box2d : Inventor.Box2d
    {
        public Box2d(Point2d min, Point2d max)
        {
            MinPoint = min;
            MaxPoint = max;
        }

        public Inventor.Point2d MinPoint { get; }

        public Inventor.Point2d MaxPoint { get; }
    }

    public partial class TransientGeometry : Inventor.TransientGeometry
    {
        public Inventor.Point CreatePoint(double XCoord = 0, double YCoord = 0, double ZCoord = 0) => new Point(XCoord, YCoord, ZCoord);

        public Inventor.Point2d CreatePoint2d(double XCoord = 0, double YCoord = 0) => new Point2d(XCoord, YCoord);

        public Inventor.Matrix CreateMatrix() => new Matrix();

        public Inventor.Vector CreateVector(double XCoord = 0, double YCoord = 0, double ZCoord = 0) => new Vector(XCoord, YCoord, ZCoord);
    }

    public partial class TransientObjects : Inventor.TransientObjects
    {
        public Inventor.NameValueMap CreateNameValueMap() => new NameValueMap();

        public Inventor.ObjectCollection CreateObjectCollection(object ObjectCollection = null) =>
            new ObjectCollection(!HostErrors.IsMissing(ObjectCollection) && ObjectCollection is System.Collections.IEnumerable items ? items.Cast<object>() : null);
    }

    public partial class TransactionManager : Inventor.TransactionManager
    {
        internal TransactionManager()
        {
        }

        /// <summary>Transactions that were ended (for undo); aborted ones are dropped.</summary>
        public List<Transaction> Done { get; } = new List<Transaction>();

        public Transaction Current { get; private set; }

        public Inventor.Transaction StartTransaction(Inventor._Document Document, string DisplayName)
        {
            if (Document == null)
            {
                throw HostErrors.InvalidArgument("A transaction needs a document.");
            }

            Transaction transaction = new Transaction(this, Document, DisplayName, Current);
            Current = transaction;
            return transaction;
        }

        internal void Finish(Transaction transaction, bool ended)
        {
            if (!ReferenceEquals(Current, transaction))
            {
                throw HostErrors.Fail("Only the innermost transaction can be ended or aborted.");
            }

            Current = transaction.Outer;
            if (ended && transaction.Outer == null)
            {
                Done.Add(transaction);
            }
        }
    }

    public partial class Transaction : Inventor.Transaction
    {
        private readonly TransactionManager m_manager;
        private bool m_finished;

        internal Transaction(TransactionManager manager, Inventor._Document document, string displayName, Transaction outer)
        {
            m_manager = manager;
            Document = document;
            DisplayName = displayName;
            Outer = outer;
        }

        public Inventor._Document Document { get; }

        public string DisplayName { get; }

        internal Transaction Outer { get; }

        public void End() => Finish(true);

        public void Abort() => Finish(false);

        private void Finish(bool ended)
        {
            if (m_finished)
            {
                throw HostErrors.Fail("The transaction '" + DisplayName + "' is finished.");
            }

            m_finished = true;
            m_manager.Finish(this, ended);
        }
    }
}
