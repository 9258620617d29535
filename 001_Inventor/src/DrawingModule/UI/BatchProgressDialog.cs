/*
 * Shows a resizable dialog that tracks a batch of drawing creations, one list row per part, while
 * an outside caller drives it: AddItem builds rows, SetItemProgress, SelectRow and UpdateItem
 * report each step, SetOpenDrawingDocument hands over the live Inventor drawing, and MarkComplete
 * swaps the Cancel button for Close and Open Selected. Rows and m_items are always appended
 * together and each row's Tag is its ProgressItem, so a row index and an item index name the same
 * part. Selecting one row fills the options panel and the thumbnail, which is read from the live
 * drawing first, then from the saved file through Inventor, then from the Windows shell. Cancel
 * only raises a flag that the caller reads through Cancelled, and refocusing the window re-reads
 * the saved paths.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Inventor;
using PropertyTools.Utilities;

using DrawingDoc = Inventor.DrawingDocument;
using Document = Inventor.Document;
using Path = System.IO.Path;
using File = System.IO.File;
using Application = System.Windows.Forms.Application;

namespace DrawingModule.UI
{
    /// <summary>
    /// Progress dialog that shows the status of each selected part when making drawings.
    /// </summary>
    internal sealed class BatchProgressDialog : System.Windows.Forms.Form
    {
        // ----------------------------------------------------------------
        // Fields
        // ----------------------------------------------------------------

        private readonly Inventor.Application m_inventorApp;
        /// <summary>
        /// Colours come from this theme, which InitializeComponent and BuildContextMenu already
        /// read, so it has to be set before they run.
        /// </summary>
        private readonly DialogTheme _theme;

        /// <summary>
        /// Columns are Document, Status, Output and Path, and every row gets all four sub-items in
        /// AddItem, so code here can index SubItems 0 to 3 without checks.
        /// </summary>
        private readonly System.Windows.Forms.ListView m_listView = new System.Windows.Forms.ListView();
        private readonly System.Windows.Forms.Button m_cancelButton = new System.Windows.Forms.Button();
        private readonly System.Windows.Forms.Button m_closeButton = new System.Windows.Forms.Button();
        private readonly System.Windows.Forms.Button m_openButton = new System.Windows.Forms.Button();
        private readonly System.Windows.Forms.ToolTip m_toolTip = new System.Windows.Forms.ToolTip();
        private readonly System.Windows.Forms.FlowLayoutPanel m_optionsPanel = new System.Windows.Forms.FlowLayoutPanel();
        /// <summary>
        /// The image shown here is owned by the dialog: UpdateThumbnail disposes it before showing
        /// the next one, which is why cached bitmaps are handed out only as copies.
        /// </summary>
        private readonly System.Windows.Forms.PictureBox m_thumbnailBox = new System.Windows.Forms.PictureBox();
        private readonly System.Windows.Forms.ContextMenuStrip m_contextMenu = new System.Windows.Forms.ContextMenuStrip();

        /// <summary>
        /// Holds one entry per list row in the same order, so UpdateItem and SkipRemaining can use
        /// the same index for both.
        /// </summary>
        private readonly List<ProgressItem> m_items = new List<ProgressItem>();
        /// <summary>
        /// Keys are file paths compared without case. A null value is stored too, which records
        /// that a saved drawing gave no thumbnail so it is not reopened on the next selection.
        /// </summary>
        private readonly Dictionary<string, Bitmap> m_thumbnailCache =
            new Dictionary<string, Bitmap>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Set only by MarkComplete. After that AddItem ignores new rows, and UpdateThumbnail may
        /// reopen saved drawings to read their previews.
        /// </summary>
        private bool m_completed;
        /// <summary>
        /// Set by the Cancel button and never reset; the dialog itself stops nothing, so the caller
        /// has to poll Cancelled between documents.
        /// </summary>
        private bool m_cancelled;

        internal bool Cancelled => m_cancelled;
        internal bool IsCompleted => m_completed;

        // ----------------------------------------------------------------
        // Constructor
        // ----------------------------------------------------------------

        internal BatchProgressDialog(Inventor.Application inventorApp)
        {
            // A null application fails here, before any control is built.
            ArgumentNullException.ThrowIfNull(inventorApp);
            m_inventorApp = inventorApp;
            // The theme must exist before InitializeComponent, which uses it for the thumbnail and
            // context menu colours; ApplyTheme then recolours the controls that exist once the
            // layout is built.
            _theme = DialogTheme.Get(inventorApp);
            InitializeComponent();
            ApplyTheme();
        }

        // ----------------------------------------------------------------
        // UI construction
        // ----------------------------------------------------------------

        private void InitializeComponent()
        {
            Text = "Making Drawings";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            AutoSize = false;
            KeyPreview = true;
            ClientSize = new System.Drawing.Size(680, 460);
            MinimumSize = new System.Drawing.Size(520, 300);

            var main = new System.Windows.Forms.TableLayoutPanel
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 4,
                Margin = new System.Windows.Forms.Padding(8),
                Padding = System.Windows.Forms.Padding.Empty
            };
            main.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
            main.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
            main.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            main.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            main.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));

            // List view
            m_listView.Dock = System.Windows.Forms.DockStyle.Fill;
            m_listView.View = System.Windows.Forms.View.Details;
            m_listView.FullRowSelect = true;
            m_listView.MultiSelect = true;
            m_listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            m_listView.HideSelection = false;
            m_listView.ShowItemToolTips = false;
            m_listView.MouseMove += ListView_MouseMove;
            m_listView.MouseUp += ListView_MouseUp;
            m_listView.DoubleClick += ListView_DoubleClick;
            m_listView.KeyDown += ListView_KeyDown;
            m_listView.Columns.Add("Document", 190);
            m_listView.Columns.Add("Status", 70);
            m_listView.Columns.Add("Output", 170);
            m_listView.Columns.Add("Path", 230);
            main.Controls.Add(m_listView, 0, 0);

            Activated += (s, e) => RefreshSavedPaths();
            KeyDown += Dialog_KeyDown;
            BuildContextMenu();

            // Summary label
            var summaryLabel = new System.Windows.Forms.Label
            {
                AutoSize = true,
                Text = string.Empty,
                Margin = new System.Windows.Forms.Padding(0, 6, 0, 4),
                Name = "summaryLabel"
            };
            main.Controls.Add(summaryLabel, 0, 1);

            // Options panel + thumbnail row
            var detailRow = new System.Windows.Forms.TableLayoutPanel
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                AutoSize = true,
                AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink,
                ColumnCount = 2,
                RowCount = 1,
                Margin = new System.Windows.Forms.Padding(0, 0, 0, 4)
            };
            detailRow.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            detailRow.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));

            m_thumbnailBox.Size = new System.Drawing.Size(160, 180);
            m_thumbnailBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            m_thumbnailBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            m_thumbnailBox.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
            m_thumbnailBox.BackColor = _theme.ContentBackground;
            detailRow.Controls.Add(m_thumbnailBox, 0, 0);

            m_optionsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            m_optionsPanel.AutoSize = false;
            m_optionsPanel.WrapContents = true;
            m_optionsPanel.FlowDirection = System.Windows.Forms.FlowDirection.LeftToRight;
            detailRow.Controls.Add(m_optionsPanel, 1, 0);

            main.Controls.Add(detailRow, 0, 2);

            // Selection change → update panel
            m_listView.SelectedIndexChanged += (s, e) => UpdateOptionsPanel();

            // Button row
            var buttonRow = new System.Windows.Forms.FlowLayoutPanel
            {
                AutoSize = true,
                FlowDirection = System.Windows.Forms.FlowDirection.LeftToRight,
                Margin = System.Windows.Forms.Padding.Empty,
                Padding = System.Windows.Forms.Padding.Empty,
                Anchor = System.Windows.Forms.AnchorStyles.Right
            };
            m_cancelButton.AutoSize = true;
            m_cancelButton.Text = "Cancel";
            m_cancelButton.MinimumSize = new System.Drawing.Size(72, 28);
            m_cancelButton.Click += CancelButton_Click;
            buttonRow.Controls.Add(m_cancelButton);
            m_openButton.AutoSize = true;
            m_openButton.Text = "Open Selected";
            m_openButton.MinimumSize = new System.Drawing.Size(96, 28);
            m_openButton.Enabled = false;
            m_openButton.Visible = false;
            m_openButton.Click += OpenButton_Click;
            buttonRow.Controls.Add(m_openButton);
            m_closeButton.AutoSize = true;
            m_closeButton.Text = "Close";
            m_closeButton.MinimumSize = new System.Drawing.Size(72, 28);
            m_closeButton.Enabled = false;
            m_closeButton.Visible = false;
            m_closeButton.Click += CloseButton_Click;
            buttonRow.Controls.Add(m_closeButton);
            main.Controls.Add(buttonRow, 0, 3);

            Controls.Add(main);
        }

        // ----------------------------------------------------------------
        // Public API — driven by MakeDrawingsCommand
        // ----------------------------------------------------------------

        /// <summary>Adds one document row before processing begins.</summary>
        internal void AddItem(BatchDocumentInfo doc, string optionsTooltip)
        {
            // Once the run is marked complete, later calls leave the list unchanged.
            if (m_completed) return;
            // Each new row starts as InProgress with "Creating…", not Pending, so the summary
            // counts it as neither done nor failed until UpdateItem reports on it.
            var item = new ProgressItem
            {
                DocumentInfo = doc,
                OptionsTooltip = optionsTooltip,
                Status = ProgressItemStatus.InProgress,
                StatusText = "Creating…"
            };
            // Sub-items can only have their own colours when UseItemStyleForSubItems is off;
            // ColorizeRow depends on that.
            var lvi = new System.Windows.Forms.ListViewItem(item.DocumentLabel) { Tag = item, UseItemStyleForSubItems = false };
            lvi.SubItems.Add(item.StatusText);
            // The empty Output and Path cells are added before ColorizeRow, which sets colours on
            // SubItems 2 and 3 and would fail if they were missing.
            lvi.SubItems.Add(string.Empty);
            lvi.SubItems.Add(string.Empty);
            ColorizeRow(lvi, ProgressItemStatus.InProgress);
            m_listView.Items.Add(lvi);
            m_items.Add(item);
            UpdateSummary();
            // Scrolls so the newest row is in view while rows are being added.
            m_listView.EnsureVisible(m_listView.Items.Count - 1);
        }

        /// <summary>Updates the title to reflect current progress.</summary>
        internal void SetItemProgress(int currentIndex, int totalCount, string fileName)
        {
            // For example, 3, 10 and "Bracket.ipt" give "Making Drawings: processing drawing 3 of
            // 10 — Bracket.ipt"; a total of zero or less sets the plain title again. The index is
            // shown as passed, with nothing added to it.
            Text = totalCount > 0
                ? $"Making Drawings: processing drawing {currentIndex} of {totalCount} — {fileName}"
                : "Making Drawings";
        }

        /// <summary>Marks a row as success or failure after drawing creation.</summary>
        internal void UpdateItem(int index, string statusText, string? outputPath = null, string? errorMessage = null, bool isSuccess = false)
        {
            // An index outside the list is ignored.
            if (index < 0 || index >= m_listView.Items.Count) return;
            var lvi  = m_listView.Items[index];
            var item = lvi.Tag as ProgressItem;
            if (item == null) return;

            item.StatusText   = statusText;
            item.OutputPath   = outputPath;
            item.ErrorMessage = errorMessage;
            // Success wins, then a "Skipped" status text. Otherwise a non-blank error makes the
            // row Failed, and with no error the row stays InProgress; for example isSuccess false
            // with errorMessage "Template missing" gives Failed.
            item.Status       = isSuccess ? ProgressItemStatus.Success
                                         : statusText == "Skipped" ? ProgressItemStatus.Skipped
                                         : (!string.IsNullOrWhiteSpace(errorMessage) ? ProgressItemStatus.Failed : ProgressItemStatus.InProgress);

            lvi.SubItems[1].Text = statusText;
            // Output shows only the file name when a path is given, and the error message
            // otherwise, so a failed row shows why it failed in that cell.
            lvi.SubItems[2].Text = outputPath != null ? Path.GetFileName(outputPath) : (errorMessage ?? string.Empty);
            // The full path is shown only if the file exists right now; a drawing that is not
            // saved yet leaves the cell empty until RefreshSavedPaths finds it.
            lvi.SubItems[3].Text = !string.IsNullOrWhiteSpace(outputPath) && File.Exists(outputPath)
                                   ? outputPath : string.Empty;
            ColorizeRow(lvi, item.Status);
        }

        /// <summary>Stores the open Inventor document so it can be activated later.</summary>
        internal void SetOpenDrawingDocument(int index, Inventor._Document document)
        {
            // The index is checked against m_items, which has the same count as the list rows.
            if (index < 0 || index >= m_items.Count) return;
            // Keeping the live document lets thumbnails and Open Selected work for a drawing that
            // has no file on disk yet.
            m_items[index].OpenDrawingDocument = document;
        }

        /// <summary>Highlights a row (e.g. the one currently being processed).</summary>
        internal void SelectRow(int index)
        {
            if (index < 0 || index >= m_listView.Items.Count) return;
            // All other rows are cleared first so exactly one row ends up selected, which makes
            // the options panel and thumbnail show that part.
            foreach (System.Windows.Forms.ListViewItem lvi in m_listView.Items) lvi.Selected = false;
            m_listView.Items[index].Selected = true;
            m_listView.Items[index].EnsureVisible();
        }

        /// <summary>Marks all rows from <paramref name="fromIndex"/> as Skipped.</summary>
        internal void SkipRemaining(int fromIndex)
        {
            // For example, fromIndex 4 with 7 rows updates rows 4, 5 and 6, each with Skipped
            // status and the "Cancelled." reason.
            for (int i = fromIndex; i < m_items.Count; i++)
                UpdateItem(i, "Skipped", null, "Cancelled.", false);
        }

        /// <summary>Called when all documents have been processed or the user cancels.</summary>
        internal void MarkComplete()
        {
            // Setting this first lets UpdateThumbnail below use the saved-drawing lookup, which is
            // held back while the run is still going.
            m_completed = true;
            m_cancelButton.Enabled = false;
            m_cancelButton.Visible = false;
            m_closeButton.Enabled = true;
            m_closeButton.Visible = true;
            m_openButton.Enabled = true;
            m_openButton.Visible = true;
            UpdateSummary();
            // The current single selection is refreshed because its thumbnail may only now be
            // readable from the saved file.
            if (m_listView.SelectedItems.Count == 1
                && m_listView.SelectedItems[0].Tag is ProgressItem selected)
                UpdateThumbnail(selected);
        }

        // ----------------------------------------------------------------
        // Context menu
        // ----------------------------------------------------------------

        private void BuildContextMenu()
        {
            // The menu offers Select all, Open selected and Reveal in file explorer; it is shown
            // by ListView_MouseUp, not bound as the list's ContextMenuStrip.
            var selectAllItem = new System.Windows.Forms.ToolStripMenuItem("Select all");
            selectAllItem.Click += (s, e) => SelectAllItems();

            var openItem = new System.Windows.Forms.ToolStripMenuItem("Open selected");
            // The menu item reuses the button handler, so it behaves the same as Open Selected,
            // including its message when nothing is selected.
            openItem.Click += (s, e) => OpenButton_Click(s, e);

            var revealItem = new System.Windows.Forms.ToolStripMenuItem("Reveal in file explorer");
            revealItem.Click += (s, e) => RevealSelectedInExplorer();

            m_contextMenu.Items.Add(selectAllItem);
            m_contextMenu.Items.Add(openItem);
            m_contextMenu.Items.Add(revealItem);
            // Checked each time the menu opens, since files can be saved or deleted while the
            // dialog is up.
            m_contextMenu.Opening += (s, e) =>
            {
                // True if at least one selected row has an output path whose file exists.
                bool anyExisting = m_listView.SelectedItems
                    .Cast<System.Windows.Forms.ListViewItem>()
                    .Any(lvi => lvi.Tag is ProgressItem pi
                             && !string.IsNullOrWhiteSpace(pi.OutputPath)
                             && File.Exists(pi.OutputPath));
                // Only Reveal is switched; Open selected stays enabled because it can also use a
                // live drawing that has no file.
                revealItem.Enabled = anyExisting;
            };
            // ToolStrip items do not take their colours from the theme pass in ApplyTheme, so the
            // menu and each item are coloured here.
            m_contextMenu.BackColor = _theme.ContentBackground;
            m_contextMenu.ForeColor = _theme.ContentForeground;
            foreach (System.Windows.Forms.ToolStripItem mi in m_contextMenu.Items)
                mi.ForeColor = _theme.ContentForeground;

            // Close the context menu when the window loses the focus,
            // so it never lingers on screen after you click away.
            Deactivate += (s, e) =>
            {
                // Deactivate fires when focus moves to another window, including the Inventor
                // window that Open Selected activates.
                if (m_contextMenu.Visible) m_contextMenu.Close();
            };
        }

        /// <summary>
        /// Re-binds rows to their Inventor drawing document (tracked live while
        /// drawings are being made) and refreshes the saved output path, thumbnail
        /// and Path column when this window regains focus. A drawing whose file no
        /// longer exists has its path cleared here.
        /// </summary>
        private void RefreshSavedPaths()
        {
            // Runs on every Activated event, for example after the user saves a drawing in
            // Inventor and returns to this window.
            for (int i = 0; i < m_listView.Items.Count; i++)
            {
                // Rows without a ProgressItem tag are skipped.
                if (!(m_listView.Items[i].Tag is ProgressItem item)) continue;

                // While processing, rows are tracked by the live document instance —
                // an unsaved drawing has no FullFileName until saved, so a path
                // lookup alone would leave it with no thumbnail.
                if (item.OpenDrawingDocument != null)
                {
                    try
                    {
                        // The live document is asked for its current file name, which picks up a
                        // save made after the row was last updated.
                        string documentPath = item.OpenDrawingDocument.FullFileName;
                        if (!string.IsNullOrWhiteSpace(documentPath) && File.Exists(documentPath))
                        {
                            // OutputPath is replaced with the live document's path, so a drawing
                            // saved under another name than expected is tracked by its real file.
                            item.OutputPath = documentPath;
                            m_listView.Items[i].SubItems[2].Text = Path.GetFileName(documentPath);
                            m_listView.Items[i].SubItems[3].Text = documentPath;
                            // The row is up to date, so the stored-path check below is skipped.
                            continue;
                        }
                    }
                    catch
                    {
                        // Fall through to the saved-path lookup below.
                    }
                }

                // Without a live document, OutputPath still holds the saved drawing path.
                if (!string.IsNullOrWhiteSpace(item.OutputPath))
                {
                    // The stored path is kept, but the Path cell is emptied while the file is
                    // missing and shown again once it exists.
                    m_listView.Items[i].SubItems[3].Text = File.Exists(item.OutputPath)
                        ? item.OutputPath : string.Empty;
                }
            }

            // Refresh the thumbnail for the current selection (picks up a drawing the
            // user has since saved).
            if (m_listView.SelectedItems.Count == 1
                && m_listView.SelectedItems[0].Tag is ProgressItem selected)
                UpdateThumbnail(selected);
        }

        // ----------------------------------------------------------------
        // Options panel and thumbnail panel
        // ----------------------------------------------------------------

        private void UpdateOptionsPanel()
        {
            // Layout is suspended so the panel is arranged once after all label pairs are added,
            // not after each one.
            m_optionsPanel.SuspendLayout();
            // The panel is rebuilt from scratch on every selection change.
            foreach (var oldCtrl in m_optionsPanel.Controls.Cast<System.Windows.Forms.Control>().ToList())
            {
                var ownFont = ReferenceEquals(oldCtrl.Font, m_optionsPanel.Font) ? null : oldCtrl.Font;
                oldCtrl.Dispose();
                ownFont?.Dispose();
            }
            m_optionsPanel.Controls.Clear();

            // Options are shown only for exactly one selected row; zero or several selected rows
            // give null here.
            var selected = m_listView.SelectedItems.Count == 1
                           ? m_listView.SelectedItems[0].Tag as ProgressItem
                           : null;

            // A null item clears the thumbnail, so no preview is left over from a previous single
            // selection.
            UpdateThumbnail(selected);

            if (selected != null)
            {
                // Each option becomes a plain "Label:" followed by its value in bold, and the
                // panel wraps the pairs across lines as width allows.
                foreach (var (label, value) in BuildOptions(selected.DocumentInfo))
                {
                    var lbl = new System.Windows.Forms.Label
                    {
                        AutoSize = true,
                        Text = label + ":",
                        ForeColor = _theme.ContentForeground,
                        Margin = new System.Windows.Forms.Padding(0, 0, 4, 0)
                    };
                    // The bold font is built from the panel's current font, so it follows whatever
                    // font the panel has at that moment.
                    var val = new System.Windows.Forms.Label
                    {
                        AutoSize = true,
                        Text = value,
                        ForeColor = _theme.ContentForeground,
                        Font = new System.Drawing.Font(m_optionsPanel.Font, System.Drawing.FontStyle.Bold),
                        Margin = new System.Windows.Forms.Padding(0, 0, 14, 0)
                    };
                    m_optionsPanel.Controls.Add(lbl);
                    m_optionsPanel.Controls.Add(val);
                }
            }
            else if (m_listView.SelectedItems.Count > 1)
            {
                // With several rows selected only their count is shown, for example "3 drawing(s)
                // selected.".
                var multiLabel = new System.Windows.Forms.Label
                {
                    AutoSize = true,
                    Text = $"{m_listView.SelectedItems.Count} drawing(s) selected.",
                    ForeColor = _theme.ContentForeground
                };
                m_optionsPanel.Controls.Add(multiLabel);
            }

            // Balances the SuspendLayout above on every path through this method.
            m_optionsPanel.ResumeLayout();
        }

        /// <summary>
        /// Tries three sources in order and stops at the first that gives an image: the live
        /// Inventor document, then the saved file opened through Inventor (only once the run is
        /// complete), then the Windows shell thumbnail of the file.
        /// </summary>
        private void UpdateThumbnail(ProgressItem? item)
        {
            // The old image is taken off the box before it is disposed, so the PictureBox never
            // paints a disposed image.
            var old = m_thumbnailBox.Image;
            m_thumbnailBox.Image = null;
            old?.Dispose();

            if (item == null) return;

            // A live drawing gives a preview even when it has never been saved.
            if (item.OpenDrawingDocument != null)
            {
                var thumb = TryReadInventorThumbnail(item.OpenDrawingDocument);
                if (thumb != null)
                {
                    m_thumbnailBox.Image = thumb;
                    return;
                }
            }

            // Once the whole run is done, fall back to reading the saved drawing
            // through Inventor; while drawings are still being made this lookup
            // is skipped.
            if (m_completed && !string.IsNullOrWhiteSpace(item.OutputPath) && File.Exists(item.OutputPath))
            {
                var savedThumb = TryReadSavedThumbnail(item.OutputPath);
                if (savedThumb != null)
                {
                    m_thumbnailBox.Image = savedThumb;
                    return;
                }
            }

            // The shell asks for 160 by 120, and the box's Zoom mode scales whatever size comes
            // back.
            if (!string.IsNullOrWhiteSpace(item.OutputPath) && File.Exists(item.OutputPath))
                m_thumbnailBox.Image = TryLoadThumbnail(item.OutputPath, 160, 120);
        }

        /// <summary>
        /// Reads Inventor's thumbnail for a saved drawing. If the drawing is not
        /// already open it is reopened transiently from disk and closed again
        /// afterwards. Results are cached per file path.
        /// </summary>
        private Bitmap? TryReadSavedThumbnail(string filePath)
        {
            // A cache hit returns a new copy, or null when the file is known to give no thumbnail,
            // so the caller may dispose the result without harming the cached bitmap.
            if (m_thumbnailCache.TryGetValue(filePath, out var cached))
                return cached != null ? new Bitmap(cached) : null;

            Bitmap? bmp = null;
            Inventor._Document? transientDoc = null;
            // Only a document opened here is closed again; a drawing the user already has open is
            // left alone.
            bool openedByUs = false;
            try
            {
                transientDoc = FindOpenDocument(filePath);
                if (transientDoc == null)
                {
                    // The second argument opens the drawing without showing it in a window.
                    transientDoc = m_inventorApp.Documents.Open(filePath, false);
                    openedByUs = true;
                }

                // The preview can come back empty while it is still rendering — poll briefly.
                for (int attempt = 0; attempt < 20 && bmp == null; attempt++)
                {
                    // Up to 20 tries 100 ms apart, so at most about two seconds; DoEvents keeps
                    // this dialog painting and lets Inventor get on while waiting.
                    bmp = DocumentThumbnailHelper.ReadThumbnail((Document)transientDoc);
                    if (bmp == null)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }
            catch
            {
                // Any failure while opening or reading is treated as having no thumbnail, and that
                // null is then cached.
                bmp = null;
            }
            finally
            {
                if (openedByUs && transientDoc != null)
                {
                    try
                    {
                        // Only drawings are updated and waited on, again up to 20 times 100 ms,
                        // until every view reports its update complete or the wait runs out.
                        if (transientDoc is DrawingDoc dd)
                        {
                            dd.Update();
                            for (int wait = 0; wait < 20 && !AllViewsComplete(dd); wait++)
                            {
                                Application.DoEvents();
                                System.Threading.Thread.Sleep(100);
                            }
                        }
                    }
                    catch { }

                    // skipSave: this is a transient re-open for thumbnail capture only,
                    // never a deliberate save — the .idw on disk is already correct.
                    try { transientDoc.Close(true); }
                    catch { }
                }
            }

            // Success and failure are both cached, so each file is opened through Inventor at most
            // once while this dialog lives.
            m_thumbnailCache[filePath] = bmp;
            return bmp != null ? new Bitmap(bmp) : null;
        }

        /// <summary>
        /// Returns false as soon as any view reports an unfinished update. A view that throws when
        /// asked is passed over, and a failure while walking the sheets counts as complete so the
        /// caller's wait loop ends.
        /// </summary>
        private static bool AllViewsComplete(DrawingDoc drawingDocument)
        {
            try
            {
                foreach (Sheet sheet in drawingDocument.Sheets)
                    foreach (DrawingView view in sheet.DrawingViews)
                    {
                        try { if (!view.IsUpdateComplete) return false; }
                        catch { }
                    }
            }
            catch { return true; }
            return true;
        }

        /// <summary>
        /// Compares each open document's full file name with the path without case and returns the
        /// first match, or null; a document that throws when asked for its name is passed over.
        /// </summary>
        private Inventor._Document? FindOpenDocument(string fullPath)
        {
            foreach (Inventor._Document doc in m_inventorApp.Documents)
            {
                try
                {
                    if (string.Equals(doc.FullFileName, fullPath, StringComparison.OrdinalIgnoreCase))
                        return doc;
                }
                catch { }
            }
            return null;
        }

        // ----------------------------------------------------------------
        // Event handlers
        // ----------------------------------------------------------------

        private void Dialog_KeyDown(object? sender, KeyEventArgs e)
        {
            // Ctrl+A selects all rows from anywhere in the dialog.
            if (e.Control && e.KeyCode == Keys.A)
            {
                // KeyPreview is on, so this form handler sees Ctrl+A before the focused control
                // does.
                SelectAllItems();
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            // Escape closes the context menu before it reaches cancel.
            if (e.KeyCode == Keys.Escape && m_contextMenu.Visible)
            {
                // Escape then only closes the menu, and SuppressKeyPress keeps the key from
                // reaching any other handler.
                m_contextMenu.Close();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Builds the label and value pairs shown in the options panel and in tooltips. Custom
        /// overrides win over resolved options; with neither, only Category and a defaults note are
        /// returned.
        /// </summary>
        private static IReadOnlyList<(string label, string value)> BuildOptions(BatchDocumentInfo doc)
        {
            var resolved = doc.ResolvedOptions;
            if (doc.CustomOverrides == null && resolved == null)
                return new[] { ("Category", doc.CategoryName), ("Defaults", "Using category defaults") };

            // The null-forgiving operator holds because the early return above covers the case
            // where both are null.
            var src = doc.CustomOverrides ?? resolved!;
            bool usingDefaults = doc.CustomOverrides == null;
            // The template name prefers the resolved path, then the custom path, then "(default)";
            // for example a resolved path ending in "A3.idw" shows as "A3.idw".
            string templateDisplay = !string.IsNullOrWhiteSpace(doc.ResolvedTemplatePath)
                ? Path.GetFileName(doc.ResolvedTemplatePath)
                : !string.IsNullOrWhiteSpace(doc.CustomTemplatePath)
                    ? Path.GetFileName(doc.CustomTemplatePath)
                    : "(default)";

            var entries = new List<(string, string)>
            {
                ("Category",        doc.CategoryName)
            };
            // "Using defaults" appears only when no custom overrides were given.
            if (usingDefaults) entries.Add(("Defaults", "Using defaults"));
            // Sheet size and orientation take a per-document override first, then the options'
            // label, then "Template"; ISO Shaded always reads "Yes (always)" whatever the options
            // hold.
            entries.AddRange(new (string, string)[]
            {
                ("Template",        templateDisplay),
                ("Sheet Size",      doc.SheetSizeOverride  ?? src.SheetSizeLabel  ?? "Template"),
                ("Orientation",     doc.OrientationOverride ?? src.OrientationLabel ?? "Template"),
                ("Front View",      src.CreateBaseView            ? "Yes" : "No"),
                ("Side View",       src.CreateSideView            ? "Yes" : "No"),
                ("Shaded",          src.BaseViewShaded            ? "Yes" : "No"),
                ("ISO View",        src.CreateIsoView             ? "Yes" : "No"),
                ("ISO Shaded",      "Yes (always)"),
                ("Parts List",      src.PlacePartsList            ? "Yes" : "No"),
                ("Auto Dimension",  src.AutoDimension             ? "Yes" : "No"),
                ("Model Dimensions",src.ModelDimensions           ? "Yes" : "No"),
                ("ISO Extents",     src.ApplyIsoExtentDimensions  ? "Yes" : "No"),
                ("View Labels",     src.ViewLabelVisibility       ? "Yes" : "No"),
                ("Scale Mode",      src.LayoutScaleMode)
            });
            return entries;
        }

        /// <summary>
        /// Joins the pairs one per line, for example "Category: Sheet Metal" then "Template:
        /// A3.idw".
        /// </summary>
        private string BuildOptionsTooltip(BatchDocumentInfo doc)
            => string.Join("\n", BuildOptions(doc).Select(p => p.label + ": " + p.value));

        /// <summary>Used by MakeDrawingsCommand to compute tooltips in bulk.</summary>
        internal string GetOptionsTooltip(BatchDocumentInfo doc) => BuildOptionsTooltip(doc);

        /// <summary>
        /// Pending and Skipped use the plain text colour; the other three states each have their
        /// own theme colour.
        /// </summary>
        private void ColorizeRow(System.Windows.Forms.ListViewItem lvi, ProgressItemStatus status)
        {
            var statusColor = status switch
            {
                ProgressItemStatus.Success    => _theme.SuccessForeground,
                ProgressItemStatus.Failed     => _theme.ErrorForeground,
                ProgressItemStatus.InProgress => _theme.InProgressForeground,
                _ => _theme.ContentForeground
            };
            // The whole row is reset first, then each cell is set on its own, which only takes
            // effect because AddItem turned UseItemStyleForSubItems off.
            lvi.ForeColor = _theme.ContentForeground;
            lvi.SubItems[0].ForeColor = statusColor;
            lvi.SubItems[1].ForeColor = statusColor;
            // A successful output name uses the normal text colour;
            // errors and empty outputs keep the status colour.
            lvi.SubItems[2].ForeColor = status == ProgressItemStatus.Success
                ? _theme.ContentForeground : statusColor;
            // The Path cell always uses the plain text colour.
            lvi.SubItems[3].ForeColor = _theme.ContentForeground;
            lvi.BackColor = _theme.ContentBackground;
        }

        /// <summary>
        /// Counts statuses over all items and writes text such as "7/10 complete, 2 failed",
        /// leaving out the failed and skipped parts when they are zero.
        /// </summary>
        private void UpdateSummary()
        {
            int total   = m_items.Count;
            int success = m_items.Count(i => i.Status == ProgressItemStatus.Success);
            int failed  = m_items.Count(i => i.Status == ProgressItemStatus.Failed);
            int skipped = m_items.Count(i => i.Status == ProgressItemStatus.Skipped);

            string text = $"{success}/{total} complete";
            if (failed  > 0) text += $", {failed} failed";
            if (skipped > 0) text += $", {skipped} skipped";

            // The summary label is found by its name inside the top-level TableLayoutPanel, and
            // the search stops at the first match; with no such label nothing is written.
            foreach (System.Windows.Forms.Control ctrl in Controls)
            {
                if (!(ctrl is System.Windows.Forms.TableLayoutPanel tl)) continue;
                foreach (System.Windows.Forms.Control inner in tl.Controls)
                {
                    if (inner is System.Windows.Forms.Label lbl && lbl.Name == "summaryLabel")
                    { lbl.Text = text; return; }
                }
            }
        }

        private void CancelButton_Click(object? sender, EventArgs e)
        {
            // Nothing is stopped here; the caller reads Cancelled and ends the run, then normally
            // calls SkipRemaining and MarkComplete.
            m_cancelled = true;
            m_cancelButton.Enabled = false;
            // The button is disabled so a second click cannot be made while the caller winds down.
            m_cancelButton.Text    = "Cancelling…";
        }

        private void CloseButton_Click(object? sender, EventArgs e)
        {
            Close();
        }

        private void OpenButton_Click(object? sender, EventArgs e)
        {
            // Rows without a ProgressItem tag are dropped before counting.
            var selected = m_listView.SelectedItems
                .Cast<System.Windows.Forms.ListViewItem>()
                .Select(lvi => lvi.Tag)
                .OfType<ProgressItem>()
                .ToList();

            if (selected.Count == 0)
            {
                System.Windows.Forms.MessageBox.Show(
                    this, "Select one or more rows first.", "Making Drawings",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Information);
                return;
            }

            int activatedCount = 0;
            var failedOpens    = new List<string>();
            // Holds the first drawing that was resolved, and only that one is activated at the
            // end, even if several were opened.
            Inventor._Document lastActivated = null;

            foreach (var item in selected)
            {
                try
                {
                    // Opening from disk can throw, and that is caught below per row, so one bad
                    // file does not stop the remaining rows.
                    var doc = ResolveDrawingToActivate(item);
                    if (doc != null)
                    {
                        if (lastActivated == null)
                            lastActivated = doc;
                        activatedCount++;
                    }
                    else
                    {
                        failedOpens.Add(item.DocumentLabel);
                    }
                }
                catch (Exception ex)
                {
                    failedOpens.Add(item.DocumentLabel + " (" + ex.Message + ")");
                }
            }

            // When at least one drawing was resolved, failures for the other rows are not
            // reported.
            if (activatedCount > 0)
            {
                try { lastActivated?.Activate(); }
                catch { /* ignore activation errors */ }
            }
            else if (failedOpens.Count > 0)
            {
                // The count covers every failure but at most the first five names are listed.
                System.Windows.Forms.MessageBox.Show(
                    this,
                    $"Could not open or activate {failedOpens.Count} drawing(s):\n\n{string.Join("\n", failedOpens.Take(5))}",
                    "Making Drawings",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// An already open drawing is preferred, found by identity or by path; otherwise a saved
        /// path is opened visibly in Inventor, and with neither, null is returned and the caller
        /// reports the row as failed.
        /// </summary>
        private Inventor._Document? ResolveDrawingToActivate(ProgressItem item)
        {
            // Prefer a document that is already open (works for unsaved drawings).
            if (item.OpenDrawingDocument != null || !string.IsNullOrWhiteSpace(item.OutputPath))
            {
                var existing = FindOpenDrawing(item);
                if (existing != null) return existing;
            }

            if (!string.IsNullOrWhiteSpace(item.OutputPath))
                return m_inventorApp.Documents.Open(item.OutputPath, true);

            return null;
        }

        /// <summary>
        /// Checks each open document first by reference to the stored live document, then by file
        /// path without case, so a drawing still counts as open after it has been saved.
        /// </summary>
        private Inventor._Document? FindOpenDrawing(ProgressItem item)
        {
            foreach (Inventor._Document doc in m_inventorApp.Documents)
            {
                try
                {
                    if (item.OpenDrawingDocument != null
                        && object.ReferenceEquals(doc, item.OpenDrawingDocument))
                        return doc;
                    if (!string.IsNullOrWhiteSpace(item.OutputPath)
                        && string.Equals(doc.FullFileName, item.OutputPath, StringComparison.OrdinalIgnoreCase))
                        return doc;
                }
                catch { }
            }
            return null;
        }

        private void SelectAllItems()
        {
            // An empty list is left as it is.
            if (m_listView.Items.Count == 0) return;
            // BeginUpdate and EndUpdate wrap the loop so the list redraws once instead of once for
            // each row.
            m_listView.BeginUpdate();
            foreach (System.Windows.Forms.ListViewItem lvi in m_listView.Items)
                lvi.Selected = true;
            m_listView.EndUpdate();
        }

        private void RevealSelectedInExplorer()
        {
            foreach (System.Windows.Forms.ListViewItem lvi in m_listView.SelectedItems)
            {
                // Only rows whose output file exists are considered.
                if (!(lvi.Tag is ProgressItem item)) continue;
                if (string.IsNullOrWhiteSpace(item.OutputPath) || !File.Exists(item.OutputPath)) continue;
                try
                {
                    // The /select switch opens the folder with the file highlighted; the path is
                    // wrapped in quotes so spaces in it survive.
                    System.Diagnostics.Process.Start(
                        "explorer.exe",
                        "/select,\"" + item.OutputPath + "\"");
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(
                        this, "Could not open Explorer:\n" + ex.Message,
                        "Making Drawings",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Warning);
                }
                // The loop stops after the first row that has an existing file, so at most one
                // Explorer window opens per use of the menu.
                break; // reveal one at a time
            }
        }

        private void ListView_DoubleClick(object? sender, EventArgs e)
        {
            // With no selection a double click does nothing, so the "Select one or more rows
            // first" message never comes from here.
            if (m_listView.SelectedItems.Count > 0)
                OpenButton_Click(sender, e);
        }

        private void ListView_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.A)
            {
                SelectAllItems();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        private void ListView_MouseMove(object? sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Freeze the tooltip while the context menu is open so it doesn't
            // flash back on as the mouse moves toward the menu's first item.
            if (m_contextMenu.Visible) return;

            // Finds the row under the pointer; blank space below the rows gives null and clears
            // the tooltip.
            var item = m_listView.GetItemAt(e.X, e.Y)?.Tag as ProgressItem;
            if (item != null && !string.IsNullOrWhiteSpace(item.OptionsTooltip))
            {
                // Only touch the tooltip when the text actually changes —
                // re-assigning SetToolTip on every mouse-move tick restarts
                // the timer and causes flicker while hovering.
                if (m_toolTip.GetToolTip(m_listView) != item.OptionsTooltip)
                    m_toolTip.SetToolTip(m_listView, item.OptionsTooltip);
            }
            else
            {
                // Cleared so a tooltip from one row does not stay up over empty space.
                m_toolTip.SetToolTip(m_listView, string.Empty);
            }
        }

        private void ListView_MouseUp(object? sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Any left/middle click closes an open context menu; right-click opens it
            // if over an item.
            if (m_contextMenu.Visible && e.Button != System.Windows.Forms.MouseButtons.Right)
            { m_contextMenu.Close(); return; }
            // A right click opens the menu only over a row, and a right click while it is open
            // leaves it as it is.
            if (e.Button == System.Windows.Forms.MouseButtons.Right
                && !m_contextMenu.Visible
                && m_listView.GetItemAt(e.X, e.Y) != null)
                m_contextMenu.Show(m_listView, e.Location);
        }

        // ----------------------------------------------------------------
        // Theme
        // ----------------------------------------------------------------

        private void ApplyTheme()
        {
            // Form and list colours are set directly; the theme pass below covers buttons, labels
            // and list views further down in nested containers.
            BackColor = _theme.FormBackground;
            ForeColor = _theme.ContentForeground;
            m_listView.BackColor = _theme.ContentBackground;
            m_listView.ForeColor = _theme.ContentForeground;
            foreach (System.Windows.Forms.Control c in Controls)
                ThemeControl(c);
        }

        /// <summary>
        /// Walks the control tree depth first, styling buttons as flat themed buttons, making
        /// labels transparent and colouring list views. A ListView's children are not visited.
        /// </summary>
        private void ThemeControl(System.Windows.Forms.Control parent)
        {
            foreach (System.Windows.Forms.Control c in parent.Controls)
            {
                switch (c)
                {
                    case System.Windows.Forms.Button btn:
                        btn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                        btn.BackColor = _theme.ButtonBackground;
                        btn.ForeColor = _theme.ButtonForeground;
                        btn.FlatAppearance.BorderColor = _theme.ButtonBorder;
                        break;
                    case System.Windows.Forms.Label lbl:
                        lbl.BackColor = System.Drawing.Color.Transparent;
                        lbl.ForeColor = _theme.ContentForeground;
                        break;
                    case System.Windows.Forms.ListView lv:
                        lv.BackColor = _theme.ContentBackground;
                        lv.ForeColor = _theme.ContentForeground;
                        break;
                }
                if (!(c is System.Windows.Forms.ListView))
                    ThemeControl(c);
            }
        }

        // ----------------------------------------------------------------
        // Nested types and Win32 helpers
        // ----------------------------------------------------------------

        private sealed class ProgressItem
        {
            /// <summary>
            /// Set once when the row is created, and DocumentLabel reads from it.
            /// </summary>
            internal BatchDocumentInfo DocumentInfo  { get; init; }
            /// <summary>
            /// Pending is only this default; AddItem always sets InProgress instead.
            /// </summary>
            internal ProgressItemStatus Status       { get; set; } = ProgressItemStatus.Pending;
            internal string  StatusText              { get; set; } = string.Empty;
            internal string  OutputPath              { get; set; }
            internal string  OptionsTooltip          { get; set; } = string.Empty;
            internal string  ErrorMessage            { get; set; }
            /// <summary>
            /// Set through SetOpenDrawingDocument; when present it is preferred over OutputPath for
            /// thumbnails and for finding an open drawing.
            /// </summary>
            internal Inventor._Document OpenDrawingDocument { get; set; }

            // Display label: "Pos 1.1  FileName.ipt" or just "FileName.ipt"
            internal string DocumentLabel => string.IsNullOrWhiteSpace(DocumentInfo.PositionNumber)
                ? DocumentInfo.FileName
                : "Pos " + DocumentInfo.PositionNumber + "  " + DocumentInfo.FileName;
        }

        /// <summary>
        /// Skipped is counted in the summary but is not set by any code in this dialog; skipped
        /// rows get Failed through UpdateItem.
        /// </summary>
        private enum ProgressItemStatus { Pending, InProgress, Success, Failed, Skipped }

        /// <summary>Calls the protected static GetPictureFromIPicture method of AxHost via reflection.</summary>
        private sealed class ThumbnailAxHostConverter : System.Windows.Forms.AxHost
        {
            /// <summary>
            /// The constructor is private, and all use goes through the static Convert method.
            /// </summary>
            private ThumbnailAxHostConverter() : base(string.Empty) { }

            /// <summary>
            /// Looked up once through reflection; if the method is not found this stays null and
            /// Convert returns null.
            /// </summary>
            private static readonly System.Reflection.MethodInfo? s_getPicture =
                typeof(System.Windows.Forms.AxHost).GetMethod(
                    "GetPictureFromIPicture",
                    System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.Static);

            /// <summary>
            /// Converts an OLE picture object into a managed Image, returning null when the lookup
            /// failed, the call threw or the result is not an Image.
            /// </summary>
            internal static Image? Convert(object pictureDisp)
            {
                try { return s_getPicture?.Invoke(null, new[] { pictureDisp }) as Image; }
                catch { return null; }
            }
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHCreateItemFromParsingName(
            [MarshalAs(UnmanagedType.LPWStr)] string pszPath,
            IntPtr          pbc,
            ref Guid        riid,
            [MarshalAs(UnmanagedType.Interface)] out object ppv);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// The interface Guid must match the IID passed to SHCreateItemFromParsingName in
        /// TryLoadThumbnail, so that the shell item comes back as this interface.
        /// </summary>
        [ComImport]
        [Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItemImageFactory
        {
            [PreserveSig]
            int GetImage(
                [In, MarshalAs(UnmanagedType.Struct)] NativeSize size,
                [In] int flags,
                out IntPtr phbm);
        }

        /// <summary>
        /// Sequential layout keeps the two ints in the order the native size structure uses.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeSize { public int cx; public int cy; }

        /// <summary>
        /// Asks the Windows shell for a file's thumbnail; any failing HRESULT, a null item, a zero
        /// bitmap handle or an exception gives null.
        /// </summary>
        private static Image? TryLoadThumbnail(string filePath, int width, int height)
        {
            try
            {
                var shellItemIid = new Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b");
                // The IID here is the same as the Guid on IShellItemImageFactory, so the shell
                // item is requested directly through that interface.
                int hr = SHCreateItemFromParsingName(filePath, IntPtr.Zero, ref shellItemIid, out object? itemObj);
                if (hr != 0 || itemObj == null) return null;

                var factory = (IShellItemImageFactory)itemObj;
                try
                {
                    var size = new NativeSize { cx = width, cy = height };
                    hr = factory.GetImage(size, 0x01 /* SIIGBF_BIGGERSIZEOK */, out IntPtr hBitmap);
                    if (hr != 0 || hBitmap == IntPtr.Zero) return null;
                    // Image.FromHbitmap makes a managed copy, so the GDI bitmap is freed in every
                    // case once the copy exists or the call fails.
                    try { return System.Drawing.Image.FromHbitmap(hBitmap); }
                    finally { DeleteObject(hBitmap); }
                }
                finally { Marshal.FinalReleaseComObject(factory); }
            }
            catch { return null; }
        }

        private static Image? TryReadInventorThumbnail(Inventor._Document document)
        {
            try
            {
                // Inventor's own preview is used here; a document that does not cast to Document,
                // has no thumbnail or throws gives null, and the caller tries the next source.
                var doc = document as Document;
                if (doc == null) return null;
                var pictureDisp = doc.Thumbnail;
                if (pictureDisp == null) return null;
                return ThumbnailAxHostConverter.Convert(pictureDisp);
            }
            catch { return null; }
        }
    }
}
