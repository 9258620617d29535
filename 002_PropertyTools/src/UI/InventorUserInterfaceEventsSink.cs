/*
 * Receives user-interface notifications from the host and forwards environment changes and ribbon
 * resets to optional callbacks that can be set at any time. The other reset events are accepted
 * and ignored.
 */
using Inventor;

namespace PropertyTools.UI
{
    internal sealed class InventorUserInterfaceEventsSink : UserInterfaceEventsSink
    {
        internal UserInterfaceEventsSink_OnEnvironmentChangeEventHandler OnEnvironmentChangeHandler { get; set; }
        internal UserInterfaceEventsSink_OnResetRibbonInterfaceEventHandler OnResetRibbonInterfaceHandler { get; set; }

        public void OnEnvironmentChange(Inventor.Environment Environment, EnvironmentStateEnum EnvironmentState, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            // This is assigned first because the out parameter must be set even when no handler is
            // attached. An attached handler's own assignment replaces it, and that value is what
            // the host receives.
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
            OnEnvironmentChangeHandler?.Invoke(Environment, EnvironmentState, BeforeOrAfter, Context, out HandlingCode);
        }

        public void OnResetRibbonInterface(NameValueMap Context)
        {
            OnResetRibbonInterfaceHandler?.Invoke(Context);
        }

        public void OnResetEnvironments(ObjectsEnumerator Environments, NameValueMap Context)
        {
        }

        public void OnResetCommandBars(ObjectsEnumerator CommandBars, NameValueMap Context)
        {
        }

        public void OnResetShortcuts(NameValueMap Context)
        {
        }

        public void OnResetMarkingMenu(string MarkingMenuInternalName, NameValueMap Context)
        {
        }

        public void OnResetInventorLayout(NameValueMap Context)
        {
        }
    }
}
