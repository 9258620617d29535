/*
 * Receives interaction-event notifications from the host and passes only the terminate
 * notification to an optional callback. Activate, suspend and resume are ignored, and help is
 * answered with kEventNotHandled.
 */
using Inventor;

namespace PropertyTools.UI
{
    internal sealed class InventorInteractionEventsSink : InteractionEventsSink
    {
        internal InteractionEventsSink_OnTerminateEventHandler OnTerminateHandler { get; set; }

        public void OnTerminate()
        {
            OnTerminateHandler?.Invoke();
        }

        public void OnActivate()
        {
        }

        public void OnSuspend()
        {
        }

        public void OnResume()
        {
        }

        public void OnHelp(EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode)
        {
            HandlingCode = HandlingCodeEnum.kEventNotHandled;
        }
    }
}
