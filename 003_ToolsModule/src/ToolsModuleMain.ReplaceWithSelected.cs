/*
 * Replace with selected: in the active assembly, with two components selected, every occurrence
 * of the first one's file is replaced by the second one's file, after the user confirms.
 */
using System.Windows.Forms;
using Inventor;
using ToolsModule.UI;

namespace ToolsModule;

public sealed partial class ToolsModuleMain
{
    private const string ReplaceCaption = "Replace with selected";

    /// <summary>
    /// The checks run in order (an active assembly, exactly two selected components, two different
    /// files, then confirmation), and each failed check shows a message and stops with nothing
    /// changed.
    /// </summary>
    private void ReplaceWithSelected()
    {
        Inventor.Application app = m_host.InventorApp;
        if (app.ActiveDocument is not AssemblyDocument assembly)
        {
            MessageBox.Show("An assembly must be active.", ReplaceCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        List<ComponentOccurrence> selected = ((Document)assembly).SelectSet.OfType<ComponentOccurrence>().ToList();
        if (selected.Count != 2)
        {
            MessageBox.Show("Select the component to replace first, then the component to replace it with.",
                ReplaceCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // Selection order gives the roles: the component picked first is replaced, and the one
        // picked second supplies the new file.
        string targetFile = FileOf(selected[0]);
        string sourceFile = FileOf(selected[1]);
        // File paths are compared without regard to case.
        if (string.Equals(targetFile, sourceFile, StringComparison.OrdinalIgnoreCase))
        {
            MessageBox.Show("Both selected components use the same file.", ReplaceCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // Only the assembly's own occurrences are counted; the number is shown in the confirmation
        // and written to the log.
        int count = assembly.ComponentDefinition.Occurrences.OfType<ComponentOccurrence>()
            .Count(o => string.Equals(FileOf(o), targetFile, StringComparison.OrdinalIgnoreCase));
        using (var dialog = new ReplaceConfirmationDialog(count, System.IO.Path.GetFileName(targetFile), System.IO.Path.GetFileName(sourceFile), app))
        {
            if (dialog.ShowDialog() != DialogResult.OK)
                return;
        }

        Transaction transaction = app.TransactionManager.StartTransaction((_Document)assembly, ReplaceCaption);
        try
        {
            // With true, the host replaces every occurrence of the first component's file, not
            // only selected[0].
            selected[0].Replace(sourceFile, true);
            transaction.End();
            m_host.Log($"Replace with selected: {count} occurrence(s) of {targetFile} replaced by {sourceFile}.");
        }
        catch
        {
            // The transaction is rolled back and the exception rethrown, so Run logs and shows it.
            transaction.Abort();
            throw;
        }
    }
}
