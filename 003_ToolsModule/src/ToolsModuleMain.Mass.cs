/*
 * Mass to custom property: on each save of a part or assembly, while the option is on, writes the
 * mass into the named custom property, formatted as the settings page's example shows.
 */
using Inventor;
using PropertyTools.Modules;

namespace ToolsModule;

public sealed partial class ToolsModuleMain
{
    private void OnDocumentSaving(object sender, DocumentSavingEventArgs e)
    {
        Document document = e.Document;
        if (document is null || !IsPartOrAssembly(document))
            return;

        ToolsModuleConfiguration config = ToolsConfigStore.Load(m_configPath);
        // Read before the mass property is written, which dirties the document itself.
        bool dirty = document.Dirty;
        try
        {
            MassToCustomPropertyOptions mass = config.MassToCustomProperty ?? new MassToCustomPropertyOptions();
            if (mass.Enabled)
            {
                double kilograms = (document as PartDocument)?.ComponentDefinition.MassProperties.Mass
                    ?? ((AssemblyDocument)document).ComponentDefinition.MassProperties.Mass;
                SetCustomProperty(document, mass.CustomPropertyName, FormatMass(kilograms, mass));
            }
        }
        catch (Exception ex)
        {
            m_host.Log("Mass to custom property failed for " + document.DisplayName + ".", ex);
        }

        try
        {
            UpdateAutoSizeOnSave(document, config.AutoSize ?? new AutoSizeOptions(), dirty);
        }
        catch (Exception ex)
        {
            m_host.Log("AutoSize on save failed for " + document.DisplayName + ".", ex);
        }
    }

    /// <summary>
    /// The mass in the chosen unit (gram, lbmass, slug, else kilogram) with 0-4 decimals in the
    /// current culture, followed by the unit's short name when asked.
    /// </summary>
    private static string FormatMass(double kilograms, MassToCustomPropertyOptions options)
    {
        int decimals = Math.Clamp(options.Decimals, 0, 4);
        string unit = (options.Unit ?? "kilogram").ToLowerInvariant();
        double converted = unit switch
        {
            "gram" => kilograms * 1000.0,
            "lbmass" => kilograms / 0.45359237,
            "slug" => kilograms / 14.593903,
            _ => kilograms
        };
        string suffix = unit switch
        {
            "gram" => "g",
            "lbmass" => "lbmass",
            "slug" => "slug",
            _ => "kg"
        };
        string number = converted.ToString("F" + decimals, System.Globalization.CultureInfo.CurrentCulture);
        return options.ShowUnit ? number + " " + suffix : number;
    }
}
