// Stand-in for the CAD host (not rebuilt): the user interface manager: the user-interface events,
// the ribbons with the add-in's tabs, panels and buttons, and the dockable windows.
namespace Host
{
    public partial class UserInterfaceManager : Inventor.UserInterfaceManager
    {
        private readonly UserInterfaceEvents m_userInterfaceEvents = new UserInterfaceEvents();

        internal UserInterfaceManager()
        {
        }

        public Inventor.UserInterfaceEvents UserInterfaceEvents => m_userInterfaceEvents;

        public UserInterfaceEvents HostUserInterfaceEvents => m_userInterfaceEvents;

        /// <summary>Raised when the add-in changed the ribbon or the dockable windows.</summary>
        public event EventHandler Changed;

        internal void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }
}
