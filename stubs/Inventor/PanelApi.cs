// Declares the host's API (namespace Inventor), which the project does not own: what the property
// panel uses: the material asset libraries, a property's expression, a component's BOM structure and
// model states, whether a document needs an update.
namespace Inventor
{
    public interface AssetLibraries
    {
        int Count { get; }
        AssetLibrary this[object Index] { get; }
    }

    public interface AssetLibrary
    {
        string DisplayName { get; }
        AssetsEnumerator MaterialAssets { get; }
    }

    public interface AssetsEnumerator
    {
        int Count { get; }
        Asset this[object Index] { get; }
    }

    public interface Asset
    {
        string DisplayName { get; }
    }

    public partial interface Property
    {
        /// <summary>The value as typed: "=..." for an expression.</summary>
        object Expression { get; set; }
    }

    public partial interface ComponentDefinition
    {
        BOMStructureEnum BOMStructure { get; set; }
        ModelStates ModelStates { get; }
    }

    public interface ModelStates
    {
        int Count { get; }
        /// <summary>Whether property edits go to the active model state or to all of them.</summary>
        MemberEditScopeEnum MemberEditScope { get; }
    }

    public enum MemberEditScopeEnum
    {
        kEditActiveMember,
        kEditAllMembers,
    }

    public partial interface _Document
    {
        /// <summary>True while a change waits for Update (the mass shown is then out of date).</summary>
        bool RequiresUpdate { get; }
    }

    public enum BOMStructureEnum
    {
        kNormalBOMStructure = 51970,
        kPhantomBOMStructure = 51971,
        kReferenceBOMStructure = 51972,
        kPurchasedBOMStructure = 51973,
        kInseparableBOMStructure = 51974,
    }
}
