// Stand-in for the CAD host (not rebuilt): the host's main window. The ribbon of the active
// environment as buttons built from what the add-in registered (a click runs the button's
// OnExecute), tabs of the open documents (switching one activates it), the active document's items
// (selecting raises the select events and fills SelectSet, pointing raises preselect), File >
// New/Open/Save/Close, the options (theme), and the dockable windows docked at the right.
using System.Drawing;
using System.Windows.Forms;
using Inventor;

namespace Host
{
    public partial class MainForm : Form
    {
        private readonly Application m_application;
        private readonly TabControl m_ribbon = new TabControl { Dock = DockStyle.Top, Height = 112 };
        private readonly TabControl m_documentTabs = new TabControl { Dock = DockStyle.Top, Height = 24 };
        private readonly ListBox m_items = new ListBox { Dock = DockStyle.Fill, SelectionMode = SelectionMode.MultiExtended, IntegralHeight = false };
        private readonly Panel m_dock = new Panel { Dock = DockStyle.Right, Width = 380, Visible = false };
        private readonly TabControl m_dockTabs = new TabControl { Dock = DockStyle.Fill };
        private readonly ToolStripStatusLabel m_status = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        private readonly System.Windows.Forms.Timer m_statusTimer = new System.Windows.Forms.Timer { Interval = 250 };
        private bool m_syncing;
        private bool m_ribbonPending;
        private object m_pointedItem;

        public MainForm(Application application)
        {
            m_application = application;
            Text = "CAD host (stand-in)";
            Size = new Size(1280, 820);
            StartPosition = FormStartPosition.CenterScreen;

            MenuStrip menu = new MenuStrip { Dock = DockStyle.Top };
            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("New &Part", null, (s, e) => Run(() => m_application.HostDocuments.AddDocument(DocumentTypeEnum.kPartDocumentObject)));
            file.DropDownItems.Add("New &Assembly", null, (s, e) => Run(() => m_application.HostDocuments.AddDocument(DocumentTypeEnum.kAssemblyDocumentObject)));
            file.DropDownItems.Add("New &Drawing", null, (s, e) => Run(() => m_application.HostDocuments.AddDocument(DocumentTypeEnum.kDrawingDocumentObject)));
            file.DropDownItems.Add("New Prese&ntation", null, (s, e) => Run(() => m_application.HostDocuments.AddDocument(DocumentTypeEnum.kPresentationDocumentObject)));
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add("&Open...", null, (s, e) => OpenFile());
            file.DropDownItems.Add("&Save", null, (s, e) => SaveActive(false));
            file.DropDownItems.Add("Save &As...", null, (s, e) => SaveActive(true));
            file.DropDownItems.Add("&Close", null, (s, e) => Run(() => m_application.ActiveHostDocument?.Close(true)));
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add("E&xit", null, (s, e) => Close());
            ToolStripMenuItem options = new ToolStripMenuItem("&Options");
            options.DropDownItems.Add("&Light theme", null, (s, e) => Run(() => m_application.SetTheme("LightTheme")));
            options.DropDownItems.Add("&Dark theme", null, (s, e) => Run(() => m_application.SetTheme("DarkTheme")));
            options.DropDownItems.Add("&Reset ribbon", null, (s, e) => Run(() => m_application.HostUserInterfaceManager.ResetRibbon()));
            menu.Items.Add(file);
            menu.Items.Add(options);

            StatusStrip status = new StatusStrip();
            status.Items.Add(m_status);
            m_dock.Controls.Add(m_dockTabs);
            Splitter splitter = new Splitter { Dock = DockStyle.Right };

            // Docking order: last added is laid out first.
            Controls.Add(m_items);
            Controls.Add(m_documentTabs);
            Controls.Add(splitter);
            Controls.Add(m_dock);
            Controls.Add(m_ribbon);
            Controls.Add(menu);
            Controls.Add(status);
            MainMenuStrip = menu;

            m_documentTabs.SelectedIndexChanged += OnDocumentTabChanged;
            m_items.SelectedIndexChanged += OnItemsSelectionChanged;
            m_items.MouseMove += OnItemsMouseMove;
            m_items.MouseLeave += (s, e) => Point(null);
            m_statusTimer.Tick += (s, e) => m_status.Text = m_application.StatusBarText;
            m_statusTimer.Start();

            m_application.ActiveDocumentChanged += (s, e) => RefreshDocuments();
            m_application.DocumentsChanged += (s, e) => RefreshDocuments();
            m_application.HostUserInterfaceManager.Changed += (s, e) => ScheduleRibbon();
            m_application.DocumentChanged += (s, e) => ScheduleDocuments();
            m_application.HostCommandManager.HostUserInputEvents.OnTerminateCommand += (name, context) => ScheduleDocuments();
            m_application.HostCommandManager.PickHandler ??= Pick;
            RefreshDocuments();
        }

        private bool m_documentsPending;

        private void ScheduleDocuments()
        {
            if (m_documentsPending || !IsHandleCreated)
            {
                return;
            }

            m_documentsPending = true;
            BeginInvoke(new Action(() =>
            {
                m_documentsPending = false;
                RefreshDocuments();
            }));
        }

        /// <summary>Pick: the user chooses one of the active document's items that passes the filter (Escape: none).</summary>
        private object Pick(SelectionFilterEnum filter, string prompt)
        {
            Document document = m_application.ActiveHostDocument;
            // The host's Pick lets the user select in the graphics window under the given filter;
            // here the user picks from a list of browser items, and only kDrawingViewFilter
            // narrows it, so any other filter offers every item of any type.
            List<KeyValuePair<string, object>> items = document?.BrowserItems()
                .Where(i => filter != SelectionFilterEnum.kDrawingViewFilter || i.Value is Inventor.DrawingView).ToList()
                ?? new List<KeyValuePair<string, object>>();
            using Form dialog = new Form { Text = prompt ?? "Pick", Size = new Size(360, 420), StartPosition = FormStartPosition.CenterParent, KeyPreview = true };
            ListBox list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            foreach (KeyValuePair<string, object> item in items)
            {
                list.Items.Add(new ListItem(item.Key.Trim(), item.Value));
            }

            object picked = null;
            list.DoubleClick += (s, e) =>
            {
                picked = (list.SelectedItem as ListItem)?.Value;
                dialog.Close();
            };
            dialog.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Escape)
                {
                    dialog.Close();
                }
                else if (e.KeyCode == Keys.Enter)
                {
                    picked = (list.SelectedItem as ListItem)?.Value;
                    dialog.Close();
                }
            };
            dialog.Controls.Add(list);
            dialog.ShowDialog(this);
            return picked;
        }

        /// <summary>Runs a user action; a host error shows as the host shows it, in a message box.</summary>
        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OpenFile()
        {
            using OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = "Documents (*.ipt;*.iam;*.idw;*.dwg;*.ipn)|*.ipt;*.iam;*.idw;*.dwg;*.ipn|All files (*.*)|*.*",
                Multiselect = true,
            };
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                foreach (string name in dialog.FileNames)
                {
                    Run(() => m_application.HostDocuments.OpenDocument(name));
                }
            }
        }

        private void SaveActive(bool askName)
        {
            Document document = m_application.ActiveHostDocument;
            if (document == null)
            {
                return;
            }

            if (askName || document.FullFileName.Length == 0)
            {
                string extension = Host.Documents.ExtensionOf(document.DocumentType);
                using SaveFileDialog dialog = new SaveFileDialog { Filter = "Document (*" + extension + ")|*" + extension, FileName = document.DisplayName };
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    Run(() => document.SaveAs(dialog.FileName, false));
                }

                return;
            }

            Run(document.Save);
        }

        /// <summary>Tabs of the visible documents and the active document's items.</summary>
        public void RefreshDocuments()
        {
            m_syncing = true;
            try
            {
                List<Document> documents = m_application.HostDocuments.HostItems.Where(d => d.Visible).ToList();
                m_documentTabs.TabPages.Clear();
                foreach (Document document in documents)
                {
                    m_documentTabs.TabPages.Add(new TabPage(document.DisplayName + (document.Dirty ? " *" : "")) { Tag = document });
                }

                int active = documents.IndexOf(m_application.ActiveHostDocument);
                if (active >= 0)
                {
                    m_documentTabs.SelectedIndex = active;
                }

                RefreshItems();
            }
            finally
            {
                m_syncing = false;
            }

            ScheduleRibbon();
        }

        private void RefreshItems()
        {
            m_items.BeginUpdate();
            m_items.Items.Clear();
            Document document = m_application.ActiveHostDocument;
            if (document != null)
            {
                foreach (KeyValuePair<string, object> item in document.BrowserItems())
                {
                    int index = m_items.Items.Add(new ListItem(item.Key, item.Value));
                    if (document.HostSelectSet.Items.Contains(item.Value))
                    {
                        m_items.SetSelected(index, true);
                    }
                }
            }

            m_items.EndUpdate();
        }

        private void OnDocumentTabChanged(object sender, EventArgs e)
        {
            if (!m_syncing && m_documentTabs.SelectedTab?.Tag is Document document)
            {
                Run(document.Activate);
            }
        }

        private void OnItemsSelectionChanged(object sender, EventArgs e)
        {
            if (!m_syncing && m_application.ActiveHostDocument != null)
            {
                Run(() => m_application.Select(m_items.SelectedItems.Cast<ListItem>().Select(i => i.Value)));
            }
        }

        private void OnItemsMouseMove(object sender, MouseEventArgs e)
        {
            int index = m_items.IndexFromPoint(e.Location);
            // Pointing at a list row takes the place of hovering in the graphics window, where the
            // host raises preselect; Point raises it only when the row under the mouse changes,
            // and leaving the list or pointing at empty space gives null.
            Point(index >= 0 && index < m_items.Items.Count ? ((ListItem)m_items.Items[index]).Value : null);
        }

        private void Point(object item)
        {
            if (!ReferenceEquals(item, m_pointedItem))
            {
                m_pointedItem = item;
                Run(() => m_application.PreSelect(item));
            }
        }

        private void ScheduleRibbon()
        {
            if (m_ribbonPending || !IsHandleCreated)
            {
                if (!IsHandleCreated)
                {
                    RebuildRibbon();
                }

                return;
            }

            m_ribbonPending = true;
            BeginInvoke(new Action(() =>
            {
                m_ribbonPending = false;
                RebuildRibbon();
            }));
        }

        /// <summary>The ribbon of the active environment: a page per tab, a group per panel, a button per control.</summary>
        public void RebuildRibbon()
        {
            string selected = m_ribbon.SelectedTab?.Name;
            Ribbon ribbon = m_application.HostUserInterfaceManager.RibbonFor(m_application.ActiveDocument);
            m_ribbon.SuspendLayout();
            m_ribbon.TabPages.Clear();
            foreach (RibbonTab tab in ribbon.HostTabs.Items)
            {
                TabPage page = new TabPage(tab.DisplayName) { Name = tab.InternalName };
                FlowLayoutPanel panels = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, AutoScroll = true };
                foreach (RibbonPanel panel in tab.HostPanels.Items)
                {
                    GroupBox group = new GroupBox { Text = panel.DisplayName, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Padding = new Padding(4, 2, 4, 2) };
                    FlowLayoutPanel buttons = new FlowLayoutPanel { Location = new System.Drawing.Point(4, 16), AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false, Margin = Padding.Empty };
                    foreach (CommandControl control in panel.HostControls.Items)
                    {
                        buttons.Controls.Add(MakeButton(control.ControlDefinition, control.SplitButtons));
                    }

                    group.Controls.Add(buttons);
                    panels.Controls.Add(group);
                }

                page.Controls.Add(panels);
                m_ribbon.TabPages.Add(page);
            }

            int index = m_ribbon.TabPages.IndexOfKey(selected ?? "");
            if (index < 0)
            {
                // Show the add-in's own tab first when it has one.
                index = ribbon.HostTabs.Items.FindIndex(t => t.ClientId.Length > 0);
            }

            if (index >= 0)
            {
                m_ribbon.SelectedIndex = index;
            }

            m_ribbon.ResumeLayout();
            RebuildDock();
        }

        private Control MakeButton(ButtonDefinition definition, IReadOnlyList<ButtonDefinition> splitButtons)
        {
            Button button = new Button
            {
                Text = definition.DisplayName + (splitButtons.Count > 0 ? " ▾" : ""),
                Name = definition.InternalName,
                AutoSize = true,
                // A split button's drop-down stays usable while any of its children is.
                Enabled = splitButtons.Count == 0 ? definition.Enabled : splitButtons.Any(b => b.Enabled),
                FlatStyle = definition.Pressed ? FlatStyle.Flat : FlatStyle.Standard,
                Image = definition.StandardIcon as Image,
                TextImageRelation = TextImageRelation.ImageBeforeText,
                Tag = definition,
            };
            new ToolTip().SetToolTip(button, definition.ToolTipText);
            if (splitButtons.Count == 0)
            {
                button.Click += (s, e) => Run(definition.Execute);
                return button;
            }

            ContextMenuStrip menu = new ContextMenuStrip();
            foreach (ButtonDefinition item in splitButtons)
            {
                ToolStripItem entry = menu.Items.Add(item.DisplayName, item.StandardIcon as Image, (s, e) => Run(item.Execute));
                entry.Enabled = item.Enabled;
            }

            // Clicking anywhere on a split button only opens its menu, whereas in the host the
            // main part of a split button runs its shown command and only the arrow opens the
            // list.
            button.Click += (s, e) => menu.Show(button, new System.Drawing.Point(0, button.Height));
            return button;
        }

        /// <summary>The visible dockable windows with their children, as tabs at the right.</summary>
        private void RebuildDock()
        {
            List<DockableWindow> windows = m_application.HostUserInterfaceManager.HostDockableWindows.Items.Where(w => w.Visible).ToList();
            string selected = m_dockTabs.SelectedTab?.Name;
            m_dockTabs.SuspendLayout();
            foreach (TabPage page in m_dockTabs.TabPages.Cast<TabPage>().ToList())
            {
                page.Controls.Clear();
                m_dockTabs.TabPages.Remove(page);
            }

            // Every visible dockable window becomes a tab in one panel at the right, whereas in
            // the host such windows can float or dock at any edge; their children are stretched to
            // fill the tab.
            foreach (DockableWindow window in windows)
            {
                TabPage page = new TabPage(window.Title) { Name = window.InternalName };
                foreach (Control child in window.Children)
                {
                    child.Dock = DockStyle.Fill;
                    page.Controls.Add(child);
                }

                m_dockTabs.TabPages.Add(page);
            }

            int index = m_dockTabs.TabPages.IndexOfKey(selected ?? "");
            if (index >= 0)
            {
                m_dockTabs.SelectedIndex = index;
            }

            m_dockTabs.ResumeLayout();
            m_dock.Visible = windows.Count > 0;
        }

        private sealed class ListItem
        {
            public ListItem(string text, object value)
            {
                Text = text;
                Value = value;
            }

            public string Text { get; }

            public object Value { get; }

            public override string ToString() => Text;
        }
    }
}
