/*
 * The Copy button: copies properties through the property panel, as the panel's own copy does.
 */
using Inventor;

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

        /// <summary>Available while a document is open.</summary>
        public void UpdateAvailability(Document document)
        {
            ButtonDefinition.Enabled = document != null;
        }

        protected override void Execute()
        {
            m_propertyPanelManager?.CopyProperties();
        }
    }
}
