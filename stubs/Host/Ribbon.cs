// Stand-in for the CAD host (not rebuilt): the ribbons (one per environment: ZeroDoc, Part,
// Assembly, Drawing, Presentation) with their tabs, panels and command controls, the add-in's
// button definitions with their OnExecute event, and the dockable windows. The start program shows
// the ribbon of the active document's environment as buttons and the visible dockable windows at
// the side; UserInterfaceManager.Changed tells it to redraw.
using System.Windows.Forms;
using Inventor;

namespace Host
{
    public partial class UserInterfaceManager
    {
        private Ribbons m_ribbons;
        private DockableWindows m_dockableWindows;

        public Inventor.Ribbons Ribbons => HostRibbons;

        public Ribbons HostRibbons => m_ribbons ??= new Ribbons(this);

        public Inventor.DockableWindows DockableWindows => HostDockableWindows;

        public DockableWindows HostDockableWindows => m_dockableWindows ??= new DockableWindows(this);

        /// <summary>The ribbon of the environment of a document (ZeroDoc without one).</summary>
        public Ribbon RibbonFor(Inventor._Document document) => HostRibbons.Find(Environment.For(document).DisplayName);

        /// <summary>Resets the ribbon as the user does: OnResetRibbonInterface to the add-in.</summary>
        public void ResetRibbon()
        {
            // The add-in's tabs, panels and controls stay in place here, unlike Inventor, whose
            // ribbon reset removes them so that the add-in's handler must add them again.
            m_userInterfaceEvents.RaiseResetRibbonInterface();
            OnChanged();
        }
    }

    public partial class Ribbons : HostCollection<Ribbon>, Inventor.Ribbons
    {
        internal Ribbons(UserInterfaceManager manager)
        {
            // Each ribbon here gets only three built-in tabs (the environment's first one, Tools
            // and Add-Ins), and those tabs start with no panels, unlike Inventor, whose ribbons
            // come with many more built-in tabs and panels.
            foreach ((string name, string firstTab, string firstTabName) in new[]
            {
                ("ZeroDoc", "id_GetStarted", "Get Started"), ("Part", "id_TabModel", "3D Model"),
                ("Assembly", "id_TabAssemble", "Assemble"), ("Drawing", "id_TabPlaceViews", "Place Views"),
                ("Presentation", "id_TabPresentation", "Presentation"),
            })
            {
                Ribbon ribbon = new Ribbon(manager, name);
                ribbon.HostTabs.AddBuiltIn(firstTabName, firstTab);
                ribbon.HostTabs.AddBuiltIn("Tools", "id_TabTools");
                ribbon.HostTabs.AddBuiltIn("Add-Ins", "id_AddInsTab");
                m_items.Add(ribbon);
            }
        }

        protected override string NameOf(Ribbon item) => item.InternalName;

        public Inventor.Ribbon this[object Index] => ItemAt(Index);

        public Ribbon Find(string name) => ItemAt(name);
    }

    public partial class Ribbon : Inventor.Ribbon
    {
        internal Ribbon(UserInterfaceManager manager, string internalName)
        {
            InternalName = internalName;
            HostTabs = new RibbonTabs(manager);
        }

        public string InternalName { get; }

        public Inventor.RibbonTabs RibbonTabs => HostTabs;

        public RibbonTabs HostTabs { get; }
    }

    /// <summary>
    /// Inserts after the target (or before it), at the end without one, and rejects a second item of
    /// an internal name; every insert and removal tells the start program to redraw.
    /// </summary>
    public abstract partial class RibbonItems<T> : HostCollection<T> where T : class
    {
        protected readonly UserInterfaceManager m_manager;

        protected RibbonItems(UserInterfaceManager manager)
        {
            m_manager = manager;
        }

        internal void Insert(T item, string internalName, string target, bool before)
        {
            if (m_items.Any(existing => NameOf(existing) == internalName))
            {
                throw HostErrors.InvalidArgument("'" + internalName + "' exists already.");
            }

            int index = string.IsNullOrEmpty(target) ? -1 : m_items.FindIndex(existing => NameOf(existing) == target);
            if (index < 0)
            {
                m_items.Add(item);
            }
            else
            {
                m_items.Insert(before ? index : index + 1, item);
            }

            m_manager.OnChanged();
        }

        internal void Remove(T item)
        {
            m_items.Remove(item);
            m_manager.OnChanged();
        }
    }

    public partial class RibbonTabs : RibbonItems<RibbonTab>, Inventor.RibbonTabs
    {
        internal RibbonTabs(UserInterfaceManager manager)
            : base(manager)
        {
        }

        protected override string NameOf(RibbonTab item) => item.InternalName;

        public Inventor.RibbonTab this[object Index] => ItemAt(Index);

        internal void AddBuiltIn(string displayName, string internalName) => m_items.Add(new RibbonTab(m_manager, this, displayName, internalName, ""));

        public Inventor.RibbonTab Add(string DisplayName, string InternalName, string ClientId, string TargetTabInternalName = "", bool InsertBeforeTargetTab = false, bool Contextual = false)
        {
            RibbonTab tab = new RibbonTab(m_manager, this, DisplayName, InternalName, ClientId);
            Insert(tab, InternalName, TargetTabInternalName, InsertBeforeTargetTab);
            return tab;
        }
    }

    public partial class RibbonTab : Inventor.RibbonTab
    {
        private readonly RibbonTabs m_parent;

        internal RibbonTab(UserInterfaceManager manager, RibbonTabs parent, string displayName, string internalName, string clientId)
        {
            m_parent = parent;
            DisplayName = displayName;
            InternalName = internalName;
            ClientId = clientId;
            HostPanels = new RibbonPanels(manager);
        }

        public string DisplayName { get; }

        public string InternalName { get; }

        public string ClientId { get; }

        public Inventor.RibbonPanels RibbonPanels => HostPanels;

        public RibbonPanels HostPanels { get; }

        public void Delete() => m_parent.Remove(this);
    }

    public partial class RibbonPanels : RibbonItems<RibbonPanel>, Inventor.RibbonPanels
    {
        internal RibbonPanels(UserInterfaceManager manager)
            : base(manager)
        {
        }

        protected override string NameOf(RibbonPanel item) => item.InternalName;

        public Inventor.RibbonPanel this[object Index] => ItemAt(Index);

        public Inventor.RibbonPanel Add(string DisplayName, string InternalName, string ClientId, string TargetPanelInternalName = "", bool InsertBeforeTargetPanel = false)
        {
            RibbonPanel panel = new RibbonPanel(m_manager, this, DisplayName, InternalName, ClientId);
            Insert(panel, InternalName, TargetPanelInternalName, InsertBeforeTargetPanel);
            return panel;
        }
    }

    public partial class RibbonPanel : Inventor.RibbonPanel
    {
        private readonly RibbonPanels m_parent;

        internal RibbonPanel(UserInterfaceManager manager, RibbonPanels parent, string displayName, string internalName, string clientId)
        {
            m_parent = parent;
            DisplayName = displayName;
            InternalName = internalName;
            ClientId = clientId;
            HostControls = new CommandControls(manager);
        }

        public string DisplayName { get; }

        public string InternalName { get; }

        public string ClientId { get; }

        public Inventor.CommandControls CommandControls => HostControls;

        public CommandControls HostControls { get; }

        public void Delete() => m_parent.Remove(this);
    }

    public partial class CommandControls : RibbonItems<CommandControl>, Inventor.CommandControls
    {
        internal CommandControls(UserInterfaceManager manager)
            : base(manager)
        {
        }

        protected override string NameOf(CommandControl item) => item.InternalName;

        public Inventor.CommandControl this[object Index] => ItemAt(Index);

        public Inventor.CommandControl AddButton(Inventor.ButtonDefinition ButtonDefinition, bool UseLargeIcon = false, bool ShowText = true, string TargetControlInternalName = "", bool InsertBeforeTargetControl = false)
        {
            ButtonDefinition button = ButtonDefinition as ButtonDefinition ?? throw HostErrors.InvalidArgument("Not a button definition of this host.");
            CommandControl control = new CommandControl(this, button, Array.Empty<ButtonDefinition>(), UseLargeIcon, ShowText);
            Insert(control, control.InternalName, TargetControlInternalName, InsertBeforeTargetControl);
            return control;
        }

        public Inventor.CommandControl AddSplitButton(Inventor.ButtonDefinition DisplayedButtonDefinition, Inventor.ObjectCollection ButtonDefinitions, bool UseLargeIcon = false, bool ShowText = true, string TargetControlInternalName = "", bool InsertBeforeTargetControl = false)
        {
            ButtonDefinition displayed = DisplayedButtonDefinition as ButtonDefinition ?? throw HostErrors.InvalidArgument("Not a button definition of this host.");
            List<ButtonDefinition> buttons = new List<ButtonDefinition>();
            foreach (object item in ButtonDefinitions)
            {
                buttons.Add(item as ButtonDefinition ?? throw HostErrors.InvalidArgument("Not a button definition of this host."));
            }

            CommandControl control = new CommandControl(this, displayed, buttons, UseLargeIcon, ShowText);
            Insert(control, control.InternalName, TargetControlInternalName, InsertBeforeTargetControl);
            return control;
        }
    }

    public partial class CommandControl : Inventor.CommandControl
    {
        private readonly CommandControls m_parent;

        internal CommandControl(CommandControls parent, ButtonDefinition button, IReadOnlyList<ButtonDefinition> splitButtons, bool useLargeIcon, bool showText)
        {
            m_parent = parent;
            ControlDefinition = button;
            SplitButtons = splitButtons;
            UseLargeIcon = useLargeIcon;
            ShowText = showText;
        }

        public string InternalName => ControlDefinition.InternalName;

        public ButtonDefinition ControlDefinition { get; }

        /// <summary>The buttons of a split button (empty for a plain button).</summary>
        public IReadOnlyList<ButtonDefinition> SplitButtons { get; }

        public bool UseLargeIcon { get; }

        public bool ShowText { get; }

        public void Delete() => m_parent.Remove(this);
    }

    public partial class ControlDefinitions
    {
        public Inventor.ButtonDefinition AddButtonDefinition(string DisplayName, string InternalName, CommandTypesEnum Classification, object ClientId = null, string DescriptionText = "", string ToolTipText = "", object StandardIcon = null, object LargeIcon = null, ButtonDisplayEnum ButtonDisplay = ButtonDisplayEnum.kDisplayTextInLearningMode)
        {
            if (string.IsNullOrEmpty(InternalName))
            {
                throw HostErrors.InvalidArgument("A button needs an internal name.");
            }

            if (m_items.Any(item => item.InternalName == InternalName))
            {
                throw HostErrors.InvalidArgument("A control definition named '" + InternalName + "' exists already.");
            }

            ButtonDefinition button = new ButtonDefinition(m_application, InternalName, DisplayName)
            {
                ClientId = HostErrors.IsMissing(ClientId) ? "" : ClientId.ToString(),
                DescriptionText = DescriptionText ?? "",
                ToolTipText = ToolTipText ?? "",
                StandardIcon = StandardIcon,
                LargeIcon = LargeIcon,
                ButtonDisplay = ButtonDisplay,
                Classification = Classification,
            };
            m_items.Add(button);
            m_application.HostUserInterfaceManager.OnChanged();
            return button;
        }

        internal void Remove(ControlDefinition definition)
        {
            m_items.Remove(definition);
            m_application.HostUserInterfaceManager.OnChanged();
        }
    }

    public partial class ButtonDefinition
    {
        private bool m_pressed;

        public event ButtonDefinitionSink_OnExecuteEventHandler OnExecute;

        public string ClientId { get; set; } = "";

        public string DescriptionText { get; set; } = "";

        public string ToolTipText { get; set; } = "";

        public object StandardIcon { get; set; }

        public object LargeIcon { get; set; }

        public ButtonDisplayEnum ButtonDisplay { get; set; }

        public CommandTypesEnum Classification { get; set; }

        public bool Pressed
        {
            get => m_pressed;
            set
            {
                m_pressed = value;
                m_application.HostUserInterfaceManager.OnChanged();
            }
        }

        public bool IsDeleted { get; private set; }

        protected override void OnExecuted()
        {
            OnExecute?.Invoke(new NameValueMap());
        }

        public void Delete()
        {
            IsDeleted = true;
            m_application.HostCommandManager.HostControlDefinitions.Remove(this);
        }
    }

    public partial class DockableWindows : HostCollection<DockableWindow>, Inventor.DockableWindows
    {
        private readonly UserInterfaceManager m_manager;

        internal DockableWindows(UserInterfaceManager manager)
        {
            m_manager = manager;
        }

        protected override string NameOf(DockableWindow item) => item.InternalName;

        public Inventor.DockableWindow this[object Index] => ItemAt(Index);

        public Inventor.DockableWindow Add(string ClientId, string InternalName, string Title)
        {
            if (m_items.Any(window => window.InternalName == InternalName))
            {
                throw HostErrors.InvalidArgument("A dockable window named '" + InternalName + "' exists already.");
            }

            DockableWindow window = new DockableWindow(m_manager, ClientId, InternalName, Title);
            m_items.Add(window);
            m_manager.OnChanged();
            return window;
        }
    }

    public partial class DockableWindow : Inventor.DockableWindow
    {
        private readonly UserInterfaceManager m_manager;
        private bool m_visible = true;

        internal DockableWindow(UserInterfaceManager manager, string clientId, string internalName, string title)
        {
            m_manager = manager;
            ClientId = clientId;
            InternalName = internalName;
            Title = title;
        }

        public string ClientId { get; }

        public string InternalName { get; }

        public string Title { get; set; }

        /// <summary>The controls whose window handles the add-in gave to AddChild.</summary>
        public List<Control> Children { get; } = new List<Control>();

        public bool Visible
        {
            get => m_visible;
            set
            {
                if (m_visible != value)
                {
                    m_visible = value;
                    m_manager.OnChanged();
                }
            }
        }

        public void AddChild(IntPtr HWND)
        {
            // This stub accepts only handles of Windows Forms controls in this process and just
            // records the control for the start program to show. Inventor takes any window handle
            // and parents that window into the dockable window.
            Control child = Control.FromHandle(HWND) ?? throw HostErrors.InvalidArgument("No window with handle " + HWND + ".");
            if (!Children.Contains(child))
            {
                Children.Add(child);
            }

            m_manager.OnChanged();
        }
    }
}
