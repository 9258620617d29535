// Stand-in for the CAD host (not rebuilt): the host's iProperties command (AppiPropertiesWrapperCmd),
// which the property panel's target-file menu runs. It shows the property sets of the component
// selected in the active document, else of the active document, in a plain read-only dialog.
using System.Drawing;
using System.Windows.Forms;

namespace Host
{
    public partial class IPropertiesCommand : ControlDefinition
    {
        internal IPropertiesCommand(Application application)
            : base(application, "AppiPropertiesWrapperCmd", "iProperties")
        {
        }

        protected override void OnExecuted()
        {
            Document active = m_application.ActiveHostDocument;
            Document document = active?.HostSelectSet.Items.OfType<ComponentOccurrence>().FirstOrDefault()?.ReferencedDocument ?? active;
            if (document == null)
            {
                return;
            }

            string text = string.Join("\r\n", document.HostPropertySets.Items.SelectMany(set =>
                new[] { "[" + set.DisplayName + "]" }.Concat(set.Items.Select(property => "  " + property.DisplayName + " = " + property.Value))));
            using Form dialog = new Form { Text = document.DisplayName + " iProperties", Size = new Size(420, 480), StartPosition = FormStartPosition.CenterParent };
            dialog.Controls.Add(new System.Windows.Forms.TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = text });
            dialog.ShowDialog(m_application.MainWindow);
        }
    }
}
