/*
 * Connects the add-in to the Inventor host and turns host events into work for the property panel,
 * the module loader and the ribbon buttons. Application, user-interface and user-input events come
 * in through sink connections. Document open, new and activate events are filtered so that only
 * the active document triggers a panel refresh, with a key set pairing each before-event with its
 * after-event. Save and change events are collapsed by restarting Windows Forms timers, so a burst
 * of them ends in one refresh on the UI thread. A background kill-switch task is polled by a timer
 * and can rebuild the ribbon without feature buttons. Teardown runs once, from either OnQuit or
 * Deactivate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Forms;
using PropertyTools.Configuration;
using PropertyTools.UI;
using PropertyTools.Utilities;
using Inventor;
using Marshal = System.Runtime.InteropServices.Marshal;

namespace PropertyTools
{
    [Guid("FF39A4D0-5E2D-4DC0-8032-97D5CF0B6D69")]
    public partial class AddInServer : ApplicationAddInServer
    {
        private ApplicationEvents m_applicationEvents;
        private ApplicationEventsSink_OnActivateDocumentEventHandler m_activateDocumentHandler;
        private InventorApplicationEventsSink m_applicationEventsSink;
        private InventorEventSinkConnection m_applicationEventsConnection;
        /// <summary>
        /// How many DocumentChangeSuppressionHandle objects are currently open; while it is above
        /// zero OnDocumentChangeFromSink drops every change event, and only the call that raises it
        /// from 0 to 1 pauses the sink.
        /// </summary>
        private int m_documentChangeSuppressionCount;
        private ApplicationEventsSink_OnApplicationOptionChangeEventHandler m_applicationOptionChangeHandler;
        private ApplicationEventsSink_OnNewDocumentEventHandler m_newDocumentHandler;
        private ApplicationEventsSink_OnOpenDocumentEventHandler m_openDocumentHandler;
        private ApplicationEventsSink_OnReadyEventHandler m_readyHandler;
        private ApplicationEventsSink_OnQuitEventHandler m_quitHandler;
        private ApplicationEventsSink_OnSaveDocumentEventHandler m_saveDocumentHandler;
        private UserInterfaceEvents m_uiEvents;
        private UserInterfaceEventsSink_OnEnvironmentChangeEventHandler m_environmentChangeHandler;
        private UserInterfaceEventsSink_OnResetRibbonInterfaceEventHandler m_resetRibbonHandler;
        private InventorUserInterfaceEventsSink m_userInterfaceEventsSink;
        private InventorEventSinkConnection m_userInterfaceEventsConnection;
        private UserInputEvents m_userInputEvents;
        private InventorUserInputEventsConnection m_userInputEventsConnection;
        /// <summary>
        /// The entity last preselected while a drawing was active, handed to the panel together
        /// with the next selection and cleared on any unselect.
        /// </summary>
        private object m_lastDrawingPreselectEntity;
        private AboutButton m_aboutButton;
        private DonationButton m_donationButton;
        private ConfigurationButton m_configurationButton;
        private PropertyPanelManager m_propertyPanelManager;
        private Modules.ModuleLoader m_moduleLoader;
        private HoverButton m_hoverButton;
        private ThicknessButton m_thicknessButton;
        private PropertyCopyButton m_propertyCopyButton;
        private PropertyPasteButton m_propertyPasteButton;
        /// <summary>
        /// All four timers are Windows Forms timers, so their ticks run on the UI thread; each is
        /// debounced by calling Stop then Start, which restarts its interval.
        /// </summary>
        private System.Windows.Forms.Timer m_deferredModuleButtonRefreshTimer;
        private System.Windows.Forms.Timer m_documentActivityRefreshTimer;
        private System.Windows.Forms.Timer m_deferredPanelCreationTimer;
        private System.Windows.Forms.Timer m_killSwitchEvaluationTimer;
        private TrialSplashScreen m_splashScreen;
        /// <summary>
        /// Background evaluation of the remote switch, where true means the add-in stays enabled;
        /// it is polled by KillSwitchEvaluationTimer_Tick until IsCompleted, and a faulted task
        /// leaves features enabled.
        /// </summary>
        private Task<bool> m_killSwitchEvaluationTask;
        private Stopwatch m_activationStopwatch;
        /// <summary>
        /// Keys of the form "open:Bracket.ipt" or "new:Part1", added on a kBefore event and removed
        /// on the matching kAfter, compared without regard to case so that paths differing only in
        /// case match.
        /// </summary>
        private readonly HashSet<string> m_trackedDocumentTransitions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly PerformanceInvestigationState m_performanceInvestigationState = new PerformanceInvestigationState();
        private _Document m_deferredModuleButtonDocumentHint;
        private _Document m_documentActivityDocumentHint;
        /// <summary>
        /// When false, every ribbon rebuild passes null feature buttons and an empty module list,
        /// leaving only configuration, about and donation buttons.
        /// </summary>
        private bool m_isFeatureAccessEnabled;
        /// <summary>
        /// Volatile because RunStartupWatchdogAsync reads these two flags on a thread-pool thread
        /// after its delay, while the UI thread writes them.
        /// </summary>
        private volatile bool m_onReadyReceived;
        private volatile bool m_shutdownRequested;
        /// <summary>
        /// Guards PerformShutdownTeardown so it runs its body once even though both OnQuit and
        /// Deactivate call it.
        /// </summary>
        private bool m_shutdownTeardownPerformed;
        /// <summary>
        /// Pending-activity state written by QueueDocumentActivityRefresh: the newest event time
        /// and how many save and change events have been folded into the next deferred refresh; the
        /// counts use checked arithmetic and throw rather than wrap on overflow.
        /// </summary>
        private bool m_documentActivityRefreshPending;
        private DateTime m_lastDocumentActivityUtc;
        private int m_pendingSaveActivityCount;
        private int m_pendingDocumentChangeActivityCount;
        private static readonly TimeSpan s_documentActivityQuietPeriod = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Static so other classes can reach the host application; set to null in Deactivate after
        /// the COM reference is released.
        /// </summary>
        internal static Inventor.Application InventorApp { get; private set; }
        internal static string AddInCLSID { get; private set; }

        /// <summary>
        /// Host unload entry point. It logs the counter summary first so the numbers cover the
        /// whole session, then runs teardown, which does nothing if OnQuit already ran it. The
        /// whole body sits in one try so a failure is logged instead of reaching the host.
        /// </summary>
        public void Deactivate()
        {
            try
            {
                PropertyToolsLog.Write("AddInServer", "Deactivate: begin.");
                PropertyToolsLog.Write("AddInServer", m_performanceInvestigationState.BuildSummary());
                PerformShutdownTeardown();

                if (m_splashScreen != null)
                {
                    // Close only on a live form; Dispose is still called in both cases so the
                    // handle is released.
                    if (!m_splashScreen.IsDisposed)
                    {
                        m_splashScreen.Close();
                    }

                    m_splashScreen.Dispose();
                    m_splashScreen = null;
                }

                // Teardown has already stopped the kill-switch timer; with the task cleared, any
                // later tick would return at its first check.
                m_killSwitchEvaluationTask = null;

                // Teardown nulls the loader only after Dispose returns, so the loader is still set
                // here only when disposing it during teardown threw; this makes a second attempt.
                m_moduleLoader?.Dispose();
                m_moduleLoader = null;

                m_configurationButton = null;
                m_aboutButton = null;
                m_donationButton = null;

                PropertyToolsLog.Write("AddInServer", "Deactivate: releasing COM references.");
                Marshal.ReleaseComObject(InventorApp);
                InventorApp = null;

                // Forces a collection and waits for finalizers so that COM wrappers no longer
                // referenced are released before the host finishes unloading.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("AddInServer", "Deactivation failed.", exception);
            }
        }

        /// <summary>
        /// Required by ApplicationAddInServer; no command is handled through this entry point.
        /// </summary>
        public void ExecuteCommand(int commandID)
        {
        }

        /// <summary>
        /// Order matters: host events are detached and timers stopped first, so no handler or tick
        /// can reach the panel or modules after they are disposed. Each of the two disposals has
        /// its own try, so a failure in the panel does not stop the modules from being disposed.
        /// </summary>
        private void PerformShutdownTeardown()
        {
            if (m_shutdownTeardownPerformed)
            {
                return;
            }

            m_shutdownTeardownPerformed = true;
            // Set before anything is disposed so that DeferredPanelCreationTimer_Tick and the
            // startup watchdog return early from here on.
            m_shutdownRequested = true;
            PropertyToolsLog.Write("AddInServer", "Shutdown teardown started.");

            UnsubscribeInventorEvents();
            StopHostTimers();

            try
            {
                m_propertyPanelManager?.Dispose();
                m_propertyPanelManager = null;
                PropertyToolsLog.Write("AddInServer", "Shutdown teardown: property panel disposed.");
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("AddInServer", "Disposing the property panel during shutdown failed.", exception);
            }
            
            try
            {
                m_moduleLoader?.Dispose();
                m_moduleLoader = null;
                PropertyToolsLog.Write("AddInServer", "Shutdown teardown: modules disposed.");
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("AddInServer", "Disposing modules during shutdown failed.", exception);
            }

            PropertyToolsLog.Write("AddInServer", "Shutdown teardown completed.");
        }
        
        /// <summary>
        /// Disposing each connection detaches its sink from the host. Nulling
        /// m_applicationEventsSink also makes later SuppressDocumentChangeEvents calls get a null
        /// pause, so they only raise the counter.
        /// </summary>
        private void UnsubscribeInventorEvents()
        {
            m_applicationEventsConnection?.Dispose();
            m_applicationEventsConnection = null;
            m_applicationEventsSink = null;

            m_userInterfaceEventsConnection?.Dispose();
            m_userInterfaceEventsConnection = null;
            m_userInterfaceEventsSink = null;
            
            m_applicationEvents = null;
            m_uiEvents = null;

            // The user-input connection is disposed only when user-input events were obtained; if
            // m_userInputEvents is null the connection field is left untouched.
            if (m_userInputEvents != null)
            {
                m_userInputEventsConnection?.Dispose();
                m_userInputEventsConnection = null;
                m_userInputEvents = null;
            }
        }
        
        /// <summary>
        /// Each timer is stopped, unhooked, disposed and nulled. The null fields change later
        /// behaviour: ScheduleDeferredModuleButtonRefresh returns, QueueDocumentActivityRefresh
        /// refreshes at once, and ScheduleDeferredPanelCreation creates the panel directly.
        /// </summary>
        private void StopHostTimers()
        {
            if (m_deferredModuleButtonRefreshTimer != null)
            {
                m_deferredModuleButtonRefreshTimer.Stop();
                m_deferredModuleButtonRefreshTimer.Tick -= DeferredModuleButtonRefreshTimer_Tick;
                m_deferredModuleButtonRefreshTimer.Dispose();
                m_deferredModuleButtonRefreshTimer = null;
            }

            if (m_documentActivityRefreshTimer != null)
            {
                m_documentActivityRefreshTimer.Stop();
                m_documentActivityRefreshTimer.Tick -= DocumentActivityRefreshTimer_Tick;
                m_documentActivityRefreshTimer.Dispose();
                m_documentActivityRefreshTimer = null;
            }

            if (m_deferredPanelCreationTimer != null)
            {
                m_deferredPanelCreationTimer.Stop();
                m_deferredPanelCreationTimer.Tick -= DeferredPanelCreationTimer_Tick;
                m_deferredPanelCreationTimer.Dispose();
                m_deferredPanelCreationTimer = null;
            }

            if (m_killSwitchEvaluationTimer != null)
            {
                m_killSwitchEvaluationTimer.Stop();
                m_killSwitchEvaluationTimer.Tick -= KillSwitchEvaluationTimer_Tick;
                m_killSwitchEvaluationTimer.Dispose();
                m_killSwitchEvaluationTimer = null;
            }
        }

        /// <summary>
        /// No automation object is exposed to the host.
        /// </summary>
        public object Automation => null;

        /// <summary>
        /// Returns a handle whose Dispose undoes this call. For example, an outer call raises the
        /// count to 1 and gets the sink pause, and an inner call raises it to 2 with a null pause.
        /// Disposing the inner handle brings it back to 1, and disposing the outer one brings it to
        /// 0 and resumes the sink. If the outer handle is disposed first, the sink resumes while
        /// the count is still 1, and change events are then dropped by the count check.
        /// </summary>
        internal IDisposable SuppressDocumentChangeEvents()
        {
            m_documentChangeSuppressionCount++;

            IDisposable pause = null;
            if (m_documentChangeSuppressionCount == 1)
            {
                pause = m_applicationEventsSink?.PauseDocumentChange();
            }

            return new DocumentChangeSuppressionHandle(this, pause);
        }

        /// <summary>
        /// Reacts only to kAfter events that are not suppressed. The panel is told about the change
        /// at once, while the heavier panel refresh goes through the debounced document-activity
        /// queue.
        /// </summary>
        private void OnDocumentChangeFromSink(
            _Document documentObject,
            EventTimingEnum beforeOrAfter,
            uint reasonsForChange,
            NameValueMap context)
        {
            if (m_documentChangeSuppressionCount > 0)
            {
                return;
            }

            if (beforeOrAfter != EventTimingEnum.kAfter)
            {
                return;
            }

            m_performanceInvestigationState.RecordDocumentChangeEvent();
            m_propertyPanelManager?.NotifyDocumentChanged(documentObject);
            QueueDocumentActivityRefresh(documentObject, isSaveEvent: false);
        }

        /// <summary>
        /// Rebuilds the ribbon when the host resets it. Feature buttons are passed only while
        /// feature access is enabled, so a reset after the kill switch keeps them hidden. After the
        /// rebuild, button states and appearance are refreshed and the panel is redrawn with the
        /// theme applied. A failure is shown to the user as well as logged.
        /// </summary>
        private void OnResetRibbonInterface(NameValueMap context)
        {
            try
            {
                PropertyToolsLog.Write("AddInServer", "Ribbon reset requested.");
                RibbonSetup.CreateRibbonUI(
                    InventorApp,
                    m_configurationButton,
                    m_aboutButton,
                    m_donationButton,
                    m_isFeatureAccessEnabled ? m_propertyPanelManager : null,
                    m_isFeatureAccessEnabled ? m_hoverButton : null,
                    m_isFeatureAccessEnabled ? m_thicknessButton : null,
                    m_isFeatureAccessEnabled ? m_propertyCopyButton : null,
                    m_isFeatureAccessEnabled ? m_propertyPasteButton : null,
                    AddInCLSID,
                    m_isFeatureAccessEnabled
                        ? m_moduleLoader!.ModuleButtons
                        : Array.Empty<(Modules.ModuleButtonDescriptor, ButtonDefinition)>());
                m_moduleLoader?.UpdateButtonStates(InventorApp.ActiveDocument);
                m_configurationButton?.RefreshAppearance();
                m_aboutButton?.RefreshAppearance();
                m_donationButton?.RefreshAppearance();
                m_propertyPanelManager?.RefreshToggleButtonAppearance();
                m_propertyPanelManager?.RequestRefresh(applyTheme: true, resetSelection: false);
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("AddInServer", "Ribbon reset failed.", exception);
                MessageBox.Show(
                    "Property-tools ribbon reset failed:\n" + exception.Message,
                    "Property-tools Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// doHighlight is an out parameter and is set before the try so it is always assigned; it
        /// is always true, so the host's highlight is never suppressed. The entity is remembered
        /// only while a drawing is active, and every exception is swallowed so preselection is
        /// never interrupted.
        /// </summary>
        private void OnUserInputPreSelect(
            ref object preSelectEntity,
            out bool doHighlight,
            ref ObjectCollection morePreSelectEntities,
            SelectionDeviceEnum selectionDevice,
            Point modelPosition,
            Point2d viewPosition,
            Inventor.View view)
        {
            doHighlight = true;

            try
            {
                if (preSelectEntity != null)
                {
                    if (InventorApp?.ActiveDocument is DrawingDocument)
                    {
                        m_lastDrawingPreselectEntity = preSelectEntity;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only drawings are handled. ObjectsEnumerator is indexed from 1, so [1] is the first
        /// selected entity, and an empty or null set sends null. The last preselected entity is
        /// passed along as well.
        /// </summary>
        private void OnUserInputSelect(
            ObjectsEnumerator justSelectedEntities,
            ref ObjectCollection moreSelectedEntities,
            SelectionDeviceEnum selectionDevice,
            Point modelPosition,
            Point2d viewPosition,
            Inventor.View view)
        {
            try
            {
                if (InventorApp?.ActiveDocument is not DrawingDocument)
                {
                    return;
                }

                object selectedEntity = (justSelectedEntities != null && justSelectedEntities.Count >= 1)
                    ? justSelectedEntities[1]
                    : null;
                m_propertyPanelManager?.NotifyUserSelection(selectedEntity, m_lastDrawingPreselectEntity);
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("AddInServer", "UserInputEvents.OnSelect handler failed.", exception);
            }
        }

        /// <summary>
        /// Clears the remembered preselect entity whatever the document type, then tells the panel
        /// the selection is gone; exceptions are swallowed.
        /// </summary>
        private void OnUserInputUnSelect(
            ObjectsEnumerator unSelectedEntities,
            SelectionDeviceEnum selectionDevice,
            Point modelPosition,
            Point2d viewPosition,
            Inventor.View view)
        {
            try
            {
                m_lastDrawingPreselectEntity = null;
                m_propertyPanelManager?.NotifyUserSelectionCleared();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reports -1 as the elapsed time when the activation stopwatch was never started.
        /// </summary>
        private void LogStartupPhase(string phase)
        {
            long elapsedMilliseconds = m_activationStopwatch?.ElapsedMilliseconds ?? -1;
            PropertyToolsLog.Write(
                "AddInServer",
                $"Startup phase: {phase}; elapsedMs={elapsedMilliseconds}; threadId={System.Environment.CurrentManagedThreadId}");
        }

        /// <summary>
        /// Central refresh path for the host event handlers. kBefore calls return at once, so each
        /// before/after pair refreshes once. With applyTheme, every button is repainted unless the
        /// panel reports that refresh is suspended. The panel refresh itself is always requested,
        /// then a debounced module-button refresh is scheduled. Any exception is logged and not
        /// rethrown.
        /// </summary>
        private void RequestPanelRefresh(
            EventTimingEnum beforeOrAfter,
            bool applyTheme,
            bool resetSelection,
            _Document documentHint = null)
        {
            if (beforeOrAfter != EventTimingEnum.kAfter)
            {
                return;
            }

            Stopwatch overallStopwatch = Stopwatch.StartNew();

            try
            {
                m_performanceInvestigationState.RecordRefreshRequest(applyTheme, resetSelection);
                PropertyToolsLog.Write(
                    "AddInServer",
                    $"RequestPanelRefresh applyTheme={applyTheme}; resetSelection={resetSelection}");

                if (applyTheme)
                {
                    // Comparing the nullable result with true treats a missing panel manager as
                    // not suspended.
                    bool refreshSuspended = m_propertyPanelManager?.IsRefreshSuspended == true;
                    if (!refreshSuspended)
                    {
                        m_configurationButton?.RefreshAppearance();
                        m_aboutButton?.RefreshAppearance();
                        m_hoverButton?.RefreshAppearance();
                        m_thicknessButton?.RefreshAppearance();
                        m_propertyCopyButton?.RefreshAppearance();
                        m_propertyPasteButton?.RefreshAppearance();
                        m_moduleLoader?.RefreshButtonAppearance();
                        m_propertyPanelManager?.RefreshToggleButtonAppearance();
                    }
                }

                m_propertyPanelManager?.RequestRefresh(applyTheme, resetSelection);

                ScheduleDeferredModuleButtonRefresh(documentHint);

                long totalMs = overallStopwatch.ElapsedMilliseconds;

                PropertyToolsLog.Write(
                    "AddInServer",
                    $"RequestPanelRefresh timing: total={totalMs}ms; applyTheme={applyTheme}; resetSelection={resetSelection}");
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("AddInServer", "Panel refresh request failed.", exception);
            }
        }

        /// <summary>
        /// Each call restarts the interval, so a burst of requests produces one tick; the latest
        /// hint replaces any earlier one, including with null.
        /// </summary>
        private void ScheduleDeferredModuleButtonRefresh(_Document documentHint)
        {
            if (m_deferredModuleButtonRefreshTimer == null)
            {
                return;
            }

            m_deferredModuleButtonDocumentHint = documentHint;
            m_deferredModuleButtonRefreshTimer.Stop();
            m_deferredModuleButtonRefreshTimer.Start();
        }

        /// <summary>
        /// Debounces save and change refreshes. Without a timer, as after teardown, it refreshes
        /// immediately. Otherwise it records the activity and restarts the timer, so a run of
        /// events ends in a single tick.
        /// </summary>
        private void QueueDocumentActivityRefresh(_Document documentHint, bool isSaveEvent)
        {
            if (m_documentActivityRefreshTimer == null)
            {
                RequestPanelRefresh(EventTimingEnum.kAfter, applyTheme: false, resetSelection: false, documentHint: documentHint);
                return;
            }

            // A null hint keeps the earlier one: a change on document A followed by a save with no
            // document still refreshes with A as the hint.
            m_documentActivityDocumentHint = documentHint ?? m_documentActivityDocumentHint;
            m_documentActivityRefreshPending = true;
            m_lastDocumentActivityUtc = DateTime.UtcNow;

            if (isSaveEvent)
            {
                m_pendingSaveActivityCount = checked(m_pendingSaveActivityCount + 1);
            }
            else
            {
                m_pendingDocumentChangeActivityCount = checked(m_pendingDocumentChangeActivityCount + 1);
            }

            m_documentActivityRefreshTimer.Stop();
            m_documentActivityRefreshTimer.Start();
        }

        /// <summary>
        /// Stops itself on the first tick, so each scheduled refresh runs once. The active document
        /// takes priority, and the stored hint is used only when there is no active document.
        /// </summary>
        private void DeferredModuleButtonRefreshTimer_Tick(object sender, EventArgs e)
        {
            if (m_deferredModuleButtonRefreshTimer == null)
            {
                return;
            }

            m_deferredModuleButtonRefreshTimer.Stop();

            try
            {
                m_moduleLoader?.UpdateButtonStates(InventorApp?.ActiveDocument ?? m_deferredModuleButtonDocumentHint);
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("AddInServer", "Scheduled module button refresh failed.", exception);
            }
        }

        /// <summary>
        /// With no timer, the dockable window is created immediately instead of being deferred.
        /// </summary>
        private void ScheduleDeferredPanelCreation()
        {
            if (m_deferredPanelCreationTimer == null)
            {
                m_propertyPanelManager?.EnsureDockableWindowCreated();
                return;
            }

            m_deferredPanelCreationTimer.Stop();
            m_deferredPanelCreationTimer.Start();
        }

        /// <summary>
        /// Returns if teardown has run. While the panel reports refresh as suspended, the timer is
        /// started again, so creation is retried every interval until the document transition
        /// settles, then done once.
        /// </summary>
        private void DeferredPanelCreationTimer_Tick(object sender, EventArgs e)
        {
            if (m_deferredPanelCreationTimer == null || m_shutdownRequested)
            {
                return;
            }

            m_deferredPanelCreationTimer.Stop();

            if (m_propertyPanelManager == null)
            {
                return;
            }

            if (m_propertyPanelManager.IsRefreshSuspended)
            {
                PropertyToolsLog.Write(
                    "AddInServer",
                    "Deferred panel creation waiting for the document transition to settle.");
                m_deferredPanelCreationTimer.Start();
                return;
            }

            PropertyToolsLog.Write("AddInServer", "Deferred panel creation running.");
            m_propertyPanelManager.EnsureDockableWindowCreated();
        }

        /// <summary>
        /// Ticks do nothing until the task completes; the timer is then stopped so the result is
        /// read once. Result throws if the task faulted or was canceled, and in that case features
        /// stay enabled.
        /// </summary>
        private void KillSwitchEvaluationTimer_Tick(object sender, EventArgs e)
        {
            if (m_killSwitchEvaluationTask == null || !m_killSwitchEvaluationTask.IsCompleted)
            {
                return;
            }

            m_killSwitchEvaluationTimer?.Stop();

            bool addonEnabled;
            try
            {
                addonEnabled = m_killSwitchEvaluationTask.Result;
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write(
                    "AddInServer",
                    "Kill-switch evaluation failed; keeping feature access enabled.",
                    exception);
                return;
            }

            if (!addonEnabled)
            {
                ApplyKillSwitchDisabledState();
                return;
            }

            PropertyToolsLog.Write(
                "AddInServer",
                "PostHog addon_enabled evaluation completed. addonEnabled=True; feature access remains enabled.");
        }

        /// <summary>
        /// One-way switch that does nothing once access is already off. The flag is cleared before
        /// the ribbon rebuild, so later ribbon resets and ReloadModuleButtons also leave the
        /// feature buttons out, even if this rebuild throws.
        /// </summary>
        private void ApplyKillSwitchDisabledState()
        {
            if (!m_isFeatureAccessEnabled)
            {
                return;
            }

            m_isFeatureAccessEnabled = false;
            PropertyToolsLog.Write(
                "AddInServer",
                "addon_enabled=false: disabling feature access. Configuration and About remain available.");

            try
            {
                RibbonSetup.CreateRibbonUI(
                    InventorApp!,
                    m_configurationButton,
                    m_aboutButton,
                    m_donationButton,
                    propertyPanelManager: null,
                    hoverButton: null,
                    thicknessButton: null,
                    propertyCopyButton: null,
                    propertyPasteButton: null,
                    AddInCLSID,
                    Array.Empty<(Modules.ModuleButtonDescriptor descriptor, ButtonDefinition button)>());
                m_moduleLoader?.UpdateButtonStates(InventorApp?.ActiveDocument);
                m_configurationButton?.RefreshAppearance();
                m_aboutButton?.RefreshAppearance();
                m_donationButton?.RefreshAppearance();
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write(
                    "AddInServer",
                    "Applying kill-switch disabled ribbon state failed.",
                    exception);
            }
        }

        /// <summary>
        /// Name used only in log lines: "(null)" for no document, otherwise the full path, or the
        /// display name when the path is blank, as for a new document not yet saved.
        /// </summary>
        private static string GetDocumentDisplayName(_Document documentObject)
        {
            if (documentObject == null)
            {
                return "(null)";
            }

            try
            {
                return string.IsNullOrWhiteSpace(documentObject.FullFileName)
                    ? documentObject.DisplayName
                    : documentObject.FullFileName;
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("AddInServer", "Document display name lookup failed.", exception);
                return documentObject.DisplayName;
            }
        }

        /// <summary>
        /// Reading ActiveDocument can throw while the host is busy; this turns that into null with
        /// a log entry.
        /// </summary>
        private _Document TryGetActiveDocumentSafe()
        {
            try
            {
                return InventorApp?.ActiveDocument;
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("AddInServer", "Active document lookup failed.", exception);
                return null;
            }
        }

        /// <summary>
        /// Decides whether an opened or new document should drive a refresh. It returns true when
        /// either document is unknown, because it cannot tell, when both are the same COM object,
        /// or when both full paths match ignoring case. A document opened while a different
        /// document stays active returns false, and so does a failed comparison.
        /// </summary>
        private bool ShouldRefreshForOpenedDocument(_Document documentObject)
        {
            _Document activeDocument = TryGetActiveDocumentSafe();
            if (documentObject == null || activeDocument == null)
            {
                return true;
            }

            if (ReferenceEquals(activeDocument, documentObject))
            {
                return true;
            }

            try
            {
                if (!string.IsNullOrWhiteSpace(activeDocument.FullFileName) &&
                    !string.IsNullOrWhiteSpace(documentObject.FullFileName) &&
                    string.Equals(
                        activeDocument.FullFileName,
                        documentObject.FullFileName,
                        StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("AddInServer", "Open-document active-document comparison failed.", exception);
            }

            return false;
        }

        /// <summary>
        /// On kAfter, an event counts as tracked if its key was recorded at kBefore or its document
        /// is active, so the after half of a tracked pair is never lost. On kBefore, a null
        /// document is not passed to ShouldRefreshForOpenedDocument, which would always answer true
        /// for it; instead the name hint is compared with the active file.
        /// </summary>
        private bool ShouldTrackDocumentTransition(
            EventTimingEnum beforeOrAfter,
            _Document documentObject,
            string documentNameHint,
            bool isNewDocument)
        {
            string transitionKey = BuildTrackedDocumentTransitionKey(documentObject, documentNameHint, isNewDocument);

            if (beforeOrAfter == EventTimingEnum.kAfter)
            {
                return (!string.IsNullOrWhiteSpace(transitionKey) && m_trackedDocumentTransitions.Contains(transitionKey)) ||
                    ShouldRefreshForOpenedDocument(documentObject);
            }

            if (documentObject != null && ShouldRefreshForOpenedDocument(documentObject))
            {
                return true;
            }

            return IsActiveDocumentMatch(documentNameHint);
        }

        /// <summary>
        /// Adds the key on kBefore and removes it on any other timing; an empty key is never
        /// stored, so events with no usable name are not paired.
        /// </summary>
        private void UpdateTrackedDocumentTransition(
            EventTimingEnum beforeOrAfter,
            _Document documentObject,
            string documentNameHint,
            bool isNewDocument)
        {
            string transitionKey = BuildTrackedDocumentTransitionKey(documentObject, documentNameHint, isNewDocument);
            if (string.IsNullOrWhiteSpace(transitionKey))
            {
                return;
            }

            if (beforeOrAfter == EventTimingEnum.kBefore)
            {
                m_trackedDocumentTransitions.Add(transitionKey);
                return;
            }

            m_trackedDocumentTransitions.Remove(transitionKey);
        }

        /// <summary>
        /// Only a non-blank hint equal, ignoring case, to the active document's full path counts; a
        /// missing active document or a failed lookup gives false.
        /// </summary>
        private bool IsActiveDocumentMatch(string documentNameHint)
        {
            if (string.IsNullOrWhiteSpace(documentNameHint))
            {
                return false;
            }

            _Document activeDocument = TryGetActiveDocumentSafe();
            if (activeDocument == null)
            {
                return false;
            }

            try
            {
                return !string.IsNullOrWhiteSpace(activeDocument.FullFileName) &&
                    string.Equals(activeDocument.FullFileName, documentNameHint, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("AddInServer", "Active-document comparison for transition tracking failed.", exception);
                return false;
            }
        }

        /// <summary>
        /// The "new:" or "open:" prefix keeps a new document and an opened file with the same name
        /// apart, e.g. "open:Part1.ipt" versus "new:Part1.ipt"; no usable name gives an empty key.
        /// </summary>
        private static string BuildTrackedDocumentTransitionKey(
            _Document documentObject,
            string documentNameHint,
            bool isNewDocument)
        {
            string transitionKind = isNewDocument ? "new" : "open";
            string documentKey = GetTrackedDocumentKey(documentObject, documentNameHint);
            if (!string.IsNullOrWhiteSpace(documentKey))
            {
                return transitionKind + ":" + documentKey;
            }

            return string.Empty;
        }

        /// <summary>
        /// The trimmed hint wins, then the full path, then the display name, each lookup guarded on
        /// its own. Open events pass the same fullDocumentName on both halves, so both compute the
        /// same key; new events have no hint and rely on the document's own names.
        /// </summary>
        private static string GetTrackedDocumentKey(_Document documentObject, string documentNameHint)
        {
            if (!string.IsNullOrWhiteSpace(documentNameHint))
            {
                return documentNameHint.Trim();
            }

            if (documentObject == null)
            {
                return string.Empty;
            }

            try
            {
                if (!string.IsNullOrWhiteSpace(documentObject.FullFileName))
                {
                    return documentObject.FullFileName;
                }
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("AddInServer", "Tracked-document key lookup failed.", exception);
            }

            try
            {
                return documentObject.DisplayName ?? string.Empty;
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("AddInServer", "Tracked-document display-name lookup failed.", exception);
                return string.Empty;
            }
        }

        /// <summary>
        /// Each button sets its own availability from the active document, which may be null if the
        /// lookup failed. The license check runs afterwards so it has the last word: it disables
        /// hover and thickness, while copy and paste are left as set.
        /// </summary>
        private void UpdateHoverAndThicknessAvailability()
        {
            Document currentDocument = null;
            try
            {
                currentDocument = InventorApp?.ActiveDocument;
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("AddInServer", "Active document lookup for Hover/Thickness availability failed.", exception);
            }

            m_hoverButton?.UpdateAvailability(currentDocument);
            m_thicknessButton?.UpdateAvailability(currentDocument);
            m_propertyCopyButton?.UpdateAvailability(currentDocument);
            m_propertyPasteButton?.UpdateAvailability(currentDocument);

            if (!LicenseHelper.AllowsHoverAndThickness)
            {
                if (m_hoverButton?.ButtonDefinition != null)
                {
                    m_hoverButton.ButtonDefinition.Enabled = false;
                }

                if (m_thicknessButton?.ButtonDefinition != null)
                {
                    m_thicknessButton.ButtonDefinition.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Only the listed load failures are ignored, and logging then keeps its existing
        /// configuration; any other exception type propagates to the caller.
        /// </summary>
        private static void InitializeLoggingConfiguration()
        {
            try
            {
                PropertyToolsLog.ApplyConfiguration(PropertyToolsConfigurationStore.Load());
            }
            catch (InvalidOperationException)
            {
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (System.Xml.XmlException)
            {
            }
        }

        /// <summary>
        /// Reads the user name through late binding on GeneralOptions; a null option, a null name
        /// or any failure gives an empty string.
        /// </summary>
        private static string TryGetPostHogUserName()
        {
            try
            {
                dynamic generalOptions = InventorApp.GeneralOptions;
                return generalOptions?.UserName?.ToString() ?? string.Empty;
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("AddInServer", "Could not read Inventor user name for PostHog telemetry.", exception);
                return string.Empty;
            }
        }

        /// <summary>
        /// Dispose runs only once because m_owner is cleared first. The counter is never lowered
        /// below zero, and the pause, when this handle holds one, is released after the counter
        /// drops.
        /// </summary>
        private sealed class DocumentChangeSuppressionHandle : IDisposable
        {
            private AddInServer m_owner;
            private IDisposable m_pause;

            internal DocumentChangeSuppressionHandle(AddInServer owner, IDisposable pause)
            {
                m_owner = owner;
                m_pause = pause;
            }

            public void Dispose()
            {
                AddInServer owner = m_owner;
                m_owner = null;
                if (owner == null)
                {
                    return;
                }

                if (owner.m_documentChangeSuppressionCount > 0)
                {
                    owner.m_documentChangeSuppressionCount--;
                }

                IDisposable pause = m_pause;
                m_pause = null;
                pause?.Dispose();
            }
        }

        /// <summary>
        /// Presents the host's main window handle as an IWin32Window so that Windows Forms dialogs
        /// can be owned by it.
        /// </summary>
        private sealed class NativeWindowWrapper : IWin32Window
        {
            public NativeWindowWrapper(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }

        /// <summary>
        /// Hands the panel the delegates the expression picker uses. Both m_propertyPanelManager
        /// and m_moduleLoader must be set before this runs. The window probe returns null for a
        /// zero handle or a failed read. Only the first module implementing IAutoSizeCapable is
        /// used; with none, all four auto-size probes are cleared to null. Each delegate reads
        /// CurrentTargetDocument when it is called, not when it is wired, and turns failures into
        /// null, false or a log entry.
        /// </summary>
        private void WireExpressionPickerProbes()
        {
            m_propertyPanelManager.SetInventorMainWindowProbe(() =>
            {
                try
                {
                    IntPtr hwnd = InventorApp.MainFrameHWND;
                    return hwnd == IntPtr.Zero ? null : new NativeWindowWrapper(hwnd);
                }
                catch
                {
                    return null;
                }
            });
            Modules.IAutoSizeCapable autoSizeModule = m_moduleLoader.Modules
                .OfType<Modules.IAutoSizeCapable>()
                .FirstOrDefault();

            if (autoSizeModule == null)
            {
                m_propertyPanelManager.SetAutoSizeProbes(null, null, null, null);
                return;
            }

            m_propertyPanelManager.SetAutoSizeProbes(
                getInfo: () =>
                {
                    try
                    {
                        Document doc = m_propertyPanelManager?.CurrentTargetDocument;
                        if (doc == null)
                        {
                            return null;
                        }

                        (bool configured, bool isActive) = autoSizeModule.GetAutoSizeInfo(doc);
                        // The small icon is fetched only for a configured document; otherwise the
                        // info carries null.
                        System.Drawing.Bitmap smallIcon = configured
                            ? autoSizeModule.GetAutoSizeSmallIcon()
                            : null;
                        return new UI.ExpressionPickerDialog.AutoSizeInfo(configured, isActive, smallIcon);
                    }
                    catch
                    {
                        return null;
                    }
                },
                runAutoSize: () =>
                {
                    try
                    {
                        Document doc = m_propertyPanelManager?.CurrentTargetDocument;
                        if (doc != null)
                        {
                            // Held back like a module's own action, so the panel keeps the row's unapplied expression.
                            using (SuppressDocumentChangeEvents())
                            {
                                autoSizeModule.RunAutoSize(doc);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        PropertyToolsLog.Write(
                            "AddInServer",
                            "RunAutoSize from expression picker failed.",
                            ex);
                    }
                },
                deactivateAutoSize: () =>
                {
                    try
                    {
                        Document doc = m_propertyPanelManager?.CurrentTargetDocument;
                        if (doc != null)
                        {
                            // Held back like a module's own action, so the panel keeps the row's unapplied expression.
                            using (SuppressDocumentChangeEvents())
                            {
                                autoSizeModule.DeactivateAutoSize(doc);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        PropertyToolsLog.Write(
                            "AddInServer",
                            "DeactivateAutoSize from expression picker failed.",
                            ex);
                    }
                },
                isActive: () =>
                {
                    try
                    {
                        Document doc = m_propertyPanelManager?.CurrentTargetDocument;
                        if (doc == null)
                        {
                            return false;
                        }

                        (bool configured, bool isActive) = autoSizeModule.GetAutoSizeInfo(doc);
                        // Reported as active only when auto-size is both configured and active for
                        // the document.
                        return configured && isActive;
                    }
                    catch
                    {
                        return false;
                    }
                });
        }

        /// <summary>
        /// Reloads the module buttons, updates their look and state for the active document, then
        /// refreshes the ribbon with them, or with an empty list while feature access is off. The
        /// probes are wired again last so they point at the first auto-size module now loaded.
        /// </summary>
        private void ReloadModuleButtons()
        {
            m_moduleLoader.ReloadButtons();
            m_moduleLoader.RefreshButtonAppearance();
            m_moduleLoader.UpdateButtonStates(InventorApp?.ActiveDocument);
            RibbonSetup.RefreshRibbonUI(
                InventorApp,
                AddInCLSID,
                m_isFeatureAccessEnabled
                    ? m_moduleLoader.ModuleButtons
                    : Array.Empty<(Modules.ModuleButtonDescriptor, ButtonDefinition)>());
            WireExpressionPickerProbes();
        }

        /// <summary>
        /// kEventNotHandled lets the host continue as normal. The tracking update and the panel's
        /// open notification run before the non-active check, so a tracked key is removed on kAfter
        /// even when the refresh is skipped. Skipped refreshes are counted, and the final
        /// RequestPanelRefresh ignores the kBefore half.
        /// </summary>
        private void OnNewDocument(
            _Document documentObject,
            EventTimingEnum beforeOrAfter,
            NameValueMap context,
            out HandlingCodeEnum handlingCode)
        {
            handlingCode = HandlingCodeEnum.kEventNotHandled;

            bool trackTransition = ShouldTrackDocumentTransition(beforeOrAfter, documentObject, null, isNewDocument: true);
            if (trackTransition)
            {
                UpdateTrackedDocumentTransition(beforeOrAfter, documentObject, null, isNewDocument: true);
                m_propertyPanelManager?.NotifyDocumentOpen(beforeOrAfter);
            }

            if (beforeOrAfter == EventTimingEnum.kAfter && !ShouldRefreshForOpenedDocument(documentObject))
            {
                m_performanceInvestigationState.RecordSkippedNonActiveOpenDocumentRefresh(isNewDocument: true);
                return;
            }

            if (trackTransition || beforeOrAfter == EventTimingEnum.kAfter)
            {
                PropertyToolsLog.Write(
                    "AddInServer",
                    $"OnNewDocument {beforeOrAfter}; document={GetDocumentDisplayName(documentObject)}");
            }

            RequestPanelRefresh(beforeOrAfter, applyTheme: false, resetSelection: true, documentHint: documentObject);
        }

        /// <summary>
        /// Same flow as OnNewDocument, with fullDocumentName as the key hint. On kBefore the
        /// document object may be null, and the name alone then decides whether the event is
        /// tracked.
        /// </summary>
        private void OnOpenDocument(
            _Document documentObject,
            string fullDocumentName,
            EventTimingEnum beforeOrAfter,
            NameValueMap context,
            out HandlingCodeEnum handlingCode)
        {
            handlingCode = HandlingCodeEnum.kEventNotHandled;

            bool trackTransition = ShouldTrackDocumentTransition(beforeOrAfter, documentObject, fullDocumentName, isNewDocument: false);
            if (trackTransition)
            {
                UpdateTrackedDocumentTransition(beforeOrAfter, documentObject, fullDocumentName, isNewDocument: false);
                m_propertyPanelManager?.NotifyDocumentOpen(beforeOrAfter);
            }

            if (beforeOrAfter == EventTimingEnum.kAfter && !ShouldRefreshForOpenedDocument(documentObject))
            {
                m_performanceInvestigationState.RecordSkippedNonActiveOpenDocumentRefresh(isNewDocument: false);
                return;
            }

            if (trackTransition || beforeOrAfter == EventTimingEnum.kAfter)
            {
                PropertyToolsLog.Write(
                    "AddInServer",
                    $"OnOpenDocument {beforeOrAfter}; document={GetDocumentDisplayName(documentObject)}; fullDocumentName={fullDocumentName ?? string.Empty}");
            }

            RequestPanelRefresh(beforeOrAfter, applyTheme: false, resetSelection: true, documentHint: documentObject);
        }

        /// <summary>
        /// The trial check runs on both halves of every activation. On kAfter, module-button and
        /// hover availability are updated at once, without waiting for the deferred timer that
        /// RequestPanelRefresh also schedules. A failure there is logged and the panel refresh
        /// still goes ahead.
        /// </summary>
        private void OnActivateDocument(
            _Document documentObject,
            EventTimingEnum beforeOrAfter,
            NameValueMap context,
            out HandlingCodeEnum handlingCode)
        {
            handlingCode = HandlingCodeEnum.kEventNotHandled;
            PropertyToolsLog.Write(
                "AddInServer",
                $"OnActivateDocument {beforeOrAfter}; document={GetDocumentDisplayName(documentObject)}");
            TrialNagService.CheckAndNag();

            if (beforeOrAfter == EventTimingEnum.kAfter)
            {
                try
                {
                    m_moduleLoader?.UpdateButtonStates(documentObject ?? InventorApp?.ActiveDocument);
                    UpdateHoverAndThicknessAvailability();
                }
                catch (Exception exception)
                {
                    PropertyToolsLog.Write(
                        "AddInServer",
                        "Immediate module button-state update on document activation failed.",
                        exception);
                }
            }

            RequestPanelRefresh(beforeOrAfter, applyTheme: false, resetSelection: true, documentHint: documentObject);
        }

        /// <summary>
        /// kBefore tells modules a Document is about to be saved and goes no further. kAfter is
        /// counted and queued through the debounced activity refresh, so several quick saves lead
        /// to one panel refresh.
        /// </summary>
        private void OnSaveDocument(
            _Document documentObject,
            EventTimingEnum beforeOrAfter,
            NameValueMap context,
            out HandlingCodeEnum handlingCode)
        {
            handlingCode = HandlingCodeEnum.kEventNotHandled;

            if (beforeOrAfter == EventTimingEnum.kBefore)
            {
                if (documentObject is Document document)
                {
                    m_moduleLoader?.RaiseDocumentSaving(document);
                    return;
                }
            }
            else if (beforeOrAfter == EventTimingEnum.kAfter)
            {
                m_performanceInvestigationState.RecordSaveEvent();
                QueueDocumentActivityRefresh(documentObject, isSaveEvent: true);
            }
        }

        /// <summary>
        /// An option change can alter the host theme, so buttons are repainted along with the
        /// panel.
        /// </summary>
        private void OnApplicationOptionChange(
            EventTimingEnum beforeOrAfter,
            NameValueMap context,
            out HandlingCodeEnum handlingCode)
        {
            handlingCode = HandlingCodeEnum.kEventNotHandled;
            RequestPanelRefresh(beforeOrAfter, applyTheme: true, resetSelection: false);
        }

        /// <summary>
        /// Runs once the host has finished starting up. Setting m_onReadyReceived silences the
        /// startup watchdog. The dockable window is created here and the panel's request to
        /// configure properties is routed to the configuration button. Module buttons are then
        /// updated with no specific document.
        /// </summary>
        private void OnReady(
            EventTimingEnum beforeOrAfter,
            NameValueMap context,
            out HandlingCodeEnum handlingCode)
        {
            handlingCode = HandlingCodeEnum.kEventNotHandled;

            if (beforeOrAfter != EventTimingEnum.kAfter)
            {
                return;
            }

            PropertyToolsLog.Write("AddInServer", "OnReady kAfter received.");
            LogStartupPhase("OnReady received");
            m_splashScreen?.CompleteStartup();
            m_onReadyReceived = true;
            m_configurationButton?.RefreshAppearance();
            m_aboutButton?.RefreshAppearance();

            if (m_propertyPanelManager != null)
            {
                m_propertyPanelManager.RefreshToggleButtonAppearance();
                m_propertyPanelManager.EnsureDockableWindowCreated();
                m_propertyPanelManager.NotifyApplicationReady(beforeOrAfter);
                m_propertyPanelManager.ConfigurePropertiesRequested += (sender, e) =>
                {
                    m_configurationButton?.ExecuteInternal("Properties");
                };
            }

            m_moduleLoader?.UpdateButtonStates(null);
        }

        /// <summary>
        /// Runs teardown while the host is still alive, so Deactivate later finds it already done.
        /// </summary>
        private void OnQuit(
            EventTimingEnum beforeOrAfter,
            NameValueMap context,
            out HandlingCodeEnum handlingCode)
        {
            handlingCode = HandlingCodeEnum.kEventNotHandled;
            PropertyToolsLog.Write(
                "AddInServer",
                $"OnQuit {beforeOrAfter} received; running early shutdown teardown.");
            PerformShutdownTeardown();
        }

        /// <summary>
        /// Only the after half of an environment activation is handled: panel creation is deferred
        /// until any document transition settles, and button availability is rechecked.
        /// </summary>
        private void OnEnvironmentChange(
            Inventor.Environment environment,
            EnvironmentStateEnum environmentState,
            EventTimingEnum beforeOrAfter,
            NameValueMap context,
            out HandlingCodeEnum handlingCode)
        {
            handlingCode = HandlingCodeEnum.kEventNotHandled;

            if (beforeOrAfter != EventTimingEnum.kAfter ||
                environmentState != EnvironmentStateEnum.kActivateEnvironmentState)
            {
                return;
            }

            PropertyToolsLog.Write(
                "AddInServer",
                $"OnEnvironmentChange activate; activeDocument={GetDocumentDisplayName(InventorApp?.ActiveDocument)}; refreshSuspended={m_propertyPanelManager?.IsRefreshSuspended}");
            ScheduleDeferredPanelCreation();
            UpdateHoverAndThicknessAvailability();
        }

        /// <summary>
        /// Waits 45 seconds; ConfigureAwait(false) resumes on a thread-pool thread, which is why
        /// the flags it reads are volatile. It only writes a log line and changes nothing.
        /// </summary>
        private async Task RunStartupWatchdogAsync()
        {
            await Task.Delay(TimeSpan.FromSeconds(45)).ConfigureAwait(false);

            if (m_shutdownRequested || m_onReadyReceived)
            {
                return;
            }

            PropertyToolsLog.Write(
                "AddInServer",
                "Startup watchdog: OnReady not received within 45s of Activate completion; Inventor UI thread blocked during startup or still initializing.");
        }

        /// <summary>
        /// Session counters written into the log by Deactivate. All increments are checked, so an
        /// overflow throws instead of wrapping.
        /// </summary>
        private sealed class PerformanceInvestigationState
        {
            private readonly Stopwatch m_lifetime = Stopwatch.StartNew();
            private int m_saveEventCount;
            private int m_documentChangeEventCount;
            private int m_refreshRequestCount;
            private int m_themeRefreshRequestCount;
            private int m_resetSelectionRefreshRequestCount;
            private int m_deferredDocumentActivityRefreshCount;
            private int m_suppressedSaveRefreshCount;
            private int m_suppressedDocumentChangeRefreshCount;
            private int m_skippedNonActiveOpenDocumentRefreshCount;
            private int m_skippedNonActiveNewDocumentRefreshCount;

            internal void RecordSaveEvent()
            {
                m_saveEventCount = checked(m_saveEventCount + 1);
            }

            internal void RecordDocumentChangeEvent()
            {
                m_documentChangeEventCount = checked(m_documentChangeEventCount + 1);
            }

            internal void RecordRefreshRequest(bool applyTheme, bool resetSelection)
            {
                m_refreshRequestCount = checked(m_refreshRequestCount + 1);

                if (applyTheme)
                {
                    m_themeRefreshRequestCount = checked(m_themeRefreshRequestCount + 1);
                }

                if (resetSelection)
                {
                    m_resetSelectionRefreshRequestCount = checked(m_resetSelectionRefreshRequestCount + 1);
                }
            }

            /// <summary>
            /// Adds one batch. For example, three changes and one save folded into a single
            /// deferred refresh add 1 to the deferred count, 1 to the save total and 3 to the
            /// change total.
            /// </summary>
            internal void RecordDeferredDocumentActivityRefresh(int saveEventCount, int documentChangeEventCount)
            {
                m_deferredDocumentActivityRefreshCount = checked(m_deferredDocumentActivityRefreshCount + 1);
                m_suppressedSaveRefreshCount = checked(m_suppressedSaveRefreshCount + saveEventCount);
                m_suppressedDocumentChangeRefreshCount = checked(m_suppressedDocumentChangeRefreshCount + documentChangeEventCount);
            }

            internal void RecordSkippedNonActiveOpenDocumentRefresh(bool isNewDocument)
            {
                if (isNewDocument)
                {
                    m_skippedNonActiveNewDocumentRefreshCount = checked(m_skippedNonActiveNewDocumentRefreshCount + 1);
                    return;
                }

                m_skippedNonActiveOpenDocumentRefreshCount = checked(m_skippedNonActiveOpenDocumentRefreshCount + 1);
            }

            internal string BuildSummary()
            {
                var summary = new System.Text.StringBuilder();
                summary.Append("Phase 1 counters. ");
                // Appends the lifetime TimeSpan in its default format, such as "00:12:34.5678901".
                summary.Append("uptime="); summary.Append(m_lifetime.Elapsed);
                summary.Append("; saveEvents="); summary.Append(m_saveEventCount);
                summary.Append("; documentChangeEvents="); summary.Append(m_documentChangeEventCount);
                summary.Append("; panelRefreshRequests="); summary.Append(m_refreshRequestCount);
                summary.Append("; themeRefreshRequests="); summary.Append(m_themeRefreshRequestCount);
                summary.Append("; resetSelectionRefreshRequests="); summary.Append(m_resetSelectionRefreshRequestCount);
                summary.Append("; deferredDocumentActivityRefreshes="); summary.Append(m_deferredDocumentActivityRefreshCount);
                summary.Append("; suppressedSaveRefreshRequests="); summary.Append(m_suppressedSaveRefreshCount);
                summary.Append("; suppressedDocumentChangeRefreshRequests="); summary.Append(m_suppressedDocumentChangeRefreshCount);
                summary.Append("; skippedNonActiveOpenDocumentRefreshes="); summary.Append(m_skippedNonActiveOpenDocumentRefreshCount);
                summary.Append("; skippedNonActiveNewDocumentRefreshes="); summary.Append(m_skippedNonActiveNewDocumentRefreshCount);
                return summary.ToString();
            }
        }
    }
}
