/*
 * The Hover button. Nothing in the add-in tells what a click does: it has its look and its
 * availability only, which the licence may take away afterwards (AddInServer).
 */
using Inventor;

namespace PropertyTools.UI
{
    internal sealed class HoverButton : AddInButton
    {
        public HoverButton(Inventor.Application application, string clientId)
            : base(application, clientId, "Hover", "PropertyTools.Hover", "Hover", "Hover")
        {
        }

        /// <summary>Available while a document is open.</summary>
        public void UpdateAvailability(Document document)
        {
            ButtonDefinition.Enabled = document != null;
        }

        protected override void Execute()
        {
        }
    }
}
