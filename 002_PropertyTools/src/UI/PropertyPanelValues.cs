/*
 * What the property panel shows and hands back: one immutable snapshot of a target (document or
 * selected component) with its configured property values, groups and model state. The manager
 * builds it from the document and the property definitions in the configuration; the panel only
 * reads it and builds changed copies with `with`.
 */
using System.Drawing;

namespace PropertyTools.UI
{
    /// <summary>
    /// Which document the panel edits: the active one, or the component occurrence selected in
    /// the active assembly (pill index 0 and 1).
    /// </summary>
    internal enum PropertyEditScope
    {
        ActiveDocument = 0,
        SelectedComponentOccurrence = 1
    }

    /// <summary>
    /// How an apply with empty mandatory values is treated: blocked, let through, or let through
    /// once the user confirms it in MandatoryRelaxDialog.
    /// </summary>
    internal enum MandatoryRelaxMode
    {
        AlwaysEnforced = 0,
        AlwaysRelaxed = 1,
        RelaxWithDialog = 2
    }

    internal enum PropertyPanelPropertyType
    {
        Text = 0,
        Number = 1,
        Date = 2,
        YesNo = 3
    }

    /// <summary>
    /// Where property edits of a document with model states land: as stored, or in the active or
    /// all model states.
    /// </summary>
    internal enum ModelStateScopeType
    {
        SameAsStored = 0,
        ActiveModelState = 1,
        AllModelStates = 2
    }

    internal sealed class ModelStateInfo
    {
        public static readonly ModelStateInfo None = new ModelStateInfo(ModelStateScopeType.SameAsStored);

        public ModelStateInfo(ModelStateScopeType scope)
        {
            Scope = scope;
        }

        public ModelStateScopeType Scope { get; }
    }

    /// <summary>
    /// One list entry; a category entry groups the entries whose ParentCategoryId is its Id.
    /// </summary>
    internal sealed class PropertyPanelListItemDefinition
    {
        public int Id { get; set; }
        public string Value { get; set; }
        public bool IsCategory { get; set; }
        public int? ParentCategoryId { get; set; }
    }

    /// <summary>
    /// A linked list: when the source property holds Value, the list with ListId is offered.
    /// </summary>
    internal sealed class PropertyPanelLinkedListMapping
    {
        public string Value { get; set; }
        public int? ListId { get; set; }
    }

    /// <summary>
    /// A group header over the next PropertyCount configured properties.
    /// </summary>
    internal sealed class PropertyGroupRenderInfo
    {
        public string Name { get; set; }
        public int PropertyCount { get; set; }
        public bool CollapsedByDefault { get; set; }
    }

    /// <summary>
    /// One configured property with its definition and the value read from the target. TextValue
    /// "*varies*" stands for differing values over a multi-selection.
    /// </summary>
    internal sealed record PropertyPanelPropertyValue
    {
        public int Id { get; init; }
        public string Name { get; init; }
        public string DisplayName { get; init; }
        public PropertyPanelPropertyType Type { get; init; }
        public bool HasList { get; init; }
        public bool HasLinkedList { get; init; }
        public bool AllowBlank { get; init; }
        public bool IsReadOnly { get; init; }
        public bool IsMandatory { get; init; }
        /// <summary>False when the target has no such property yet.</summary>
        public bool Exists { get; init; }
        public string Tooltip { get; init; }
        public string TextValue { get; init; }
        public bool BoolValue { get; init; }
        /// <summary>The value's expression with one leading "=", or null.</summary>
        public string ExpressionText { get; init; }
        public IReadOnlyList<string> ListValues { get; init; }
        public IReadOnlyList<PropertyPanelListItemDefinition> ListItems { get; init; }
        public bool ListOnly { get; init; }
        public IReadOnlyList<PropertyPanelLinkedListMapping> LinkedListMappings { get; init; }
        public IReadOnlyDictionary<int, IReadOnlyList<PropertyPanelListItemDefinition>> LinkedListItemsById { get; init; }
        public IReadOnlyDictionary<int, IReadOnlyList<string>> LinkedListValuesById { get; init; }
        public IReadOnlyDictionary<int, bool> LinkedListOnlyById { get; init; }
        public int? LinkedListPropertyId { get; init; }
        public string LinkedListPropertyName { get; init; }

        /// <summary>A null id names the property's own list.</summary>
        public IReadOnlyList<string> ListValuesById(int? listId)
        {
            if (!listId.HasValue)
                return ListValues ?? Array.Empty<string>();
            return LinkedListValuesById != null && LinkedListValuesById.TryGetValue(listId.Value, out IReadOnlyList<string> values)
                ? values
                : Array.Empty<string>();
        }

        public IReadOnlyList<PropertyPanelListItemDefinition> ListItemsById(int? listId)
        {
            if (!listId.HasValue)
                return ListItems ?? Array.Empty<PropertyPanelListItemDefinition>();
            return LinkedListItemsById != null && LinkedListItemsById.TryGetValue(listId.Value, out IReadOnlyList<PropertyPanelListItemDefinition> items)
                ? items
                : Array.Empty<PropertyPanelListItemDefinition>();
        }

        public bool ListOnlyById(int? listId)
        {
            if (!listId.HasValue)
                return ListOnly;
            return LinkedListOnlyById != null && LinkedListOnlyById.TryGetValue(listId.Value, out bool listOnly) && listOnly;
        }
    }

    internal sealed class PropertyPanelValues
    {
        public PropertyPanelValues(
            PropertyEditScope scope,
            string targetFileName,
            string targetFilePath,
            string documentCategory,
            bool hasDocument,
            bool canEdit,
            bool isReadOnly,
            string description,
            string author,
            string massDisplay,
            bool isPartOrAssembly,
            bool physicalPropertiesUpToDate,
            ModelStateInfo modelState,
            Image thumbnail,
            IReadOnlyList<PropertyPanelPropertyValue> propertyValues,
            IReadOnlyList<PropertyGroupRenderInfo> definedPropertyGroups,
            string massConversions)
        {
            Scope = scope;
            TargetFileName = targetFileName;
            TargetFilePath = targetFilePath;
            DocumentCategory = documentCategory;
            HasDocument = hasDocument;
            CanEdit = canEdit;
            IsReadOnly = isReadOnly;
            Description = description;
            Author = author;
            MassDisplay = massDisplay;
            IsPartOrAssembly = isPartOrAssembly;
            PhysicalPropertiesUpToDate = physicalPropertiesUpToDate;
            ModelState = modelState ?? ModelStateInfo.None;
            Thumbnail = thumbnail;
            DefinedProperties = propertyValues;
            DefinedPropertyGroups = definedPropertyGroups;
            MassConversions = massConversions;
        }

        public PropertyEditScope Scope { get; }
        public string TargetFileName { get; }
        public string TargetFilePath { get; }
        public string DocumentCategory { get; }
        public bool HasDocument { get; }
        public bool CanEdit { get; }
        public bool IsReadOnly { get; }
        public string Description { get; }
        public string Author { get; }
        public string MassDisplay { get; }
        public bool IsPartOrAssembly { get; }
        public bool PhysicalPropertiesUpToDate { get; }
        public ModelStateInfo ModelState { get; }
        public Image Thumbnail { get; }
        public IReadOnlyList<PropertyPanelPropertyValue> DefinedProperties { get; }
        public IReadOnlyList<PropertyGroupRenderInfo> DefinedPropertyGroups { get; }
        public string MassConversions { get; }
    }
}
