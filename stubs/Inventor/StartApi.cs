// Declares the host's API (namespace Inventor), which the project does not own: what the add-in's
// start uses: the ribbons and dockable windows of the user-interface manager, and button definitions
// with their click event.
namespace Inventor
{
    public partial interface UserInterfaceManager
    {
        Ribbons Ribbons { get; }
        DockableWindows DockableWindows { get; }
    }

    public partial interface ControlDefinitions
    {
        ButtonDefinition AddButtonDefinition(string DisplayName, string InternalName, CommandTypesEnum Classification, object ClientId = null, string DescriptionText = "", string ToolTipText = "", object StandardIcon = null, object LargeIcon = null, ButtonDisplayEnum ButtonDisplay = ButtonDisplayEnum.kDisplayTextInLearningMode);
    }

    public partial interface ButtonDefinition
    {
        event ButtonDefinitionSink_OnExecuteEventHandler OnExecute;
        string InternalName { get; }
        object StandardIcon { get; set; }
        object LargeIcon { get; set; }
        bool Pressed { get; set; }
        void Delete();
    }

    public partial interface CommandControls
    {
        CommandControl AddButton(ButtonDefinition ButtonDefinition, bool UseLargeIcon = false, bool ShowText = true, string TargetControlInternalName = "", bool InsertBeforeTargetControl = false);
        CommandControl AddSplitButton(ButtonDefinition DisplayedButtonDefinition, ObjectCollection ButtonDefinitions, bool UseLargeIcon = false, bool ShowText = true, string TargetControlInternalName = "", bool InsertBeforeTargetControl = false);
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
}
