// Declares the host's API (namespace Inventor), which the project does not own: what the add-in's
// start uses: the user-interface manager with its ribbons and dockable windows, button definitions
// and their click event, and the host's version.
using System.Runtime.InteropServices;

namespace Inventor
{
    public interface UserInterfaceManager
    {
        Ribbons Ribbons { get; }
        DockableWindows DockableWindows { get; }
        UserInterfaceEvents UserInterfaceEvents { get; }
    }

    public interface Ribbons
    {
        Ribbon this[object Index] { get; }
    }

    public interface Ribbon
    {
        string InternalName { get; }
        RibbonTabs RibbonTabs { get; }
    }

    public interface RibbonTabs
    {
        RibbonTab this[object Index] { get; }
        RibbonTab Add(string DisplayName, string InternalName, string ClientId, string TargetTabInternalName = "", bool InsertBeforeTargetTab = false, bool Contextual = false);
    }

    public interface RibbonTab
    {
        string InternalName { get; }
        RibbonPanels RibbonPanels { get; }
        void Delete();
    }

    public interface RibbonPanels
    {
        RibbonPanel Add(string DisplayName, string InternalName, string ClientId, string TargetPanelInternalName = "", bool InsertBeforeTargetPanel = false);
    }

    public interface RibbonPanel
    {
        string InternalName { get; }
        CommandControls CommandControls { get; }
        void Delete();
    }

    public interface CommandControl
    {
        string InternalName { get; }
    }

    public enum ButtonDisplayEnum
    {
        kDisplayTextInLearningMode = 1,
        kAlwaysDisplayText = 2,
        kNoTextWithIcon = 3,
    }

    public delegate void ButtonDefinitionSink_OnExecuteEventHandler(NameValueMap Context);

    public interface DockableWindows
    {
        DockableWindow Add(string ClientId, string InternalName, string Title);
    }

    public interface DockableWindow
    {
        string InternalName { get; }
        bool Visible { get; set; }
        void AddChild(IntPtr HWND);
    }

    public interface SoftwareVersion
    {
        string DisplayVersion { get; }
    }
}
