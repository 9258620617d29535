// Stand-in for the CAD host (not rebuilt): the command manager with its control definitions (the
// host's own commands and the add-in's buttons), the user-input events, Pick, StopActiveCommand
// and private events.
using Inventor;

namespace Host
{
    public partial class CommandManager : Inventor.CommandManager
    {
        private readonly Application m_application;
        private readonly ControlDefinitions m_controlDefinitions;
        private readonly UserInputEvents m_userInputEvents = new UserInputEvents();

        internal CommandManager(Application application)
        {
            m_application = application;
            m_controlDefinitions = new ControlDefinitions(application);
        }

        public Inventor.ControlDefinitions ControlDefinitions => m_controlDefinitions;

        public ControlDefinitions HostControlDefinitions => m_controlDefinitions;

        public Inventor.UserInputEvents UserInputEvents => m_userInputEvents;

        public UserInputEvents HostUserInputEvents => m_userInputEvents;

        /// <summary>The command that runs now (a host command or an add-in button), if any.</summary>
        public string ActiveCommand { get; set; }

        /// <summary>Answers Pick: the start program asks its user; tests set it. Null = nothing picked.</summary>
        public Func<SelectionFilterEnum, string, object> PickHandler { get; set; }

        /// <summary>Private events posted by the add-in, in order.</summary>
        public List<KeyValuePair<PrivateEventTypeEnum, object>> PostedEvents { get; } = new List<KeyValuePair<PrivateEventTypeEnum, object>>();

        public object Pick(SelectionFilterEnum Filter, string Prompt)
        {
            m_application.StatusBarText = Prompt ?? "";
            return PickHandler?.Invoke(Filter, Prompt);
        }

        public void StopActiveCommand()
        {
            string command = ActiveCommand;
            ActiveCommand = null;
            if (command != null)
            {
                m_userInputEvents.RaiseTerminateCommand(command);
            }
        }

        public void PostPrivateEvent(PrivateEventTypeEnum EventType, object Data) =>
            PostedEvents.Add(new KeyValuePair<PrivateEventTypeEnum, object>(EventType, Data));
    }

    public partial class ControlDefinitions : HostCollection<ControlDefinition>, Inventor.ControlDefinitions
    {
        /// <summary>Host commands that the project looks up by name.</summary>
        private static readonly string[] s_hostCommands =
        {
            "AppFileOpenCmd", "AppFileSaveCmd", "AssemblyPlaceComponentCmd", "UpdateCopiedModeliPropertiesCmd",
            "AppUpdateCmd", "AppiPropertiesWrapperCmd",
        };

        private readonly Application m_application;

        internal ControlDefinitions(Application application)
        {
            m_application = application;
            foreach (string name in s_hostCommands)
            {
                m_items.Add(name == "AssemblyPlaceComponentCmd" ? new PlaceComponentCommand(application)
                    : name == "UpdateCopiedModeliPropertiesCmd" ? new UpdateCopiedModelPropertiesCommand(application)
                    : name == "AppiPropertiesWrapperCmd" ? new IPropertiesCommand(application)
                    : new ControlDefinition(application, name, name));
            }
        }

        protected override string NameOf(ControlDefinition item) => item.InternalName;

        public Inventor.ControlDefinition this[object Index] => ItemAt(Index);
    }

    public partial class ControlDefinition : Inventor.ControlDefinition
    {
        protected readonly Application m_application;

        internal ControlDefinition(Application application, string internalName, string displayName)
        {
            m_application = application;
            InternalName = internalName;
            DisplayName = displayName;
        }

        public string InternalName { get; }

        public string DisplayName { get; set; }

        public bool Enabled { get; set; } = true;

        /// <summary>How often the command ran (host commands do nothing else here).</summary>
        public int ExecuteCount { get; private set; }

        public void Execute() => Execute2(true);

        public void Execute2(bool Synchronous)
        {
            if (!Enabled)
            {
                return;
            }

            ExecuteCount++;
            CommandManager commands = m_application.HostCommandManager;
            commands.StopActiveCommand();
            commands.ActiveCommand = InternalName;
            commands.HostUserInputEvents.RaiseActivateCommand(InternalName);
            try
            {
                OnExecuted();
            }
            finally
            {
                if (!StaysActive && commands.ActiveCommand == InternalName)
                {
                    commands.StopActiveCommand();
                }
            }
        }

        /// <summary>A host command that waits for user input (placing a component) stays active until stopped.</summary>
        public bool StaysActive { get; set; }

        protected virtual void OnExecuted()
        {
        }
    }

    public partial class ButtonDefinition : ControlDefinition, Inventor.ButtonDefinition
    {
        internal ButtonDefinition(Application application, string internalName, string displayName)
            : base(application, internalName, displayName)
        {
        }
    }
}
