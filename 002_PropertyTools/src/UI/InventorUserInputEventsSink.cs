/*
 * Implements the host's user-input event interface, forwarding pre-select, select, unselect and
 * linear marking-menu events to callbacks fixed at construction. All other events are accepted and
 * ignored, and those with a handling code report kEventNotHandled. By-ref and out arguments are
 * passed straight through, so a callback's changes to them flow back to the host.
 */
using Inventor;

namespace PropertyTools.UI
{
    internal sealed class InventorUserInputEventsSink : UserInputEventsSink
    {
        /// <summary>
        /// These are set once in the constructor and are readonly, so which events get forwarded is
        /// decided when the sink is built. Any of them may be null.
        /// </summary>
        private readonly UserInputEventsSink_OnPreSelectEventHandler m_onPreSelect;
        private readonly UserInputEventsSink_OnSelectEventHandler m_onSelect;
        private readonly UserInputEventsSink_OnUnSelectEventHandler m_onUnSelect;
        private readonly UserInputEventsSink_OnLinearMarkingMenuEventHandler m_onLinearMarkingMenu;

        internal InventorUserInputEventsSink(
            UserInputEventsSink_OnPreSelectEventHandler onPreSelect = null,
            UserInputEventsSink_OnSelectEventHandler onSelect = null,
            UserInputEventsSink_OnUnSelectEventHandler onUnSelect = null,
            UserInputEventsSink_OnLinearMarkingMenuEventHandler onLinearMarkingMenu = null)
        {
            m_onPreSelect = onPreSelect;
            m_onSelect = onSelect;
            m_onUnSelect = onUnSelect;
            m_onLinearMarkingMenu = onLinearMarkingMenu;
        }

        /// <summary>
        /// A callback here can replace the pre-selected entity, fill MorePreSelectEntities and
        /// choose whether to highlight, because all three reach the host again by reference or as
        /// out.
        /// </summary>
        public void OnPreSelect(ref object PreSelectEntity, out bool DoHighlight, ref ObjectCollection MorePreSelectEntities, SelectionDeviceEnum SelectionDevice, Point ModelPosition, Point2d ViewPosition, View View)
        {
            UserInputEventsSink_OnPreSelectEventHandler callback = m_onPreSelect;
            if (callback == null)
            {
                // DoHighlight is an out parameter and must be set. With no callback it is set to
                // true, so pre-selection highlighting is requested as if no add-in were listening.
                DoHighlight = true;
                return;
            }

            callback(ref PreSelectEntity, out DoHighlight, ref MorePreSelectEntities, SelectionDevice, ModelPosition, ViewPosition, View);
        }

        /// <summary>
        /// MoreSelectedEntities is passed by ref, so a callback may replace the collection the host
        /// reads back after this call.
        /// </summary>
        public void OnSelect(ObjectsEnumerator JustSelectedEntities, ref ObjectCollection MoreSelectedEntities, SelectionDeviceEnum SelectionDevice, Point ModelPosition, Point2d ViewPosition, View View)
        {
            m_onSelect?.Invoke(JustSelectedEntities, ref MoreSelectedEntities, SelectionDevice, ModelPosition, ViewPosition, View);
        }

        public void OnUnSelect(ObjectsEnumerator UnSelectedEntities, SelectionDeviceEnum SelectionDevice, Point ModelPosition, Point2d ViewPosition, View View)
        {
            m_onUnSelect?.Invoke(UnSelectedEntities, SelectionDevice, ModelPosition, ViewPosition, View);
        }

        public void OnLinearMarkingMenu(ObjectsEnumerator SelectedEntities, SelectionDeviceEnum SelectionDevice, CommandControls LinearMenu, NameValueMap AdditionalInfo)
        {
            m_onLinearMarkingMenu?.Invoke(SelectedEntities, SelectionDevice, LinearMenu, AdditionalInfo);
        }

        /// <summary>
        /// The command, context-menu, toolbar and radial marking-menu events from here on are
        /// required by the interface but ignored by this sink.
        /// </summary>
        public void OnStartCommand(CommandIDEnum CommandID)
        {
        }

        public void OnStopCommand(CommandIDEnum CommandID)
        {
        }

        public void OnActivateCommand(string CommandName, NameValueMap Context)
        {
        }

        public void OnTerminateCommand(string CommandName, NameValueMap Context)
        {
        }

        public void OnContextMenu(SelectionDeviceEnum SelectionDevice, NameValueMap AdditionalInfo, CommandBar CommandBar)
        {
        }

        public void OnContextMenuOld(SelectionDeviceEnum SelectionDevice, NameValueMap AdditionalInfo, CommandBar CommandBar)
        {
        }

        public void OnContextualMiniToolbar(ObjectsEnumerator SelectedEntities, NameValueMap DisplayedCommands, NameValueMap AdditionalInfo)
        {
        }

        public void OnDoubleClick(
            ObjectsEnumerator SelectedEntities,
            SelectionDeviceEnum SelectionDevice,
            MouseButtonEnum Button,
            ShiftStateEnum ShiftKeys,
            Point ModelPosition,
            Point2d ViewPosition,
            View View,
            NameValueMap AdditionalInfo,
            out HandlingCodeEnum HandlingCode)
        {
            // Reporting kEventNotHandled leaves the double-click to the host. The drag, delete-key
            // and tutorial-command events below do the same.
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnDrag(DragStateEnum DragState, ShiftStateEnum ShiftKeys, Point ModelPosition, Point2d ViewPosition, View View, NameValueMap AdditionalInfo, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnDeleteKeyUp(ObjectsEnumerator SelectedEntities, SelectionDeviceEnum SelectionDevice, View View, NameValueMap AdditionalInfo, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnMarkTutorialCommand(string CommandID, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }

        public void OnRadialMarkingMenu(ObjectsEnumerator SelectedEntities, SelectionDeviceEnum SelectionDevice, RadialMarkingMenu RadialMenu, NameValueMap AdditionalInfo)
        {
        }

        public void OnStopPreSelect(Point ModelPosition, Point2d ViewPosition, View View)
        {
        }
    }
}
