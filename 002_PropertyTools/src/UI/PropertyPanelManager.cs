/*
 * Owns the property panel: the host's dockable window that holds it and the ribbon button that
 * shows and hides it. AddInServer hands it the host's events (document open, change, selection,
 * ready) and the expression picker's probes; the window is created late, once the host is ready.
 */
using System.Windows.Forms;
using Inventor;
using PropertyTools.Utilities;

namespace PropertyTools.UI
{
    internal sealed partial class PropertyPanelManager : IDisposable
    {
        internal const string DockableWindowInternalName = "PropertyTools.PropertyPanel";
        internal const string ToggleButtonInternalName = "PropertyTools.TogglePropertyPanel";

        private readonly Inventor.Application m_application;
        private readonly string m_clientId;
        private DockableWindow m_dockableWindow;
        private ButtonDefinition m_toggleButton;
        private Func<IWin32Window> m_mainWindowProbe;
        private Func<ExpressionPickerDialog.AutoSizeInfo?> m_autoSizeProbe;
        private Action m_runAutoSize;
        private Action m_deactivateAutoSize;
        /// <summary>
        /// Document opens between their before and after halves; refreshes wait while any is open.
        /// </summary>
        private int m_pendingDocumentOpenCount;
        private bool m_disposed;

        public PropertyPanelManager(Inventor.Application application, string clientId, Func<IDisposable> suppressDocumentChangeEvents = null)
        {
            m_application = application;
            m_clientId = clientId;
            m_suppressDocumentChangeEvents = suppressDocumentChangeEvents;
            m_toggleButton = application.CommandManager.ControlDefinitions.AddButtonDefinition(
                "Properties",
                ToggleButtonInternalName,
                CommandTypesEnum.kQueryOnlyCmdType,
                clientId,
                "Shows or hides the property panel.",
                "Property panel",
                AddInButton.CreatePlaceholderIcon(16),
                AddInButton.CreatePlaceholderIcon(32),
                ButtonDisplayEnum.kDisplayTextInLearningMode);
            m_toggleButton.OnExecute += OnToggleButtonExecute;
        }

        /// <summary>Raised when the panel asks for the Properties page of the settings dialog.</summary>
        public event EventHandler ConfigurePropertiesRequested;

        /// <summary>The show/hide button that RibbonSetup places with the feature buttons.</summary>
        internal ButtonDefinition ToggleButtonDefinition => m_toggleButton;

        /// <summary>True while a document is opening, between the open event's two halves.</summary>
        public bool IsRefreshSuspended => m_pendingDocumentOpenCount > 0;

        /// <summary>The document the panel shows (see ResolveTargetDocument).</summary>
        public Document CurrentTargetDocument => ResolveTargetDocument();

        public void SetInventorMainWindowProbe(Func<IWin32Window> probe)
        {
            m_mainWindowProbe = probe;
            PassProbesToControl();
        }

        /// <summary>All four may be null when no loaded module offers auto-size.</summary>
        public void SetAutoSizeProbes(
            Func<ExpressionPickerDialog.AutoSizeInfo?> getInfo,
            Action runAutoSize,
            Action deactivateAutoSize,
            Func<bool> isActive)
        {
            m_autoSizeProbe = getInfo;
            m_runAutoSize = runAutoSize;
            m_deactivateAutoSize = deactivateAutoSize;
            PassProbesToControl();
        }

        /// <summary>Creates the dockable window once; later calls do nothing.</summary>
        public void EnsureDockableWindowCreated()
        {
            if (m_disposed || m_dockableWindow != null || m_application == null)
            {
                return;
            }

            try
            {
                m_dockableWindow = m_application.UserInterfaceManager.DockableWindows.Add(
                    m_clientId,
                    DockableWindowInternalName,
                    "Properties");
                PropertyToolsLog.Write("PropertyPanelManager", "Dockable window created.");
                AttachControl();
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("PropertyPanelManager", "Creating the dockable window failed.", exception);
            }

            RefreshToggleButtonAppearance();
        }

        /// <summary>The toggle button shows as pressed while the panel's window is visible.</summary>
        public void RefreshToggleButtonAppearance()
        {
            if (m_toggleButton == null)
            {
                return;
            }

            m_toggleButton.Pressed = m_dockableWindow?.Visible == true;
        }

        public void RequestRefresh(bool applyTheme, bool resetSelection)
        {
            if (resetSelection)
            {
                m_drawingSelectionTarget = null;
            }

            RefreshPanel(applyTheme);
        }

        /// <summary>A change of the shown document shows it again.</summary>
        public void NotifyDocumentChanged(_Document document)
        {
            if (document != null && m_shownTargets.Any(shown => ReferenceEquals(document, shown)))
            {
                RefreshPanel(applyTheme: false);
            }
        }

        /// <summary>Counts the open in on kBefore and out on kAfter.</summary>
        public void NotifyDocumentOpen(EventTimingEnum beforeOrAfter)
        {
            if (beforeOrAfter == EventTimingEnum.kBefore)
            {
                m_pendingDocumentOpenCount++;
            }
            else if (m_pendingDocumentOpenCount > 0)
            {
                m_pendingDocumentOpenCount--;
                RefreshPanel(applyTheme: false);
            }
        }

        public void NotifyApplicationReady(EventTimingEnum beforeOrAfter)
        {
            if (beforeOrAfter == EventTimingEnum.kAfter)
            {
                RefreshPanel(applyTheme: true);
            }
        }

        private void OnToggleButtonExecute(NameValueMap context)
        {
            try
            {
                EnsureDockableWindowCreated();
                if (m_dockableWindow != null)
                {
                    m_dockableWindow.Visible = !m_dockableWindow.Visible;
                }

                RefreshToggleButtonAppearance();
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("PropertyPanelManager", "Toggling the property panel failed.", exception);
            }
        }

        public void Dispose()
        {
            if (m_disposed)
            {
                return;
            }

            m_disposed = true;
            if (m_toggleButton != null)
            {
                m_toggleButton.OnExecute -= OnToggleButtonExecute;
                m_toggleButton = null;
            }

            m_dockableWindow = null;
            m_selectionEvents?.Dispose();
            m_control?.Dispose();
            m_control = null;
        }
    }
}
