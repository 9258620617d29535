/*
 * Copy with mates: copies the selected occurrence, inserted at the configured offset along X, and
 * re-creates its mate, flush and angle constraints for the copy. Edit with mates: an editor of the
 * selected occurrence's constraint values.
 */
using System.Windows.Forms;
using Inventor;
using ToolsModule.UI;

namespace ToolsModule;

public sealed partial class ToolsModuleMain
{
    /// <summary>
    /// Returns the first component in the active assembly's selection. With no assembly active, or
    /// no component selected, it shows a message and returns null, and callers stop there.
    /// </summary>
    private ComponentOccurrence SelectedOccurrence(string caption, out AssemblyDocument assembly)
    {
        assembly = m_host.InventorApp.ActiveDocument as AssemblyDocument;
        ComponentOccurrence occurrence = assembly == null
            ? null
            : ((Document)assembly).SelectSet.OfType<ComponentOccurrence>().FirstOrDefault();
        if (occurrence == null)
            MessageBox.Show("Select a component in the active assembly.", caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        return occurrence;
    }

    private void CopyWithMates()
    {
        ComponentOccurrence occurrence = SelectedOccurrence("Copy with mates", out AssemblyDocument assembly);
        if (occurrence == null)
            return;

        Inventor.Application app = m_host.InventorApp;
        // The offset is read from the configuration on each run, and a missing section gives the
        // default options.
        double offset = (ToolsConfigStore.Load(m_configPath).CopyWithMates ?? new CopyWithMatesOptions()).InsertOffsetCentimeters;
        AssemblyComponentDefinition definition = assembly.ComponentDefinition;
        // The insertion and all the new constraints share one transaction, so Abort in the catch
        // undoes the whole copy. The exception is rethrown for Run to log and show.
        Transaction transaction = app.TransactionManager.StartTransaction((_Document)assembly, "Copy with mates");
        try
        {
            Matrix matrix = occurrence.Transformation;
            Vector translation = matrix.Translation;
            // Only X moves: a translation of (10, 5, 0) and an offset of 20 give (30, 5, 0);
            // rotation is kept.
            matrix.SetTranslation(app.TransientGeometry.CreateVector(translation.X + offset, translation.Y, translation.Z));
            ComponentOccurrence copy = definition.Occurrences.Add(FileOf(occurrence), matrix);

            // ToList takes the constraints before the loop adds new ones, so the constraints made
            // for the copy are not visited again.
            foreach (AssemblyConstraint constraint in definition.Constraints.OfType<AssemblyConstraint>().ToList())
            {
                bool one = constraint.OccurrenceOne == occurrence;
                bool two = constraint.OccurrenceTwo == occurrence;
                if (!one && !two)
                    continue;
                // Each side that referred to the original is moved to the copy's proxy of the same
                // geometry; a side on another occurrence stays as it is, so the copy is
                // constrained to the same neighbours. A constraint with both sides on the original
                // gets both swapped.
                object entityOne = one ? ProxyFor(copy, constraint.EntityOne) : constraint.EntityOne;
                object entityTwo = two ? ProxyFor(copy, constraint.EntityTwo) : constraint.EntityTwo;
                switch (constraint)
                {
                    case MateConstraint mate:
                        // Offsets and angles are copied as expression text, so a value written as
                        // a formula stays a formula.
                        definition.Constraints.AddMateConstraint(entityOne, entityTwo, mate.Offset.Expression);
                        break;
                    case FlushConstraint flush:
                        definition.Constraints.AddFlushConstraint(entityOne, entityTwo, flush.Offset.Expression, Type.Missing, Type.Missing);
                        break;
                    case AngleConstraint angle:
                        definition.Constraints.AddAngleConstraint(entityOne, entityTwo, angle.Angle.Expression);
                        break;
                    default:
                        // Other kinds are only logged; the transaction still ends, and the copy
                        // keeps the constraints that were copied.
                        m_host.Log($"Copy with mates: constraint {constraint.Name} is of a kind not copied.");
                        break;
                }
            }
            transaction.End();
            m_host.Log($"Copy with mates: {occurrence.Name} copied as {copy.Name}.");
        }
        catch
        {
            transaction.Abort();
            throw;
        }
    }

    /// <summary>The copy's counterpart of an entity of the original occurrence.</summary>
    private static object ProxyFor(ComponentOccurrence copy, object entity)
    {
        // The entity is cast to a proxy, its native object is taken in the component's own
        // definition, and the copy is asked for its proxy of that object. An entity that is not a
        // proxy makes the cast throw, which aborts the whole copy.
        copy.CreateGeometryProxy(((GeometryProxy)entity).NativeObject, out object proxy);
        return proxy;
    }

    private void EditWithMates()
    {
        ComponentOccurrence occurrence = SelectedOccurrence("Edit with mates", out AssemblyDocument assembly);
        if (occurrence == null)
            return;

        // Modal; the dialog applies each value itself as its cell changes, so nothing is left to
        // do here once it closes.
        using var dialog = new EditWithMatesDialog(assembly, occurrence, m_host.InventorApp);
        dialog.ShowDialog();
    }
}
