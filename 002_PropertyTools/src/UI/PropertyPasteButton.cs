/*
 * The Paste button: pastes properties through the property panel, as the panel's own paste does.
 */
namespace PropertyTools.UI
{
    internal sealed class PropertyPasteButton : AddInButton
    {
        private readonly PropertyPanelManager m_propertyPanelManager;

        public PropertyPasteButton(Inventor.Application application, string clientId, PropertyPanelManager propertyPanelManager)
            : base(application, clientId, "Paste properties", "PropertyTools.PropertyPaste", "Pastes the copied properties into the panel's document.", "Paste properties")
        {
            m_propertyPanelManager = propertyPanelManager;
        }

        protected override void Execute()
        {
            m_propertyPanelManager?.PasteProperties();
        }
    }
}
