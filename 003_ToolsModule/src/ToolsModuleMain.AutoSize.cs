/*
 * AutoSize: writes the extents of a part's or assembly's bounding box into the user parameters
 * named in AutoSizeOptions, exposed as custom properties in the chosen format, and marks the
 * document with the activated flag property. Deactivating removes the flag (and the parameters
 * when the option says so); saves recompute as UpdateOnSaveMode says.
 */
using System.Drawing;
using Inventor;
using PropertyTools.Modules;

namespace ToolsModule;

public sealed partial class ToolsModuleMain : IAutoSizeCapable
{
    /// <summary>
    /// The activated flag is both looked up and created in this property set.
    /// </summary>
    private const string CustomPropertySetName = "Inventor User Defined Properties";

    /// <summary>
    /// Options are reread on each call; configured short-circuits the flag lookup, so a disabled
    /// feature or a drawing reports (false, false) without reading its properties.
    /// </summary>
    public (bool configured, bool isActive) GetAutoSizeInfo(Document document)
    {
        AutoSizeOptions options = LoadAutoSizeOptions();
        bool configured = options.Enabled && IsPartOrAssembly(document);
        return (configured, configured && IsAutoSizeActivated(document, options));
    }

    /// <summary>
    /// The bitmap is built from the file path, so GDI+ keeps that file open while the bitmap lives;
    /// the caller owns it.
    /// </summary>
    public Bitmap GetAutoSizeSmallIcon()
    {
        string path = GetRibbonIconPath("AutoSize.png");
        return path == null ? null : new Bitmap(path);
    }

    public void RunAutoSize(Document document) => RunAutoSize(document, LoadAutoSizeOptions());

    /// <summary>
    /// Extents are measured before anything changes, and the flag is set only after all three
    /// parameters are written, so an exception partway leaves the document unflagged.
    /// </summary>
    private void RunAutoSize(Document document, AutoSizeOptions options)
    {
        if (!IsPartOrAssembly(document))
            return;

        double[] extents = MeasureExtents(document, options.UseOrientedBoundingBox);
        // Anything that is not a part is cast to AssemblyDocument, which the check above makes
        // sound.
        UserParameters parameters = (document as PartDocument)?.ComponentDefinition.Parameters.UserParameters
            ?? ((AssemblyDocument)document).ComponentDefinition.Parameters.UserParameters;
        // Extents arrive in centimetres, Inventor's internal length unit, so an edge of 120 mm is
        // passed as 12.0.
        SetSizeParameter(parameters, options.ParameterNameX, extents[0], options);
        SetSizeParameter(parameters, options.ParameterNameY, extents[1], options);
        SetSizeParameter(parameters, options.ParameterNameZ, extents[2], options);
        SetCustomProperty(document, options.ActivatedPropertyName, true);
        m_host?.Log($"AutoSize: {document.DisplayName} measures {extents[0]} x {extents[1]} x {extents[2]} cm.");
    }

    /// <summary>
    /// The flag is removed first, so the document stops counting as activated even when the options
    /// keep the parameters; a missing flag makes the ?. skip the delete.
    /// </summary>
    public void DeactivateAutoSize(Document document)
    {
        AutoSizeOptions options = LoadAutoSizeOptions();
        FindCustomProperty(document, options.ActivatedPropertyName)?.Delete();
        if (!options.DeleteParametersOnDeactivation)
            return;

        // Both kinds go through as-casts, so for any other document type parameters is null and
        // the loop runs over an empty list.
        UserParameters parameters = (document as PartDocument)?.ComponentDefinition.Parameters.UserParameters
            ?? (document as AssemblyDocument)?.ComponentDefinition.Parameters.UserParameters;
        // ToList copies the parameters first, so deleting one does not disturb the enumeration.
        foreach (Parameter parameter in parameters?.OfType<Parameter>().ToList() ?? [])
        {
            // Names compare case-sensitively here, although the flag lookup ignores case.
            if (parameter.Name == options.ParameterNameX || parameter.Name == options.ParameterNameY || parameter.Name == options.ParameterNameZ)
                parameter.Delete();
        }
    }

    /// <summary>Recomputes on save while AutoSize is activated on the document, as the save mode says.</summary>
    private void UpdateAutoSizeOnSave(Document document, AutoSizeOptions options, bool dirty)
    {
        if (!options.Enabled || options.UpdateOnSaveMode == AutoSizeUpdateOnSaveMode.Never || !IsAutoSizeActivated(document, options))
            return;
        // Under OnDirtySaveOnly, a save whose dirty argument is false ends here; OnEverySave
        // remeasures on each save that passes the activation check.
        if (options.UpdateOnSaveMode == AutoSizeUpdateOnSaveMode.OnDirtySaveOnly && !dirty)
            return;
        RunAutoSize(document, options);
    }

    /// <summary>
    /// An active document that IsPartOrAssembly rejects makes RunAutoSize return without change.
    /// </summary>
    private void AutoSizeActiveDocument()
    {
        RunAutoSize(m_host.InventorApp.ActiveDocument);
    }

    /// <summary>
    /// A configuration without an AutoSize section yields a fresh AutoSizeOptions.
    /// </summary>
    private AutoSizeOptions LoadAutoSizeOptions() => ToolsConfigStore.Load(m_configPath).AutoSize ?? new AutoSizeOptions();

    private static bool IsAutoSizeActivated(Document document, AutoSizeOptions options)
    {
        object value = FindCustomProperty(document, options.ActivatedPropertyName)?.Value;
        // A stored Boolean is used as is; any other value counts only when its text parses as
        // true, ignoring case, so "True" activates while "yes", 1 or a missing property do not.
        return value is bool flag ? flag : bool.TryParse(value?.ToString(), out flag) && flag;
    }

    /// <summary>
    /// The box extents in centimetres: a part's oriented minimum box when asked (longest first,
    /// shortest last), else, and when that fails, the axis-aligned range box.
    /// </summary>
    private static double[] MeasureExtents(Document document, bool oriented)
    {
        // Assemblies always take the axis-aligned range box.
        if (oriented && document is PartDocument part)
        {
            try
            {
                OrientedBox box = part.ComponentDefinition.OrientedMinimumRangeBox;
                // Each direction vector's length is one edge, for example (3, 4, 0) gives 5;
                // sorting in descending order makes X the longest and Z the shortest, so the names
                // rank sizes rather than model axes.
                return new[] { box.DirectionOne, box.DirectionTwo, box.DirectionThree }
                    .Select(v => Math.Sqrt(v.X * v.X + v.Y * v.Y + v.Z * v.Z))
                    .OrderByDescending(length => length).ToArray();
            }
            catch
            {
                // falls back to the axis-aligned box
            }
        }

        // This keeps axis order: MinPoint (0,0,0) and MaxPoint (10,2,5) give 10, 2 and 5 as X, Y
        // and Z.
        Box range = (document as PartDocument)?.ComponentDefinition.RangeBox
            ?? ((AssemblyDocument)document).ComponentDefinition.RangeBox;
        return new[]
        {
            range.MaxPoint.X - range.MinPoint.X,
            range.MaxPoint.Y - range.MinPoint.Y,
            range.MaxPoint.Z - range.MinPoint.Z,
        };
    }

    private static void SetSizeParameter(UserParameters parameters, string name, double centimeters, AutoSizeOptions options)
    {
        // An existing parameter with that exact name is reused; otherwise one is created with
        // millimetres as its unit.
        Parameter parameter = parameters.OfType<Parameter>().FirstOrDefault(p => p.Name == name)
            ?? parameters.AddByValue(name, centimeters, "mm");
        // The value is assigned in both cases, which refreshes a reused parameter.
        parameter.Value = centimeters;
        parameter.ExposedAsProperty = true;
        CustomPropertyFormat format = parameter.CustomPropertyFormat;
        format.PropertyType = CustomPropertyTypeEnum.kTextPropertyType;
        format.Units = options.ParameterFormatUnits;
        // Precision is clamped to 0 through 8 before the enum cast, so 12 becomes 8 and -1 becomes
        // 0.
        format.Precision = (CustomPropertyPrecisionEnum)Math.Clamp(options.ParameterFormatPrecision, 0, 8);
        format.ShowUnitsString = options.ParameterFormatShowUnitsString;
        format.ShowLeadingZeros = options.ParameterFormatShowLeadingZeros;
        format.ShowTrailingZeros = options.ParameterFormatShowTrailingZeros;
    }

    private static Property FindCustomProperty(Document document, string name)
    {
        PropertySet custom = document.PropertySets[CustomPropertySetName];
        // The name match ignores case, so Activated and ACTIVATED find the same property.
        return custom.OfType<Property>().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    private static void SetCustomProperty(Document document, string name, object value)
    {
        Property property = FindCustomProperty(document, name);
        // PropertySet.Add takes the value before the name; an existing property, matched in any
        // letter case, is updated in place instead.
        if (property == null)
            document.PropertySets[CustomPropertySetName].Add(value, name);
        else
            property.Value = value;
    }
}
