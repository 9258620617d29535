/*
 * Builds the add-in's ribbon: a tab of its own in each of the host's ribbons, with a panel of
 * feature buttons (the property panel's toggle, copy, paste, hover, thickness), a panel per module
 * panel name with the module buttons, and a panel with configuration, about and donation. A null
 * button is left out. Each build first deletes what the previous one added, so a reset or the
 * remote switch can rebuild it.
 */
using Inventor;
using PropertyTools.Modules;
using PropertyTools.Utilities;

namespace PropertyTools.UI
{
    internal static class RibbonSetup
    {
        internal const string TabInternalName = "PropertyTools.Tab";
        internal const string FeaturePanelInternalName = "PropertyTools.FeaturePanel";
        internal const string AddInPanelInternalName = "PropertyTools.AddInPanel";

        private static readonly string[] s_ribbonNames = { "ZeroDoc", "Part", "Assembly", "Drawing", "Presentation" };
        private static readonly string[] s_documentRibbonNames = { "Part", "Assembly", "Drawing", "Presentation" };

        private static readonly Dictionary<string, RibbonTab> s_tabs = new Dictionary<string, RibbonTab>();
        private static readonly List<(RibbonTab Tab, string InternalName, RibbonPanel Panel)> s_modulePanels = new List<(RibbonTab, string, RibbonPanel)>();

        public static void CreateRibbonUI(
            Inventor.Application application,
            ConfigurationButton configurationButton,
            AboutButton aboutButton,
            DonationButton donationButton,
            PropertyPanelManager propertyPanelManager,
            HoverButton hoverButton,
            ThicknessButton thicknessButton,
            PropertyCopyButton propertyCopyButton,
            PropertyPasteButton propertyPasteButton,
            string clientId,
            IReadOnlyList<(ModuleButtonDescriptor, ButtonDefinition)> moduleButtons)
        {
            DeleteModulePanels();
            foreach (RibbonTab oldTab in s_tabs.Values)
            {
                TryDelete(oldTab.Delete);
            }

            s_tabs.Clear();

            ButtonDefinition[] features =
            {
                propertyPanelManager?.ToggleButtonDefinition,
                propertyCopyButton?.ButtonDefinition,
                propertyPasteButton?.ButtonDefinition,
                hoverButton?.ButtonDefinition,
                thicknessButton?.ButtonDefinition,
            };
            ButtonDefinition[] addInButtons = { configurationButton?.ButtonDefinition, aboutButton?.ButtonDefinition, donationButton?.ButtonDefinition };
            bool hasFeatures = features.Any(b => b != null);

            foreach (string ribbonName in s_ribbonNames)
            {
                Ribbon ribbon = application.UserInterfaceManager.Ribbons[ribbonName];
                RibbonTab tab = ribbon.RibbonTabs.Add("Property Tools", TabInternalName, clientId, string.Empty, false, false);
                s_tabs[ribbonName] = tab;

                if (hasFeatures)
                {
                    RibbonPanel featurePanel = tab.RibbonPanels.Add("Properties", FeaturePanelInternalName, clientId, string.Empty, false);
                    AddButtons(featurePanel, features, useLargeIcon: true);
                }

                RibbonPanel addInPanel = tab.RibbonPanels.Add("Property Tools", AddInPanelInternalName, clientId, string.Empty, false);
                AddButtons(addInPanel, addInButtons, useLargeIcon: false);
            }

            AddModulePanels(application, clientId, moduleButtons);
            PropertyToolsLog.Write("RibbonSetup", $"Ribbon built; module buttons={moduleButtons?.Count ?? 0}.");
        }

        /// <summary>Rebuilds the module panels only, as after the modules' buttons were reloaded.</summary>
        public static void RefreshRibbonUI(
            Inventor.Application application,
            string clientId,
            IReadOnlyList<(ModuleButtonDescriptor, ButtonDefinition)> moduleButtons)
        {
            DeleteModulePanels();
            AddModulePanels(application, clientId, moduleButtons);
            PropertyToolsLog.Write("RibbonSetup", $"Module panels rebuilt; module buttons={moduleButtons?.Count ?? 0}.");
        }

        private static void AddButtons(RibbonPanel panel, IEnumerable<ButtonDefinition> buttons, bool useLargeIcon)
        {
            foreach (ButtonDefinition button in buttons.Where(b => b != null))
            {
                panel.CommandControls.AddButton(button, useLargeIcon, true, string.Empty, false);
            }
        }

        /// <summary>
        /// Each top-level module button goes into its panel on the add-in's tab, before the
        /// add-in panel; one with split children becomes a split button showing the preferred
        /// child (else itself). A button placed in environment tabs also goes into the first tab
        /// of the ribbons its filter names.
        /// </summary>
        private static void AddModulePanels(
            Inventor.Application application,
            string clientId,
            IReadOnlyList<(ModuleButtonDescriptor, ButtonDefinition)> moduleButtons)
        {
            if (moduleButtons == null || moduleButtons.Count == 0)
            {
                return;
            }

            var definitions = new Dictionary<ModuleButtonDescriptor, ButtonDefinition>();
            foreach ((ModuleButtonDescriptor descriptor, ButtonDefinition button) in moduleButtons)
            {
                definitions[descriptor] = button;
            }

            var children = new HashSet<ModuleButtonDescriptor>(
                moduleButtons.SelectMany(b => b.Item1.SplitSubButtons ?? Array.Empty<ModuleButtonDescriptor>()));
            var topLevel = moduleButtons.Select(b => b.Item1).Where(d => !children.Contains(d)).ToList();

            foreach (string ribbonName in s_ribbonNames)
            {
                if (!s_tabs.TryGetValue(ribbonName, out RibbonTab tab))
                {
                    continue;
                }

                foreach (ModuleButtonDescriptor descriptor in topLevel)
                {
                    AddModuleButton(application, GetOrAddPanel(tab, descriptor, clientId, AddInPanelInternalName), descriptor, definitions);
                }
            }

            foreach (ModuleButtonDescriptor descriptor in topLevel.Where(d => d.PlaceInEnvironmentTabs))
            {
                IEnumerable<string> ribbonNames = descriptor.EnvironmentTabFilter == DocumentTabFilter.DrawingDocument
                    ? new[] { "Drawing" }
                    : s_documentRibbonNames;
                foreach (string ribbonName in ribbonNames)
                {
                    RibbonTab environmentTab = application.UserInterfaceManager.Ribbons[ribbonName].RibbonTabs[1];
                    AddModuleButton(application, GetOrAddPanel(environmentTab, descriptor, clientId, string.Empty), descriptor, definitions);
                }
            }
        }

        private static RibbonPanel GetOrAddPanel(RibbonTab tab, ModuleButtonDescriptor descriptor, string clientId, string targetPanelInternalName)
        {
            RibbonPanel panel = s_modulePanels
                .FirstOrDefault(p => p.Tab == tab && p.InternalName == descriptor.RibbonPanelInternalName)
                .Panel;
            if (panel == null)
            {
                panel = tab.RibbonPanels.Add(descriptor.RibbonPanelName, descriptor.RibbonPanelInternalName, clientId, targetPanelInternalName, true);
                s_modulePanels.Add((tab, descriptor.RibbonPanelInternalName, panel));
            }

            return panel;
        }

        private static void AddModuleButton(
            Inventor.Application application,
            RibbonPanel panel,
            ModuleButtonDescriptor descriptor,
            Dictionary<ModuleButtonDescriptor, ButtonDefinition> definitions)
        {
            if (!definitions.TryGetValue(descriptor, out ButtonDefinition button))
            {
                return;
            }

            var splitChildren = (descriptor.SplitSubButtons ?? Array.Empty<ModuleButtonDescriptor>())
                .Where(definitions.ContainsKey)
                .ToList();
            if (splitChildren.Count == 0)
            {
                panel.CommandControls.AddButton(button, descriptor.UseLargeIcon, true, string.Empty, false);
                return;
            }

            ObjectCollection splitButtons = application.TransientObjects.CreateObjectCollection();
            splitButtons.Add(button);
            foreach (ModuleButtonDescriptor child in splitChildren)
            {
                splitButtons.Add(definitions[child]);
            }

            ModuleButtonDescriptor preferred = splitChildren.FirstOrDefault(
                c => string.Equals(c.InternalName, descriptor.PreferredSplitChildInternalName, StringComparison.Ordinal));
            ButtonDefinition displayed = preferred != null ? definitions[preferred] : button;
            panel.CommandControls.AddSplitButton(displayed, splitButtons, descriptor.UseLargeIcon, true, string.Empty, false);
        }

        private static void DeleteModulePanels()
        {
            foreach ((RibbonTab _, string _, RibbonPanel panel) in s_modulePanels)
            {
                TryDelete(panel.Delete);
            }

            s_modulePanels.Clear();
        }

        /// <summary>After a host reset the old tab or panel may already be gone.</summary>
        private static void TryDelete(Action delete)
        {
            try
            {
                delete();
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("RibbonSetup", "Deleting an earlier ribbon item failed.", exception);
            }
        }
    }
}
