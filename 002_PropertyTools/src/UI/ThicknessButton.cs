/*
 * The Thickness button. Nothing in the add-in tells what a click does: it has its look and its
 * availability only, which the licence may take away afterwards (AddInServer).
 */
namespace PropertyTools.UI
{
    internal sealed class ThicknessButton : AddInButton
    {
        public ThicknessButton(Inventor.Application application, string clientId)
            : base(application, clientId, "Thickness", "PropertyTools.Thickness", "Thickness", "Thickness")
        {
        }

        protected override void Execute()
        {
        }
    }
}
