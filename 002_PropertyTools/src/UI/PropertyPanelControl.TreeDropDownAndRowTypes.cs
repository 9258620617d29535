/*
 * Draws and drives a combo-like control whose drop-down lists choices as a tree of bold category
 * nodes and plain value nodes, plus helpers the property panel uses for its editors. Opening the
 * drop-down rebuilds a TreeView from m_listItems, hosts it in a ToolStripDropDown sized to its
 * visible rows, and installs a thread keyboard hook while it is shown. Activating a value node
 * closes the drop-down, stores the value in m_text and raises ValueSelected; activating a category
 * toggles it and keeps the drop-down open. A second thread hook routes Enter and Escape to the
 * panel's apply and escape handlers when focus is inside the panel. Row and group classes hold the
 * controls and layout values of each configured property and group, and ApplyShortcutTextBox turns
 * Enter and Escape into events before the base TextBox sees them.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using PropertyTools.Configuration;
using PropertyTools.Utilities;
namespace PropertyTools.UI;
internal sealed partial class PropertyPanelControl : UserControl
{
    internal sealed partial class CategorizedTreeDropDown : Control
    {
        /// <summary>
        /// Paints the whole control itself: a flat background across the text and arrow areas, a
        /// one-pixel separator, the current text, a chevron, a focus rectangle when focused and
        /// editable, and finally a one-pixel border, which is drawn last so nothing else overwrites
        /// the outer pixels.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // Read-only state selects both colors, so every later brush and pen follows it.
            Color backColor = m_isReadOnly ? ReadOnlyBackColor : TextBackColor;
            Color foreColor = m_isReadOnly ? ReadOnlyForeColor : TextForeColor;

            // Draw editable text area background
            Rectangle textRect = new Rectangle(0, 0, ClientRectangle.Width - ArrowButtonWidth, ClientRectangle.Height);
            using (var textBrush = new SolidBrush(backColor))
            {
                g.FillRectangle(textBrush, textRect);
            }

            // Draw arrow button background (same color as text — no visible separator)
            Rectangle arrowRect = new Rectangle(ClientRectangle.Width - ArrowButtonWidth, 0, ArrowButtonWidth, ClientRectangle.Height);
            using (var arrowBrush = new SolidBrush(backColor))
            {
                g.FillRectangle(arrowBrush, arrowRect);
            }
            // Narrow separator between textbox and button, blended from the background toward the text color
            bool isDarkMode = backColor.GetBrightness() >= 0.5f;
            // isDarkMode is true when the background brightness is 0.5 or more; it then selects a
            // stronger blend toward the text color (18% instead of 10%) for the separator, a fixed
            // gray chevron and a gray border. The separator line is inset 2 pixels from the top
            // and bottom.
            using (var separatorPen = new Pen(isDarkMode ? BlendColor(backColor, foreColor, 0.18f) : BlendColor(backColor, foreColor, 0.10f)))
            {
                g.DrawLine(separatorPen, arrowRect.Left, arrowRect.Top + 2, arrowRect.Left, arrowRect.Bottom - 2);
            }

            // Draw text for editable area
            if (!string.IsNullOrEmpty(m_text))
            {
                // The text is inset 4 pixels on each side and ends in an ellipsis when it does not
                // fit on one line.
                Rectangle textDrawRect = new Rectangle(textRect.Left + 4, textRect.Top, textRect.Width - 8, textRect.Height);
                TextRenderer.DrawText(g, m_text, Font, textDrawRect, foreColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
            }

            // Draw dropdown arrow
            float arrowCenterX = arrowRect.Left + (arrowRect.Width / 2f);
            // The chevron is 7 pixels wide and 4.5 high around the arrow area's center; e.g. a 20
            // by 22 arrow area at x=100 gives center (110, 11) and points (106.5, 8.75), (110,
            // 13.25), (113.5, 8.75).
            float arrowCenterY = arrowRect.Top + (arrowRect.Height / 2f);
            using (var arrowPen = new Pen(isDarkMode ? Color.FromArgb(55, 55, 55) : foreColor, 1.5f))
            {
                arrowPen.StartCap = LineCap.Round;
                arrowPen.EndCap = LineCap.Round;
                arrowPen.LineJoin = LineJoin.Round;
                g.DrawLines(arrowPen, new PointF[]
                {
                    new PointF(arrowCenterX - 3.5f, arrowCenterY - 2.25f),
                    new PointF(arrowCenterX, arrowCenterY + 2.25f),
                    new PointF(arrowCenterX + 3.5f, arrowCenterY - 2.25f)
                });
            }

            // The focus rectangle sits one pixel inside the edge, so the border drawn afterwards
            // does not cover it.
            if (Focused && !m_isReadOnly)
            {
                ControlPaint.DrawFocusRectangle(g, new Rectangle(1, 1, ClientRectangle.Width - 2, ClientRectangle.Height - 2));
            }

            // Draw borders
            var savedBorderRect = ClientRectangle;
            // Four one-pixel strips along the edges form the border; when isDarkMode is false they
            // use the background color and so blend into it.
            using var borderBrush = new SolidBrush(isDarkMode ? Color.FromArgb(118, 118, 118) : backColor);
            g.FillRectangle(borderBrush, 0, 0, savedBorderRect.Width, 1);
            g.FillRectangle(borderBrush, 0, savedBorderRect.Height - 1, savedBorderRect.Width, 1);
            g.FillRectangle(borderBrush, 0, 0, 1, savedBorderRect.Height);
            g.FillRectangle(borderBrush, savedBorderRect.Width - 1, 0, 1, savedBorderRect.Height);
        }

        /// <summary>
        /// Blends color <paramref name="a"/> toward <paramref name="b"/> by a factor <paramref name="t"/> (0 = a, 1 = b).
        /// </summary>
        private static Color BlendColor(Color a, Color b, float t)
        {
            // Each channel moves linearly from a to b; e.g. a white background and black text with
            // t = 0.10 give 255 + (0 - 255) * 0.10 = 229.5, truncated to 229. The clamp only
            // matters for t outside 0 to 1. The result is always opaque, since alpha is not taken
            // from either input.
            int r = (int)(a.R + (b.R - a.R) * t);
            int g = (int)(a.G + (b.G - a.G) * t);
            int bl = (int)(a.B + (b.B - a.B) * t);
            return Color.FromArgb(
                Math.Clamp(r, 0, 255),
                Math.Clamp(g, 0, 255),
                Math.Clamp(bl, 0, 255));
        }

        /// <summary>
        /// Builds a fresh tree and drop-down on every open; an absent or empty item list leaves
        /// nothing shown.
        /// </summary>
        private void OpenDropDown()
        {
            if (m_listItems is null || m_listItems.Count == 0)
            {
                return;
            }

            // Any previous drop-down, tree and hook are torn down first, so at most one of each
            // exists at a time.
            DisposeDropDown();

            BuildTreeView();

            var backColor = m_isReadOnly ? ReadOnlyBackColor : TextBackColor;
            bool isDarkMode = backColor.GetBrightness() >= 0.5f;

            // Padding of 1 with this back color shows as a one-pixel frame around the hosted tree,
            // matching the control's border color.
            m_dropDown = new ToolStripDropDown
            {
                AutoClose = true,
                DropShadowEnabled = true,
                Padding = new Padding(1),
                BackColor = isDarkMode ? Color.FromArgb(118, 118, 118) : backColor
            };

            // Subscribe to events for proper disposal
            m_dropDown.KeyDown += DropDown_KeyDown;
            // Cancelling here swallows exactly one close request after a category toggle; the flag
            // is cleared so the next close goes through.
            m_dropDown.Closing += (_, args) =>
            {
                // Keep the dropdown open after a category node was expanded or collapsed.
                if (m_suppressNextAutoClose)
                {
                    m_suppressNextAutoClose = false;
                    args.Cancel = true;
                }
            };
            // The hook lives only while the drop-down is shown: it is created on Opened and
            // disposed on Closed and in DisposeDropDown, and any earlier one is disposed first so
            // two hooks never run together.
            m_dropDown.Opened += (_, _) =>
            {
                // Create keyboard hook when the dropdown is actually shown.
                m_keyboardHook?.Dispose();
                m_keyboardHook = new TreeDropDownKeyboardHook(this);
            };
            m_dropDown.Closed += (_, _) =>
            {
                m_keyboardHook?.Dispose();
                m_keyboardHook = null;
            };

            // Use ToolStripControlHost to properly host the TreeView in the DropDown
            var treeHost = new ToolStripControlHost(m_treeView!)
            {
                Padding = Padding.Empty,
                Margin = Padding.Empty,
                AutoSize = false
            };

            // AutoSize is off on the host, so its size is set explicitly by ResizeDropDownToTree
            // from the tree's size.
            m_dropDown.Items.Add(treeHost);

            // Set width to match the parent width, but keep a sensible minimum.
            var parentControl = Parent ?? this;
            // Width is the parent's width with a floor of 160 pixels; e.g. a 120-pixel parent
            // gives 160 and a 300-pixel parent gives 300. It must be set before
            // ResizeDropDownToTree, which copies the tree's size to the host.
            int desiredWidth = Math.Max(160, parentControl.Width);
            m_treeView!.Width = desiredWidth;
            ResizeDropDownToTree();

            // Position below the CategorizedTreeDropDown.
            Point dropDownLocation = Parent is not null
                ? Parent.PointToScreen(new Point(Left, Bottom))
                : PointToScreen(new Point(0, Height));

            // The location is the control's bottom-left corner in screen coordinates, converted
            // through the parent when there is one, because Left and Bottom are parent
            // coordinates. Focus then moves to the tree so arrow keys and the hook act on it.
            m_dropDown.Show(dropDownLocation);

            // Give the treeview focus
            m_treeView!.Focus();
        }

        /// <summary>
        /// Can be called repeatedly: each field is checked, released and nulled. The hook goes
        /// first so no key callback reaches a disposed tree, and tree handlers are detached before
        /// the tree is disposed.
        /// </summary>
        private void DisposeDropDown()
        {
            m_keyboardHook?.Dispose();
            m_keyboardHook = null;

            if (m_dropDown is not null && !m_dropDown.IsDisposed)
            {
                m_dropDown.Dispose();
            }
            m_dropDown = null;

            if (m_treeView is not null && !m_treeView.IsDisposed)
            {
                m_treeView.MouseDown -= TreeView_MouseDown;
                m_treeView.KeyDown -= TreeView_KeyDown;
                m_treeView.Dispose();
            }
            m_treeView = null;
        }

        /// <summary>
        /// Sizes the tree to its visible rows plus 4 pixels, capped at 640 pixels or half the
        /// screen's working area, whichever is smaller, and never below one row. E.g. 5 visible
        /// rows of 20 pixels on a 1000-pixel working area: cap min(640, 500) = 500, desired
        /// min(104, 500) = 104, height 104. Called on open and after every category toggle.
        /// </summary>
        private void ResizeDropDownToTree()
        {
            if (m_treeView is null || m_dropDown is null)
            {
                return;
            }

            int visibleRows = CountVisibleNodes(m_treeView.Nodes);
            int rowHeight = m_treeView.ItemHeight;
            int screenHeight = Screen.FromControl(this).WorkingArea.Height;
            int maxHeight = Math.Min(640, screenHeight / 2);
            int desiredHeight = Math.Min((visibleRows * rowHeight) + 4, maxHeight);
            m_treeView.Height = Math.Max(desiredHeight, rowHeight + 4);

            if (m_dropDown.Items.Count > 0 &&
                m_dropDown.Items[0] is ToolStripControlHost host)
            {
                host.Size = m_treeView.Size;
            }
        }

        /// <summary>
        /// Counts rows a user can see: every node at this level plus, recursively, the children of
        /// expanded nodes. Children of a collapsed node are not counted even if they are expanded
        /// themselves.
        /// </summary>
        private static int CountVisibleNodes(TreeNodeCollection nodes)
        {
            int count = 0;
            foreach (TreeNode n in nodes)
            {
                count++;
                if (n.IsExpanded)
                {
                    count += CountVisibleNodes(n.Nodes);
                }
            }
            return count;
        }

        /// <summary>
        /// Creates the tree in two phases: root-level items first, then nested items attached to
        /// category nodes recorded in categoryNodes by Id. Non-category items with a null or empty
        /// Value are left out when m_listOnly is set; categories are always kept.
        /// </summary>
        private void BuildTreeView()
        {
            // Row height is the font height plus 6, but at least 18 pixels; e.g. a 15-pixel font
            // gives 21.
            m_treeView = new TreeView
            {
                BorderStyle = BorderStyle.None,
                FullRowSelect = true,
                HideSelection = false,
                HotTracking = true,
                ShowLines = true,
                ShowPlusMinus = true,
                ShowRootLines = true,
                ShowNodeToolTips = true,
                Indent = 16,
                ItemHeight = Math.Max(18, Font.Height + 6),
                Font = Font,
                BackColor = TextBackColor,
                ForeColor = TextForeColor
            };

            // Build tree structure
            var categoryNodes = new Dictionary<int, TreeNode>();

            foreach (var item in m_listItems!)
            {
                if (item.ParentCategoryId is null)
                {
                    // Root level item
                    if (item.IsCategory)
                    {
                        var categoryNode = new TreeNode(item.Value ?? string.Empty)
                        {
                            Tag = item,
                            NodeFont = UiFontCache.Get(Font, FontStyle.Bold),
                            ToolTipText = item.Value ?? string.Empty
                        };
                        m_treeView.Nodes.Add(categoryNode);
                        categoryNodes[item.Id] = categoryNode;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(item.Value) || !m_listOnly)
                        {
                            var itemNode = new TreeNode(item.Value ?? string.Empty)
                            {
                                Tag = item,
                                ToolTipText = item.Value ?? string.Empty
                            };
                            m_treeView.Nodes.Add(itemNode);
                        }
                    }
                }
            }

            // Add child items to their parent categories, one more nesting level per pass
            for (int pass = 0; pass < 10; pass++)
            {
                // Each pass walks the whole list and attaches items whose parent category already
                // has a node; a category added in one pass lets its children attach later in the
                // same pass if they follow it in the list, otherwise in the next pass. Passes are
                // capped at 10 and stop early when a pass adds nothing. Items
                // whose parent never gets a node are never shown.
                bool addedItem = false;
                foreach (var item in m_listItems!)
                {
                    if (item.ParentCategoryId is not null &&
                        categoryNodes.TryGetValue(item.ParentCategoryId.Value, out var parentNode))
                    {
                        // Only the parent's direct children are checked by Id, which keeps later
                        // passes from adding an item twice.
                        bool alreadyAdded = parentNode.Nodes.Cast<TreeNode>()
                            .Any(n => n.Tag is PropertyPanelListItemDefinition def && def.Id == item.Id);

                        if (!alreadyAdded)
                        {
                            if (item.IsCategory)
                            {
                                var categoryNode = new TreeNode(item.Value ?? string.Empty)
                                {
                                    Tag = item,
                                    NodeFont = UiFontCache.Get(Font, FontStyle.Bold),
                                    ToolTipText = item.Value ?? string.Empty
                                };
                                parentNode.Nodes.Add(categoryNode);
                                categoryNodes[item.Id] = categoryNode;
                                addedItem = true;
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(item.Value) || !m_listOnly)
                                {
                                    var itemNode = new TreeNode(item.Value ?? string.Empty)
                                    {
                                        Tag = item,
                                        ToolTipText = item.Value ?? string.Empty
                                    };
                                    parentNode.Nodes.Add(itemNode);
                                    addedItem = true;
                                }
                            }
                        }
                    }
                }
                if (!addedItem) break; // no nested item was added — stop
            }

            // Find and select the matching node if text is provided
            SelectNodeByValue(m_treeView.Nodes, m_text);

            // Subscribe to events for proper disposal
            m_treeView.MouseDown += TreeView_MouseDown;
            // Handlers are attached after the tree is filled and the initial selection is made;
            // DisposeDropDown detaches the same two.
            m_treeView.KeyDown += TreeView_KeyDown;
        }

        /// <summary>
        /// Depth-first search in tree order for the first non-category node whose Value equals
        /// value by ordinal comparison; a null value matches an item whose Value is null. On a
        /// match it expands only the node's ancestors, selects it, scrolls it into view and returns
        /// true so every caller up the recursion stops.
        /// </summary>
        private bool SelectNodeByValue(TreeNodeCollection nodes, string? value)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Tag is PropertyPanelListItemDefinition item &&
                    !item.IsCategory &&
                    string.Equals(item.Value, value, StringComparison.Ordinal))
                {
                    // Only expand ancestors (not the entire subtree).
                    var parent = node.Parent;
                    while (parent is not null)
                    {
                        parent.Expand();
                        parent = parent.Parent;
                    }

                    if (m_treeView is not null)
                    {
                        m_treeView.SelectedNode = node;
                        node.EnsureVisible();
                    }
                    return true;
                }

                if (SelectNodeByValue(node.Nodes, value))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Handles keys that reach the drop-down itself rather than the tree: Enter activates the
        /// selected node, Escape closes, and arrow keys are passed to the tree as a synthesized
        /// WM_KEYDOWN so its normal navigation and expand/collapse apply. Each handled key is
        /// suppressed so it goes no further.
        /// </summary>
        private void DropDown_KeyDown(object? sender, KeyEventArgs e)
        {
            if (m_treeView is null)
            {
                return;
            }

            if (e.KeyCode == Keys.Enter)
            {
                if (m_treeView.SelectedNode is not null)
                {
                    HandleNodeActivation(m_treeView.SelectedNode);
                }
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                m_dropDown?.Close();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
            {
                // Forward to TreeView for built-in expand/collapse
                m_treeView.Focus();
                var msg = Message.Create(m_treeView.Handle, 0x100 /* WM_KEYDOWN */, (IntPtr)e.KeyValue, IntPtr.Zero);
                m_treeView.PreProcessMessage(ref msg);
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// A left click on a node's row activates it, except on the plus/minus glyph, which is left
        /// to the TreeView's own expand/collapse. Clicks on empty space do nothing.
        /// </summary>
        private void TreeView_MouseDown(object? sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            var hitTest = m_treeView!.HitTest(e.Location);
            if (hitTest.Node is null)
            {
                return;
            }

            // Allow clicking the expand/collapse +/- indicator
            if (hitTest.Location == TreeViewHitTestLocations.PlusMinus)
            {
                return;
            }

            HandleNodeActivation(hitTest.Node);
        }

        /// <summary>
        /// Enter and Escape on the tree mirror DropDown_KeyDown; nothing happens while no node is
        /// selected.
        /// </summary>
        private void TreeView_KeyDown(object? sender, KeyEventArgs e)
        {
            if (m_treeView?.SelectedNode is null)
            {
                return;
            }

            if (e.KeyCode == Keys.Enter)
            {
                HandleNodeActivation(m_treeView.SelectedNode);
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                m_dropDown?.Close();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Shared by the mouse, key and hook paths. A category node toggles between expanded and
        /// collapsed, the drop-down is resized to the new row count, and m_suppressNextAutoClose
        /// cancels the close the click would otherwise cause. A value node closes the drop-down,
        /// stores its Value (null becomes empty) as the text, repaints, takes focus back and raises
        /// ValueSelected last, so handlers see the new text. Nodes without a
        /// PropertyPanelListItemDefinition tag are ignored.
        /// </summary>
        internal void HandleNodeActivation(TreeNode node)
        {
            var item = node?.Tag as PropertyPanelListItemDefinition;
            if (item is null)
            {
                return;
            }

            if (item.IsCategory)
            {
                // Suppress the next auto-close so the dropdown stays open while toggling the category
                m_suppressNextAutoClose = true;

                if (node!.IsExpanded)
                {
                    node.Collapse(false);
                }
                else
                {
                    node.Expand();
                }

                ResizeDropDownToTree();
            }
            else
            {
                var value = item.Value ?? string.Empty;

                m_suppressNextAutoClose = false;
                m_dropDown?.Close(ToolStripDropDownCloseReason.ItemClicked);

                m_text = value;
                Invalidate();

                Focus();

                ValueSelected?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Disposing the control also releases the drop-down, tree and hook it created.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeDropDown();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sends Enter/Return and Space to the tree drop-down through a keyboard hook.
        /// The dropdown is a separate top-level window, so hooking must be done thread-wide.
        /// </summary>
        private sealed class TreeDropDownKeyboardHook : IDisposable
        {
            /// <summary>
            /// WH_KEYBOARD with the current thread id installs a thread-local keyboard hook, so it
            /// sees keys for every window on this UI thread, including the drop-down's own window.
            /// </summary>
            private const int WH_KEYBOARD = 2;
            private const int HC_ACTION = 0;
            private const int VK_RETURN = 0x0D;
            private const int VK_SPACE = 0x20;

            private readonly CategorizedTreeDropDown m_owner;
            /// <summary>
            /// The delegate is kept in a field for the hook's lifetime; the native hook holds only
            /// a function pointer, and a collected delegate would leave it pointing at nothing.
            /// </summary>
            private readonly HookProc m_proc;
            private nint m_hook;

            internal TreeDropDownKeyboardHook(CategorizedTreeDropDown owner)
            {
                m_owner = owner;
                m_proc = Callback;
                m_hook = SetWindowsHookEx(WH_KEYBOARD, m_proc, IntPtr.Zero, GetCurrentThreadId());
            }

            public void Dispose()
            {
                if (m_hook != IntPtr.Zero)
                {
                    UnhookWindowsHookEx(m_hook);
                    m_hook = IntPtr.Zero;
                }
            }

            /// <summary>
            /// Bit 31 of lParam is 0 for key-down messages, including auto-repeat. Enter and Space
            /// key-downs are consumed while the hook exists, even with no selected node. Activation
            /// is posted with BeginInvoke so it runs after the hook returns, and the selection is
            /// checked again because the tree may be gone by then. All other input goes to
            /// CallNextHookEx.
            /// </summary>
            private nint Callback(int nCode, nint wParam, nint lParam)
            {
                if (nCode == HC_ACTION)
                {
                    int key = (int)wParam;
                    bool isKeyDown = (lParam & 0x8000_0000L) == 0L;
                    if (isKeyDown && (key == VK_RETURN || key == VK_SPACE))
                    {
                        if (m_owner.m_treeView?.SelectedNode is not null)
                        {
                            m_owner.BeginInvoke((Action)(() =>
                            {
                                if (m_owner.m_treeView?.SelectedNode is not null)
                                {
                                    m_owner.HandleNodeActivation(m_owner.m_treeView.SelectedNode);
                                }
                            }));
                        }
                        return (nint)1;    // Consume the key.
                    }
                }
                return CallNextHookEx(m_hook, nCode, wParam, lParam);
            }

            private delegate nint HookProc(int nCode, nint wParam, nint lParam);

            [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
            private static extern nint SetWindowsHookEx(int idHook, HookProc lpfn, nint hMod, uint dwThreadId);

            [System.Runtime.InteropServices.DllImport("user32.dll")]
            private static extern bool UnhookWindowsHookEx(nint hhk);

            [System.Runtime.InteropServices.DllImport("user32.dll")]
            private static extern nint CallNextHookEx(nint hhk, int nCode, nint wParam, nint lParam);

            [System.Runtime.InteropServices.DllImport("kernel32.dll")]
            private static extern uint GetCurrentThreadId();
        }
    }

    /// <summary>
    /// Keyboard hook that intercepts Enter/Escape keys at the Win32 message level,
    /// before the ComboBox dropdown can process them.
    /// The owner control must be focused for the hook to trigger.
    /// </summary>
    private sealed class EnterKeyboardHook : IDisposable
    {
        /// <summary>
        /// Unlike the drop-down hook, this one consumes a key only when the matching panel handler
        /// reports it handled; otherwise the key continues down the hook chain and on to its
        /// window.
        /// </summary>
        private const int HC_ACTION = 0;
        private const int VK_RETURN = 0x0D;
        private const int VK_ESCAPE = 0x1B;
        private const int WH_KEYBOARD = 2;

        private readonly PropertyPanelControl m_owner;
        /// <summary>
        /// Held for the hook's lifetime so the delegate the native hook calls stays reachable.
        /// </summary>
        private readonly HookProc m_hookProc;
        private nint m_hookHandle;

        public EnterKeyboardHook(PropertyPanelControl owner)
        {
            m_owner = owner;
            m_hookProc = KeyboardHookCallback;
            m_hookHandle = SetWindowsHookEx(WH_KEYBOARD, m_hookProc, IntPtr.Zero, GetCurrentThreadId());
            PropertyPanelControl.DebugLog($"EnterKeyboardHook installed: handle=0x{m_hookHandle:X}, threadId={GetCurrentThreadId()}");
        }

        public void Dispose()
        {
            if (m_hookHandle != IntPtr.Zero)
            {
                UnhookWindowsHookEx(m_hookHandle);
                PropertyPanelControl.DebugLog("EnterKeyboardHook removed");
                m_hookHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Only key-downs count, and only while the panel's handle exists, since Handle is read for
        /// the focus test. The key belongs to the panel when GetFocus returns the panel itself or
        /// any descendant window per IsChild; e.g. a text box nested anywhere inside the panel
        /// qualifies, a window in another form on the same thread does not.
        /// </summary>
        private nint KeyboardHookCallback(int nCode, nint wParam, nint lParam)
        {
            if (nCode == HC_ACTION)
            {
                int key = (int)wParam;
                bool isKeyDown = (lParam & 0x8000_0000L) == 0L;
                
                // Enter and Escape are intercepted only when the destination editor is focused.
                if (isKeyDown && m_owner.IsHandleCreated)
                {
                    nint focused = GetFocus();
                    bool isMine = focused != IntPtr.Zero &&
                        (focused == m_owner.Handle || IsChild(m_owner.Handle, focused));

                    if (key == VK_RETURN && isMine)
                    {
                        PropertyPanelControl.DebugLog($"Hook VK_RETURN: focused=0x{focused:X}, ownerHandle=0x{m_owner.Handle:X}, isMine={isMine}");
                        bool applied = m_owner.TryApplyFromShortcut();
                        PropertyPanelControl.DebugLog($"Hook VK_RETURN: TryApply={applied}");
                        if (applied)
                        {
                            return (nint)1; // Consume the key, prevent ComboBox from showing dropdown
                        }
                    }
                    else if (key == VK_ESCAPE && isMine)
                    {
                        PropertyPanelControl.DebugLog($"Hook VK_ESCAPE: focused=0x{focused:X}, ownerHandle=0x{m_owner.Handle:X}");
                        bool handled = m_owner.TryEscapeActiveEditor();
                        PropertyPanelControl.DebugLog($"Hook VK_ESCAPE: handled={handled}");
                        if (handled)
                        {
                            return (nint)1;
                        }
                    }
                }
            }
            return CallNextHookEx(m_hookHandle, nCode, wParam, lParam);
        }

        private delegate nint HookProc(int nCode, nint wParam, nint lParam);

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern nint SetWindowsHookEx(int idHook, HookProc lpfn, nint hMod, uint dwThreadId);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(nint hhk);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern nint CallNextHookEx(nint hhk, int nCode, nint wParam, nint lParam);

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern nint GetFocus();

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool IsChild(nint hWndParent, nint hWnd);
    }

    /// <summary>
    /// Holds, for one configured property, its value, its table row and the controls created for
    /// it. Editor and EditorHost are always given; TextBox, CheckBox, ComboBox, TreeDropDown and
    /// the mass and material controls may be null. Property and RowIndex can be reassigned, the
    /// controls cannot.
    /// </summary>
    private sealed class ConfiguredPropertyRow
    {
        public ConfiguredPropertyRow(
        PropertyPanelPropertyValue property,
        int rowIndex,
        Label label,
        PictureBox expressionIndicator,
        Panel editorHost,
        Control editor,
        ApplyShortcutTextBox? textBox,
        CheckBox? checkBox,
        ApplyShortcutComboBox? comboBox,
        Label? massValueLabel,
        Button? massUpdateButton,
        ApplyShortcutComboBox? materialLibraryComboBox = null,
        ApplyShortcutComboBox? materialComboBox = null,
        CategorizedTreeDropDown? treeDropDown = null)
        {
            Property = property;
            RowIndex = rowIndex;
            Label = label;
            ExpressionIndicator = expressionIndicator;
            // The four Applied combo values start at -1 to mark them as not yet set.
            AppliedComboHostWidth = -1;
            AppliedComboHostHeight = -1;
            AppliedComboTopInset = -1;
            AppliedComboHeight = -1;
            EditorHost = editorHost;
            Editor = editor;
            TextBox = textBox;
            CheckBox = checkBox;
            ComboBox = comboBox;
            TreeDropDown = treeDropDown;
            MassValueLabel = massValueLabel;
            MassUpdateButton = massUpdateButton;
            MaterialLibraryComboBox = materialLibraryComboBox;
            MaterialComboBox = materialComboBox;
        }

        internal PropertyPanelPropertyValue Property { get; set; }
        internal int RowIndex { get; set; }
        internal Label Label { get; }
        internal PictureBox ExpressionIndicator { get; }
        internal PictureBox? NotInListIndicator { get; set; }
        internal PictureBox? TypeConflictIndicator { get; set; }
        internal PictureBox? MandatoryBadge { get; set; }
        internal bool MandatoryAccentActive { get; set; }
        internal bool MandatoryAccentPending { get; set; }
        internal bool ExpressionIndicatorHovered { get; set; }
        internal bool IsExpressionEditMode { get; set; }
        internal int AppliedComboHostWidth { get; set; }
        internal int AppliedComboHostHeight { get; set; }
        internal int AppliedComboTopInset { get; set; }
        internal int AppliedComboHeight { get; set; }
        internal Panel EditorHost { get; }
        internal Control Editor { get; }
        internal ApplyShortcutTextBox? TextBox { get; }
        internal CheckBox? CheckBox { get; }
        internal ApplyShortcutComboBox? ComboBox { get; }
        internal CategorizedTreeDropDown? TreeDropDown { get; }
        internal Label? MassValueLabel { get; }
        internal Button? MassUpdateButton { get; }

        /// <summary>Library filter dropdown.</summary>
        internal ApplyShortcutComboBox? MaterialLibraryComboBox { get; }
        /// <summary>Grade list dropdown.</summary>
        internal ApplyShortcutComboBox? MaterialComboBox { get; }
    }

    /// <summary>
    /// Immutable record of one collapsible group: its index, the table row of its header, the
    /// toggle button and label, and the property rows it covers, given as a first global row index
    /// and a count.
    /// </summary>
    private sealed class ConfiguredGroupRow
    {
        public ConfiguredGroupRow(
        int groupIndex,
        int tableRowIndex,
        Button toggleButton,
        Label headerLabel,
        int firstPropertyRowGlobalIndex,
        int propertyRowCount)
        {
            GroupIndex = groupIndex;
            TableRowIndex = tableRowIndex;
            ToggleButton = toggleButton;
            HeaderLabel = headerLabel;
            FirstPropertyRowGlobalIndex = firstPropertyRowGlobalIndex;
            PropertyRowCount = propertyRowCount;
        }

        internal int GroupIndex { get; }
        internal int TableRowIndex { get; }
        internal Button ToggleButton { get; }
        internal Label HeaderLabel { get; }
        internal int FirstPropertyRowGlobalIndex { get; }
        internal int PropertyRowCount { get; }
    }

    /// <summary>
    /// A TextBox that reports Enter and Escape as ApplyShortcutRequested and EscapeRequested
    /// instead of handling them itself, and keeps its caret hidden when read-only.
    /// </summary>
    private sealed class ApplyShortcutTextBox : TextBox
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;
        private const int WM_LBUTTONUP = 0x0202;
        private const int WM_SETFOCUS = 0x0007;
        private const int VK_RETURN = 0x0D;
        private const int VK_ESCAPE = 0x1B;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool HideCaret(nint hWnd);

        public event EventHandler? ApplyShortcutRequested;
        public event EventHandler? EscapeRequested;

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Hide the selection while the control does not have focus.
            HideSelection = true;
        }

        /// <summary>
        /// Escape is declared an input key so its key message is delivered to this control rather
        /// than taken earlier by form-level dialog key processing.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            if ((keyData & Keys.KeyCode) == Keys.Escape)
            {
                return true;
            }

            return base.IsInputKey(keyData);
        }

        protected override void WndProc(ref Message m)
        {
            // Enter and Escape key-downs return before base.WndProc, so the base TextBox never
            // receives them; only the event is raised, whether or not anyone subscribes.
            if (m.Msg == WM_KEYDOWN && (int)m.WParam == VK_RETURN)
            {
                PropertyPanelControl.DebugLog("TextBox.WndProc: VK_RETURN received");
                // Intercept Enter at raw Win32 message level so ComboBox never gets
                // the chance to process it and potentially enter dropdown mode.
                ApplyShortcutRequested?.Invoke(this, EventArgs.Empty);
                return; // DISCARD — do NOT pass to base.WndProc()
            }

            if (m.Msg == WM_KEYDOWN && (int)m.WParam == VK_ESCAPE)
            {
                EscapeRequested?.Invoke(this, EventArgs.Empty);
                return;
            }

            base.WndProc(ref m);

            // WinForms creates/shows an internal editing caret when a TextBox receives focus,
            // even with ReadOnly=true. Keep the caret hidden so it never becomes visible.
            if (ReadOnly)
            {
                // HideCaret runs after base processing of focus, mouse-up and key-up messages, the
                // points where the base control may show the caret again.
                if (m.Msg == WM_SETFOCUS || m.Msg == WM_LBUTTONUP || m.Msg == WM_KEYUP)
                {
                    HideCaret(Handle);
                }
            }
        }
    }
}
