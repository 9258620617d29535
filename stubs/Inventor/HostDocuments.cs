// Declares the host's API (namespace Inventor), which the project does not own: the application,
// the documents and their property sets, with only the members the project calls.
using System.Runtime.InteropServices;

namespace Inventor
{
    public partial interface Application
    {
        bool SilentOperation { get; set; }
        Document ActiveDocument { get; }
        CommandManager CommandManager { get; }
        DesignProjectManager DesignProjectManager { get; }
        Documents Documents { get; }
        FileOptions FileOptions { get; }
        TransactionManager TransactionManager { get; }
        TransientGeometry TransientGeometry { get; }
        TransientObjects TransientObjects { get; }
        string StatusBarText { get; set; }
        /// <summary>
        /// Typed IntPtr in this stub, while the host's interop declares this window handle as an
        /// int.
        /// </summary>
        IntPtr MainFrameHWND { get; }
        ApplicationEvents ApplicationEvents { get; }
        UserInterfaceManager UserInterfaceManager { get; }
        ThemeManager ThemeManager { get; }
        AssetLibraries AssetLibraries { get; }
        /// <summary>Read late-bound for its UserName.</summary>
        object GeneralOptions { get; }
        SoftwareVersion SoftwareVersion { get; }
    }

    /// <summary>The add-in's entry object; the host creates it and calls Activate on load.</summary>
    public partial interface ApplicationAddInServer
    {
        void Activate(ApplicationAddInSite AddInSiteObject, bool FirstTime);
        void Deactivate();
        void ExecuteCommand(int CommandID);
        object Automation { get; }
    }

    public partial interface ApplicationAddInSite
    {
        Application Application { get; }
    }

    public partial interface SoftwareVersion
    {
        string DisplayVersion { get; }
    }

    public partial interface UserInterfaceManager
    {
        UserInterfaceEvents UserInterfaceEvents { get; }
    }

    public partial interface _Document
    {
        DocumentTypeEnum DocumentType { get; }
        PropertySets PropertySets { get; }
        string DisplayName { get; set; }
        string FullFileName { get; set; }
        void Activate();
        void Close(bool SkipSave = false);
        void SaveAs(string FileName, bool SaveCopyAs);
        bool Dirty { get; set; }
        SelectSet SelectSet { get; }
        void Update();
    }

    public partial interface _DrawingDocument : Document
    {
        Application Parent { get; }
    }

    public partial interface DocumentsEnumerator : System.Collections.IEnumerable
    {
        int Count { get; }
        Document this[int Index] { get; }
    }

    public partial interface PropertySets : System.Collections.IEnumerable
    {
        PropertySet this[object Index] { get; }
    }

    public partial interface PropertySet : System.Collections.IEnumerable
    {
        string Name { get; }
        Property this[object Index] { get; }
    }

    public partial interface Property
    {
        string Name { get; }
        object Value { get; set; }
    }

    public partial interface FileOptions
    {
        string TemplatesPath { get; }
    }

    public partial interface TransactionManager
    {
        Transaction StartTransaction(_Document Document, string DisplayName);
    }

    public partial interface Transaction
    {
        void End();
        void Abort();
    }

    public partial interface TransientGeometry
    {
        Point CreatePoint(double XCoord = 0, double YCoord = 0, double ZCoord = 0);
        Point2d CreatePoint2d(double XCoord = 0, double YCoord = 0);
        Matrix CreateMatrix();
        Vector CreateVector(double XCoord = 0, double YCoord = 0, double ZCoord = 0);
    }

    public partial interface TransientObjects
    {
        NameValueMap CreateNameValueMap();
        ObjectCollection CreateObjectCollection([Optional] object ObjectCollection);
    }

    public partial interface CommandManager
    {
        ControlDefinitions ControlDefinitions { get; }
        UserInputEvents UserInputEvents { get; }
        object Pick(SelectionFilterEnum Filter, string Prompt);
        void StopActiveCommand();
        void PostPrivateEvent(PrivateEventTypeEnum EventType, object Data);
    }

    public partial interface ControlDefinitions
    {
        ControlDefinition this[object Index] { get; }
    }

    public partial interface ControlDefinition
    {
        bool Enabled { get; set; }
        void Execute();
        void Execute2(bool Synchronous);
    }

    public partial interface ButtonDefinition : ControlDefinition
    {
    }

    /// <summary>
    /// In this stub the members take 0 to 3 in declaration order, while the host's enum gives its
    /// document types other fixed numbers, so values here don't match the host's by number.
    /// </summary>
    public enum DocumentTypeEnum
    {
        kPartDocumentObject,
        kAssemblyDocumentObject,
        kDrawingDocumentObject,
        kPresentationDocumentObject,
    }

    public enum ObjectTypeEnum
    {
        kPartComponentDefinitionObject,
        kSheetMetalComponentDefinitionObject,
        kAssemblyComponentDefinitionObject,
        kMateConstraintObject,
        kFlushConstraintObject,
        kAngleConstraintObject,
        kInsertConstraintObject,
    }

    public enum SelectionFilterEnum
    {
        kDrawingViewFilter,
    }
}
