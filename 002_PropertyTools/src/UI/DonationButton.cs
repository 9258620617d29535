/*
 * The Donation button. Nothing in the add-in tells what a click does: it has its look only.
 */
namespace PropertyTools.UI
{
    internal sealed class DonationButton : AddInButton
    {
        public DonationButton(Inventor.Application application, string clientId)
            : base(application, clientId, "Donation", "PropertyTools.Donation", "Donation", "Donation")
        {
        }

        protected override void Execute()
        {
        }
    }
}
