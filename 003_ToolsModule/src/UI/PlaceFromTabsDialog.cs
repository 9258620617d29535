/*
 * Lists the other visible part and assembly documents open next to the active assembly, previews
 * the selected one, and launches the assembly place command for it. Selecting a row arms a timer
 * that starts placement, a double-click starts it at once, and a row that is not placeable stops
 * the running command. Each launch records the assembly's occurrence count. A tracker timer and
 * the place command's termination handler then treat occurrences beyond that count as new and
 * apply the checked ground, flush or reorder options to them. A deliberate command stop opens a
 * short window in which the resulting termination is ignored, and a genuine termination closes the
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Inventor;

using DrawingColor = System.Drawing.Color;
using Point = System.Drawing.Point;
using Path = System.IO.Path;
using File = System.IO.File;

namespace ToolsModule.UI
{
    internal sealed class PlaceFromTabsDialog : Form
    {
        private readonly Inventor.Application _invApp;
        private readonly Inventor.UserInputEvents _userInputEvents;
        private readonly Action<string> _log;

        private readonly ListBox _list;
        private readonly PictureBox _preview;
        /// <summary>
        /// One label per row of s_propRows, filled in the same order by BuildUi and UpdatePreview.
        /// </summary>
        private readonly Label[] _propLabels;
        private readonly Button _btnClose;
        private readonly ToolTip _toolTip;

        private readonly CheckBox _chkGround;
        private readonly CheckBox _chkFlush;
        private readonly CheckBox _chkRepositionTop;
        /// <summary>
        /// Re-entrancy guard for OnOriginOptionChanged, so unchecking the partner box does not run
        /// the exclusion logic a second time.
        /// </summary>
        private bool _syncOriginCheckboxes;

        /// <summary>
        /// Sorted snapshot of the visible documents, rebuilt on every RefreshItems call.
        /// </summary>
        private List<OpenDocItem> _items;
        /// <summary>
        /// Set while RefreshItems repopulates the list, so the selection it restores neither
        /// rebuilds the preview twice nor queues an automatic placement.
        /// </summary>
        private bool _suppressSelectEvent;
        /// <summary>
        /// Set once by CloseEverything and never cleared, so every handler becomes a no-op while
        /// the form shuts down.
        /// </summary>
        private bool _isClosing;

        private const int AutoInsertDelayMs = 250;
        /// <summary>
        /// Length of the window after a deliberate StopActiveCommand during which one termination
        /// of the place command is swallowed.
        /// </summary>
        private const int IgnoreTerminateWindowMs = 800;
        /// <summary>
        /// Minimum gap between two automatic placement launches; OnAutoInsertTick compares it
        /// against _lastStarted.
        /// </summary>
        private const int DebounceGuardMs = 200;
        private const int PreviewSize = 220;
        private const int RightColX = 312;    // x-offset of the right column
        private const int RightColW = 250;    // width of the right column
        private const int OptionsPanelHeight = 118;

        private readonly System.Windows.Forms.Timer _autoInsertTimer;
        /// <summary>
        /// Item captured when the auto-insert timer was last armed, consumed and cleared by the
        /// first tick.
        /// </summary>
        private OpenDocItem _pendingItem;
        /// <summary>
        /// Time of the last successful place command launch, used only by the debounce check in
        /// OnAutoInsertTick.
        /// </summary>
        private DateTime _lastStarted;
        /// <summary>
        /// Paired with _ignoreTerminateUntil: the flag swallows one termination, and only if it
        /// arrives before that deadline.
        /// </summary>
        private bool _ignoreTerminate;
        private DateTime _ignoreTerminateUntil;
        /// <summary>
        /// Index passed to SetWindowLong to replace the owner of a top-level window.
        /// </summary>
        private const int GWL_HWNDPARENT = -8;

        [DllImport("user32.dll", SetLastError = true, EntryPoint = "SetWindowLongPtrW")]
        private static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll", SetLastError = true, EntryPoint = "SetWindowLongW")]
        private static extern IntPtr SetWindowLong32(IntPtr hWnd, int nIndex, int dwNewLong);

        // Placement tracking: lets us, per placed occurrence, ground it and
        // create origin flush constraints without double-processing existing
        // occurrences.
        private AssemblyDocument _placementAssembly;
        /// <summary>
        /// Number of occurrences already handled; anything at a higher 1-based index is treated as
        /// newly placed.
        /// </summary>
        private int _occurrenceCountBefore;
        private readonly System.Windows.Forms.Timer _placementTrackerTimer;

        internal PlaceFromTabsDialog(Inventor.Application invApp, Action<string> log)
        {
            _invApp = invApp;
            _userInputEvents = invApp.CommandManager.UserInputEvents;
            _log = log;

            _list = new ListBox();
            _preview = new PictureBox();
            _propLabels = new Label[s_propRows.Length];
            _btnClose = new Button();
            _toolTip = new ToolTip();
            _chkGround = new CheckBox();
            _chkFlush = new CheckBox();
            _chkRepositionTop = new CheckBox();

            _autoInsertTimer = new System.Windows.Forms.Timer { Interval = AutoInsertDelayMs };
            _autoInsertTimer.Tick += OnAutoInsertTick;
            _placementTrackerTimer = new System.Windows.Forms.Timer();
            _placementTrackerTimer.Tick += OnPlacementTrackerTick;

            Text = "Place from tabs";
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            // BuildUi lays the controls out against the client height, so the size comes first.
            ClientSize = new Size(574, 500);
            KeyPreview = true;
            KeyDown += OnFormKeyDown;

            ApplyTheme();
            BuildUi();
            RefreshItems();

            _userInputEvents.OnTerminateCommand += OnTerminateCommand;
            // A title-bar close or Alt+F4 does not pass through CloseEverything, so the form's own
            // close ends the same way: no handler runs on, the timers are freed and the command
            // event is released.
            FormClosed += (_, _) =>
            {
                if (!_isClosing)
                {
                    _isClosing = true;
                    try { _invApp.CommandManager.StopActiveCommand(); } catch { }
                }
                _autoInsertTimer.Dispose();
                _placementTrackerTimer.Dispose();
                try { _userInputEvents.OnTerminateCommand -= OnTerminateCommand; } catch { }
            };
        }

        private void ApplyTheme()
        {
            // The colors come from the running application's theme, so the form background and
            // text follow its light or dark mode.
            var theme = DialogTheme.Get(_invApp);
            BackColor = theme.FormBackground;
            ForeColor = theme.ContentForeground;
            TrySetDialogIcon("PlaceTab.png", theme);
        }

        private void TrySetDialogIcon(string imageFileName, DialogTheme theme)
        {
            string path = ResolveImagePath(imageFileName);
            if (path == null) return;

            try
            {
                using (var source = new Bitmap(path))
                {
                    // Light gray on dark themes and dark gray on light themes, so the monochrome
                    // icon stays visible on the caption bar.
                    var iconColor = theme.IsDarkMode
                        ? DrawingColor.FromArgb(220, 220, 220)
                        : DrawingColor.FromArgb(60, 60, 60);
                    // The 16 by 16 tinted copy is disposed after GetHicon, so the icon is built
                    // from the handle rather than from the bitmap.
                    using (Bitmap bmp = CreateThemedButtonBitmap(source, 16, iconColor))
                    {
                        IntPtr hIcon = bmp.GetHicon();
                        Icon = Icon.FromHandle(hIcon);
                    }
                }
            }
            catch
            {
                // ignore icon load failures
            }
        }

        /// <summary>
        /// Draws the source scaled into a size by size ARGB bitmap and replaces every pixel's color
        /// with iconColor while keeping its alpha, which gives a one-color silhouette.
        /// </summary>
        private static Bitmap CreateThemedButtonBitmap(Bitmap source, int size, DrawingColor iconColor)
        {
            var output = new Bitmap(size, size, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(output))
            using (var imageAttributes = new System.Drawing.Imaging.ImageAttributes())
            {
                var colorMatrix = new System.Drawing.Imaging.ColorMatrix();
                // Zeroing the diagonal drops the source RGB, and row 4 then adds a constant
                // instead: for iconColor 220,220,220 every pixel gets about 0.863 in each channel,
                // and Matrix33 = 1 keeps the source alpha.
                colorMatrix.Matrix00 = colorMatrix.Matrix11 = colorMatrix.Matrix22 = 0f;
                colorMatrix.Matrix33 = 1f;
                colorMatrix.Matrix40 = iconColor.R / 255f;
                colorMatrix.Matrix41 = iconColor.G / 255f;
                colorMatrix.Matrix42 = iconColor.B / 255f;
                colorMatrix.Matrix44 = 1f;

                imageAttributes.SetColorMatrix(colorMatrix,
                    System.Drawing.Imaging.ColorMatrixFlag.Default,
                    System.Drawing.Imaging.ColorAdjustType.Bitmap);

                // Clearing to transparent keeps the areas that the scaled image does not cover
                // invisible.
                g.Clear(DrawingColor.Transparent);
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(source,
                    new Rectangle(0, 0, size, size),
                    0, 0, source.Width, source.Height,
                    GraphicsUnit.Pixel,
                    imageAttributes);

                // Returning inside the using blocks disposes only the Graphics and the attributes;
                // the caller owns and must dispose the returned bitmap.
                return output;
            }
        }

        /// <summary>
        /// Looks for the image in the application base directory, then in Modules/Tools under it,
        /// then beside this assembly's file, and returns null when none of the three exists.
        /// </summary>
        private static string ResolveImagePath(string imageFileName)
        {
            string path = Path.Combine(AppContext.BaseDirectory, imageFileName);
            if (File.Exists(path)) return path;
            path = Path.Combine(AppContext.BaseDirectory, "Modules", "Tools", imageFileName);
            if (File.Exists(path)) return path;
            // If the assembly location has no directory, the base directory is used again instead
            // of a null path.
            path = Path.Combine(Path.GetDirectoryName(typeof(PlaceFromTabsDialog).Assembly.Location) ?? AppContext.BaseDirectory, imageFileName);
            return File.Exists(path) ? path : null;
        }

        internal void RefreshItems()
        {
            // The flag must be up before the list is cleared, because clearing and reselecting
            // both raise SelectedIndexChanged.
            _suppressSelectEvent = true;

            // The row's display text is remembered, not the object, because the items are rebuilt
            // below and SelectBestItem matches by text.
            string prevSelectionText = _list.SelectedItem?.ToString() ?? string.Empty;

            _items = CollectVisibleOpenItems();
            // Parts come before assemblies, and each group is ordered by file name ignoring case:
            // b.ipt, A.iam and a.ipt sort as a.ipt, b.ipt, A.iam.
            _items.Sort((a, b) =>
            {
                int ap = a.Doc.DocumentType == DocumentTypeEnum.kPartDocumentObject ? 0 : 1;
                int bp = b.Doc.DocumentType == DocumentTypeEnum.kPartDocumentObject ? 0 : 1;
                int r = ap.CompareTo(bp);
                return r != 0 ? r : string.Compare(a.FileNameOnly, b.FileNameOnly, StringComparison.OrdinalIgnoreCase);
            });

            _list.BeginUpdate();
            _list.Items.Clear();
            foreach (var item in _items)
                _list.Items.Add(item);
            _list.EndUpdate();

            SelectBestItem(prevSelectionText);
            // Called directly because the suppressed selection event will not update the preview.
            UpdatePreview();

            _suppressSelectEvent = false;
        }

        private static readonly (string Label, string Tooltip)[] s_propRows =
        {
            ("Title",       "Title"),
            ("Description", "Description"),
            ("Subject",     "Subject"),
            ("Material",    "Material"),
        };

        private void BuildUi()
        {
            var theme = DialogTheme.Get(_invApp);
            _toolTip.AutomaticDelay = 200;
            _toolTip.ReshowDelay = 100;
            _toolTip.AutoPopDelay = 12000;
            _toolTip.ShowAlways = true;

            var lblPick = new Label { Text = "Select component:", AutoSize = true, Location = new Point(12, 12), ForeColor = theme.ContentForeground };

            _list.Location = new Point(12, 36);
            _list.BackColor = theme.ContentBackground;
            _list.ForeColor = theme.ContentForeground;
            _list.BorderStyle = BorderStyle.None;
            _list.SelectedIndexChanged += OnListSelectedIndexChanged;
            _list.MouseMove += OnListMouseMove;
            _list.DoubleClick += OnListDoubleClick;

            int listTop = 34;
            // The options group is anchored 16 pixels above the bottom edge and the list fills the
            // space above it; with a client height of 500 the group starts at 366 and the list is
            // 366 - 34 - 6 = 326 tall.
            int originOptionsTop = ClientSize.Height - OptionsPanelHeight - 16;
            int listHeight = originOptionsTop - listTop - 6;
            // The list has no border of its own, so this padded panel shows its 2-pixel background
            // as a frame around the docked list.
            var listFrame = new Panel
            {
                Location = new Point(10, listTop),
                Size = new Size(292, listHeight),
                Padding = new Padding(2),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Bottom,
                BackColor = theme.IsDarkMode ? DrawingColor.FromArgb(40, 46, 56) : DrawingColor.FromArgb(200, 200, 200)
            };
            _list.Dock = DockStyle.Fill;
            listFrame.Controls.Add(_list);

            // Runs before the group box is built so the checkboxes already carry their text,
            // colors and positions when they are added.
            ConfigureOriginOptions(theme);
            var originOptionsPanel = new GroupBox
            {
                Text = "Placement options",
                Location = new Point(10, originOptionsTop),
                Size = new Size(292, OptionsPanelHeight),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left,
                BackColor = theme.ContentBackground,
                ForeColor = theme.ContentForeground
            };
            originOptionsPanel.Controls.Add(_chkGround);
            originOptionsPanel.Controls.Add(_chkFlush);
            originOptionsPanel.Controls.Add(_chkRepositionTop);

            _preview.Location = new Point(RightColX, 12);
            _preview.Size = new Size(RightColW, PreviewSize);
            _preview.BorderStyle = BorderStyle.FixedSingle;
            _preview.SizeMode = PictureBoxSizeMode.Zoom;
            _preview.BackColor = theme.ContentBackground;
            _preview.Anchor = AnchorStyles.Top | AnchorStyles.Right;

            // The property rows start 8 pixels below the 220-pixel preview, at 240, 262, 284 and
            // 306.
            int rowY = 12 + PreviewSize + 8;      // 240
            const int rowH = 22;
            const int rowGap = 0;
            for (int i = 0; i < s_propRows.Length; i++)
            {
                var lbl = new Label
                {
                    AutoSize = false,
                    Location = new Point(RightColX, rowY),
                    Size = new Size(RightColW, 20),
                    ForeColor = theme.ContentForeground,
                    Anchor = AnchorStyles.Top | AnchorStyles.Right,
                    Text = string.Empty
                };
                _toolTip.SetToolTip(lbl, s_propRows[i].Tooltip);
                _propLabels[i] = lbl;
                rowY += rowH + rowGap;
            }

            _btnClose.Text = "Close";
            _btnClose.Size = new Size(110, 30);
            // x = 452 puts the button's right edge at 562, which lines it up with the right column
            // (312 + 250).
            _btnClose.Location = new Point(452, ClientSize.Height - 45);
            _btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _btnClose.BackColor = theme.ButtonBackground;
            _btnClose.ForeColor = theme.ButtonForeground;
            _btnClose.FlatStyle = FlatStyle.Flat;
            _btnClose.FlatAppearance.BorderColor = theme.ButtonBorder;
            _btnClose.AccessibleName = "Close Place from tabs dialog";
            // The Close button goes through CloseEverything, like Escape does, so timers and any
            // running place command are stopped before the form closes.
            _btnClose.Click += (_, _) => CloseEverything();

            Controls.Add(lblPick);
            Controls.Add(listFrame);
            Controls.Add(originOptionsPanel);
            Controls.Add(_preview);
            foreach (var lbl in _propLabels) Controls.Add(lbl);
            Controls.Add(_btnClose);
        }

        /// <summary>
        /// Lays out the three options at 28-pixel steps inside the group box; only ground and flush
        /// are wired to the exclusion handler, so reposition can be combined with either.
        /// </summary>
        private void ConfigureOriginOptions(DialogTheme theme)
        {
            var ground = _chkGround;
            var flush = _chkFlush;
            var repositionTop = _chkRepositionTop;

            ground.Text = "Ground at origin";
            flush.Text = "Create origin flush constraints";
            repositionTop.Text = "Reposition to the top of the browser";

            ground.ForeColor = flush.ForeColor = repositionTop.ForeColor = theme.ContentForeground;
            ground.BackColor = flush.BackColor = repositionTop.BackColor = theme.ContentBackground;

            ground.Location = new Point(16, 24);
            flush.Location = new Point(16, 52);
            repositionTop.Location = new Point(16, 80);
            ground.Size = flush.Size = repositionTop.Size = new Size(260, 22);

            ground.AccessibleName = "Ground placed component at origin";
            flush.AccessibleName = "Create origin flush constraints on placed component";
            repositionTop.AccessibleName = "Reposition placed component to the top of the model browser";

            ground.CheckedChanged += OnOriginOptionChanged;
            flush.CheckedChanged += OnOriginOptionChanged;
        }

        /// <summary>
        /// Keeps ground and flush mutually exclusive: checking one unchecks the other, and
        /// unchecking either leaves the other as it is.
        /// </summary>
        private void OnOriginOptionChanged(object sender, EventArgs e)
        {
            if (_syncOriginCheckboxes) return;

            _syncOriginCheckboxes = true;
            try
            {
                // Setting the partner's Checked raises this handler again; the guard flag makes
                // that nested call return at once.
                if (sender == _chkGround && _chkGround.Checked)
                    _chkFlush.Checked = false;
                else if (sender == _chkFlush && _chkFlush.Checked)
                    _chkGround.Checked = false;
            }
            finally
            {
                _syncOriginCheckboxes = false;
            }
        }

        /// <summary>
        /// Restores the previous row by case-insensitive text match, otherwise picks the first
        /// placeable row, and falls back to row 0 when none is placeable; an empty list leaves the
        /// selection unset.
        /// </summary>
        private void SelectBestItem(string prevSelectionText)
        {
            if (_list.Items.Count == 0) return;

            if (!string.IsNullOrWhiteSpace(prevSelectionText))
            {
                for (int i = 0; i < _list.Items.Count; i++)
                {
                    if (string.Equals(_list.Items[i].ToString(), prevSelectionText, StringComparison.OrdinalIgnoreCase))
                    {
                        _list.SelectedIndex = i;
                        return;
                    }
                }
            }

            for (int i = 0; i < _list.Items.Count; i++)
            {
                if (_list.Items[i] is OpenDocItem item && item.IsPlaceable)
                {
                    _list.SelectedIndex = i;
                    return;
                }
            }

            _list.SelectedIndex = 0;
        }

        private void OnListSelectedIndexChanged(object sender, EventArgs e)
        {
            if (_suppressSelectEvent || _isClosing) return;

            UpdatePreview();

            // Every user selection restarts the delay, so only the row that is still selected when
            // the timer fires gets placed.
            QueueAutoInsertFromSelection();
        }

        /// <summary>
        /// Shows the full path as the tooltip only for placeable rows; empty space or non-placeable
        /// rows clear it.
        /// </summary>
        private void OnListMouseMove(object sender, MouseEventArgs e)
        {
            int idx = _list.IndexFromPoint(e.X, e.Y);
            if (idx < 0 || idx >= _list.Items.Count)
            {
                _toolTip.SetToolTip(_list, string.Empty);
                return;
            }

            _toolTip.SetToolTip(_list, _list.Items[idx] is OpenDocItem item && item.IsPlaceable ? item.FullFileName : string.Empty);
        }

        /// <summary>
        /// Double-click skips the timer and the debounce guard: any pending auto-insert is
        /// cancelled and placement starts right away.
        /// </summary>
        private void OnListDoubleClick(object sender, EventArgs e)
        {
            if (_isClosing) return;

            var item = _list.SelectedItem as OpenDocItem;
            if (item == null) return;

            _autoInsertTimer.Stop();
            _pendingItem = null;

            if (!item.IsPlaceable)
            {
                StopPlacementOnly();
                return;
            }
            // Deferred with BeginInvoke so the command is launched after the mouse event has
            // finished processing.
            BeginInvoke(new Action(() => StartPlacement(item.FullFileName)));
        }


        /// <summary>
        /// Arms the one-shot placement timer for the current row. A row that is not placeable
        /// instead cancels the timer and stops the running command, so a stale placement does not
        /// continue. A null selection still restarts the timer, but the tick then does nothing.
        /// </summary>
        private void QueueAutoInsertFromSelection()
        {
            if (_isClosing) return;

            var item = _list.SelectedItem as OpenDocItem;
            _pendingItem = item;

            if (item != null && !item.IsPlaceable)
            {
                _autoInsertTimer.Stop();
                _pendingItem = null;
                StopPlacementOnly();
                return;
            }

            // Stop then Start restarts the interval, which gives the debounce behavior across
            // quick selection changes.
            _autoInsertTimer.Stop();
            _autoInsertTimer.Start();
        }

        private void OnAutoInsertTick(object sender, EventArgs e)
        {
            // Stopped first so the timer fires once per arming.
            _autoInsertTimer.Stop();

            if (_isClosing) return;

            var item = _pendingItem;
            _pendingItem = null;

            if (item == null || !item.IsPlaceable) return;

            // If a placement started less than 200 ms ago, this tick is dropped, and _pendingItem
            // is already cleared, so it is not retried.
            if ((DateTime.Now - _lastStarted).TotalMilliseconds < DebounceGuardMs)
                return;

            BeginInvoke(new Action(() => StartPlacement(item.FullFileName)));
        }

        /// <summary>
        /// Stops whatever command is active and marks the resulting termination as expected, so
        /// OnTerminateCommand does not close the dialog.
        /// </summary>
        private void StopPlacementOnly()
        {
            if (_isClosing) return;

            _ignoreTerminate = true;
            _ignoreTerminateUntil = DateTime.Now.AddMilliseconds(IgnoreTerminateWindowMs);

            try { _invApp.CommandManager.StopActiveCommand(); } catch { }
        }

        /// <summary>
        /// Launches the place component command for a file: it requires the file to exist and an
        /// assembly to be active, stops any current command, snapshots the occurrence count, then
        /// posts the file name and executes the command.
        /// </summary>
        private void StartPlacement(string fullName)
        {
            if (_isClosing) return;
            if (string.IsNullOrWhiteSpace(fullName) || !File.Exists(fullName)) return;

            Document doc = _invApp.ActiveDocument;
            if (doc == null || doc.DocumentType != DocumentTypeEnum.kAssemblyDocumentObject)
            {
                MessageBox.Show("An Assembly (.iam) must be active to insert components.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The previous place command, if any, terminates because of this stop; the ignore
            // window keeps that termination from closing the dialog.
            _ignoreTerminate = true;
            _ignoreTerminateUntil = DateTime.Now.AddMilliseconds(IgnoreTerminateWindowMs);
            try { _invApp.CommandManager.StopActiveCommand(); } catch { }

            // The count is snapshotted before the command runs, so every occurrence the new
            // command adds lands above _occurrenceCountBefore.
            BeginPlacementTracking((AssemblyDocument)doc);

            try
            {
                // The file name is posted as a private event before the place command runs, so the
                // command picks up this file.
                _invApp.CommandManager.PostPrivateEvent(PrivateEventTypeEnum.kFileNameEvent, fullName);
                ControlDefinition place = _invApp.CommandManager.ControlDefinitions["AssemblyPlaceComponentCmd"];
                place.Execute();
                // Set only after Execute succeeds, so a failed launch does not hold back the next
                // automatic one.
                _lastStarted = DateTime.Now;
            }
            catch
            {
                // ignore launch issues
            }

            // Re-asserts the owner window after the command starts.
            try { SetInventorOwner(); } catch { }
        }

        /// <summary>
        /// Replaces any earlier tracked assembly and count, then restarts the tracker timer so
        /// polling resumes from the new baseline.
        /// </summary>
        private void BeginPlacementTracking(AssemblyDocument assemblyDocument)
        {
            _placementAssembly = assemblyDocument;
            _occurrenceCountBefore = assemblyDocument.ComponentDefinition.Occurrences.Count;

            _placementTrackerTimer.Stop();
            _placementTrackerTimer.Start();
        }

        /// <summary>
        /// Polls while placement runs so options are applied to each occurrence shortly after it is
        /// added, rather than only when the command ends.
        /// </summary>
        private void OnPlacementTrackerTick(object sender, EventArgs e)
        {
            if (_isClosing)
            {
                _placementTrackerTimer.Stop();
                return;
            }

            if (_placementAssembly == null)
            {
                _placementTrackerTimer.Stop();
                return;
            }

            ApplyNewOccurrences();
        }

        /// <summary>
        /// Compares the current occurrence count with the baseline and applies the checked options
        /// to each occurrence beyond it. Options are read at call time, so a checkbox changed
        /// mid-placement affects later occurrences only.
        /// </summary>
        private void ApplyNewOccurrences()
        {
            AssemblyDocument assemblyDocument = _placementAssembly;
            if (assemblyDocument == null)
                return;

            bool ground = _chkGround.Checked;
            bool flush = _chkFlush.Checked;
            bool top = _chkRepositionTop.Checked;

            try
            {
                var occurrences = assemblyDocument.ComponentDefinition.Occurrences;
                int occurrenceCountAfter = occurrences.Count;
                int addedCount = occurrenceCountAfter - _occurrenceCountBefore;

                if (addedCount > 0)
                {
                    if (ground || flush || top)
                    {
                        // Occurrences are indexed from 1, and the new ones are taken as those
                        // after the old count: before 3 and after 5 handles indexes 4 and 5.
                        for (int index = _occurrenceCountBefore + 1; index <= occurrenceCountAfter; index++)
                            ApplyPlacedOccurrenceOptions(occurrences[index], ground, flush, top);

                        _log?.Invoke($"PlaceFromTabs: applied origin options to {addedCount} placed occurrence(s).");
                    }
                    else
                    {
                        _log?.Invoke($"PlaceFromTabs: {addedCount} occurrence(s) placed (no placement option active).");
                    }
                }

                // The baseline advances only when no exception occurred; after a failure the next
                // tick sees the same occurrences again.
                _occurrenceCountBefore = occurrenceCountAfter;
            }
            catch (Exception ex)
            {
                _log?.Invoke("PlaceFromTabs: failed to apply placement options: " + ex.Message);
            }
        }

        /// <summary>
        /// Applies the options to one occurrence inside an undo transaction when one can be
        /// started, otherwise without one. Ground takes precedence over flush, and reorder can be
        /// added to either.
        /// </summary>
        private void ApplyPlacedOccurrenceOptions(ComponentOccurrence occurrence, bool ground, bool flush, bool top)
        {
            AssemblyComponentDefinition assemblyDefinition = _placementAssembly.ComponentDefinition;
            Transaction transaction = null;

            try
            {
                transaction = _invApp.TransactionManager.StartTransaction((_Document)_placementAssembly, "Ground and root component");
            }
            catch
            {
                // A failed StartTransaction is not fatal; the changes below then run outside any
                // transaction.
                transaction = null;
            }

            try
            {
                if (ground)
                {
                    occurrence.Transformation = _invApp.TransientGeometry.CreateMatrix();
                    _log?.Invoke("PlaceFromTabs: occurrence moved to assembly origin.");
                    // The transformation is set before grounding, so the occurrence is fixed at
                    // its new position.
                    occurrence.Grounded = true;
                    _log?.Invoke("PlaceFromTabs: occurrence grounded.");
                }
                else if (flush)
                {
                    AddOriginFlushConstraints(occurrence, assemblyDefinition);
                }

                if (top)
                    RepositionOccurrenceToTop(occurrence, _placementAssembly);

                transaction?.End();
                _log?.Invoke($"PlaceFromTabs: occurrence updated (ground={ground}, flush={flush}, top={top}).");
            }
            catch
            {
                // Aborting undoes the partial changes, and the rethrow lets ApplyNewOccurrences
                // log the failure and keep its baseline.
                transaction?.Abort();
                throw;
            }
        }

        /// <summary>
        /// Pairs the component's origin planes with the assembly's planes of the same orientation,
        /// XY to XY, XZ to XZ and YZ to YZ, and adds a zero-offset flush for each pair that was
        /// found.
        /// </summary>
        private void AddOriginFlushConstraints(ComponentOccurrence occurrence, AssemblyComponentDefinition assemblyDefinition)
        {
            var componentPlaneCollection = GetWorkPlanes(occurrence.Definition);
            if (componentPlaneCollection == null)
            {
                _log?.Invoke("PlaceFromTabs: origin flush skipped — component definition exposes no work planes.");
                return;
            }

            (WorkPlane assemblyXy, WorkPlane assemblyXz, WorkPlane assemblyYz) = FindOriginPlanes(assemblyDefinition.WorkPlanes);
            (WorkPlane componentXy, WorkPlane componentXz, WorkPlane componentYz) = FindOriginPlanes(componentPlaneCollection);

            _log?.Invoke(
                $"PlaceFromTabs: origin planes — assembly(XY={assemblyXy?.Name}, XZ={assemblyXz?.Name}, YZ={assemblyYz?.Name}), " +
                $"component(XY={componentXy?.Name}, XZ={componentXz?.Name}, YZ={componentYz?.Name}).");

            // Each pair is attempted on its own, so a failing or missing plane does not prevent
            // the other two constraints.
            AddOriginFlush(assemblyDefinition, occurrence, componentXy, assemblyXy);
            AddOriginFlush(assemblyDefinition, occurrence, componentXz, assemblyXz);
            AddOriginFlush(assemblyDefinition, occurrence, componentYz, assemblyYz);
        }

        private void AddOriginFlush(
            AssemblyComponentDefinition assemblyDefinition,
            ComponentOccurrence occurrence,
            WorkPlane componentPlane,
            WorkPlane assemblyPlane)
        {
            if (componentPlane == null || assemblyPlane == null)
            {
                _log?.Invoke("PlaceFromTabs: origin flush skipped — a matching origin plane was not resolved.");
                return;
            }

            try
            {
                object proxy;
                // The component's plane lives in the component's own space; the proxy puts it into
                // assembly context so it can be constrained against an assembly plane.
                occurrence.CreateGeometryProxy(componentPlane, out proxy);
                assemblyDefinition.Constraints.AddFlushConstraint(proxy, assemblyPlane, 0, Type.Missing, Type.Missing);
                _log?.Invoke($"PlaceFromTabs: added origin flush ({componentPlane.Name} -> {assemblyPlane.Name}).");
            }
            catch (Exception ex)
            {
                _log?.Invoke("PlaceFromTabs: origin flush constraint failed: " + ex.Message);
            }
        }

        // Move the occurrence's browser node to just above the first other browser
        // node of the assembly. No-op if no other node exists.
        private void RepositionOccurrenceToTop(ComponentOccurrence occurrence, AssemblyDocument assemblyDocument)
        {
            try
            {
                // Only the Model pane is reordered; if it is absent, the method returns without
                // changes.
                BrowserPane pane = assemblyDocument.BrowserPanes["Model"];
                if (pane == null)
                    return;

                BrowserNode occurrenceNode = pane.GetBrowserNodeFromObject(occurrence);
                BrowserNode otherNode = FindFirstOtherOccurrenceNode(pane, assemblyDocument, occurrence);

                // Both nodes must resolve: the occurrence is moved to just before the first other
                // occurrence's node.
                if (occurrenceNode != null && otherNode != null)
                    pane.Reorder(otherNode, true, occurrenceNode);
            }
            catch (Exception ex)
            {
                _log?.Invoke("PlaceFromTabs: browser reposition failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Walks the occurrences in collection order and returns the browser node of the first one
        /// whose name differs from the given occurrence, ignoring case. Occurrences whose lookup
        /// throws are skipped.
        /// </summary>
        private static BrowserNode FindFirstOtherOccurrenceNode(
            BrowserPane pane,
            AssemblyDocument assemblyDocument,
            ComponentOccurrence occurrence)
        {
            string occurrenceName = occurrence.Name;
            foreach (ComponentOccurrence other in assemblyDocument.ComponentDefinition.Occurrences)
            {
                try
                {
                    if (string.Equals(other.Name, occurrenceName, StringComparison.OrdinalIgnoreCase))
                        continue;

                    BrowserNode node = pane.GetBrowserNodeFromObject(other);
                    if (node != null)
                        return node;
                }
                catch
                {
                    // look for next node
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the work plane collection for part and assembly definitions, and null for any
        /// other definition type, which makes the origin flush step skip.
        /// </summary>
        private static System.Collections.IEnumerable GetWorkPlanes(ComponentDefinition definition)
        {
            System.Collections.IEnumerable collection = null;

            if (definition is PartComponentDefinition partDefinition)
                collection = partDefinition.WorkPlanes;
            else if (definition is AssemblyComponentDefinition assemblyDefinition)
                collection = assemblyDefinition.WorkPlanes;

            return collection;
        }

        /// <summary>
        /// Finds work planes that pass through the origin (within 1e-6) and whose normal is at
        /// least 0.99 along one axis. A normal along X gives the YZ plane, Y gives XZ and Z gives
        /// XY, so 0,0,1 fills xy. The first plane found for each slot is kept, and slots with no
        /// match stay null.
        /// </summary>
        private (WorkPlane xy, WorkPlane xz, WorkPlane yz) FindOriginPlanes(System.Collections.IEnumerable planes)
        {
            WorkPlane xy = null;
            WorkPlane xz = null;
            WorkPlane yz = null;

            TransientGeometry geo = _invApp.TransientGeometry;
            Inventor.Point origin = geo.CreatePoint(0, 0, 0);

            foreach (object obj in planes)
            {
                if (!(obj is WorkPlane wp))
                    continue;

                try
                {
                    Plane plane = wp.Plane;
                    if (Math.Abs(plane.DistanceTo(origin)) > 1e-6)
                        continue;

                    UnitVector normal = plane.Normal;
                    double ax = Math.Abs(normal.X);
                    double ay = Math.Abs(normal.Y);
                    double az = Math.Abs(normal.Z);

                    if (ax > 0.99 && ax >= ay && ax >= az)
                    {
                        if (yz == null)
                            yz = wp;
                    }
                    else if (ay > 0.99 && ay >= ax && ay >= az)
                    {
                        if (xz == null)
                            xz = wp;
                    }
                    else if (az > 0.99 && az >= ax && az >= ay)
                    {
                        if (xy == null)
                            xy = wp;
                    }
                }
                catch
                {
                    // Planes whose geometry cannot be read are skipped rather than ending the
                    // search.
                    continue;
                }
            }

            return (xy, xz, yz);
        }

        private void UpdatePreview()
        {
            // The old image is detached before it is disposed, so the PictureBox never paints a
            // disposed bitmap; a fresh thumbnail is read for every selection.
            if (_preview.Image != null)
            {
                var old = _preview.Image;
                _preview.Image = null;
                try { old.Dispose(); } catch { }
            }

            var item = _list.SelectedItem as OpenDocItem;
            if (item == null || item.Doc == null)
            {
                foreach (var lbl in _propLabels) lbl.Text = string.Empty;
                return;
            }

            // The order must match s_propRows, Title, Description, Subject and Material, because
            // labels are filled by index.
            var vals = new[] { item.Title, item.Description, item.Subject, item.Material };
            for (int i = 0; i < _propLabels.Length; i++)
                _propLabels[i].Text = vals[i] ?? string.Empty;

            // Documents without a readable thumbnail leave the preview empty instead of raising an
            // error.
            try { _preview.Image = PropertyTools.Utilities.DocumentThumbnailHelper.ReadThumbnail(item.Doc); }
            catch { _preview.Image = null; }
        }

        /// <summary>
        /// Reacts only to the end of the place command. One termination inside the ignore window is
        /// swallowed. Any other termination stops polling, applies options to any last occurrences,
        /// and then closes the dialog.
        /// </summary>
        private void OnTerminateCommand(string commandName, NameValueMap context)
        {
            if (!string.Equals(commandName, "AssemblyPlaceComponentCmd", StringComparison.OrdinalIgnoreCase))
                return;

            if (_ignoreTerminate && DateTime.Now <= _ignoreTerminateUntil)
            {
                // The flag is cleared, so only the first termination after a deliberate stop is
                // swallowed.
                _ignoreTerminate = false;
                return;
            }

            StopPlacementTracking();
            // A final pass catches occurrences added after the last tracker tick; it still runs
            // during shutdown, before the _isClosing check.
            ApplyNewOccurrences();

            if (_isClosing) return;

            try
            {
                // Closing is posted back to the form's message loop when a handle exists, so the
                // form is not closed from within the command event.
                if (IsHandleCreated && !IsDisposed)
                    BeginInvoke(new Action(CloseEverything));
                else
                    CloseEverything();
            }
            catch
            {
                CloseEverything();
            }
        }

        private void StopPlacementTracking()
        {
            try { _placementTrackerTimer.Stop(); } catch { }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            SetInventorOwner();

            if (_isClosing) return;

            // The first automatic placement is queued once the form is visible, for the row
            // RefreshItems selected.
            QueueAutoInsertFromSelection();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            SetInventorOwner();
        }

        /// <summary>
        /// Makes the application's main window the owner of this top-level window, so the dialog
        /// stays above it. The pointer-size check selects the 64-bit or 32-bit user32 entry point.
        /// </summary>
        private void SetInventorOwner()
        {
            try
            {
                IntPtr hwndMain = _invApp.MainFrameHWND;
                if (hwndMain == IntPtr.Zero)
                    return;

                if (!IsHandleCreated)
                    return;

                if (IntPtr.Size == 8)
                    SetWindowLongPtr64(Handle, GWL_HWNDPARENT, hwndMain);
                else
                    SetWindowLong32(Handle, GWL_HWNDPARENT, hwndMain.ToInt32());
            }
            catch
            {
                // ignore
            }
        }

        private void OnFormKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                CloseEverything();
            }
        }

        /// <summary>
        /// Runs once: _isClosing is set first, so a termination raised by the StopActiveCommand
        /// below does not close the form a second time.
        /// </summary>
        private void CloseEverything()
        {
            if (_isClosing) return;
            _isClosing = true;

            _ignoreTerminate = false;

            try { _autoInsertTimer.Stop(); } catch { }
            try { _placementTrackerTimer.Stop(); } catch { }

            try { _invApp.CommandManager.StopActiveCommand(); } catch { }

            try { Close(); } catch { }
        }

        /// <summary>
        /// Returns nothing unless an assembly is active, and never includes the active assembly
        /// itself; only visible part and assembly documents are taken.
        /// </summary>
        private List<OpenDocItem> CollectVisibleOpenItems()
        {
            var items = new List<OpenDocItem>();
            Document activeDoc = _invApp.ActiveDocument;
            if (activeDoc == null || activeDoc.DocumentType != DocumentTypeEnum.kAssemblyDocumentObject) return items;
            foreach (Document d in _invApp.Documents.VisibleDocuments)
            {
                if (d == null) continue;
                if (d == activeDoc) continue;
                switch (d.DocumentType)
                {
                    case DocumentTypeEnum.kPartDocumentObject:
                    case DocumentTypeEnum.kAssemblyDocumentObject:
                        items.Add(new OpenDocItem(d));
                        break;
                }
            }
            return items;
        }
    }
}
