// Declares the host's API (namespace Inventor), which the project does not own: assemblies, their
// occurrences and constraints (mates), work planes, parameters, mass properties and the transient
// geometry the tools module uses, with only the members the project calls.
using System.Runtime.InteropServices;

namespace Inventor
{
    public partial interface AssemblyDocument : Document
    {
        AssemblyComponentDefinition ComponentDefinition { get; }
        BrowserPanes BrowserPanes { get; }
        string SubType { get; }
    }

    public partial interface ComponentDefinition
    {
        object Document { get; }
        WorkPlanes WorkPlanes { get; }
        Parameters Parameters { get; }
        MassProperties MassProperties { get; }
    }

    public partial interface AssemblyComponentDefinition : ComponentDefinition
    {
        BOM BOM { get; }
        Box RangeBox { get; }
        ComponentOccurrences Occurrences { get; }
        AssemblyConstraints Constraints { get; }
    }

    public partial interface ComponentOccurrences : System.Collections.IEnumerable
    {
        int Count { get; }
        ComponentOccurrence this[int Index] { get; }
        ComponentOccurrence Add(string FullDocumentName, Matrix Position);
    }

    public partial interface ComponentOccurrence
    {
        string Name { get; set; }
        Matrix Transformation { get; set; }
        bool Grounded { get; set; }
        ComponentDefinition Definition { get; }
        Box RangeBox { get; }
        void CreateGeometryProxy(object Geometry, out object Result);
        void Replace(string FileName, bool ReplaceAll);
    }

    /// <summary>A geometry proxy: an entity of a component seen through one occurrence.</summary>
    public partial interface GeometryProxy
    {
        object NativeObject { get; }
    }

    public partial interface AssemblyConstraints : System.Collections.IEnumerable
    {
        int Count { get; }
        AssemblyConstraint this[object Index] { get; }
        MateConstraint AddMateConstraint(object EntityOne, object EntityTwo, object Offset, [Optional] object EntityOneInferredType, [Optional] object EntityTwoInferredType, [Optional] object BiasPointOne, [Optional] object BiasPointTwo);
        FlushConstraint AddFlushConstraint(object EntityOne, object EntityTwo, object Offset, [Optional] object BiasPointOne, [Optional] object BiasPointTwo);
        AngleConstraint AddAngleConstraint(object EntityOne, object EntityTwo, object Angle, [Optional] object SolutionType, [Optional] object ReferenceVectorEntity, [Optional] object BiasPointOne, [Optional] object BiasPointTwo);
    }

    /// <summary>A mate of two entities; Type tells its kind (mate, flush, angle, insert).</summary>
    public partial interface AssemblyConstraint
    {
        ObjectTypeEnum Type { get; }
        string Name { get; set; }
        object EntityOne { get; }
        object EntityTwo { get; }
        ComponentOccurrence OccurrenceOne { get; }
        ComponentOccurrence OccurrenceTwo { get; }
    }

    public partial interface MateConstraint : AssemblyConstraint
    {
        Parameter Offset { get; }
    }

    public partial interface FlushConstraint : AssemblyConstraint
    {
        Parameter Offset { get; }
    }

    public partial interface AngleConstraint : AssemblyConstraint
    {
        Parameter Angle { get; }
    }

    /// <summary>A named value; Value is in the host's internal units (cm, rad), Expression as
    /// typed. Setting an invalid Expression throws a COMException.</summary>
    public partial interface Parameter
    {
        string Name { get; set; }
        object Value { get; set; }
        string Expression { get; set; }
        object Units { get; set; }
        bool ExposedAsProperty { get; set; }
        CustomPropertyFormat CustomPropertyFormat { get; }
        void Delete();
    }

    public partial interface CustomPropertyFormat
    {
        CustomPropertyTypeEnum PropertyType { get; set; }
        object Units { get; set; }
        CustomPropertyPrecisionEnum Precision { get; set; }
        bool ShowUnitsString { get; set; }
        bool ShowLeadingZeros { get; set; }
        bool ShowTrailingZeros { get; set; }
    }

    public partial interface Parameters : System.Collections.IEnumerable
    {
        int Count { get; }
        Parameter this[object Index] { get; }
        UserParameters UserParameters { get; }
    }

    public partial interface UserParameters : System.Collections.IEnumerable
    {
        int Count { get; }
        Parameter this[object Index] { get; }
        Parameter AddByValue(string Name, object Value, object UnitsSpecifier);
    }

    /// <summary>Mass in kg.</summary>
    public partial interface MassProperties
    {
        double Mass { get; }
    }

    public partial interface WorkPlanes : System.Collections.IEnumerable
    {
        int Count { get; }
        WorkPlane this[object Index] { get; }
    }

    public partial interface WorkPlane
    {
        string Name { get; }
        Plane Plane { get; }
    }

    public partial interface Plane
    {
        UnitVector Normal { get; }
        double DistanceTo(Point Point);
    }

    public partial interface UnitVector
    {
        double X { get; }
        double Y { get; }
        double Z { get; }
    }

    public partial interface Vector
    {
        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }
    }

    public partial interface Matrix
    {
        Vector Translation { get; }
        void SetTranslation(Vector Translation, bool ZeroOut = false);
    }

    public partial interface ThemeManager
    {
        Theme ActiveTheme { get; }
    }

    public partial interface Theme
    {
        string Name { get; }
    }

    public delegate void UserInputEventsSink_OnTerminateCommandEventHandler(string CommandName, NameValueMap Context);

    public enum PrivateEventTypeEnum
    {
        kFileNameEvent,
    }

    /// <summary>
    /// Only two of Inventor's custom property types are declared here; Inventor also has Boolean
    /// and date types. The members here are numbered from zero, unlike Inventor's enums, which
    /// carry their own fixed values, so only the names match the real API.
    /// </summary>
    public enum CustomPropertyTypeEnum
    {
        kTextPropertyType,
        kNumberPropertyType,
    }

    /// <summary>
    /// These precision members are also numbered from zero here, unlike Inventor's own values, so
    /// code should use the names and never cast them to or from integers.
    /// </summary>
    public enum CustomPropertyPrecisionEnum
    {
        kZeroDecimalPlacePrecision,
        kOneDecimalPlacePrecision,
        kTwoDecimalPlacesPrecision,
        kThreeDecimalPlacesPrecision,
        kFourDecimalPlacesPrecision,
        kFiveDecimalPlacesPrecision,
        kSixDecimalPlacesPrecision,
        kSevenDecimalPlacesPrecision,
        kEightDecimalPlacesPrecision,
    }
}
