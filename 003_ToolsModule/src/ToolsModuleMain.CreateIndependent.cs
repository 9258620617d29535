/*
 * Create independent: the selected component gets a file of its own (and a drawing of its own),
 * named by the user or by the next number of a Vault numbering scheme.
 */
using System.Windows.Forms;
using Inventor;
using ToolsModule.UI;
using VaultStandIn;

namespace ToolsModule;

public sealed partial class ToolsModuleMain
{
    private const string CreateIndependentCaption = "Create independent";

    /// <summary>
    /// Returns quietly at each point the user can back out of: no selected occurrence, a cancelled
    /// dialog or an empty name.
    /// </summary>
    private void CreateIndependent()
    {
        ComponentOccurrence occurrence = SelectedOccurrence(CreateIndependentCaption, out _);
        if (occurrence == null)
            return;

        Inventor.Application app = m_host.InventorApp;

        CreateIndependentOptions options = ToolsConfigStore.Load(m_configPath).CreateIndependent ?? new CreateIndependentOptions();
        // When the option is off, the dialog gets no schemes; passing null makes the service use
        // the current Vault connection.
        IReadOnlyList<VaultScheme> schemes = options.AllowVaultNumbering
            ? CreateIndependentService.GetAvailableVaultSchemes(app, null)
            : Array.Empty<VaultScheme>();
        string sourcePath = FileOf(occurrence);
        string newName;
        // The suggested name is the source file's name plus _1, so Bracket.ipt proposes Bracket_1.
        using (var dialog = new CreateIndependentDialog(System.IO.Path.GetFileNameWithoutExtension(sourcePath) + "_1", options, schemes, app))
        {
            if (dialog.ShowDialog() != DialogResult.OK)
                return;
            // A Vault number is drawn only after OK, so cancelling uses none; the throw for a
            // missing connection still disposes the dialog through using.
            newName = dialog.UseVaultNumbering
                ? (VaultConnection.Current ?? throw new InvalidOperationException("No Vault connection.")).GenerateNumber(dialog.SchemeName)
                : dialog.NewName;
        }

        if (string.IsNullOrWhiteSpace(newName))
            return;
        // The service throws when a file with the new name already exists in the source's folder.
        string newPath = CreateIndependentService.CreateIndependent(app, occurrence, newName, options.KeepCopiedDrawingOpen);
        m_host.Log($"Create independent: {sourcePath} copied to {newPath}.");
    }
}
