/*
 * Create independent: the Vault numbering schemes offered for the new file name, and the copy of a
 * component (and its drawing) under a new name that the selected occurrence is pointed at.
 */
using VaultStandIn;

namespace ToolsModule;

/// <summary>A Vault file numbering scheme, by name.</summary>
public sealed class VaultScheme
{
    public VaultScheme(string name)
    {
        Name = name;
    }

    public string Name { get; }
}

internal static partial class CreateIndependentService
{
    /// <summary>
    /// Lists the numbering schemes of the given Vault connection, or of the current one when it is
    /// null; no connection gives an empty list.
    /// </summary>
    internal static IReadOnlyList<VaultScheme> GetAvailableVaultSchemes(Inventor.Application invApp, VaultConnection connection)
    {
        connection ??= VaultConnection.Current;
        if (connection == null)
            return Array.Empty<VaultScheme>();
        return connection.GetNumberingSchemes().Select(name => new VaultScheme(name)).ToList();
    }
}
