/*
 * Lists the constraints of one occurrence with their values, rows in alternating colours, and
 * applies a value once it is entered in its cell. A value the host rejects brings up
 * IllegalValueDialog: Edit goes back to the typed value, Restore puts back the last valid one.
 */
using System.Drawing;
using System.Windows.Forms;
using Inventor;

namespace ToolsModule.UI
{
    internal sealed class EditWithMatesDialog : Form
    {
        private readonly DataGridView m_grid = new();
        /// <summary>
        /// Row i of the grid shows m_parameters[i]; the handler relies on this to find the
        /// parameter of an edited row, and users cannot add or delete rows.
        /// </summary>
        private readonly List<Parameter> m_parameters = new();
        private readonly DialogTheme m_theme;
        /// <summary>
        /// Set while a rejected value is written back, so that write does not go back to the host.
        /// </summary>
        private bool m_restoring;

        internal EditWithMatesDialog(AssemblyDocument assembly, ComponentOccurrence occurrence, Inventor.Application invApp)
        {
            Text = "Edit with mates - " + occurrence.Name;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(460, 260);
            m_theme = DialogTheme.Get(invApp);
            BackColor = m_theme.FormBackground;
            ForeColor = m_theme.ContentForeground;

            m_grid.Dock = DockStyle.Fill;
            m_grid.AllowUserToAddRows = false;
            m_grid.AllowUserToDeleteRows = false;
            m_grid.RowHeadersVisible = false;
            m_grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            m_grid.BackgroundColor = m_theme.ContentBackground;
            m_grid.DefaultCellStyle.BackColor = m_theme.ContentBackground;
            m_grid.DefaultCellStyle.ForeColor = m_theme.ContentForeground;
            m_grid.AlternatingRowsDefaultCellStyle.BackColor = m_theme.RowAltBackground;
            m_grid.AlternatingRowsDefaultCellStyle.ForeColor = m_theme.RowAltForeground;
            // Name and kind are read-only, so the value column, index 2, is the only edited column
            // and the only one the handler acts on.
            m_grid.Columns.Add("Name", "Constraint");
            m_grid.Columns.Add("Kind", "Kind");
            m_grid.Columns.Add("Value", "Value");
            m_grid.Columns[0].ReadOnly = true;
            m_grid.Columns[1].ReadOnly = true;

            // Only constraints on this occurrence are listed, and kinds other than mate, flush and
            // angle get a null parameter and are skipped.
            foreach (AssemblyConstraint constraint in assembly.ComponentDefinition.Constraints.OfType<AssemblyConstraint>())
            {
                if (constraint.OccurrenceOne != occurrence && constraint.OccurrenceTwo != occurrence)
                    continue;
                (string kind, Parameter value) = constraint switch
                {
                    MateConstraint mate => ("Mate", mate.Offset),
                    FlushConstraint flush => ("Flush", flush.Offset),
                    AngleConstraint angle => ("Angle", angle.Angle),
                    _ => (null, null),
                };
                if (value == null)
                    continue;
                m_parameters.Add(value);
                // The cell holds the expression text, so a value written as a formula appears as
                // typed, not as its result.
                m_grid.Rows.Add(constraint.Name, kind, value.Expression);
            }

            // Subscribed after the rows are filled, so filling the grid never sends values to the
            // host.
            m_grid.CellValueChanged += OnCellValueChanged;
            Controls.Add(m_grid);
        }

        private void OnCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (m_restoring || e.RowIndex < 0 || e.ColumnIndex != 2)
                return;

            Parameter parameter = m_parameters[e.RowIndex];
            DataGridViewCell cell = m_grid[e.ColumnIndex, e.RowIndex];
            string typed = cell.Value?.ToString() ?? string.Empty;
            // Read before the assignment: the last expression the host accepted, which Restore
            // puts back.
            string valid = parameter.Expression;
            try
            {
                // The host takes the value at once; if it rejects it, the exception goes to the
                // dialog below.
                parameter.Expression = typed;
            }
            catch (Exception)
            {
                using var dialog = new IllegalValueDialog(typed, valid, m_theme);
                // The cell is changed again once this change has finished.
                if (dialog.ShowDialog(this) == IllegalValueDialog.RestoreResult)
                {
                    // Posted to run after this event has finished, so the cell is not changed
                    // inside its own change event. The m_restoring flag keeps the restored value
                    // from being applied again.
                    BeginInvoke(new Action(() =>
                    {
                        m_restoring = true;
                        cell.Value = valid;
                        m_restoring = false;
                    }));
                }
                else
                {
                    // Edit, or the title bar's close: back into the cell with the typed value.
                    BeginInvoke(new Action(() =>
                    {
                        // Reopens the cell for editing with the rejected text still in it, so the
                        // user can correct what was typed.
                        m_grid.CurrentCell = cell;
                        m_grid.BeginEdit(false);
                    }));
                }
            }
        }
    }
}
