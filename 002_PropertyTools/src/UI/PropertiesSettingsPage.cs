/*
 * The "Properties" page of the settings dialog: the property definitions the panel shows, in the
 * panel's order. A name typed in the box and Add appends a definition (Text type, next free Id);
 * Remove, Up and Down edit the list; the grid edits every field of the selected definition.
 * Save writes the definitions into the main configuration file.
 */
using System.Windows.Forms;
using PropertyTools.Configuration;
using PropertyTools.Modules;

namespace PropertyTools.UI
{
    /// <summary>
    /// The list box items are the PropertyDefinition objects from the configuration, and the grid
    /// edits the selected one. The list is the single source for Save, so its order is the order
    /// written to the file.
    /// </summary>
    internal sealed class PropertiesSettingsPage : UserControl, IModuleSettingsPage
    {
        private readonly PropertyToolsConfiguration m_configuration;
        private readonly ListBox m_propertyList = new ListBox();
        private readonly TextBox m_newNameTextBox = new TextBox();
        private readonly Button m_addButton = new Button();
        private readonly Button m_removeButton = new Button();
        private readonly Button m_moveUpButton = new Button();
        private readonly Button m_moveDownButton = new Button();
        private readonly PropertyGrid m_propertyGrid = new PropertyGrid();

        internal PropertiesSettingsPage(PropertyToolsConfiguration configuration)
        {
            m_configuration = configuration;
            Padding = new Padding(8);

            m_propertyList.Dock = DockStyle.Fill;
            // Each definition's Name is shown in the list.
            m_propertyList.DisplayMember = nameof(PropertyDefinition.Name);
            m_propertyList.IntegralHeight = false;
            foreach (var property in configuration.Properties) m_propertyList.Items.Add(property);
            // The grid always edits the selected item; when nothing is selected, SelectedItem is
            // null and the grid is cleared.
            m_propertyList.SelectedIndexChanged += (_, _) => m_propertyGrid.SelectedObject = m_propertyList.SelectedItem;

            m_newNameTextBox.Name = "NewPropertyName";
            m_newNameTextBox.Width = 160;
            m_addButton.Text = "Add";
            m_addButton.Click += (_, _) => AddProperty();
            m_removeButton.Text = "Remove";
            m_removeButton.Click += (_, _) => RemoveSelected();
            m_moveUpButton.Text = "Up";
            m_moveUpButton.Click += (_, _) => MoveSelected(-1);
            m_moveDownButton.Text = "Down";
            m_moveDownButton.Click += (_, _) => MoveSelected(1);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { m_newNameTextBox, m_addButton, m_removeButton, m_moveUpButton, m_moveDownButton });

            var left = new Panel { Dock = DockStyle.Left, Width = 300 };
            left.Controls.Add(m_propertyList);
            left.Controls.Add(buttons);

            m_propertyGrid.Dock = DockStyle.Fill;
            m_propertyGrid.ToolbarVisible = false;
            // A changed name shows in the list at once.
            m_propertyGrid.PropertyValueChanged += (_, _) =>
            {
                int index = m_propertyList.SelectedIndex;
                // Assigning the same item back to its slot makes the ListBox re-read that entry's
                // display text; editing the object through the grid alone does not redraw it.
                if (index >= 0) m_propertyList.Items[index] = m_propertyList.Items[index];
            };

            Controls.Add(m_propertyGrid);
            // Docking runs from the last-added control, so the left panel docks first, the
            // splitter sits against it, and the grid fills the rest.
            Controls.Add(new Splitter { Dock = DockStyle.Left });
            Controls.Add(left);
        }

        public void Save()
        {
            // The list's current order and contents replace the configuration's property list
            // before the store writes the file.
            m_configuration.Properties = m_propertyList.Items.Cast<PropertyDefinition>().ToList();
            PropertyToolsConfigurationStore.Save(m_configuration);
        }

        private void AddProperty()
        {
            string name = m_newNameTextBox.Text.Trim();
            // A blank or whitespace-only name adds nothing.
            if (name.Length == 0) return;

            var definitions = m_propertyList.Items.Cast<PropertyDefinition>().ToList();
            var property = new PropertyDefinition
            {
                Id = definitions.Count == 0 ? 1 : definitions.Max(p => p.Id) + 1,
                Name = name,
                DisplayName = name,
            };
            // Items.Add returns the new item's index, so the new definition is selected and opened
            // in the grid at once.
            m_propertyList.SelectedIndex = m_propertyList.Items.Add(property);
            m_newNameTextBox.Clear();
        }

        private void RemoveSelected()
        {
            int index = m_propertyList.SelectedIndex;
            if (index < 0) return;
            m_propertyList.Items.RemoveAt(index);
            // The selection moves to the item that took the removed one's place, or to the new
            // last item. For example, removing index 2 of three items selects index 1; removing
            // the only item sets the index to -1, which clears the selection.
            m_propertyList.SelectedIndex = Math.Min(index, m_propertyList.Items.Count - 1);
        }

        private void MoveSelected(int offset)
        {
            int index = m_propertyList.SelectedIndex;
            int target = index + offset;
            // Up on the first item, Down on the last item, or either button with nothing selected
            // does nothing.
            if (index < 0 || target < 0 || target >= m_propertyList.Items.Count) return;
            object item = m_propertyList.Items[index];
            // The count check above used the count before removal. After RemoveAt the count is one
            // lower, but for an offset of ±1 the target is still at most the new count, so Insert
            // stays in range.
            m_propertyList.Items.RemoveAt(index);
            m_propertyList.Items.Insert(target, item);
            // Reselecting the moved item lets repeated clicks keep moving the same definition.
            m_propertyList.SelectedIndex = target;
        }
    }
}
