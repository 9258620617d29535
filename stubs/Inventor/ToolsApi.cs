// Declares the host's API (namespace Inventor), which the project does not own: what only the
// tools module calls (the active view's bitmap export, object visibility, oriented boxes, adding
// and deleting custom properties, saving a document, moving a file reference), with only the
// members it calls.
using System.Runtime.InteropServices;

namespace Inventor
{
    public partial interface Application
    {
        View ActiveView { get; }
    }

    public partial interface View
    {
        int Width { get; }
        int Height { get; }
        void SaveAsBitmapWithOptions(string FullFileName, int Width, int Height, NameValueMap Options);
    }

    public partial interface _Document
    {
        void Save();
    }

    public partial interface PropertySet
    {
        Property Add(object PropValue, [Optional] object Name, [Optional] object PropId);
    }

    public partial interface Property
    {
        void Delete();
    }

    public partial interface FileDescriptor
    {
        void ReplaceReference(string FullFileName);
    }

    public partial interface AssemblyDocument
    {
        ObjectVisibility ObjectVisibility { get; }
    }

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
