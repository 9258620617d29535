/*
 * The Copy button: copies properties through the property panel, as the panel's own copy does.
 */
namespace PropertyTools.UI
{
    internal sealed class PropertyCopyButton : AddInButton
    {
        private readonly PropertyPanelManager m_propertyPanelManager;

        public PropertyCopyButton(Inventor.Application application, string clientId, PropertyPanelManager propertyPanelManager)
            : base(application, clientId, "Copy properties", "PropertyTools.PropertyCopy", "Copies the properties of the panel's document.", "Copy properties")
        {
            m_propertyPanelManager = propertyPanelManager;
        }

        protected override void Execute()
        {
            m_propertyPanelManager?.CopyProperties();
        }
    }
}
