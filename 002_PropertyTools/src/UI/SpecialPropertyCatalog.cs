/*
 * Property names that the panel shows with their own editors instead of a plain value: the
 * physical mass with its refresh button, the BOM structure list and the material selector.
 */
namespace PropertyTools.UI
{
    internal sealed class SpecialPropertyDefinition
    {
        public SpecialPropertyDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    internal static class SpecialPropertyCatalog
    {
        public const string PhysicalMassName = "¤ Physical Mass";
        public const string BomStructureName = "¤ BOM Structure";
        public const string MaterialSelectorName = "¤ Material Selector";

        public static readonly string[] BomStructureValues =
        {
            "Normal",
            "Inseparable",
            "Purchased",
            "Phantom",
            "Reference"
        };

        private static readonly SpecialPropertyDefinition[] s_definitions =
        {
            new SpecialPropertyDefinition(PhysicalMassName),
            new SpecialPropertyDefinition(BomStructureName),
            new SpecialPropertyDefinition(MaterialSelectorName)
        };

        public static bool TryGet(string propertyName, out SpecialPropertyDefinition definition)
        {
            definition = s_definitions.FirstOrDefault(d => string.Equals(d.Name, propertyName?.Trim(), StringComparison.OrdinalIgnoreCase));
            return definition != null;
        }
    }
}
