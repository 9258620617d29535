/*
 * The manager's work behind the panel: it builds the panel's values from the target document and
 * the property definitions of the main configuration file, writes applied values into the target's
 * property sets, answers the panel's events, keeps the panel's options in the configuration and
 * holds the copy/paste cache. The target is the active document, the selected component of the
 * active assembly when the panel's scope says so, or the model of a view selected in a drawing.
 */
using System.Globalization;
using System.Windows.Forms;
using Inventor;
using PropertyTools.Configuration;
using PropertyTools.Utilities;
using static PropertyTools.UI.SpecialPropertyCatalog;

namespace PropertyTools.UI
{
    internal sealed partial class PropertyPanelManager
    {
        /// <summary>
        /// This is the host's custom property set. WriteProperty creates properties that do not yet
        /// exist here, and the expression picker puts this set's properties in its document list.
        /// </summary>
        private const string UserDefinedPropertySetName = "Inventor User Defined Properties";

        /// <summary>
        /// Each write is wrapped in a using over the disposable this returns, so change events stay
        /// held back until the write ends. A null factory or a null result is allowed, because
        /// using accepts null.
        /// </summary>
        private readonly Func<IDisposable> m_suppressDocumentChangeEvents;
        private PropertyPanelControl m_control;
        private PropertyToolsConfiguration m_configuration;
        /// <summary>
        /// This is the file's last write time when m_configuration was read. LoadConfiguration
        /// compares it with the file's current write time to decide whether to read the file again.
        /// </summary>
        private DateTime m_configurationWriteTimeUtc;
        /// <summary>The model of the view selected in the active drawing, or null.</summary>
        private Document m_drawingSelectionTarget;
        /// <summary>The documents the panel shows: one, or the selected components' in the component scope.</summary>
        private List<Document> m_shownTargets = new List<Document>();
        /// <summary>Property name → value text ("True"/"False" for yes/no), or null before a copy.</summary>
        private Dictionary<string, string> m_propertiesCache;
        /// <summary>The host's selection events, for the component scope.</summary>
        private InventorUserInputEventsConnection m_selectionEvents;

        /// <summary>The panel, once the dockable window holds it.</summary>
        internal PropertyPanelControl Control => m_control;

        /// <summary>The first of the panel's targets (see ResolveTargetDocuments), or null.</summary>
        private Document ResolveTargetDocument() => ResolveTargetDocuments().FirstOrDefault();

        /// <summary>
        /// The panel's targets: the drawing selection's model, the documents of the components
        /// selected in the active assembly in the component scope, else the active document.
        /// </summary>
        private List<Document> ResolveTargetDocuments()
        {
            Document active = m_application?.ActiveDocument;
            // With no active document the list is empty, and RefreshPanel then shows the "no
            // document" values through BuildValues(null).
            if (active == null)
            {
                return new List<Document>();
            }

            // The drawing selection counts only while a drawing is active. It is kept, not
            // cleared, while another document type is active.
            if (m_drawingSelectionTarget != null && active.DocumentType == DocumentTypeEnum.kDrawingDocumentObject)
            {
                return new List<Document> { m_drawingSelectionTarget };
            }

            if (m_control?.SelectedScope == PropertyEditScope.SelectedComponentOccurrence
                && active.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
            {
                // Distinct merges occurrences of the same document. For example, three selected
                // occurrences of one part give one target. Occurrences with no document are
                // dropped, and an empty selection gives an empty list, which shows "(No component
                // selected)".
                return active.SelectSet.OfType<ComponentOccurrence>().Select(o => o.Definition?.Document).OfType<Document>().Distinct().ToList();
            }

            return new List<Document> { active };
        }

        /// <summary>Creates the panel and hands its window to the dockable window.</summary>
        private void AttachControl()
        {
            // A second call does nothing, and nothing can happen until the dockable window exists.
            if (m_control != null || m_dockableWindow == null)
            {
                return;
            }

            m_control = new PropertyPanelControl();
            // Options first, so that setting them saves nothing back.
            ApplyOptions(m_control, LoadConfiguration().PanelOptions);
            // Handlers are wired only after ApplyOptions has set the options, so loading the
            // stored options does not raise the Changed events that call SaveOptions.
            WireControl(m_control);
            m_control.ApplyTheme(GetThemeColors());
            // Reading Handle creates the control's window handle, which the dockable window then
            // takes as its child.
            m_dockableWindow.AddChild(m_control.Handle);
            // If connecting fails, the failure is only logged; the panel still works, but
            // selection changes in the component scope no longer refresh it by themselves.
            ConnectSelectionEvents();
            RefreshPanel(applyTheme: false);
        }

        /// <summary>In the component scope, a selection in the active assembly changes the target.</summary>
        private void ConnectSelectionEvents()
        {
            try
            {
                // Both handlers ignore their event arguments; the refresh reads the assembly's
                // SelectSet again through ResolveTargetDocuments.
                m_selectionEvents = new InventorUserInputEventsConnection(
                    m_application.CommandManager.UserInputEvents,
                    onSelect: (_, ref _, _, _, _, _) => OnAssemblySelectionChanged(),
                    onUnSelect: (_, _, _, _, _) => OnAssemblySelectionChanged());
                m_selectionEvents.Connect();
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("PropertyPanelManager", "The selection events are not available.", exception);
            }
        }

        private void OnAssemblySelectionChanged()
        {
            // Selections in other scopes or document types are ignored here. Drawing view
            // selections arrive through NotifyUserSelection instead.
            if (m_control?.SelectedScope == PropertyEditScope.SelectedComponentOccurrence
                && m_application.ActiveDocument?.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
            {
                RefreshPanel(applyTheme: false);
            }
        }

        /// <summary>Hands the panel the probes AddInServer set, whenever both exist.</summary>
        private void PassProbesToControl()
        {
            if (m_control == null)
            {
                return;
            }

            m_control.InventorMainWindowProbe = m_mainWindowProbe;
            m_control.AutoSizeProbe = m_autoSizeProbe;
            m_control.RunAutoSizeCallback = m_runAutoSize;
            m_control.DeactivateAutoSizeCallback = m_deactivateAutoSize;
        }

        private void WireControl(PropertyPanelControl control)
        {
            PassProbesToControl();
            // These delegates are evaluated each time the panel calls them, so they always reflect
            // the current target and whether a copy has been made.
            control.ExpressionPickerSource = GetExpressionPickerEntries;
            control.CanCopyPropertiesProbe = () => CurrentTargetDocument != null;
            // This stays false until the first CopyProperties, because the cache field is null
            // until then.
            control.HasPropertiesCacheProbe = () => m_propertiesCache != null;

            control.ApplyRequested += (_, __) => ApplyPanelValues();
            // Update and a scope change both resolve the targets again, so a scope switch can
            // change which documents are shown.
            control.UpdateRequested += (_, __) => RefreshPanel(applyTheme: false);
            control.UpdateMassRequested += (_, __) => UpdateMass();
            control.ScopeChanged += (_, __) => RefreshPanel(applyTheme: false);
            control.ConfigurePropertiesRequested += (_, __) => ConfigurePropertiesRequested?.Invoke(this, EventArgs.Empty);
            control.PropertiesCopyRequested += (_, __) => CopyProperties();
            control.PropertiesPasteRequested += (_, __) => PasteProperties();
            control.OpenIPropertiesRequested += (_, __) => OpenIProperties();
            // Each option change reloads the file, changes one field and saves the whole
            // configuration; see SaveOptions.
            control.LabelColumnWidthChanged += (_, __) => SaveOptions(o => o.LabelColumnWidth = control.PersistedLabelColumnWidth);
            // A null preview size is stored as 0.
            control.ShowPreviewChanged += (_, __) => SaveOptions(o => o.PreviewSize = control.PreviewSize ?? 0);
            control.ShowDocumentCategoryChanged += (_, __) => SaveOptions(o => o.ShowDocumentCategory = control.ShowDocumentCategory);
            control.HideScrollbarChanged += (_, __) => SaveOptions(o => o.HideScrollbar = control.HideScrollbar);
            control.ApplyPropertiesAutomaticallyChanged += (_, __) => SaveOptions(o => o.ApplyPropertiesAutomatically = control.ApplyPropertiesAutomatically);
            control.AllowScrollWheelInListsChanged += (_, __) => SaveOptions(o => o.AllowScrollWheelInLists = control.AllowScrollWheelInLists);
            control.UseScopePillChanged += (_, __) => SaveOptions(o => o.UseScopePill = control.UseScopePill);
            control.UseCategoryColorsForScopePillChanged += (_, __) => SaveOptions(o => o.UseCategoryColorsForScopePill = control.UseCategoryColorsForScopePill);
        }

        private static void ApplyOptions(PropertyPanelControl control, PropertyPanelOptions options)
        {
            control.PreviewSize = options.PreviewSize;
            control.ShowDocumentCategory = options.ShowDocumentCategory;
            control.HideScrollbar = options.HideScrollbar;
            control.ApplyPropertiesAutomatically = options.ApplyPropertiesAutomatically;
            control.AllowScrollWheelInLists = options.AllowScrollWheelInLists;
            control.UseScopePill = options.UseScopePill;
            control.UseCategoryColorsForScopePill = options.UseCategoryColorsForScopePill;
            control.AllowEditingReadOnlyFiles = options.AllowEditingReadOnlyFiles;
            // The relax modes are stored as strings. An empty or unknown name fails TryParse and
            // leaves the panel's own default mode.
            if (Enum.TryParse(options.RelaxMandatoryOnMultiSelect, out MandatoryRelaxMode multiSelect))
            {
                control.RelaxMandatoryOnMultiSelect = multiSelect;
            }

            if (Enum.TryParse(options.RelaxMandatoryOnSingleComponent, out MandatoryRelaxMode singleComponent))
            {
                control.RelaxMandatoryOnSingleComponent = singleComponent;
            }

            control.RestoreLabelColumnWidth(options.LabelColumnWidth);
        }

        /// <summary>Reloads the file first, so definitions saved meanwhile by the settings stay.</summary>
        private void SaveOptions(Action<PropertyPanelOptions> change)
        {
            try
            {
                // m_configuration is not updated here. The save changes the file's write time, so
                // the next LoadConfiguration reads the file again and flags the panel's rows for a
                // rebuild.
                PropertyToolsConfiguration configuration = PropertyToolsConfigurationStore.Load();
                change(configuration.PanelOptions);
                PropertyToolsConfigurationStore.Save(configuration);
            }
            catch (Exception exception)
            {
                // A failed save is only logged: the panel keeps the new option for the session,
                // but it is not stored.
                PropertyToolsLog.Write("PropertyPanelManager", "Saving the panel options failed.", exception);
            }
        }

        /// <summary>The main configuration, read again when its file changed.</summary>
        private PropertyToolsConfiguration LoadConfiguration()
        {
            // A missing file counts as DateTime.MinValue, so deleting the file after a successful
            // read also triggers one reload.
            DateTime writeTime = System.IO.File.Exists(PropertyToolsConfigurationStore.ConfigFilePath)
                ? System.IO.File.GetLastWriteTimeUtc(PropertyToolsConfigurationStore.ConfigFilePath)
                : DateTime.MinValue;
            // For example, if the settings page saved the file after the cached read, the write
            // times differ and the file is read again. With equal times the cached object is
            // returned.
            if (m_configuration == null || writeTime != m_configurationWriteTimeUtc)
            {
                try
                {
                    m_configuration = PropertyToolsConfigurationStore.Load();
                }
                catch (Exception exception)
                {
                    PropertyToolsLog.Write("PropertyPanelManager", "Reading the configuration failed.", exception);
                    // On a read failure the previous configuration is kept, and on the first read
                    // the defaults are used. The write time is still recorded, so the read is not
                    // retried until the file changes again.
                    m_configuration ??= new PropertyToolsConfiguration();
                }

                m_configurationWriteTimeUtc = writeTime;
                if (m_control != null)
                {
                    // The definitions may have changed, so the panel is told to rebuild its
                    // configured rows on the next SetValues.
                    m_control.ForceRebuildConfiguredRows = true;
                }
            }

            return m_configuration;
        }

        private PanelColors GetThemeColors()
        {
            try
            {
                // Dark mode is a licensed feature: Freeware keeps the light palette.
                string theme = m_application?.ThemeManager?.ActiveTheme?.Name ?? string.Empty;
                // Any theme name containing "Dark", in any letter case, selects the dark palette,
                // but only when the licence allows it. Any exception gives the light palette.
                return theme.IndexOf("Dark", StringComparison.OrdinalIgnoreCase) >= 0 && LicenseHelper.AllowsCoreDarkMode
                    ? PanelColors.Dark
                    : PanelColors.Light;
            }
            catch
            {
                return PanelColors.Light;
            }
        }

        /// <summary>Shows the current target; edits pending on the previous target are applied first when the panel applies automatically.</summary>
        private void RefreshPanel(bool applyTheme)
        {
            // Nothing happens while refreshing is suspended or before the panel exists.
            if (m_control == null || m_control.IsDisposed || IsRefreshSuspended)
            {
                return;
            }

            try
            {
                List<Document> targets = ResolveTargetDocuments();
                // Pending edits are written only when the target list actually changes. For
                // example, if the selection moves from A to B with automatic apply on and edited
                // values, A receives the edits and then B is shown. Refreshing the same targets
                // writes nothing here.
                if (!targets.SequenceEqual(m_shownTargets)
                    && m_control.ApplyPropertiesAutomatically && m_control.HasUserEditedValues && m_control.CanApplyPendingChanges)
                {
                    HashSet<int> touched = GetTouchedIds();
                    // This must run before m_shownTargets is replaced below; otherwise the edits
                    // would go to the new targets.
                    m_shownTargets.ForEach(shown => WriteValues(shown, m_control.LoadedValues, m_control.CurrentValues, touched));
                }

                if (applyTheme)
                {
                    m_control.ApplyTheme(GetThemeColors());
                }

                m_shownTargets = targets;
                if (targets.Count > 1)
                {
                    // Every target is built from the same configuration, so the DefinedProperties
                    // lists of all targets line up index by index, which CombineValues relies on.
                    List<PropertyPanelValues> each = targets.Select(target => BuildValues(target, m_control.SelectedScope)).ToList();
                    // A target without mass properties adds 0 to the total.
                    m_control.SetValues(CombineValues(each, targets.Sum(target => GetMassProperties(target)?.Mass ?? 0)));
                    // The tooltip lists each file with its own mass, one per line.
                    m_control.SetMultiSelectTooltip(each.Select(v => v.TargetFileName).ToList(),
                        string.Join("\n", each.Select(v => v.TargetFileName + ": " + v.MassDisplay)));
                }
                else
                {
                    m_control.SetValues(BuildValues(targets.FirstOrDefault(), m_control.SelectedScope));
                    // A single target, or none, clears the multi-selection tooltip.
                    m_control.SetMultiSelectTooltip(null);
                }
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("PropertyPanelManager", "Refreshing the panel failed.", exception);
            }
        }

        /// <summary>The panel's values for one document; null gives the "no document" values.</summary>
        internal PropertyPanelValues BuildValues(Document document, PropertyEditScope scope)
        {
            PropertyToolsConfiguration configuration = LoadConfiguration();
            if (document == null)
            {
                // The placeholder text depends on the scope: "(No document)" for the
                // active-document scope, "(No component selected)" otherwise.
                return new PropertyPanelValues(scope, scope == PropertyEditScope.ActiveDocument ? "(No document)" : "(No component selected)",
                    string.Empty, string.Empty, false, false, false, string.Empty, string.Empty, string.Empty, false, true,
                    ModelStateInfo.None, null, Array.Empty<PropertyPanelPropertyValue>(), null, string.Empty);
            }

            string path = document.FullFileName ?? string.Empty;
            // Read-only comes from the file attribute on disk, so a document that was never saved,
            // with an empty path, is never read-only.
            bool isReadOnly = path.Length > 0 && System.IO.File.Exists(path)
                && (System.IO.File.GetAttributes(path) & System.IO.FileAttributes.ReadOnly) != 0;
            MassProperties massProperties = GetMassProperties(document);
            string massDisplay = FormatMass(massProperties?.Mass);

            var values = new List<PropertyPanelPropertyValue>();
            var groups = new List<PropertyGroupRenderInfo>();
            foreach (IGrouping<string, PropertyDefinition> group in OrderByGroup(configuration))
            {
                groups.Add(new PropertyGroupRenderInfo
                {
                    Name = group.Key,
                    PropertyCount = group.Count(),
                    CollapsedByDefault = configuration.PropertyGroups.Any(g => g.Name == group.Key && g.CollapsedByDefault)
                });
                // Rows are flattened group by group, so the panel lists rows in group order and,
                // within a group, in the configuration's property order.
                values.AddRange(group.Select(definition => BuildPropertyValue(document, definition, configuration, massDisplay, massProperties != null)));
            }

            return new PropertyPanelValues(
                scope,
                string.IsNullOrEmpty(path) ? document.DisplayName : System.IO.Path.GetFileName(path),
                path,
                MatchDocumentCategory(document, configuration),
                true,
                true,
                isReadOnly,
                GetPropertyText(FindProperty(document, "Description")),
                GetPropertyText(FindProperty(document, "Author")),
                massDisplay,
                document.DocumentType == DocumentTypeEnum.kPartDocumentObject || document.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject,
                !document.RequiresUpdate,
                GetModelState(document),
                DocumentThumbnailHelper.ReadThumbnail(document),
                values,
                groups.Count >= 2 ? groups : null,
                string.Empty);
        }

        /// <summary>
        /// The panel's values for several selected components, from the values of each: what they
        /// share, "*varies*" where their values differ, and the sum of their masses.
        /// </summary>
        private static PropertyPanelValues CombineValues(List<PropertyPanelValues> all, double totalMass)
        {
            // This is called only with more than one target, so all[0] exists.
            PropertyPanelValues first = all[0];
            string massDisplay = FormatMass(totalMass);
            // For example, descriptions "A", "A" and "B" give "*varies*", while three "A"s give
            // "A".
            string Shared(Func<PropertyPanelValues, string> text) => all.All(v => text(v) == text(first)) ? text(first) : "*varies*";
            List<PropertyPanelPropertyValue> properties = first.DefinedProperties
                .Select((value, i) => string.Equals(value.Name, PhysicalMassName, StringComparison.OrdinalIgnoreCase)
                    ? value with { TextValue = massDisplay }
                    : all.All(v => v.DefinedProperties[i].TextValue == value.TextValue && v.DefinedProperties[i].BoolValue == value.BoolValue
                        && v.DefinedProperties[i].ExpressionText == value.ExpressionText)
                    ? value
                    : value with { TextValue = "*varies*", ExpressionText = null, Exists = true })
                .ToList();
            // The targets are shown as a comma-separated list of file names with no path. The
            // result is read-only if any target is, and has no model state and no thumbnail.
            return new PropertyPanelValues(first.Scope, string.Join(", ", all.Select(v => v.TargetFileName)), string.Empty, Shared(v => v.DocumentCategory),
                true, true, all.Any(v => v.IsReadOnly), Shared(v => v.Description), Shared(v => v.Author), massDisplay, all.All(v => v.IsPartOrAssembly),
                all.All(v => v.PhysicalPropertiesUpToDate), ModelStateInfo.None, null, properties, first.DefinedPropertyGroups, string.Empty);
        }

        /// <summary>Properties of one group stand together, groups in the order the configuration lists them.</summary>
        private static IEnumerable<IGrouping<string, PropertyDefinition>> OrderByGroup(PropertyToolsConfiguration configuration)
        {
            // Ungrouped properties fall under the empty key. Groups missing from the configured
            // order sort last; OrderBy is stable, so they keep their order of first appearance.
            // For example, with the order [B, A] and properties in A, none and B, the result is B,
            // A, then the ungrouped ones.
            List<string> groupOrder = configuration.PropertyGroups.Select(g => g.Name).ToList();
            return configuration.Properties
                .GroupBy(p => p.Group ?? string.Empty)
                .OrderBy(g => groupOrder.IndexOf(g.Key) < 0 ? int.MaxValue : groupOrder.IndexOf(g.Key));
        }

        private static PropertyPanelPropertyValue BuildPropertyValue(Document document, PropertyDefinition definition, PropertyToolsConfiguration configuration, string massDisplay, bool hasMass)
        {
            // Parsing ignores case. An unknown or empty type leaves the enum's default (zero)
            // value.
            Enum.TryParse(definition.Type, true, out PropertyPanelPropertyType type);
            Inventor.Property property = FindProperty(document, definition.Name);
            string text = GetPropertyText(property);
            bool exists = property != null;
            if (string.Equals(definition.Name, PhysicalMassName, StringComparison.OrdinalIgnoreCase))
            {
                text = massDisplay;
                exists = hasMass;
            }
            else if (string.Equals(definition.Name, BomStructureName, StringComparison.OrdinalIgnoreCase))
            {
                // kNormalBOMStructure shows as "Normal", one of SpecialPropertyCatalog.BomStructureValues.
                Inventor.ComponentDefinition componentDefinition = GetComponentDefinition(document);
                // WriteProperty reverses this mapping by rebuilding the enum name: "k" + text +
                // "BOMStructure".
                text = componentDefinition == null ? string.Empty : componentDefinition.BOMStructure.ToString().Substring(1).Replace("BOMStructure", string.Empty);
                exists = componentDefinition != null;
            }
            else if (string.Equals(definition.Name, MaterialSelectorName, StringComparison.OrdinalIgnoreCase))
            {
                // "Library|Material": the configured library (list item) that holds the material.
                property = FindProperty(document, "Material");
                string material = GetPropertyText(property);
                List<string> libraries = definition.ListItems.Where(i => !i.IsCategory).Select(i => i.Value).ToList();
                // The library chosen is the first configured one whose material list contains the
                // material, else the first library, else none. For example, with libraries L1 and
                // L2 and a material found only in L2, the text is "L2|" followed by the material;
                // a material in neither gives "L1|" followed by the material.
                text = (libraries.FirstOrDefault(library => PropertyPanelControl.GetMaterialNamesForLibrary(library).Contains(material, StringComparer.OrdinalIgnoreCase)) ?? libraries.FirstOrDefault() ?? string.Empty)
                    + "|" + material;
                // property now points to Material, so the expression read below is the Material
                // property's.
                exists = property != null;
            }

            string expression = null;
            try
            {
                // Reading Expression can throw; any failure leaves no expression.
                expression = property?.Expression as string;
            }
            catch
            {
            }

            // A row with linked lists offers the list that its linked property's value picks, as the
            // panel does when that value changes.
            string linkValue = GetPropertyText(FindProperty(document, definition.LinkedListPropertyName));
            // The linked property's current text is matched against the mappings ignoring case.
            // With no linked property name or no match, the id is null and no linked list is
            // chosen.
            int? linkedListId = definition.LinkedListMappings.FirstOrDefault(m => string.Equals(m.Value, linkValue, StringComparison.OrdinalIgnoreCase))?.ListId;
            PropertyLinkedList linkedList = definition.LinkedLists.FirstOrDefault(l => l.Id == linkedListId);
            // The BOM structure's list is the catalogue's, so the panel's refill of a row keeps it.
            bool isBomStructure = string.Equals(definition.Name, BomStructureName, StringComparison.OrdinalIgnoreCase);
            // The BOM row gets the catalogue values with Ids 1 to n. A row with linked lists gets
            // the chosen list's items, or an empty list when none matches. Other rows get their
            // own configured items.
            List<PropertyListItem> listItems = isBomStructure
                ? SpecialPropertyCatalog.BomStructureValues.Select((v, i) => new PropertyListItem { Id = i + 1, Value = v }).ToList()
                : definition.LinkedLists.Count > 0 ? linkedList?.Items ?? new List<PropertyListItem>() : definition.ListItems;
            // The Id of the property that drives the linked lists, or null when none is configured
            // or it is not among the definitions.
            PropertyDefinition source = string.IsNullOrWhiteSpace(definition.LinkedListPropertyName)
                ? null
                : configuration.Properties.FirstOrDefault(p => string.Equals(p.Name, definition.LinkedListPropertyName, StringComparison.OrdinalIgnoreCase));
            return new PropertyPanelPropertyValue
            {
                Id = definition.Id,
                Name = definition.Name,
                DisplayName = string.IsNullOrWhiteSpace(definition.DisplayName) ? definition.Name : definition.DisplayName,
                Type = type,
                HasList = listItems.Count > 0 || definition.LinkedLists.Count > 0,
                HasLinkedList = definition.LinkedLists.Count > 0,
                AllowBlank = definition.AllowBlank,
                IsReadOnly = definition.ReadOnly,
                IsMandatory = definition.Mandatory,
                Exists = exists,
                Tooltip = definition.Tooltip,
                TextValue = text,
                BoolValue = property?.Value is bool flag ? flag : bool.TryParse(text, out bool parsed) && parsed,
                ExpressionText = expression != null && expression.StartsWith("=", StringComparison.Ordinal) ? expression : null,
                ListValues = listItems.Where(i => !i.IsCategory).Select(i => i.Value).ToList(),
                ListItems = listItems.Select(ToListItem).ToList(),
                ListOnly = isBomStructure || (linkedList?.ListOnly ?? definition.ListOnly),
                LinkedListMappings = definition.LinkedListMappings.Select(m => new PropertyPanelLinkedListMapping { Value = m.Value, ListId = m.ListId }).ToList(),
                LinkedListItemsById = definition.LinkedLists.ToDictionary(l => l.Id, l => (IReadOnlyList<PropertyPanelListItemDefinition>)l.Items.Select(ToListItem).ToList()),
                LinkedListValuesById = definition.LinkedLists.ToDictionary(l => l.Id, l => (IReadOnlyList<string>)l.Items.Where(i => !i.IsCategory).Select(i => i.Value).ToList()),
                LinkedListOnlyById = definition.LinkedLists.ToDictionary(l => l.Id, l => l.ListOnly),
                LinkedListPropertyId = source?.Id,
                LinkedListPropertyName = definition.LinkedListPropertyName
            };
        }

        /// <summary>
        /// The item's ParentId becomes ParentCategoryId.
        /// </summary>
        private static PropertyPanelListItemDefinition ToListItem(PropertyListItem item) => new PropertyPanelListItemDefinition
        {
            Id = item.Id,
            Value = item.Value,
            IsCategory = item.IsCategory,
            ParentCategoryId = item.ParentId
        };

        /// <summary>The first property of that name in any of the document's property sets.</summary>
        private static Inventor.Property FindProperty(Document document, string name)
        {
            // Property sets are searched in the host's order, and the first name match in any
            // letter case wins.
            foreach (PropertySet set in document.PropertySets)
            {
                foreach (Inventor.Property property in set)
                {
                    if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return property;
                    }
                }
            }

            return null;
        }

        private static string GetPropertyText(Inventor.Property property)
        {
            object value = property?.Value;
            // Dates use the short date format and numbers the current culture. For example, 2.5
            // shows as "2,5" under a comma-decimal culture; ConvertValue parses with the same
            // culture when the value is written back.
            return value switch
            {
                null => string.Empty,
                DateTime date => date.ToShortDateString(),
                IFormattable formattable => formattable.ToString(null, CultureInfo.CurrentCulture),
                _ => value.ToString()
            };
        }

        /// <summary>
        /// Documents other than parts and assemblies have no component definition, and therefore no
        /// BOM structure, mass or model states here.
        /// </summary>
        private static Inventor.ComponentDefinition GetComponentDefinition(Document document) => document switch
        {
            PartDocument part => part.ComponentDefinition,
            AssemblyDocument assembly => assembly.ComponentDefinition,
            _ => null
        };

        /// <summary>With more than one model state, edits go where the host's member edit scope says.</summary>
        private static ModelStateInfo GetModelState(Document document)
        {
            ModelStates modelStates = GetComponentDefinition(document)?.ModelStates;
            // A document with one model state or none reports no model state.
            if (modelStates == null || modelStates.Count <= 1)
            {
                return ModelStateInfo.None;
            }

            return new ModelStateInfo(modelStates.MemberEditScope == MemberEditScopeEnum.kEditAllMembers
                ? ModelStateScopeType.AllModelStates
                : ModelStateScopeType.ActiveModelState);
        }

        /// <summary>
        /// For example, 1.23456 shows as "1.235 kg" (at most three decimals), 2 shows as "2 kg",
        /// and null gives an empty string.
        /// </summary>
        private static string FormatMass(double? mass) => mass.HasValue ? mass.Value.ToString("0.###", CultureInfo.CurrentCulture) + " kg" : string.Empty;

        private static MassProperties GetMassProperties(Document document)
        {
            try
            {
                // Reading mass properties can throw; a failure counts as having no mass.
                return GetComponentDefinition(document)?.MassProperties;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The first category (by SortOrder) whose rules all match: "File extension", "File name",
        /// "Document type", or a property rule (Is, Is not, Exists, Do not exist).
        /// </summary>
        private static string MatchDocumentCategory(Document document, PropertyToolsConfiguration configuration)
        {
            // Categories without a SortOrder come last in their listed order. A category without
            // rules matches every document, because All on an empty set is true. A category with a
            // blank name is skipped.
            foreach (DocumentCategoryDefinition category in configuration.Categories.OrderBy(c => c.SortOrder ?? int.MaxValue))
            {
                if (!string.IsNullOrWhiteSpace(category.Name) && category.Rules.All(rule => MatchesRule(document, rule)))
                {
                    return category.Name;
                }
            }

            return string.Empty;
        }

        private static bool MatchesRule(Document document, DocumentCategoryRule rule)
        {
            // "Is not" inverts the result of the file rules and of the property value comparison.
            // "Exists" and "Do not exist" return before this inversion is applied.
            bool negated = string.Equals(rule.Operator, "Is not", StringComparison.OrdinalIgnoreCase);
            string fileName = System.IO.Path.GetFileName(document.FullFileName ?? string.Empty);
            bool match;
            switch (rule.SourceType)
            {
                case "File extension":
                    // Dots are trimmed on both sides, so the rules ".abc" and "abc" both match
                    // "part.abc".
                    match = string.Equals(System.IO.Path.GetExtension(fileName).TrimStart('.'), rule.Value.TrimStart('.'), StringComparison.OrdinalIgnoreCase);
                    break;
                case "File name":
                    // This is a substring match ignoring case, so the rule value "frame" matches
                    // "Frame_01.abc".
                    match = fileName.IndexOf(rule.Value, StringComparison.OrdinalIgnoreCase) >= 0;
                    break;
                case "Document type":
                    // The rule value must be the enum member's name, such as
                    // "kPartDocumentObject", in any letter case.
                    match = string.Equals(document.DocumentType.ToString(), rule.Value, StringComparison.OrdinalIgnoreCase);
                    break;
                default:
                    // When the rule has no property name, the source type itself is used as the
                    // property name.
                    Inventor.Property property = FindProperty(document, string.IsNullOrWhiteSpace(rule.PropertyName) ? rule.SourceType : rule.PropertyName);
                    if (string.Equals(rule.Operator, "Exists", StringComparison.OrdinalIgnoreCase))
                        return property != null;
                    if (string.Equals(rule.Operator, "Do not exist", StringComparison.OrdinalIgnoreCase))
                        return property == null;
                    // The property's text is trimmed but the rule's value is not.
                    match = property != null && string.Equals(GetPropertyText(property).Trim(), rule.Value, StringComparison.OrdinalIgnoreCase);
                    break;
            }

            return negated ? !match : match;
        }

        private HashSet<int> GetTouchedIds()
        {
            // Both kinds of touched rows, configured and yes/no, are merged into one set of Ids.
            var touched = new HashSet<int>(m_control.GetTouchedConfiguredPropertyIds());
            touched.UnionWith(m_control.GetTouchedDefinedYesNoPropertyIds());
            return touched;
        }

        /// <summary>The panel's Apply: writes the edited values into each target, then shows them again.</summary>
        private void ApplyPanelValues()
        {
            List<Document> targets = ResolveTargetDocuments();
            if (targets.Count == 0)
            {
                return;
            }

            HashSet<int> touched = GetTouchedIds();
            // Every target gets the same loaded and current values. A "*varies*" row that was not
            // touched is never written, so each target keeps its own value.
            targets.ForEach(target => WriteValues(target, m_control.LoadedValues, m_control.CurrentValues, touched));
            // The refresh reads the written values back from the documents.
            RefreshPanel(applyTheme: false);
        }

        /// <summary>
        /// Writes the description and each touched property whose value or expression differs from
        /// the loaded one, in one transaction and with AddInServer's change events held back.
        /// </summary>
        internal void WriteValues(Document target, PropertyPanelValues loaded, PropertyPanelValues current, ISet<int> touchedIds)
        {
            var changes = new List<(string Name, PropertyPanelPropertyType Type, string Text, bool Bool, string Expression)>();
            // The description is written whenever it differs from the loaded one, whether or not
            // anything was touched.
            if (current.Description != null && current.Description != loaded.Description)
            {
                changes.Add(("Description", PropertyPanelPropertyType.Text, current.Description, false, null));
            }

            foreach (PropertyPanelPropertyValue value in current.DefinedProperties ?? Array.Empty<PropertyPanelPropertyValue>())
            {
                // Rows are matched to their loaded state by Id; a row without a loaded counterpart
                // is skipped.
                PropertyPanelPropertyValue before = loaded.DefinedProperties?.FirstOrDefault(p => p.Id == value.Id);
                // Untouched rows, read-only rows and the mass row are never written.
                if (!touchedIds.Contains(value.Id) || value.IsReadOnly || before == null
                    || string.Equals(value.Name, PhysicalMassName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                string expression = string.IsNullOrEmpty(value.ExpressionText) ? null : value.ExpressionText;
                // Yes/no rows compare only the boolean; other rows compare text and expression,
                // with an empty expression treated as none. For example, the same text with an
                // expression of "" before and null now counts as unchanged.
                bool changed = value.Type == PropertyPanelPropertyType.YesNo
                    ? value.BoolValue != before.BoolValue
                    : value.TextValue != before.TextValue || expression != (string.IsNullOrEmpty(before.ExpressionText) ? null : before.ExpressionText);
                if (!changed)
                {
                    continue;
                }

                if (string.Equals(value.Name, BomStructureName, StringComparison.OrdinalIgnoreCase))
                {
                    // The BOM value is passed as its short name, such as "Normal"; WriteProperty
                    // converts it to the enum.
                    changes.Add((BomStructureName, PropertyPanelPropertyType.Text, value.TextValue ?? string.Empty, false, null));
                }
                else if (string.Equals(value.Name, MaterialSelectorName, StringComparison.OrdinalIgnoreCase))
                {
                    string text = value.TextValue ?? string.Empty;
                    // Only the part after the first '|' is written. For example, "L2|Steel" writes
                    // "Steel"; text without '|' gives IndexOf -1, so the whole text is written.
                    changes.Add(("Material", PropertyPanelPropertyType.Text, text.Substring(text.IndexOf('|') + 1), false, null));
                }
                else
                {
                    changes.Add((value.Name, value.Type, value.TextValue ?? string.Empty, value.BoolValue, expression));
                }
            }

            if (changes.Count == 0)
            {
                return;
            }

            // Change events stay suppressed for the whole transaction, including its End or Abort.
            using (m_suppressDocumentChangeEvents?.Invoke())
            {
                Transaction transaction = null;
                try
                {
                    // If starting the transaction fails, the failure is logged and the writes
                    // still go ahead without one.
                    transaction = m_application?.TransactionManager?.StartTransaction(target, "Apply properties");
                }
                catch (Exception exception)
                {
                    PropertyToolsLog.Write("PropertyPanelManager", "Starting the apply transaction failed.", exception);
                }

                try
                {
                    foreach (var change in changes)
                    {
                        WriteProperty(target, change.Name, change.Type, change.Text, change.Bool, change.Expression);
                    }

                    // All writes end in one transaction. An exception in any write aborts the
                    // transaction and shows one message for this target, so several failing
                    // targets each show their own message.
                    transaction?.End();
                }
                catch (Exception exception)
                {
                    transaction?.Abort();
                    PropertyToolsLog.Write("PropertyPanelManager", "Applying the properties failed.", exception);
                    MessageBox.Show(m_control, "The properties could not be applied:\n" + exception.Message, "Properties", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// An expression goes in as the host takes it (Expression); a plain value keeps the type
        /// the property holds. A property that does not exist yet becomes a custom property.
        /// </summary>
        private static void WriteProperty(Document target, string name, PropertyPanelPropertyType type, string text, bool flag, string expression)
        {
            if (name == BomStructureName)
            {
                // An unknown text makes Enum.Parse throw, which the catch in WriteValues logs and
                // reports. The == comparison works because WriteValues passes the catalogue name
                // itself.
                GetComponentDefinition(target).BOMStructure = (BOMStructureEnum)Enum.Parse(typeof(BOMStructureEnum), "k" + text + "BOMStructure");
                return;
            }

            Inventor.Property property = FindProperty(target, name);
            // Only an existing property takes an expression through Expression; for a new
            // property, the expression text is stored as its value.
            if (expression != null && property != null)
            {
                property.Expression = expression;
                return;
            }

            object value = expression ?? ConvertValue(property?.Value, type, text, flag);
            if (property != null)
            {
                property.Value = value;
            }
            else
            {
                // A missing property is created in the custom set with the converted value.
                target.PropertySets[UserDefinedPropertySetName].Add(value, name);
            }
        }

        private static object ConvertValue(object existing, PropertyPanelPropertyType type, string text, bool flag)
        {
            // A yes/no row uses the panel's flag. A property that already holds a boolean but is
            // not a yes/no row is set from parsing its text, and unparsable text gives false.
            if (type == PropertyPanelPropertyType.YesNo || existing is bool)
            {
                return type == PropertyPanelPropertyType.YesNo ? flag : bool.TryParse(text, out bool parsed) && parsed;
            }

            // Parsing uses the current culture. An int property is rounded with Math.Round's
            // to-even rule: for example, "4.6" gives 5 and "4.5" gives 4. Text that does not parse
            // falls through, and the property receives the text itself.
            if ((existing is double || existing is int || (existing == null && type == PropertyPanelPropertyType.Number))
                && double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double number))
            {
                return existing is int ? (object)(int)Math.Round(number) : number;
            }

            // A date that does not parse falls through to the plain text.
            if ((existing is DateTime || (existing == null && type == PropertyPanelPropertyType.Date))
                && DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime date))
            {
                return date;
            }

            return text ?? string.Empty;
        }

        private void UpdateMass()
        {
            try
            {
                // Only the first target is updated, which recalculates that document so its mass
                // becomes current before the refresh.
                ResolveTargetDocument()?.Update();
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("PropertyPanelManager", "Updating the mass failed.", exception);
            }

            RefreshPanel(applyTheme: false);
        }

        /// <summary>The copy button's command: keeps the target's configured property values for a later paste.</summary>
        internal void CopyProperties()
        {
            Document target = CurrentTargetDocument;
            if (target == null)
            {
                return;
            }

            m_propertiesCache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // The scope argument only affects the "no document" label, so the target's own rows
            // are built unchanged.
            foreach (PropertyPanelPropertyValue value in BuildValues(target, PropertyEditScope.ActiveDocument).DefinedProperties)
            {
                if (value.Exists && !string.Equals(value.Name, PhysicalMassName, StringComparison.OrdinalIgnoreCase))
                {
                    // Yes/no rows are cached as "True" or "False", and other rows keep their
                    // expression in preference to their text. Each copy replaces the cache
                    // completely.
                    m_propertiesCache[value.Name] = value.Type == PropertyPanelPropertyType.YesNo
                        ? value.BoolValue.ToString()
                        : value.ExpressionText ?? value.TextValue;
                }
            }

            PropertyToolsLog.Write("PropertyPanelManager", $"Copied {m_propertiesCache.Count} properties.");
        }

        /// <summary>The paste button's command: writes the copied values into the target, except read-only ones.</summary>
        internal void PasteProperties()
        {
            Document target = CurrentTargetDocument;
            if (target == null || m_propertiesCache == null)
            {
                return;
            }

            // The loaded state comes from the target at paste time, so only rows whose pasted
            // value differs from it are written.
            PropertyPanelValues loaded = BuildValues(target, PropertyEditScope.ActiveDocument);
            List<PropertyPanelPropertyValue> pasted = loaded.DefinedProperties
                .Select(value => !value.IsReadOnly && m_propertiesCache.TryGetValue(value.Name, out string text)
                    ? value with
                    {
                        TextValue = text.StartsWith("=", StringComparison.Ordinal) ? value.TextValue : text,
                        ExpressionText = text.StartsWith("=", StringComparison.Ordinal) ? text : null,
                        BoolValue = bool.TryParse(text, out bool flag) ? flag : value.BoolValue
                    }
                    : value)
                .ToList();
            var current = new PropertyPanelValues(loaded.Scope, loaded.TargetFileName, loaded.TargetFilePath, loaded.DocumentCategory,
                loaded.HasDocument, loaded.CanEdit, loaded.IsReadOnly, loaded.Description, loaded.Author, loaded.MassDisplay,
                loaded.IsPartOrAssembly, loaded.PhysicalPropertiesUpToDate, loaded.ModelState, loaded.Thumbnail, pasted,
                loaded.DefinedPropertyGroups, loaded.MassConversions);
            // Every row counts as touched, so each writable, changed row found in the cache is
            // written. The mass row is skipped by WriteValues, and rows missing from the cache are
            // unchanged and therefore skipped too.
            WriteValues(target, loaded, current, new HashSet<int>(pasted.Select(p => p.Id)));
            RefreshPanel(applyTheme: false);
        }

        private void OpenIProperties()
        {
            try
            {
                // The host's iProperties command is run through its control definition name; a
                // failure is only logged.
                m_application.CommandManager.ControlDefinitions["AppiPropertiesWrapperCmd"].Execute2(true);
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("PropertyPanelManager", "Opening the iProperties dialog failed.", exception);
            }
        }

        /// <summary>
        /// The picker's lists: first the target's custom properties, then those of the host's
        /// standard property sets.
        /// </summary>
        private void GetExpressionPickerEntries(
            out IReadOnlyList<ExpressionPickerDialog.PropertyEntry> documentEntries,
            out IReadOnlyList<ExpressionPickerDialog.PropertyEntry> inventorEntries)
        {
            var custom = new List<ExpressionPickerDialog.PropertyEntry>();
            var standard = new List<ExpressionPickerDialog.PropertyEntry>();
            Document target = CurrentTargetDocument;
            if (target != null)
            {
                foreach (PropertySet set in target.PropertySets)
                {
                    // Only the custom set fills the document list; every other property set goes
                    // to the standard list.
                    List<ExpressionPickerDialog.PropertyEntry> entries = set.Name == UserDefinedPropertySetName ? custom : standard;
                    foreach (Inventor.Property property in set)
                    {
                        entries.Add(new ExpressionPickerDialog.PropertyEntry(property.Name, GetPropertyText(property)));
                    }
                }
            }

            documentEntries = custom;
            inventorEntries = standard;
        }

        /// <summary>A drawing view selected in the active drawing shows its model.</summary>
        public void NotifyUserSelection(object selectedEntity, object preselectedEntity)
        {
            Document model = null;
            try
            {
                // Only a drawing view changes the target; selecting anything else leaves the
                // previous model in place.
                if (selectedEntity is DrawingView view)
                {
                    model = view.ReferencedDocumentDescriptor?.ReferencedDocument as Document;
                }
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write("PropertyPanelManager", "Reading the selected view's model failed.", exception);
            }

            // Selecting the same model again does not refresh the panel.
            if (model != null && !ReferenceEquals(model, m_drawingSelectionTarget))
            {
                m_drawingSelectionTarget = model;
                RefreshPanel(applyTheme: false);
            }
        }

        public void NotifyUserSelectionCleared()
        {
            // The panel refreshes only when a drawing target was actually set.
            if (m_drawingSelectionTarget != null)
            {
                m_drawingSelectionTarget = null;
                RefreshPanel(applyTheme: false);
            }
        }
    }
}
