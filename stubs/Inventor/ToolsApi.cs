// Declares the host's API (namespace Inventor), which the project does not own: the types only
// the tools module uses (object visibility, oriented boxes), with only the members it calls.
namespace Inventor
{
    public interface ObjectVisibility
    {
        bool AllWorkFeatures { get; set; }
        bool Sketches { get; set; }
        bool UCSTriads { get; set; }
    }

    public interface OrientedBox
    {
        Vector DirectionOne { get; }
        Vector DirectionTwo { get; }
        Vector DirectionThree { get; }
    }
}
