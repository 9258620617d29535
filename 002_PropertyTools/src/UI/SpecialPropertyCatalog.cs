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
            new SpecialPropertyDefinition("¤ Physical Mass"),
            new SpecialPropertyDefinition("¤ BOM Structure"),
            new SpecialPropertyDefinition("¤ Material Selector")
        };

        public static bool TryGet(string propertyName, out SpecialPropertyDefinition definition)
        {
            definition = s_definitions.FirstOrDefault(d => string.Equals(d.Name, propertyName?.Trim(), StringComparison.OrdinalIgnoreCase));
            return definition != null;
        }
    }
}
