// Declares the host's API (namespace Inventor), which the project does not own: the event sources,
// the sink interfaces the add-in implements, their handler delegates and enums. A sink's IID is
// its [Guid]; the host finds the sink's connection point by it.
using System.Runtime.InteropServices;

namespace Inventor
{
    /// <summary>
    /// In this stub kBefore is 0 and kAfter is 1, while the host's enum gives them other fixed
    /// numbers. It also has a third timing that this stub lacks.
    /// </summary>
    public enum EventTimingEnum
    {
        kBefore,
        kAfter,
    }

    public enum HandlingCodeEnum
    {
        kEventNotHandled,
    }

    [Flags]
    public enum CommandTypesEnum
    {
        kQueryOnlyCmdType = 2,
    }

    public enum EnvironmentStateEnum
    {
        kActivateEnvironmentState,
    }

    /// <summary>
    /// This enum and the four after it declare no members in this stub, while the host's enums of
    /// these names each name their values. Here a value of any of them can come only from a cast
    /// number or the default of 0.
    /// </summary>
    public enum SelectionDeviceEnum
    {
    }

    public enum MouseButtonEnum
    {
    }

    public enum ShiftStateEnum
    {
    }

    public enum DragStateEnum
    {
    }

    public enum CommandIDEnum
    {
    }

    public partial interface View
    {
    }

    public partial interface WebView
    {
    }

    public partial interface Environment
    {
    }

    public partial interface CommandControls
    {
    }

    public partial interface CommandBar
    {
    }

    public partial interface RadialMarkingMenu
    {
    }

    public partial interface ApplicationEvents
    {
    }

    public partial interface UserInterfaceEvents
    {
    }

    public partial interface UserInputEvents
    {
        event UserInputEventsSink_OnTerminateCommandEventHandler OnTerminateCommand;
    }

    public delegate void ApplicationEventsSink_OnSaveDocumentEventHandler(_Document DocumentObject, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode);

    public delegate void ApplicationEventsSink_OnReadyEventHandler(EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode);

    public delegate void ApplicationEventsSink_OnQuitEventHandler(EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode);

    [Guid("B1A74DE3-3909-4BD2-84D5-87E16689EC1A")]
    public partial interface UserInterfaceEventsSink
    {
        void OnEnvironmentChange(Environment Environment, EnvironmentStateEnum EnvironmentState, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode);
        void OnResetRibbonInterface(NameValueMap Context);
        void OnResetEnvironments(ObjectsEnumerator Environments, NameValueMap Context);
        void OnResetCommandBars(ObjectsEnumerator CommandBars, NameValueMap Context);
        void OnResetShortcuts(NameValueMap Context);
        void OnResetMarkingMenu(string MarkingMenuInternalName, NameValueMap Context);
        void OnResetInventorLayout(NameValueMap Context);
    }

    public delegate void UserInterfaceEventsSink_OnEnvironmentChangeEventHandler(Environment Environment, EnvironmentStateEnum EnvironmentState, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode);

    public delegate void UserInterfaceEventsSink_OnResetRibbonInterfaceEventHandler(NameValueMap Context);

    [Guid("931781D4-CEAE-4B1A-B86C-E0D012219C4E")]
    public partial interface UserInputEventsSink
    {
        void OnPreSelect(ref object PreSelectEntity, out bool DoHighlight, ref ObjectCollection MorePreSelectEntities, SelectionDeviceEnum SelectionDevice, Point ModelPosition, Point2d ViewPosition, View View);
        void OnSelect(ObjectsEnumerator JustSelectedEntities, ref ObjectCollection MoreSelectedEntities, SelectionDeviceEnum SelectionDevice, Point ModelPosition, Point2d ViewPosition, View View);
        void OnUnSelect(ObjectsEnumerator UnSelectedEntities, SelectionDeviceEnum SelectionDevice, Point ModelPosition, Point2d ViewPosition, View View);
        void OnLinearMarkingMenu(ObjectsEnumerator SelectedEntities, SelectionDeviceEnum SelectionDevice, CommandControls LinearMenu, NameValueMap AdditionalInfo);
        void OnStartCommand(CommandIDEnum CommandID);
        void OnStopCommand(CommandIDEnum CommandID);
        void OnActivateCommand(string CommandName, NameValueMap Context);
        void OnTerminateCommand(string CommandName, NameValueMap Context);
        void OnContextMenu(SelectionDeviceEnum SelectionDevice, NameValueMap AdditionalInfo, CommandBar CommandBar);
        void OnContextMenuOld(SelectionDeviceEnum SelectionDevice, NameValueMap AdditionalInfo, CommandBar CommandBar);
        void OnContextualMiniToolbar(ObjectsEnumerator SelectedEntities, NameValueMap DisplayedCommands, NameValueMap AdditionalInfo);
        void OnDoubleClick(ObjectsEnumerator SelectedEntities, SelectionDeviceEnum SelectionDevice, MouseButtonEnum Button, ShiftStateEnum ShiftKeys, Point ModelPosition, Point2d ViewPosition, View View, NameValueMap AdditionalInfo, out HandlingCodeEnum HandlingCode);
        void OnDrag(DragStateEnum DragState, ShiftStateEnum ShiftKeys, Point ModelPosition, Point2d ViewPosition, View View, NameValueMap AdditionalInfo, out HandlingCodeEnum HandlingCode);
        void OnDeleteKeyUp(ObjectsEnumerator SelectedEntities, SelectionDeviceEnum SelectionDevice, View View, NameValueMap AdditionalInfo, out HandlingCodeEnum HandlingCode);
        void OnMarkTutorialCommand(string CommandID, NameValueMap Context, out HandlingCodeEnum HandlingCode);
        void OnRadialMarkingMenu(ObjectsEnumerator SelectedEntities, SelectionDeviceEnum SelectionDevice, RadialMarkingMenu RadialMenu, NameValueMap AdditionalInfo);
        void OnStopPreSelect(Point ModelPosition, Point2d ViewPosition, View View);
    }

    public delegate void UserInputEventsSink_OnPreSelectEventHandler(ref object PreSelectEntity, out bool DoHighlight, ref ObjectCollection MorePreSelectEntities, SelectionDeviceEnum SelectionDevice, Point ModelPosition, Point2d ViewPosition, View View);

    public delegate void UserInputEventsSink_OnSelectEventHandler(ObjectsEnumerator JustSelectedEntities, ref ObjectCollection MoreSelectedEntities, SelectionDeviceEnum SelectionDevice, Point ModelPosition, Point2d ViewPosition, View View);

    public delegate void UserInputEventsSink_OnUnSelectEventHandler(ObjectsEnumerator UnSelectedEntities, SelectionDeviceEnum SelectionDevice, Point ModelPosition, Point2d ViewPosition, View View);

    public delegate void UserInputEventsSink_OnLinearMarkingMenuEventHandler(ObjectsEnumerator SelectedEntities, SelectionDeviceEnum SelectionDevice, CommandControls LinearMenu, NameValueMap AdditionalInfo);

    [Guid("14B21BB7-219C-4CCB-96F9-5CA1E606A55C")]
    public partial interface InteractionEventsSink
    {
        void OnTerminate();
        void OnActivate();
        void OnSuspend();
        void OnResume();
        void OnHelp(EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode);
    }

    public delegate void InteractionEventsSink_OnTerminateEventHandler();

    [Guid("07773D5D-3FDD-41CC-A58C-DC19C1192A48")]
    public partial interface MouseEventsSink
    {
        void OnMouseClick(MouseButtonEnum Button, ShiftStateEnum ShiftKeys, Point ModelPosition, Point2d ViewPosition, View View);
        void OnMouseMove(MouseButtonEnum Button, ShiftStateEnum ShiftKeys, Point ModelPosition, Point2d ViewPosition, View View);
        void OnMouseUp(MouseButtonEnum Button, ShiftStateEnum ShiftKeys, Point ModelPosition, Point2d ViewPosition, View View);
        void OnMouseDown(MouseButtonEnum Button, ShiftStateEnum ShiftKeys, Point ModelPosition, Point2d ViewPosition, View View);
        void OnMouseDoubleClick(MouseButtonEnum Button, ShiftStateEnum ShiftKeys, Point ModelPosition, Point2d ViewPosition, View View);
        void OnMouseLeave(MouseButtonEnum Button, ShiftStateEnum ShiftKeys, View View);
    }

    public delegate void MouseEventsSink_OnMouseClickEventHandler(MouseButtonEnum Button, ShiftStateEnum ShiftKeys, Point ModelPosition, Point2d ViewPosition, View View);

    public delegate void MouseEventsSink_OnMouseMoveEventHandler(MouseButtonEnum Button, ShiftStateEnum ShiftKeys, Point ModelPosition, Point2d ViewPosition, View View);
}
