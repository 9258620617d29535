/*
 * The host's load entry point: creates and wires, in order, what the rest of AddInServer works
 * with (logging, licence, splash screen, module loader, property panel, buttons and ribbon, timers,
 * host event sinks, the remote switch and the startup watchdog); and the deferred refresh that
 * folds a burst of save and change events into one.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using Inventor;
using PropertyTools.Configuration;
using PropertyTools.UI;
using PropertyTools.Utilities;

namespace PropertyTools
{
    public partial class AddInServer
    {
        /// <summary>
        /// Called by the host when it loads the add-in. The whole body sits in one try, as in
        /// Deactivate, so a failure is logged instead of reaching the host.
        /// </summary>
        public void Activate(ApplicationAddInSite AddInSiteObject, bool FirstTime)
        {
            // The stopwatch is started before every other step, including the logging setup, so
            // any time measured from it covers the whole of Activate.
            m_activationStopwatch = Stopwatch.StartNew();

            try
            {
                // InventorApp is assigned first because every later step reads it, including the
                // static GetInventorReleaseYear below.
                InventorApp = AddInSiteObject.Application;
                // The CLSID string is the class's GUID in upper case inside braces, for example
                // 1a2b-… becomes {1A2B-…}. The same string goes to the module loader, the panel
                // manager, every button and the ribbon.
                AddInCLSID = "{" + typeof(AddInServer).GUID.ToString().ToUpperInvariant() + "}";
                // Logging setup has its own try so that a failure there is logged and activation
                // goes on, instead of dropping into the outer catch and skipping everything else.
                try
                {
                    InitializeLoggingConfiguration();
                }
                catch (Exception exception)
                {
                    PropertyToolsLog.Write("AddInServer", "Logging configuration failed.", exception);
                }

                LogStartupPhase("Activate begin");

                // The add-in's own folder is given both to the licence loader, together with the
                // configuration folder, and to the module loader.
                string addInDirectory = Path.GetDirectoryName(typeof(AddInServer).Assembly.Location);
                // The release year is set before the licence is loaded and its working state
                // determined, so both licence calls below run with it already in place.
                LicenseHelper.SetInventorReleaseYear(GetInventorReleaseYear());
                LicenseHelper.LoadLicense(addInDirectory, PropertyToolsConfigurationStore.ConfigDirectory);
                // The working state is determined from the licence that LoadLicense just read,
                // fetched back through LastLoadedLicense.
                LicenseHelper.DetermineWorkingState(LicenseHelper.LastLoadedLicense);
                LogStartupPhase("License loaded");

                m_splashScreen = new TrialSplashScreen();
                // Owned by the host's window, so that the splash stays above it until OnReady.
                IntPtr mainWindow = InventorApp.MainFrameHWND;
                // When the host reports a zero main-window handle, the splash is shown with no
                // owner instead of wrapping that handle.
                m_splashScreen.Show(mainWindow == IntPtr.Zero ? null : new NativeWindowWrapper(mainWindow));

                m_isFeatureAccessEnabled = true;
                // The loader and the panel manager both get SuppressDocumentChangeEvents, the same
                // pause of the document-change refresh that IModuleHost offers to modules.
                m_moduleLoader = new Modules.ModuleLoader(InventorApp, AddInCLSID, addInDirectory, SuppressDocumentChangeEvents);
                m_propertyPanelManager = new PropertyPanelManager(InventorApp, AddInCLSID, SuppressDocumentChangeEvents);
                // This call comes after both the loader and the panel manager exist.
                WireExpressionPickerProbes();
                LogStartupPhase("Modules loaded");

                // The configuration button gets the loader, the panel manager and
                // ReloadModuleButtons, so the settings dialog can reach them after the ribbon
                // exists.
                m_configurationButton = new ConfigurationButton(InventorApp, AddInCLSID, m_moduleLoader, m_propertyPanelManager, ReloadModuleButtons);
                m_aboutButton = new AboutButton(InventorApp, AddInCLSID);
                m_donationButton = new DonationButton(InventorApp, AddInCLSID);
                m_hoverButton = new HoverButton(InventorApp, AddInCLSID);
                m_thicknessButton = new ThicknessButton(InventorApp, AddInCLSID);
                m_propertyCopyButton = new PropertyCopyButton(InventorApp, AddInCLSID, m_propertyPanelManager);
                m_propertyPasteButton = new PropertyPasteButton(InventorApp, AddInCLSID, m_propertyPanelManager);
                // All button objects and the loader's module buttons must exist before this single
                // call, which builds the ribbon from them.
                RibbonSetup.CreateRibbonUI(
                    InventorApp,
                    m_configurationButton,
                    m_aboutButton,
                    m_donationButton,
                    m_propertyPanelManager,
                    m_hoverButton,
                    m_thicknessButton,
                    m_propertyCopyButton,
                    m_propertyPasteButton,
                    AddInCLSID,
                    m_moduleLoader.ModuleButtons);
                // The first button states are computed for the document active at load. With no
                // document open, ActiveDocument is null, which ShouldEnable callbacks accept.
                m_moduleLoader.UpdateButtonStates(InventorApp.ActiveDocument);
                UpdateHoverAndThicknessAvailability();
                LogStartupPhase("Ribbon created");

                // All four timers are WinForms timers, so their ticks run on the UI thread. Only
                // the kill-switch timer is started in Activate.
                m_deferredModuleButtonRefreshTimer = new System.Windows.Forms.Timer { Interval = 250 };
                m_deferredModuleButtonRefreshTimer.Tick += DeferredModuleButtonRefreshTimer_Tick;
                // This timer only checks the quiet period on each tick. The single refresh
                // therefore comes up to 500 ms after the quiet period has passed.
                m_documentActivityRefreshTimer = new System.Windows.Forms.Timer { Interval = 500 };
                m_documentActivityRefreshTimer.Tick += DocumentActivityRefreshTimer_Tick;
                m_deferredPanelCreationTimer = new System.Windows.Forms.Timer { Interval = 500 };
                m_deferredPanelCreationTimer.Tick += DeferredPanelCreationTimer_Tick;
                m_killSwitchEvaluationTimer = new System.Windows.Forms.Timer { Interval = 1000 };
                m_killSwitchEvaluationTimer.Tick += KillSwitchEvaluationTimer_Tick;

                // The events are connected only after the ribbon and all four timers exist.
                ConnectInventorEvents();
                LogStartupPhase("Events connected");

                // The remote evaluation task is kept in a field rather than awaited, so Activate
                // returns without waiting for it. The 1-second timer is started right after.
                m_killSwitchEvaluationTask = RemoteSwitch.EvaluateAddonEnabledAsync(TryGetPostHogUserName());
                m_killSwitchEvaluationTimer.Start();

                LogStartupPhase("Activate completed");
                // The watchdog is started and not awaited, so it keeps running after Activate has
                // returned.
                _ = RunStartupWatchdogAsync();
            }
            catch (Exception exception)
            {
                // A failure skips every step after it in the sequence; objects created before it
                // stay in their fields. For example, a throw in ribbon creation leaves the timers
                // and events unconnected.
                PropertyToolsLog.Write("AddInServer", "Activation failed.", exception);
            }
        }

        /// <summary>
        /// Application and user-interface events are required; user-input events (selection in
        /// drawings) are optional, and their failure is only logged.
        /// </summary>
        private void ConnectInventorEvents()
        {
            // Every handler except the document-change one is also kept in a field.
            // OnDocumentChangeFromSink is passed straight to the sink as a method group.
            m_newDocumentHandler = OnNewDocument;
            m_openDocumentHandler = OnOpenDocument;
            m_activateDocumentHandler = OnActivateDocument;
            m_saveDocumentHandler = OnSaveDocument;
            m_applicationOptionChangeHandler = OnApplicationOptionChange;
            m_readyHandler = OnReady;
            m_quitHandler = OnQuit;
            m_applicationEvents = InventorApp.ApplicationEvents;
            m_applicationEventsSink = new InventorApplicationEventsSink
            {
                OnNewDocumentHandler = m_newDocumentHandler,
                OnOpenDocumentHandler = m_openDocumentHandler,
                OnActivateDocumentHandler = m_activateDocumentHandler,
                OnSaveDocumentHandler = m_saveDocumentHandler,
                OnDocumentChangeHandler = OnDocumentChangeFromSink,
                OnApplicationOptionChangeHandler = m_applicationOptionChangeHandler,
                OnReadyHandler = m_readyHandler,
                OnQuitHandler = m_quitHandler,
            };
            // The GUID of the host's ApplicationEventsSink interface tells the connection which
            // event interface to bind the sink to.
            m_applicationEventsConnection = InventorEventSinkConnection.TryConnect(
                m_applicationEvents,
                typeof(ApplicationEventsSink).GUID,
                m_applicationEventsSink,
                "ApplicationEvents");

            m_environmentChangeHandler = OnEnvironmentChange;
            m_resetRibbonHandler = OnResetRibbonInterface;
            m_uiEvents = InventorApp.UserInterfaceManager.UserInterfaceEvents;
            m_userInterfaceEventsSink = new InventorUserInterfaceEventsSink
            {
                OnEnvironmentChangeHandler = m_environmentChangeHandler,
                OnResetRibbonInterfaceHandler = m_resetRibbonHandler,
            };
            // The same pattern is used for the user-interface events, with the
            // UserInterfaceEventsSink interface GUID.
            m_userInterfaceEventsConnection = InventorEventSinkConnection.TryConnect(
                m_uiEvents,
                typeof(UserInterfaceEventsSink).GUID,
                m_userInterfaceEventsSink,
                "UserInterfaceEvents");

            // Every step, including reading CommandManager.UserInputEvents, is inside the try. If
            // any of them throws, selection events are simply not received and activation
            // continues.
            try
            {
                m_userInputEvents = InventorApp.CommandManager.UserInputEvents;
                m_userInputEventsConnection = new InventorUserInputEventsConnection(
                    m_userInputEvents,
                    OnUserInputPreSelect,
                    OnUserInputSelect,
                    OnUserInputUnSelect);
                m_userInputEventsConnection.Connect();
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("AddInServer", "User-input events are not available.", exception);
            }
        }

        /// <summary>
        /// The host's release year from its display version ("2024" or "2024.2"); 0 when it cannot
        /// be read, which turns the licence's release cut-off off.
        /// </summary>
        private static int GetInventorReleaseYear()
        {
            try
            {
                // ^\d{4} takes four digits at the very start: "2024.2" gives 2024, and "Build
                // 2024" does not match and gives 0. A null DisplayVersion is read as an empty
                // string, which also gives 0.
                Match year = Regex.Match(InventorApp.SoftwareVersion.DisplayVersion ?? string.Empty, @"^\d{4}");
                return year.Success ? int.Parse(year.Value) : 0;
            }
            catch (Exception exception)
            {
                // Any failure reading the version, for example from the COM call, is logged and
                // returns 0, the same as a string that does not match.
                PropertyToolsLog.Write("AddInServer", "Reading the host's release year failed.", exception);
                return 0;
            }
        }

        /// <summary>
        /// Waits until no save or change has come for the quiet period, then stops and makes one
        /// panel refresh for the whole burst, with the counts recorded in the session counters.
        /// </summary>
        private void DocumentActivityRefreshTimer_Tick(object sender, EventArgs e)
        {
            // A tick can still arrive after the timer field has been cleared, so a null field ends
            // it here.
            if (m_documentActivityRefreshTimer == null)
            {
                return;
            }

            // Each new save or change moves m_lastDocumentActivityUtc forward, so a steady burst
            // keeps postponing the refresh until the events stop.
            if (DateTime.UtcNow - m_lastDocumentActivityUtc < s_documentActivityQuietPeriod)
            {
                return;
            }

            // The timer is stopped before the pending check, so it does not keep ticking with
            // nothing to do.
            m_documentActivityRefreshTimer.Stop();

            if (!m_documentActivityRefreshPending)
            {
                return;
            }

            // The counts and the hint are copied and then reset before the log line and the
            // refresh. Activity that arrives during RequestPanelRefresh then starts a new batch
            // instead of being wiped. Example: 3 saves and 5 changes log "saves=3; changes=5" and
            // cause one refresh.
            int saveCount = m_pendingSaveActivityCount;
            int changeCount = m_pendingDocumentChangeActivityCount;
            _Document documentHint = m_documentActivityDocumentHint;
            m_documentActivityRefreshPending = false;
            m_pendingSaveActivityCount = 0;
            m_pendingDocumentChangeActivityCount = 0;
            m_documentActivityDocumentHint = null;

            m_performanceInvestigationState.RecordDeferredDocumentActivityRefresh(saveCount, changeCount);
            PropertyToolsLog.Write(
                "AddInServer",
                $"Deferred document activity refresh; saves={saveCount}; changes={changeCount}; document={GetDocumentDisplayName(documentHint)}");
            // The refresh keeps the current theme and selection. The hint may be null when no
            // document was recorded.
            RequestPanelRefresh(EventTimingEnum.kAfter, applyTheme: false, resetSelection: false, documentHint: documentHint);
        }
    }
}
