/*
 * The Hover button. Nothing in the add-in tells what a click does: it has its look and its
 * availability only, which the licence may take away afterwards (AddInServer).
 */
namespace PropertyTools.UI
{
    internal sealed class HoverButton : AddInButton
    {
        public HoverButton(Inventor.Application application, string clientId)
            : base(application, clientId, "Hover", "PropertyTools.Hover", "Hover", "Hover")
        {
        }

        protected override void Execute()
        {
        }
    }
}
