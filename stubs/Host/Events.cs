// Stand-in for the CAD host (not rebuilt): the host's event sources. Each is a connection-point
// container for one sink interface; the Raise* methods call the advised sinks the way the host does
// for what its user does (open, new, activate, save, change, options, ready, quit, environment,
// select, unselect, preselect).
using Inventor;

namespace Host
{
    public partial class ApplicationEvents : EventSource, Inventor.ApplicationEvents
    {
        public ApplicationEvents() : base(typeof(ApplicationEventsSink))
        {
        }

        private static NameValueMap Context() => new NameValueMap();

        /// <summary>
        /// The HandlingCode each sink sets is discarded, as in every Raise* here, so a sink that
        /// cancels a before-event changes nothing, unlike the host, which skips the operation when
        /// a sink returns the canceled code.
        /// </summary>
        public void RaiseNewDocument(_Document document, EventTimingEnum timing) =>
            Raise<ApplicationEventsSink>(s => s.OnNewDocument(document, timing, Context(), out _));

        public void RaiseOpenDocument(_Document document, string fullDocumentName, EventTimingEnum timing) =>
            Raise<ApplicationEventsSink>(s => s.OnOpenDocument(document, fullDocumentName, timing, Context(), out _));

        public void RaiseActivateDocument(_Document document, EventTimingEnum timing) =>
            Raise<ApplicationEventsSink>(s => s.OnActivateDocument(document, timing, Context(), out _));

        public void RaiseDeactivateDocument(_Document document, EventTimingEnum timing) =>
            Raise<ApplicationEventsSink>(s => s.OnDeactivateDocument(document, timing, Context(), out _));

        public void RaiseSaveDocument(_Document document, EventTimingEnum timing) =>
            Raise<ApplicationEventsSink>(s => s.OnSaveDocument(document, timing, Context(), out _));

        public void RaiseCloseDocument(_Document document, string fullDocumentName, EventTimingEnum timing) =>
            Raise<ApplicationEventsSink>(s => s.OnCloseDocument(document, fullDocumentName, timing, Context(), out _));

        public void RaiseDocumentChange(_Document document, EventTimingEnum timing, CommandTypesEnum reasons) =>
            Raise<ApplicationEventsSink>(s => s.OnDocumentChange(document, timing, reasons, Context(), out _));

        public void RaiseApplicationOptionChange(EventTimingEnum timing) =>
            Raise<ApplicationEventsSink>(s => s.OnApplicationOptionChange(timing, Context(), out _));

        public void RaiseReady(EventTimingEnum timing) =>
            Raise<ApplicationEventsSink>(s => s.OnReady(timing, Context(), out _));

        public void RaiseQuit(EventTimingEnum timing) =>
            Raise<ApplicationEventsSink>(s => s.OnQuit(timing, Context(), out _));
    }

    public partial class UserInterfaceEvents : EventSource, Inventor.UserInterfaceEvents
    {
        public UserInterfaceEvents() : base(typeof(UserInterfaceEventsSink))
        {
        }

        public void RaiseEnvironmentChange(Inventor.Environment environment, EnvironmentStateEnum state, EventTimingEnum timing) =>
            Raise<UserInterfaceEventsSink>(s => s.OnEnvironmentChange(environment, state, timing, new NameValueMap(), out _));

        public void RaiseResetRibbonInterface() =>
            Raise<UserInterfaceEventsSink>(s => s.OnResetRibbonInterface(new NameValueMap()));
    }

    public partial class UserInputEvents : EventSource, Inventor.UserInputEvents
    {
        public UserInputEvents() : base(typeof(UserInputEventsSink))
        {
        }

        public event UserInputEventsSink_OnTerminateCommandEventHandler OnTerminateCommand;

        public void RaiseActivateCommand(string commandName) =>
            Raise<UserInputEventsSink>(s => s.OnActivateCommand(commandName, new NameValueMap()));

        public void RaiseTerminateCommand(string commandName)
        {
            Raise<UserInputEventsSink>(s => s.OnTerminateCommand(commandName, new NameValueMap()));
            try
            {
                OnTerminateCommand?.Invoke(commandName, new NameValueMap());
            }
            catch (Exception ex)
            {
                HostLog.SinkFailure("OnTerminateCommand", ex);
            }
        }

        public void RaisePreSelect(object entity)
        {
            Raise<UserInputEventsSink>(s =>
            {
                object preselected = entity;
                Inventor.ObjectCollection more = null;
                // The device, positions and view come through as default and null, where the host
                // passes what lies under the cursor; changes a sink makes to the entity, highlight
                // flag or extra entities are dropped.
                s.OnPreSelect(ref preselected, out _, ref more, default, null, null, null);
            });
        }

        public void RaiseStopPreSelect() =>
            Raise<UserInputEventsSink>(s => s.OnStopPreSelect(null, null, null));

        public void RaiseSelect(IEnumerable<object> justSelected)
        {
            ObjectsEnumerator entities = new ObjectsEnumerator(justSelected);
            Raise<UserInputEventsSink>(s =>
            {
                Inventor.ObjectCollection more = null;
                s.OnSelect(entities, ref more, default, null, null, null);
            });
        }

        public void RaiseUnSelect(IEnumerable<object> unselected)
        {
            ObjectsEnumerator entities = new ObjectsEnumerator(unselected);
            Raise<UserInputEventsSink>(s => s.OnUnSelect(entities, default, null, null, null));
        }
    }
}
