/*
 * Defines the XML shape of the Tools module settings: a root with one element per tool, each an
 * options class whose property initializers supply the defaults. XmlSerializer creates each object
 * and then sets only the elements found in the file, so anything missing from an older or partial
 * file keeps its default. AutoSizeOptions also reads a legacy boolean element into its newer mode
 * enum but never writes it back.
 */
using System.Xml.Serialization;

namespace ToolsModule;

/// <summary>
/// The fixed root name keeps existing files readable even if the class is renamed.
/// </summary>
[XmlRoot("ToolsModuleConfiguration")]
public sealed class ToolsModuleConfiguration
{
    [XmlElement]
    public ExportPngOptions ExportPng { get; set; } = new();

    [XmlElement]
    public PlaceFromTabsOptions PlaceFromTabs { get; set; } = new();

    [XmlElement]
    public MassToCustomPropertyOptions MassToCustomProperty { get; set; } = new();

    [XmlElement]
    public CreateIndependentOptions CreateIndependent { get; set; } = new();

    [XmlElement]
    public AutoSizeOptions AutoSize { get; set; } = new();

    [XmlElement]
    public CopyWithMatesOptions CopyWithMates { get; set; } = new();

    [XmlElement]
    public EditWithMatesOptions EditWithMates { get; set; } = new();
}

public sealed class AutoSizeOptions
{
    [XmlElement]
    public bool Enabled { get; set; } = true;

    [XmlElement]
    public AutoSizeUpdateOnSaveMode UpdateOnSaveMode { get; set; } =
        AutoSizeUpdateOnSaveMode.OnDirtySaveOnly;

    /// <summary>
    /// Maps the older UpdateOnSave element onto the mode enum: true becomes OnEverySave and false
    /// becomes OnDirtySaveOnly, so files written before the enum existed still load with the same
    /// behaviour.
    /// </summary>
    [XmlElement("UpdateOnSave")]
    public bool UpdateOnSaveLegacy
    {
        get => UpdateOnSaveMode == AutoSizeUpdateOnSaveMode.OnEverySave;
        set => UpdateOnSaveMode = value
            ? AutoSizeUpdateOnSaveMode.OnEverySave
            : AutoSizeUpdateOnSaveMode.OnDirtySaveOnly;
    }

    /// <summary>
    /// XmlSerializer calls ShouldSerialize plus the property name before writing; returning false
    /// means UpdateOnSave is never saved and only UpdateOnSaveMode appears in new files.
    /// </summary>
    public bool ShouldSerializeUpdateOnSaveLegacy() => false;

    [XmlElement]
    public string ParameterNameX { get; set; } = "AutoSizeX";

    [XmlElement]
    public string ParameterNameY { get; set; } = "AutoSizeY";

    [XmlElement]
    public string ParameterNameZ { get; set; } = "AutoSizeZ";

    [XmlElement]
    public string ActivatedPropertyName { get; set; } = "AutoSizeActivated";

    [XmlElement]
    public string ParameterFormatUnits { get; set; } = "mm";

    [XmlElement]
    public int ParameterFormatPrecision { get; set; }

    [XmlElement]
    public bool ParameterFormatShowUnitsString { get; set; }

    [XmlElement]
    public bool ParameterFormatShowLeadingZeros { get; set; } = true;

    [XmlElement]
    public bool ParameterFormatShowTrailingZeros { get; set; }

    [XmlElement]
    public bool DeleteParametersOnDeactivation { get; set; } = true;

    [XmlElement]
    public bool UseOrientedBoundingBox { get; set; }
}

public sealed class CreateIndependentOptions
{
    [XmlElement]
    public bool AllowVaultNumbering { get; set; } = true;

    [XmlElement]
    public bool UseVaultNumberingByDefault { get; set; }

    [XmlElement]
    public string DefaultVaultSchemeName { get; set; } = string.Empty;

    [XmlElement]
    public bool KeepCopiedDrawingOpen { get; set; } = true;
}

public sealed class ExportPngOptions
{
    [XmlElement]
    public int WidthPixels { get; set; } = 3000;

    [XmlElement]
    public bool TransparentBackground { get; set; }

    [XmlElement]
    public bool HideWorkFeatures { get; set; }

    [XmlElement]
    public string TargetFolder { get; set; } = @"C:\Projects";
}

public sealed class PlaceFromTabsOptions
{
    [XmlElement]
    public bool Enabled { get; set; } = true;
}

public sealed class CopyWithMatesOptions
{
    [XmlElement]
    public bool Enabled { get; set; } = true;

    [XmlElement]
    public double InsertOffsetCentimeters { get; set; } = 10.0;
}

public sealed class EditWithMatesOptions
{
    [XmlElement]
    public bool Enabled { get; set; } = true;
}

public sealed class MassToCustomPropertyOptions
{
    /// <summary>
    /// Enabled has no initializer, so mass writing starts off (false), unlike the Enabled flags of
    /// the other tools, which default to true.
    /// </summary>
    [XmlElement]
    public bool Enabled { get; set; }

    [XmlElement]
    public string CustomPropertyName { get; set; } = "Mass";

    [XmlElement]
    public int Decimals { get; set; } = 1;

    [XmlElement]
    public string Unit { get; set; } = "kilogram";

    [XmlElement]
    public bool ShowUnit { get; set; } = true;
}
