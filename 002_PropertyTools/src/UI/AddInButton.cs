/*
 * What the add-in's own ribbon buttons share: a host button definition with the add-in's client
 * id, a placeholder icon in both sizes, and a click handler that logs instead of throwing into the
 * host.
 */
using System.Drawing;
using Inventor;
using PropertyTools.Utilities;

namespace PropertyTools.UI
{
    internal abstract class AddInButton
    {
        protected AddInButton(
            Inventor.Application application,
            string clientId,
            string displayName,
            string internalName,
            string description,
            string tooltip)
        {
            Application = application;
            ButtonDefinition = application.CommandManager.ControlDefinitions.AddButtonDefinition(
                displayName,
                internalName,
                CommandTypesEnum.kQueryOnlyCmdType,
                clientId,
                description,
                tooltip,
                CreatePlaceholderIcon(16),
                CreatePlaceholderIcon(32),
                ButtonDisplayEnum.kDisplayTextInLearningMode);
            ButtonDefinition.OnExecute += OnExecute;
        }

        protected Inventor.Application Application { get; }

        public ButtonDefinition ButtonDefinition { get; }

        /// <summary>Available while a document is open (the Hover, Thickness, Copy and Paste buttons).</summary>
        public void UpdateAvailability(Document document)
        {
            ButtonDefinition.Enabled = document != null;
        }

        /// <summary>Sets the icons again, as after a change of the host's theme.</summary>
        public void RefreshAppearance()
        {
            ButtonDefinition.StandardIcon = CreatePlaceholderIcon(16);
            ButtonDefinition.LargeIcon = CreatePlaceholderIcon(32);
        }

        /// <summary>The button's art is missing: a blank, transparent square stands in for it.</summary>
        internal static Bitmap CreatePlaceholderIcon(int size)
        {
            return new Bitmap(size, size);
        }

        protected abstract void Execute();

        private void OnExecute(NameValueMap context)
        {
            try
            {
                Execute();
            }
            catch (Exception exception)
            {
                PropertyToolsLog.Write(GetType().Name, "Command failed.", exception);
            }
        }
    }
}
