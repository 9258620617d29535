/*
 * Implements a drop-down list for a property panel by intercepting the Win32 messages of a
 * WinForms ComboBox and painting over its default drawing, and also holds the panel's layout
 * settings. WndProc is the hub: it swallows input when read-only, turns Enter, Escape and Tab into
 * events or selection changes, blocks the mouse wheel, pins the colours of the edit child, and
 * after a flat-style paint draws the face, arrow and border itself. In DropDown style, a
 * NativeWindow subclass on the internal edit hwnd rewrites selection requests, and it is re-bound
 * whenever that hwnd may have been recreated. RefreshVisualState clears stray edit selections once
 * at once and then over a few queued message-loop passes, and Begin/EndProgrammaticUpdate wrap
 * bulk changes with redraw switched off.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

#endregion

namespace PropertyTools.UI
{
    internal sealed partial class PropertyPanelControl : UserControl
    {
        /// <summary>
        /// Callback shape that fills two lists of picker entries, a standard set and a custom set,
        /// through out parameters instead of a return value.
        /// </summary>
        internal delegate void ExpressionPickerSourceProbeDelegate(
            out IReadOnlyList<ExpressionPickerDialog.PropertyEntry> standardEntries,
            out IReadOnlyList<ExpressionPickerDialog.PropertyEntry> customEntries);

        /// <summary>
        /// Names the alignment cases a property label can use: the default case, next to a text
        /// editor, or next to a combo editor.
        /// </summary>
        private enum PropertyLabelAlignmentMode
        {
            Default,
            TextEditor,
            ComboEditor
        }

        /// <summary>
        /// ComboBox whose input and painting are reworked at the message level; most members act
        /// only once the native handle exists and return early before that.
        /// </summary>
        private sealed class ApplyShortcutComboBox : ComboBox
        {
            // Win32 messages
            private const int WM_KEYDOWN = 0x0100;
            private const int WM_PAINT = 0xF;
            private const int WM_SETREDRAW = 0x0B;
            private const int WM_LBUTTONDOWN = 0x0201;
            private const int WM_LBUTTONDBLCLK = 0x0203;
            private const int WM_CTLCOLOREDIT = 0x0133;
            private const int WM_MOUSEWHEEL = 0x020A;
            private const int VK_RETURN = 0x0D;
            private const int VK_ESCAPE = 0x1B;
            private const int VK_TAB = 0x09;

            // Win32 constants for reading/writing the internal ComboBox edit text
            // independently of the WinForms SelectedIndex state machine.
            private const int CB_SETEDITSEL      = 0x0142; // Sets the selection in the combo edit field
            private const uint GW_CHILD          = 5;
            private const int EM_GETSEL          = 0x00B0;
            private const int EM_SETSEL          = 0x00B1;
            private const int EM_SCROLLCARET     = 0x00B7;

            /// <summary>
            /// Number of queued refresh passes that RefreshVisualState runs after its immediate
            /// pass.
            /// </summary>
            private const int VisualRefreshPassCount = 3;

            /// <summary>
            /// Nesting depth of BeginProgrammaticUpdate calls; redraw is switched off when it goes
            /// from 0 to 1 and back on when it returns to 0.
            /// </summary>
            private int m_programmaticUpdateSuspendCount;
            /// <summary>
            /// Refresh passes still to run. Every queued callback reads and decrements this shared
            /// counter, and it is set to 0 when the control can no longer be refreshed.
            /// </summary>
            private int m_visualRefreshPassesPending;

            [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
            private static extern IntPtr CreateSolidBrush(int crColor);
            [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
            private static extern bool DeleteObject(IntPtr hObject);
            [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
            private static extern int SetTextColor(IntPtr hdc, int crColor);
            [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
            private static extern int SetBkColor(IntPtr hdc, int crColor);

            [DllImport("user32.dll")]
            private static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

            [DllImport("user32.dll")]
            private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            private static extern bool SetWindowTextW(IntPtr hWnd, string lpString);

            /// <summary>
            /// Packs a Color into a Win32 COLORREF (0x00BBGGRR), dropping alpha; for example
            /// R=0x12, G=0x34, B=0x56 gives 0x563412.
            /// </summary>
            private static int ToWin32Color(Color c) =>
                c.R | (c.G << 8) | (c.B << 16);

            /// <summary>
            /// GDI brush returned for WM_CTLCOLOR* messages. The control owns it and deletes it
            /// when the colour changes or on Dispose, because Windows keeps using the returned
            /// brush after the message is handled.
            /// </summary>
            private IntPtr m_editBgBrush = IntPtr.Zero;
            private Color m_editBgBrushColor = Color.Empty;

            /// <summary>
            /// Returns the cached brush and only creates a new one when none exists or the
            /// requested colour differs, so repeated colour messages with the same colour allocate
            /// nothing.
            /// </summary>
            private IntPtr GetOrCreateEditBrush(Color color)
            {
                if (m_editBgBrush == IntPtr.Zero || color != m_editBgBrushColor)
                {
                    // Delete the old brush before replacing it so each colour change does not leak
                    // a GDI object.
                    if (m_editBgBrush != IntPtr.Zero)
                    {
                        DeleteObject(m_editBgBrush);
                    }
                    m_editBgBrush = CreateSolidBrush(ToWin32Color(color));
                    m_editBgBrushColor = color;
                }
                return m_editBgBrush;
            }

            /// <summary>
            /// The unmanaged brush is freed on both the disposing and the finalizer path, while the
            /// managed subclass object is only released when disposing is true.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (m_editBgBrush != IntPtr.Zero)
                {
                    DeleteObject(m_editBgBrush);
                    m_editBgBrush = IntPtr.Zero;
                }
                if (disposing)
                {
                    m_editSubclass?.ReleaseHandle();
                    m_editSubclass = null;
                }
                base.Dispose(disposing);
            }

            public event EventHandler ApplyShortcutRequested;
            public event EventHandler EscapeRequested;

            public bool IsReadOnly { get; set; }
            public bool HasCategoryItems { get; set; }
            public bool AllowScrollWheel { get; set; }
            public HashSet<int> ExpandedCategoryIds { get; } = new();

            /// <summary>
            /// Normal (non-hover) background colour of the combo. Required for the arrow block
            /// because <see cref="ComboBox.BackColor"/> is replaced by <c>HoverBackColor</c> on hover,
            /// which would otherwise produce a visible grey arrow-block on mouse-over.
            /// </summary>
            public Color NormalBackColor { get; set; } = SystemColors.Window;

            /// <summary>
            /// True when the current Text does NOT correspond to any selectable Items entry
            /// (e.g. a font name not installed, a color name/hex not in the list). Drives the
            /// non-selected arrow-block style in <see cref="PaintCustomArrow"/>.
            /// </summary>
            public bool NotInList { get; set; }

            /// <summary>
            /// Optional display text to paint over the opaque combo head. This is used when the
            /// selected item is a divider/separator, whose stored value must stay unchanged but should
            /// not appear as an actionable closed-face value.
            /// </summary>
            public string NotInListDisplayText { get; set; }

            /// <summary>
            /// True when the internal edit child should NOT paint a selection highlight:
            /// DropDown style, popup closed and the combo not focused.
            /// </summary>
            private bool ShouldSuppressEditChildSelection =>
                DropDownStyle == ComboBoxStyle.DropDown && !DroppedDown && !Focused;

            /// <summary>
            /// Calls must be paired with EndProgrammaticUpdate. When no handle exists, nothing is
            /// counted, and the matching End call then finds the count at 0 and does nothing.
            /// </summary>
            public void BeginProgrammaticUpdate()
            {
                if (!IsHandleCreated)
                {
                    return;
                }

                // Only the outermost call switches redraw off; nested calls just raise the count.
                if (m_programmaticUpdateSuspendCount++ == 0)
                {
                    SendMessage(Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
                }
            }

            /// <summary>
            /// The guard on a count of 0 keeps an unmatched End call from driving the counter
            /// negative or switching redraw on early.
            /// </summary>
            public void EndProgrammaticUpdate()
            {
                if (!IsHandleCreated || m_programmaticUpdateSuspendCount <= 0)
                {
                    return;
                }

                m_programmaticUpdateSuspendCount--;
                if (m_programmaticUpdateSuspendCount == 0)
                {
                    // Ensure the internal edit child is attached BEFORE the selection
                    // wipe below, so the wipe lands on the live edit hwnd.
                    if (DropDownStyle == ComboBoxStyle.DropDown)
                    {
                        ReattachEditChildSubclassIfChanged();
                        SuppressEditSelectionHighlight();
                    }

                    // Redraw is switched back on before Invalidate, so the invalidation actually
                    // produces a repaint of everything that changed while drawing was suspended.
                    SendMessage(Handle, WM_SETREDRAW, new IntPtr(1), IntPtr.Zero);
                    Invalidate();
                }
            }

            /// <summary>
            /// Runs one pass at once and then up to VisualRefreshPassCount queued passes. When the
            /// control is hidden, only the immediate pass runs.
            /// </summary>
            public void RefreshVisualState()
            {
                if (!IsHandleCreated)
                {
                    return;
                }

                ApplyImmediateVisualState();
                if (!Visible)
                {
                    return;
                }

                // Tops the pending count back up to the maximum instead of adding to it. Calling
                // this again while passes are pending resets the count to 3 and does not raise it
                // to 4 or more.
                if (m_visualRefreshPassesPending < VisualRefreshPassCount)
                {
                    m_visualRefreshPassesPending = VisualRefreshPassCount;
                }

                ScheduleDeferredVisualRefresh();
            }

            /// <summary>
            /// Single immediate pass with no queued follow-ups.
            /// </summary>
            private void RefreshVisualStateImmediate()
            {
                if (!IsHandleCreated)
                {
                    return;
                }

                ApplyImmediateVisualState();
            }

            private void ApplyImmediateVisualState()
            {
                // DropDown + popup closed: clear any selection in the edit child so a stray
                // selection doesn't turn into a permanent highlight.
                if (DropDownStyle == ComboBoxStyle.DropDown && !DroppedDown)
                {
                    SuppressEditSelectionHighlight();
                }
                Invalidate();
            }

            /// <summary>
            /// Queues one pass with BeginInvoke. Each pass queues the next only after it has run,
            /// so the passes land on separate turns of the message loop and not all at once.
            /// </summary>
            private void ScheduleDeferredVisualRefresh()
            {
                if (!IsHandleCreated || !Visible || m_visualRefreshPassesPending <= 0)
                {
                    return;
                }

                BeginInvoke(new Action(() =>
                {
                    // The control may have been hidden, disposed or lost its handle between
                    // queuing and running; zeroing the counter stops the whole chain.
                    if (!IsHandleCreated || IsDisposed || !Visible || m_visualRefreshPassesPending <= 0)
                    {
                        m_visualRefreshPassesPending = 0;
                        return;
                    }

                    m_visualRefreshPassesPending--;
                    ApplyImmediateVisualState();

                    if (m_visualRefreshPassesPending > 0)
                    {
                        ScheduleDeferredVisualRefresh();
                    }
                }));
            }

            /// <summary>
            /// Clears the highlight in two steps: a combo-level CB_SETEDITSEL, then a direct check
            /// on the edit child in case a selection is still reported there.
            /// </summary>
            private void SuppressEditSelectionHighlight()
            {
                if (!IsHandleCreated)
                {
                    return;
                }

                // Tell the combo box and its internal edit that nothing is selected.
                SendMessage(Handle, CB_SETEDITSEL, IntPtr.Zero, new IntPtr(-1));

                // Also clear via the internal edit child directly when it still
                // reports a selection, and scroll the caret into view.
                IntPtr editHwnd = GetWindow(Handle, GW_CHILD);
                if (editHwnd == IntPtr.Zero)
                {
                    return;
                }

                // EM_GETSEL packs the start into the low 16 bits and the end into the high 16
                // bits; for example 0x00050002 means start 2 and end 5, a non-empty selection that
                // is then collapsed to 0.
                int packed = (int)SendMessage(editHwnd, EM_GETSEL, IntPtr.Zero, IntPtr.Zero).ToInt64();
                int selStart = packed & 0xFFFF;
                int selEnd   = (packed >> 16) & 0xFFFF;
                // Only send the clear and scroll messages when there is a real selection, so an
                // empty selection does not make needless changes to the caret.
                if (selEnd > selStart)
                {
                    SendMessage(editHwnd, EM_SETSEL, IntPtr.Zero, IntPtr.Zero);
                    SendMessage(editHwnd, EM_SCROLLCARET, IntPtr.Zero, IntPtr.Zero);
                }
            }

            /// <summary>
            /// Collapse the visible selection on the internal edit child WITHOUT clearing the
            /// value: set the selection to 0 and scroll back to the start so the value
            /// renders from its beginning.
            /// </summary>
            private void ResetEditScrollToStart()
            {
                if (!IsHandleCreated)
                {
                    return;
                }
                IntPtr editHwnd = GetWindow(Handle, GW_CHILD);
                if (editHwnd == IntPtr.Zero)
                {
                    return;
                }
                SendMessage(editHwnd, EM_SETSEL, IntPtr.Zero, IntPtr.Zero);
                SendMessage(editHwnd, EM_SCROLLCARET, IntPtr.Zero, IntPtr.Zero);
            }

            protected override void OnVisibleChanged(EventArgs e)
            {
                base.OnVisibleChanged(e);
                if (Visible && IsHandleCreated)
                {
                    RefreshVisualState();
                }
            }

            /// <summary>
            /// The edit child exists only in DropDown style, so the subclass is attached only then;
            /// the refresh that follows clears any selection the new handle starts with.
            /// </summary>
            protected override void OnHandleCreated(EventArgs e)
            {
                base.OnHandleCreated(e);
                if (DropDownStyle == ComboBoxStyle.DropDown)
                {
                    AttachEditChildSubclass();
                }
                RefreshVisualState();
            }

            /// <summary>
            /// The subclass is released before the base handler so it is not left bound to an edit
            /// hwnd that is being destroyed.
            /// </summary>
            protected override void OnHandleDestroyed(EventArgs e)
            {
                m_editSubclass?.ReleaseHandle();
                m_editSubclass = null;
                base.OnHandleDestroyed(e);
            }

            // ----- internal edit-child NativeWindow subclass ----------------
            // Intercepts EM_SETSEL on the edit child and replaces it with an empty
            // selection while the owner wants selection highlighting suppressed.

            private sealed class EditChildSubclass : NativeWindow
            {
                /// <summary>
                /// Private copy of the message value, because this nested class checks it in its
                /// own WndProc.
                /// </summary>
                private const int EM_SETSEL = 0x00B1;
                private readonly ApplyShortcutComboBox m_owner;

                internal EditChildSubclass(ApplyShortcutComboBox owner)
                {
                    m_owner = owner;
                }

                /// <summary>
                /// When the owner is suppressing selection, every EM_SETSEL, whatever range it asks
                /// for, is replaced by a 0-to-0 selection. All other messages pass through
                /// unchanged.
                /// </summary>
                protected override void WndProc(ref Message m)
                {
                    if (m.Msg == EM_SETSEL && m_owner.ShouldSuppressEditChildSelection)
                    {
                        // A new message is built on the edit child's own handle so only the range
                        // changes and the rest of the call still reaches the edit control.
                        var clear = Message.Create(Handle, EM_SETSEL, IntPtr.Zero, IntPtr.Zero);
                        base.WndProc(ref clear);
                        return;
                    }

                    base.WndProc(ref m);
                }
            }

            /// <summary>
            /// Subclass bound to the current edit child. It is null before the first attach, after
            /// the handle is destroyed and after disposal.
            /// </summary>
            private EditChildSubclass m_editSubclass;

            /// <summary>
            /// Binds unconditionally, even when the subclass already holds the same hwnd. The
            /// instance is reused, and any old binding is released first so one instance is bound
            /// to only one window at a time.
            /// </summary>
            private void AttachEditChildSubclass()
            {
                IntPtr childHwnd = GetWindow(Handle, GW_CHILD);
                if (childHwnd == IntPtr.Zero)
                {
                    return;
                }
                if (m_editSubclass == null)
                {
                    m_editSubclass = new EditChildSubclass(this);
                }
                else
                {
                    m_editSubclass.ReleaseHandle();
                }
                m_editSubclass.AssignHandle(childHwnd);
            }

            /// <summary>
            /// Re-bind the subclass to whichever hwnd <c>GetWindow(GW_CHILD)</c>
            /// currently returns, if that hwnd differs from the one we're attached to.
            /// WinForms can recreate the internal edit hwnd; a stale subclass would
            /// otherwise miss every message destined for the live edit.
            /// </summary>
            private void ReattachEditChildSubclassIfChanged()
            {
                // GetWindow with GW_CHILD returns the combo's first child window, which is treated
                // as the edit control; when there is none, nothing is bound.
                IntPtr live = GetWindow(Handle, GW_CHILD);
                if (live == IntPtr.Zero)
                {
                    return;
                }
                // Already attached to the live hwnd: return early so an intact binding is not
                // churned.
                if (m_editSubclass != null && m_editSubclass.Handle == live)
                {
                    return;
                }
                if (m_editSubclass == null)
                {
                    m_editSubclass = new EditChildSubclass(this);
                }
                else
                {
                    m_editSubclass.ReleaseHandle();
                }
                m_editSubclass.AssignHandle(live);
            }

            /// <summary>
            /// Closing the list moves the combo back to the state where selection is suppressed, so
            /// the stray highlight left by the popup is cleared.
            /// </summary>
            protected override void OnDropDownClosed(EventArgs e)
            {
                base.OnDropDownClosed(e);
                RefreshVisualState();
            }

            protected override void OnResize(EventArgs e)
            {
                base.OnResize(e);

                // A resize may come with a recreated internal edit hwnd; re-attaching here
                // keeps the subclass bound to whichever hwnd is currently the live edit child.
                if (DropDownStyle == ComboBoxStyle.DropDown && IsHandleCreated)
                {
                    ReattachEditChildSubclassIfChanged();
                }
                // The immediate call clears the selection on its own; RefreshVisualState then runs
                // another immediate pass and schedules the queued passes.
                RefreshVisualStateImmediate();
                RefreshVisualState();
            }

            protected override void OnLostFocus(EventArgs e)
            {
                base.OnLostFocus(e);
                RefreshVisualState();
            }

            /// <summary>
            /// Masking to the low 16 bits removes modifier flags, so Escape with Shift or Ctrl is
            /// also treated as an input key and reaches WndProc as WM_KEYDOWN instead of being
            /// handled as a dialog key.
            /// </summary>
            protected override bool IsInputKey(Keys keyData)
            {
                if (((int)keyData & 0xFFFF) == VK_ESCAPE)
                {
                    return true;
                }

                return base.IsInputKey(keyData);
            }

            protected override void WndProc(ref Message m)
            {
                // Read-only mode returns before the Enter, Escape and Tab handling below, so in
                // this mode no key press raises ApplyShortcutRequested or EscapeRequested.
                if (IsReadOnly)
                {
                    // Only consume clicks and key presses that would open or change the list.
                    // Scroll-wheel and drag operations are NOT consumed.
                    if (m.Msg == WM_LBUTTONDOWN || m.Msg == WM_LBUTTONDBLCLK || m.Msg == WM_KEYDOWN)
                    {
                        return;
                    }
                }

                // With the list closed, Enter raises ApplyShortcutRequested and is swallowed. With
                // the list open in DropDownList style it falls through to the default handling.
                if (m.Msg == WM_KEYDOWN && (int)m.WParam == VK_RETURN)
                {
                    DebugLog($"ComboBox.WndProc: VK_RETURN received, DroppedDown={DroppedDown}");
                    if (!DroppedDown)
                    {
                        ApplyShortcutRequested?.Invoke(this, EventArgs.Empty);
                        return; // consume
                    }
                    // Dropdown is open. DropDown: the user was typing, so commit the
                    // typed text via ApplyShortcutRequested.
                    if (DropDownStyle == ComboBoxStyle.DropDown)
                    {
                        // Resolve typed text. If the tail of the current text is
                        // highlighted (auto-completed), strip the highlighted range and
                        // commit only what the user typed before it.
                        string rawText = Text;
                        // Auto-completed text is selected up to the end of the string. For
                        // example, with Text "Arial Black" and the user typing "Ari",
                        // SelectionStart is 3 and SelectionLength is 8, and 3+8 equals the length
                        // 11, so typedText becomes "Ari". A selection that does not reach the end
                        // leaves the full text.
                        string typedText = (SelectionLength > 0 && (SelectionStart + SelectionLength) == rawText.Length)
                            ? rawText.Substring(0, SelectionStart)
                            : rawText;

                        PropertyTools.Utilities.PropertyToolsLog.WriteAlways(
                            "ApplyShortcutComboBox",
                            $"ENTER: rawText='{rawText}'  selStart={SelectionStart}  selLen={SelectionLength}  => typedText='{typedText}'  droppedDown={DroppedDown}");

                        // The list is closed and the index cleared before the text is written, so
                        // a later change of selection cannot overwrite the typed text with an
                        // item's text.
                        DroppedDown = false;
                        SelectedIndex = -1;

                        // Write typedText straight into the edit child; fall back to Text
                        // when there is no edit child.
                        IntPtr editHwnd = GetWindow(Handle, GW_CHILD);
                        PropertyTools.Utilities.PropertyToolsLog.WriteAlways(
                            "ApplyShortcutComboBox",
                            $"ENTER: editHandle={editHwnd}  writing SetWindowTextW('{typedText}')");
                        if (editHwnd != IntPtr.Zero)
                        {
                            SetWindowTextW(editHwnd, typedText);
                        }
                        else
                        {
                            this.Text = typedText;
                        }
                        // Places the caret after the committed text with no highlight before the
                        // event handlers read the value.
                        SelectionStart = typedText.Length;
                        SelectionLength = 0;
                        PropertyTools.Utilities.PropertyToolsLog.WriteAlways(
                            "ApplyShortcutComboBox",
                            $"ENTER: after set Text='{Text}'  selStart={SelectionStart}  selLen={SelectionLength}  selIdx={SelectedIndex}");

                        ApplyShortcutRequested?.Invoke(this, EventArgs.Empty);
                        return; // consume
                    }
                }

                // Escape closes an open list and always raises EscapeRequested, whether the list
                // was open or not.
                if (m.Msg == WM_KEYDOWN && (int)m.WParam == VK_ESCAPE)
                {
                    if (DroppedDown)
                    {
                        DroppedDown = false;
                    }

                    EscapeRequested?.Invoke(this, EventArgs.Empty);
                    return; // consume
                }

                // Tab while the dropdown is open selects the first item and closes the list.
                if (m.Msg == WM_KEYDOWN && (int)m.WParam == VK_TAB && DroppedDown)
                {
                    // On an empty list no index is set, which avoids an out-of-range
                    // SelectedIndex.
                    if (Items.Count > 0)
                    {
                        SelectedIndex = 0;
                    }
                    DroppedDown = false;
                    // Fall through so Windows still moves focus to the next control.
                }

                // Suppress mouse-wheel-driven selection changes while the dropdown
                // is closed, so scrolling the panel over a combo doesn't silently
                // change the property value.
                if (m.Msg == WM_MOUSEWHEEL && !AllowScrollWheel && !DroppedDown)
                {
                    // Returning without calling base means the default wheel handling never runs,
                    // so the selected item stays put. An open list still scrolls.
                    m.Result = IntPtr.Zero;
                    return;
                }

                // wParam is the HDC of the edit child. Setting its text and background colours and
                // returning a brush makes the edit follow BackColor and ForeColor, including hover
                // colours, instead of the system colours.
                if (m.Msg == WM_CTLCOLOREDIT && DropDownStyle == ComboBoxStyle.DropDown)
                {
                    // Pin the internal EDIT child's background/foreground colours to the
                    // combo's colours before the default dispatch.
                    var editBkg = BackColor;
                    var editFor = ForeColor;
                    SetBkColor(m.WParam, ToWin32Color(editBkg));
                    SetTextColor(m.WParam, ToWin32Color(editFor));
                    m.Result = GetOrCreateEditBrush(editBkg);
                    return;
                }
                // DropDownList has no edit child, so the same colour pinning is applied through
                // WM_CTLCOLORSTATIC and shares the one cached brush.
                if (m.Msg == 0x0138 /* WM_CTLCOLORSTATIC */ && DropDownStyle == ComboBoxStyle.DropDownList)
                {
                    var staticBackColor = BackColor;
                    var staticForeColor = ForeColor;
                    SetBkColor(m.WParam, ToWin32Color(staticBackColor));
                    SetTextColor(m.WParam, ToWin32Color(staticForeColor));
                    m.Result = GetOrCreateEditBrush(staticBackColor);
                    return;
                }
                if (m.Msg == 0x0210 /* WM_PARENTNOTIFY */)
                {
                    // The low word of wParam gives the event; a child-creation notice in DropDown
                    // style means a new edit hwnd may exist, so the subclass is moved to it.
                    if ((m.WParam.ToInt32() & 0xFFFF) == 0x01 /* WM_CREATE */ && DropDownStyle == ComboBoxStyle.DropDown)
                    {
                        ReattachEditChildSubclassIfChanged();
                    }
                }

                base.WndProc(ref m);

                // Checked after base so the focus change has taken effect before the refresh reads
                // Focused.
                if (m.Msg == 0x7 /* WM_SETFOCUS */)
                {
                    RefreshVisualState();
                }

                // The custom drawing runs after base has painted, drawing over the default result
                // with a Graphics taken from the window, and only in Flat style.
                if (m.Msg == WM_PAINT && FlatStyle == FlatStyle.Flat)
                {
                    // DropDownList always gets the opaque face; DropDown only while closed
                    // and unfocused.
                    if (DropDownStyle == ComboBoxStyle.DropDownList || ShouldPaintDropDownClosedFace())
                    {
                        PaintClosedFace();
                    }
                    PaintCustomArrow();
                    PaintCustomBorder();
                }
            }

            /// <summary>
            /// Same test as ShouldSuppressEditChildSelection: the opaque face is only drawn when
            /// the edit child is not being used for typing.
            /// </summary>
            private bool ShouldPaintDropDownClosedFace()
            {
                return DropDownStyle == ComboBoxStyle.DropDown && !DroppedDown && !Focused;
            }

            /// <summary>
            /// Paints the combo edit head over the internal renderer.
            /// DropDownList uses the selected item's value; DropDown uses the
            /// live edit text.
            /// </summary>
            private void PaintClosedFace()
            {
                // The face leaves out the arrow block on the right, whose width is the system
                // vertical scrollbar width. For a client width of 200 and a scrollbar width of 17,
                // the face is 183 wide and the text box runs from x=4 with width 175.
                int scrollWidth = SystemInformation.VerticalScrollBarWidth;
                var innerRect = new Rectangle(
                    ClientRectangle.Left,
                    ClientRectangle.Top,
                    ClientRectangle.Width - scrollWidth,
                    ClientRectangle.Height);

                try
                {
                    // Any exception while drawing is caught and passed to DebugLog, so a failed
                    // paint never escapes from WndProc.
                    using (var g = Graphics.FromHwnd(Handle))
                    {
                        using (var fillBrush = new SolidBrush(BackColor))
                        {
                            g.FillRectangle(fillBrush, innerRect);

                            string displayText = GetClosedFaceDisplayText();
                            if (!string.IsNullOrEmpty(displayText))
                            {
                                var textBounds = new Rectangle(innerRect.Left + 4, innerRect.Top, innerRect.Width - 8, innerRect.Height);
                                TextRenderer.DrawText(
                                    g,
                                    displayText,
                                    Font,
                                    textBounds,
                                    ForeColor,
                                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugLog($"ComboBox.PaintClosedFace failed: {ex.Message}");
                }
            }

            /// <summary>
            /// Order of precedence: the override text, then the live Text in DropDown style, then
            /// the selected item, then Text as the last resort. The result is never null.
            /// </summary>
            private string GetClosedFaceDisplayText()
            {
                if (!string.IsNullOrEmpty(NotInListDisplayText))
                {
                    return NotInListDisplayText;
                }

                if (DropDownStyle == ComboBoxStyle.DropDown)
                {
                    return Text ?? string.Empty;
                }

                // The bounds check covers a SelectedIndex of -1 and an index left out of range by
                // changes to Items.
                if (SelectedIndex >= 0 && SelectedIndex < Items.Count)
                {
                    // For a ComboListItem the face shows its Value; other items use ToString.
                    if (Items[SelectedIndex] is ComboListItem listItem)
                    {
                        return listItem.Value ?? string.Empty;
                    }

                    return Items[SelectedIndex]?.ToString() ?? string.Empty;
                }

                return Text ?? string.Empty;
            }

            /// <summary>
            /// Paints the arrow block on the right edge: a solid fill, a thin divider
            /// line and a chevron arrow.
            /// </summary>
            private void PaintCustomArrow()
            {
                // The arrow block takes the rightmost scrollbar-width strip, exactly the part
                // PaintClosedFace leaves out, so the two areas together cover the client area
                // without overlap.
                int scrollWidth = SystemInformation.VerticalScrollBarWidth;
                var arrowRect = new Rectangle(
                    ClientRectangle.Right - scrollWidth,
                    ClientRectangle.Top,
                    scrollWidth,
                    ClientRectangle.Height);

                try
                {
                    using (var g = Graphics.FromHwnd(Handle))
                    {
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                        // When the current value is NOT in the combo's Items, the block paints
                        // with NormalBackColor.
                        bool isReadOnly = NotInList;

                        // When in-list, paint this.BackColor so the arrow blends with the combo body.
                        Color blockColor = isReadOnly ? NormalBackColor : BackColor;

                        using (var fillBrush = new SolidBrush(blockColor))
                        {
                            g.FillRectangle(fillBrush, arrowRect);

                            // Use the block's actual fill for the divider contrast.
                            bool blockIsBright = blockColor.GetBrightness() >= 0.5f;
                            using (var dividerPen = new Pen(
                                blockIsBright
                                    ? BlendColor(blockColor, ForeColor, 0.18f)
                                    : BlendColor(blockColor, ForeColor, 0.10f),
                                1))
                            {
                                // The divider is inset 2 pixels from top and bottom.
                                g.DrawLine(
                                    dividerPen,
                                    arrowRect.Left,
                                    arrowRect.Top + 2,
                                    arrowRect.Left,
                                    arrowRect.Bottom - 2);

                                // A thin two-stroke open chevron, centered in the block.
                                float cx = arrowRect.Left + arrowRect.Width / 2f;
                                // The chevron is 7 pixels wide and 4.5 tall around the centre. For
                                // a block at x=183, 17 wide and 21 high, the centre is (191.5,
                                // 10.5) and the points are (188, 8.25), (191.5, 12.75) and (195,
                                // 8.25).
                                float cy = arrowRect.Top + arrowRect.Height / 2f;
                                // Bright blocks get a fixed dark grey arrow; dark blocks use
                                // ForeColor so the arrow stays visible.
                                Color arrowNormalColor = blockIsBright
                                    ? Color.FromArgb(55, 55, 55)
                                    : ForeColor;
                                using (var arrowPen = new Pen(arrowNormalColor, 1.5f)
                                {
                                    StartCap = System.Drawing.Drawing2D.LineCap.Round,
                                    EndCap = System.Drawing.Drawing2D.LineCap.Round,
                                    LineJoin = System.Drawing.Drawing2D.LineJoin.Round,
                                })
                                {
                                    g.DrawLines(
                                        arrowPen,
                                        new[]
                                        {
                                            new PointF(cx - 3.5f, cy - 2.25f),
                                            new PointF(cx,        cy + 2.25f),
                                            new PointF(cx + 3.5f, cy - 2.25f),
                                        });
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugLog($"ComboBox.PaintCustomArrow failed: {ex.Message}");
                }
            }

            /// <summary>
            /// Paints a one-pixel border around the combo: grey on bright backgrounds,
            /// the background colour otherwise.
            /// </summary>
            private void PaintCustomBorder()
            {
                Rectangle rect = ClientRectangle;
                // A 1-pixel or smaller client area is skipped, because the edge strips would
                // overlap or have no room.
                if (rect.Width <= 1 || rect.Height <= 1)
                {
                    return;
                }

                // Bright backgrounds get a fixed grey border. On dark backgrounds the border
                // equals BackColor, so the edge blends into the body.
                Color borderColor = BackColor.GetBrightness() >= 0.5f
                    ? Color.FromArgb(118, 118, 118)
                    : BackColor;
                try
                {
                    using (var g = Graphics.FromHwnd(Handle))
                    {
                        using (var borderBrush = new SolidBrush(borderColor))
                        {
                            // Top, bottom, left and right strips, each 1 pixel thick, drawn with
                            // FillRectangle so the pixels line up exactly.
                            g.FillRectangle(borderBrush, 0, 0, rect.Width, 1);
                            g.FillRectangle(borderBrush, 0, rect.Height - 1, rect.Width, 1);
                            g.FillRectangle(borderBrush, 0, 0, 1, rect.Height);
                            g.FillRectangle(borderBrush, rect.Width - 1, 0, 1, rect.Height);
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugLog($"ComboBox.PaintCustomBorder failed: {ex.Message}");
                }
            }
        }
    }

    /// <summary>
    /// Plain store of the panel's saved layout settings. It has no behaviour, and every value
    /// except HideScrollbar starts at its type's default.
    /// </summary>
    internal sealed class PropertyPanelLayoutState
    {
        public int LabelColumnWidth { get; set; }
        public bool ShowDocumentCategory { get; set; }
        public bool ApplyPropertiesAutomatically { get; set; }
        public bool ShowPreview { get; set; }
        /// <summary>
        /// Nullable, so a stored size of 0 can be told apart from no size at all.
        /// </summary>
        public int? PreviewSize { get; set; }
        public bool UserClosed { get; set; }
        public bool Visible { get; set; }
        /// <summary>
        /// The only setting that defaults to true, so a new instance hides the scrollbar until it
        /// is told otherwise.
        /// </summary>
        public bool HideScrollbar { get; set; } = true;
    }
}
