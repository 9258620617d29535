/*
 * Inspects and edits Inventor drawings in three ways. Missing-view detection reads the parts-list
 * sheet and compares its assembly rows with the base views on the "Assemblies" sheets, matching by
 * document path and by "Pos …" name. It returns candidates whose delegates create sheets only when
 * accepted, and it adds out-of-sync warnings to a shared action list along the way. Update views
 * scans every base view, derives a target "Pos n" label from the parts-list position of the view's
 * document, and queues renames that run only after the user confirms them. The batch run first
 * resolves mapping, template and file collisions for every item, then opens, draws, saves and
 * closes each model in turn, reporting to a progress dialog. All paths need m_host set by
 * initialization, and COM failures while reading views count as "not found" rather than errors.
 */
using System.Collections.Generic;
using System.Linq;
using PropertyTools.Modules;

namespace DrawingModule
{
    public sealed partial class DrawingModule : IPropertyToolsModule, System.IDisposable
    {
        // =======================================================================
        // Missing-view detection
        //
        // These methods scan an existing drawing document for sheets that
        // should contain a base view but don't, and return a list of
        // DrawingMissingViewCandidate objects the caller can offer to the user.
        // =======================================================================

        /// <summary>
        /// Collects the assemblies listed in the parts list of <paramref name="drawingDocument"/>
        /// that have no base view on the "Assemblies" sheets yet.  Returns one
        /// <see cref="DrawingMissingViewCandidate"/> per missing assembly; each candidate
        /// carries a lambda that creates the sheet when the user accepts the offer.
        /// </summary>
        private System.Collections.Generic.List<DrawingModule.DrawingMissingViewCandidate> GetMissingAssemblyCandidates(
            global::Inventor.DrawingDocument drawingDocument,
            DrawingModule.MakeDrawingOptions options,
            global::Inventor.AssemblyDocument assemblyDocument,
            global::System.Collections.Generic.List<global::DrawingModule.UI.DrawingProposedAction> actions)
        {
            // The parts-list sheet supplies the assembly rows. Without one there is nothing to
            // compare against, so an empty list is returned and no warnings are added to actions.
            global::Inventor.Sheet partsListSheet = FindSheetWithPartsList(drawingDocument);
            if (partsListSheet == null)
            {
                return new global::System.Collections.Generic.List<DrawingModule.DrawingMissingViewCandidate>();
            }

            // Base-view names already present on the group's sheets are gathered once, before the
            // query, and reused for every part.
            global::System.Collections.Generic.HashSet<string> existingLabels = CollectExistingBaseViewNames(drawingDocument, "Assemblies");

            // Filter order matters. ShouldCreateMissingCandidate runs first and may append a
            // warning to actions, so a mislabeled view is reported even when the part's label also
            // appears in existingLabels. The query is lazy: the ToList at the end runs both
            // filters once per part. GetPartNumber is called again for each part that survives.
            var candidates = CollectAssemblyParts(drawingDocument, partsListSheet)
                .Where(part => ShouldCreateMissingCandidate(drawingDocument, "Assemblies", part.Label, part.AssemblyDocument.FullFileName, GetPartNumber(part.AssemblyDocument.PropertySets), "assembly", actions))
                .Where(part => !existingLabels.Contains(part.Label) || IsLabelProposedForDeletion(actions, "assembly", part.Label))
                .Select(part =>
                {
                    // The delegate runs only if the user accepts the candidate. It captures
                    // drawingDocument, the assemblyDocument parameter, options and a one-element
                    // list holding just this part, so each accepted candidate builds views for its
                    // own row. The options values are read when the delegate runs, not when the
                    // candidate is built.
                    return new DrawingModule.DrawingMissingViewCandidate(
                        "Assemblies",
                        "Assemblies",
                        "assembly",
                        part.Label,
                        GetPartNumber(part.AssemblyDocument.PropertySets),
                        part.AssemblyDocument.FullFileName,
                        () => TryCreateAssemblyViewsSheet(
                            drawingDocument,
                            (global::Inventor._Document)(object)assemblyDocument,
                            options.LayoutScaleMode,
                            options.AssemblyShowFrontSideView,
                            options.AssemblyHiddenLinesRemoved,
                            options.AssemblyShowIsoView,
                            options.AssemblyIsoShaded,
                            options.MakeAssemblyScaleBigger,
                            options.AssemblyApplyIsoExtentDimensions,
                            [part]));
                })
                .ToList();

            return candidates;
        }

        /// <summary>
        /// Returns <c>true</c> if the combination of group name / expected label /
        /// document path is not already present in the drawing and should be added.
        /// Also appends a warning action when a base view with the same document
        /// exists but carries a different label (drawing is out of sync).
        /// </summary>
        private bool ShouldCreateMissingCandidate(
            global::Inventor.DrawingDocument drawingDocument,
            string groupBaseName,
            string expectedLabel,
            string documentPath,
            string partNumber,
            string typeLabel,
            global::System.Collections.Generic.List<global::DrawingModule.UI.DrawingProposedAction> actions)
        {
            // A blank group, label or path throws before any sheet is read. partNumber and
            // typeLabel appear only in message text and are not checked.
            global::System.ArgumentNullException.ThrowIfNull(drawingDocument, nameof(drawingDocument));
            global::System.ArgumentException.ThrowIfNullOrWhiteSpace(groupBaseName, nameof(groupBaseName));
            global::System.ArgumentException.ThrowIfNullOrWhiteSpace(expectedLabel, nameof(expectedLabel));
            global::System.ArgumentException.ThrowIfNullOrWhiteSpace(documentPath, nameof(documentPath));
            global::System.ArgumentNullException.ThrowIfNull(actions, nameof(actions));

            // Only sheets that IsSheetInGroup accepts for the group are scanned, and on them only
            // base views. A projected view of the same document never counts.
            foreach (global::Inventor.Sheet sheet in drawingDocument.Sheets)
            {
                if (!IsSheetInGroup(sheet, groupBaseName))
                {
                    continue;
                }

                foreach (global::Inventor.DrawingView drawingView in sheet.DrawingViews)
                {
                    if (!IsBaseView(drawingView))
                    {
                        continue;
                    }

                    // A view whose document can't be resolved yields null here. documentPath is
                    // never blank, so the case-insensitive comparison never matches such a view
                    // and it is passed over.
                    global::Inventor.Document? referencedDocument = TryGetReferencedDocument(drawingView);
                    if (!string.Equals(referencedDocument?.FullFileName, documentPath, global::System.StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // The text compared is the view name when that looks like "Pos …", otherwise
                    // the plain label text.
                    string currentLabel = GetCurrentPositionText(drawingView, GetViewLabelText(drawingView), GetViewDisplayName(drawingView));
                    string viewTypeLabel = GetViewTypeLabel(drawingView);

                    // The method stops at the first base view in the group that references the
                    // document, whether or not its label matches, so a call adds at most one
                    // warning. Example: expected "Pos 3" and view named "pos 3" gives false with
                    // no warning; a view named "Pos 5" gives false plus a warning.
                    if (string.Equals(currentLabel, expectedLabel, global::System.StringComparison.OrdinalIgnoreCase))
                    {
                        // Perfect match — nothing to do.
                        return false;
                    }

                    // Same document, different label: report as out-of-sync rather than
                    // silently skipping or duplicating the sheet.
                    actions.Add(new global::DrawingModule.UI.DrawingProposedAction
                    {
                        // The warning carries no Apply delegate and starts unselected.
                        Kind    = global::DrawingModule.UI.DrawingProposedActionKind.None,
                        Summary = $"Warning: {sheet.Name} / {viewTypeLabel} / {typeLabel} {expectedLabel} ({partNumber}) looks out of sync",
                        Details = $"A {viewTypeLabel.ToLowerInvariant()} already exists for {typeLabel} {expectedLabel} ({partNumber}) on sheet '{sheet.Name}', but it is currently labeled '{currentLabel}'. Run Update views before creating new views so duplicate sheets are not created.",
                        IsSelected = false
                    });

                    return false;
                }
            }

            // Document not present at all — safe to create.
            return true;
        }

        /// <summary>
        /// Collects the set of base-view position labels (e.g. "Pos 1") that already
        /// exist on sheets whose base-name matches <paramref name="sheetBaseName"/>.
        /// Used to suppress duplicates in <see cref="GetMissingAssemblyCandidates"/>
        /// even when the underlying document path differs.
        /// </summary>
        private System.Collections.Generic.HashSet<string> CollectExistingBaseViewNames(
            global::Inventor.DrawingDocument drawingDocument,
            string sheetBaseName)
        {
            // The drawing and a non-blank base name are required; a blank name throws.
            global::System.ArgumentNullException.ThrowIfNull(drawingDocument, nameof(drawingDocument));
            global::System.ArgumentException.ThrowIfNullOrWhiteSpace(sheetBaseName, nameof(sheetBaseName));

            // The set ignores case, so "Pos 3" and "pos 3" are one entry. Whitespace is not
            // collapsed, so "Pos  3" and "Pos 3" stay distinct.
            global::System.Collections.Generic.HashSet<string> result = new(global::System.StringComparer.OrdinalIgnoreCase);

            foreach (global::Inventor.Sheet sheet in drawingDocument.Sheets)
            {
                if (!IsSheetInGroup(sheet, sheetBaseName))
                {
                    continue;
                }

                foreach (global::Inventor.DrawingView drawingView in sheet.DrawingViews)
                {
                    if (!IsBaseView(drawingView))
                    {
                        continue;
                    }

                    // Only the view name is read here, not the label text. Only names passing
                    // LooksLikePositionLabel are kept, so a view called "Unnamed view" or anything
                    // else contributes nothing.
                    string viewName = GetViewDisplayName(drawingView);
                    if (LooksLikePositionLabel(viewName))
                    {
                        result.Add(viewName);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the active sheet of <paramref name="drawingDocument"/>, or
        /// <c>null</c> if the COM call fails.
        /// </summary>
        private static global::Inventor.Sheet? TryGetActiveSheet(global::Inventor.DrawingDocument drawingDocument)
        {
            global::System.ArgumentNullException.ThrowIfNull(drawingDocument, nameof(drawingDocument));

            // Only a COMException becomes null; other exceptions reach the caller.
            try
            {
                return drawingDocument.ActiveSheet;
            }
            catch (global::System.Runtime.InteropServices.COMException)
            {
                return null;
            }
        }

        /// <summary>
        /// Walks the base views of the first sheet in order and returns the referenced document of
        /// the first one that is an assembly. Base views of parts or of unresolved documents are
        /// passed over, so the result need not come from the very first base view. Returns null
        /// when GetFirstSheet gives no sheet or when no base view there references an assembly.
        /// </summary>
        private global::Inventor.AssemblyDocument? ResolvePrimaryAssemblyForDrawing(
            global::Inventor.DrawingDocument drawingDocument)
        {
            global::System.ArgumentNullException.ThrowIfNull(drawingDocument, nameof(drawingDocument));

            // The primary assembly is whatever the first base view on the first
            // sheet references.
            global::Inventor.Sheet? firstSheet = GetFirstSheet(drawingDocument);
            if (firstSheet == null)
            {
                return null;
            }

            foreach (global::Inventor.DrawingView drawingView in firstSheet.DrawingViews)
            {
                if (!IsBaseView(drawingView))
                {
                    continue;
                }

                if (TryGetReferencedDocument(drawingView) is global::Inventor.AssemblyDocument assemblyDocument)
                {
                    return assemblyDocument;
                }
            }

            return null;
        }

        // =======================================================================
        // Sheet helpers
        // =======================================================================

        /// <summary>
        /// Returns all sheets in <paramref name="drawingDocument"/> whose name
        /// equals <paramref name="baseName"/> or starts with it followed by a space.
        /// </summary>
        private static System.Collections.Generic.List<global::Inventor.Sheet> FindSheetsByBaseName(
            global::Inventor.DrawingDocument drawingDocument,
            string baseName)
        {
            // A blank base name throws before any sheet is read.
            global::System.ArgumentNullException.ThrowIfNull(drawingDocument, nameof(drawingDocument));
            global::System.ArgumentException.ThrowIfNullOrWhiteSpace(baseName, nameof(baseName));

            global::System.Collections.Generic.List<global::Inventor.Sheet> results = new();

            foreach (global::Inventor.Sheet sheet in drawingDocument.Sheets)
            {
                // Names compare ignoring case. For baseName "Assemblies", the sheets "Assemblies"
                // and "assemblies 2" match, while "Assemblies2" and "Sub Assemblies" do not.
                // Results keep the document's sheet order.
                if (sheet.Name.Equals(baseName, global::System.StringComparison.OrdinalIgnoreCase) ||
                    sheet.Name.StartsWith(baseName + " ", global::System.StringComparison.OrdinalIgnoreCase))
                {
                    results.Add(sheet);
                }
            }

            return results;
        }

        /// <summary>
        /// Deletes all sheets in <paramref name="sheets"/>.
        /// Deleting in reverse order prevents index shifting issues.
        /// </summary>
        private static void DeleteSheets(
            System.Collections.Generic.IReadOnlyList<global::Inventor.Sheet> sheets)
        {
            global::System.ArgumentNullException.ThrowIfNull(sheets, nameof(sheets));

            // Deletion runs from the last list entry to the first. The list itself is not changed,
            // only the sheets it refers to.
            for (int i = sheets.Count - 1; i >= 0; i--)
            {
                sheets[i].Delete(false);
            }
        }

        // =======================================================================
        // Update views  (toolbar button handler + action builder)
        // =======================================================================

        private void UpdateViews()
        {
            // BuildUpdateViewActions uses m_host without testing it and relies on this check
            // having been made first.
            if (m_host == null)
            {
                throw new global::System.InvalidOperationException("The Drawing module has not been initialized.");
            }

            // Only the active document is considered; any other document type gets an information
            // box and no change.
            if (m_host.InventorApp.ActiveDocument is not global::Inventor.DrawingDocument drawingDocument)
            {
                global::System.Windows.Forms.MessageBox.Show(
                    "Update views is only available for drawing documents.",
                    DrawingModule.DrawingPanelDisplayName,
                    global::System.Windows.Forms.MessageBoxButtons.OK,
                    global::System.Windows.Forms.MessageBoxIcon.Information);
                return;
            }

            try
            {
                // Building the list only reads the drawing; nothing changes until the user
                // confirms.
                System.Collections.Generic.List<global::DrawingModule.UI.DrawingProposedAction> actions = BuildUpdateViewActions(drawingDocument);
                if (actions.Count == 0)
                {
                    global::System.Windows.Forms.MessageBox.Show(
                        "No base-view position labels needed updating.",
                        DrawingModule.DrawingPanelDisplayName,
                        global::System.Windows.Forms.MessageBoxButtons.OK,
                        global::System.Windows.Forms.MessageBoxIcon.Information);
                    return;
                }

                using global::DrawingModule.UI.DrawingActionReviewDialog dialog = new(
                    DrawingModule.UpdateViewsButtonLabel,
                    "Review the proposed base-view label updates before committing them. Clear any action you do not want to apply.",
                    actions);

                // Any result other than OK, including closing the dialog, discards every action.
                if (dialog.ShowDialog() != global::System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                // Actions run in the order SelectedActions yields them, and an entry with no Apply
                // delegate is skipped. If one action throws, the loop stops, earlier renames stay
                // in place, and the catch below logs the error and shows it.
                foreach (global::DrawingModule.UI.DrawingProposedAction action in dialog.SelectedActions)
                {
                    action.Apply?.Invoke();
                }
            }
            catch (global::System.Exception ex)
            {
                m_host.Log("Failed to update drawing view labels.", ex);
                global::System.Windows.Forms.MessageBox.Show(
                    $"Could not update views:\n{ex.Message}",
                    DrawingModule.DrawingPanelDisplayName,
                    global::System.Windows.Forms.MessageBoxButtons.OK,
                    global::System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Read-only scan that turns every base view whose "Pos …" text differs from its parts-list
        /// position into a proposed rename. The drawing changes only when an action's Apply runs.
        /// </summary>
        private System.Collections.Generic.List<global::DrawingModule.UI.DrawingProposedAction> BuildUpdateViewActions(
            global::Inventor.DrawingDocument drawingDocument)
        {
            global::System.ArgumentNullException.ThrowIfNull(drawingDocument, nameof(drawingDocument));

            System.Collections.Generic.List<global::DrawingModule.UI.DrawingProposedAction> actions = new();
            // Every sheet and every view is logged, non-base views included, so the host log shows
            // why each view was or wasn't queued.
            m_host.Log($"Update views: scanning drawing '{drawingDocument.DisplayName}' across {drawingDocument.Sheets.Count} sheet(s).");

            foreach (global::Inventor.Sheet sheet in drawingDocument.Sheets)
            {
                m_host.Log($"Update views: scanning sheet '{sheet.Name}' with {sheet.DrawingViews.Count} view(s).");
                foreach (global::Inventor.DrawingView drawingView in sheet.DrawingViews)
                {
                    string viewName = GetViewDisplayName(drawingView);
                    bool isBaseView = IsBaseView(drawingView);
                    // Three readings are taken: the plain label with tags stripped, the raw
                    // formatted label used only in the log, and the position text that drives the
                    // decision, which prefers the view name.
                    string currentLabel = GetViewLabelText(drawingView);
                    string rawCurrentLabel = GetRawViewLabelText(drawingView);
                    string currentPositionText = GetCurrentPositionText(drawingView, currentLabel, viewName);

                    m_host.Log($"Update views: sheet '{sheet.Name}', view '{viewName}', baseView={isBaseView}, label='{currentLabel}', rawLabel='{rawCurrentLabel}', currentPositionText='{currentPositionText}'.");

                    if (!isBaseView)
                    {
                        continue;
                    }

                    // Base views whose name and label both lack a "Pos …" form are left alone, so
                    // views named otherwise are never renamed.
                    if (!LooksLikePositionLabel(currentPositionText))
                    {
                        m_host.Log($"Update views: skipped view '{viewName}' on sheet '{sheet.Name}' because neither label nor view name matches 'Pos ...'.");
                        continue;
                    }

                    global::Inventor.Document? referencedDocument = TryGetReferencedDocument(drawingView);
                    string referencedDocumentPath = referencedDocument?.FullFileName ?? "<unresolved>";
                    // The target number comes from GetProfilePartPosition for the referenced
                    // document. When the document can't be resolved, the target is the placeholder
                    // "Pos ?", which keeps the mismatch visible on the sheet.
                    string targetLabel = referencedDocument == null
                        ? "Pos ?"
                        : $"Pos {GetProfilePartPosition(drawingDocument, referencedDocument)}";

                    m_host.Log($"Update views: sheet '{sheet.Name}', view '{viewName}', referenced='{referencedDocumentPath}', targetLabel='{targetLabel}'.");

                    // Both sides have their whitespace collapsed and are compared ignoring case,
                    // so current "pos   4" against target "Pos 4" counts as a match and yields no
                    // action.
                    if (string.Equals(NormalizePositionLabel(currentPositionText), NormalizePositionLabel(targetLabel), global::System.StringComparison.OrdinalIgnoreCase))
                    {
                        m_host.Log($"Update views: sheet '{sheet.Name}', view '{viewName}' already matches target label.");
                        continue;
                    }

                    string summary = $"{sheet.Name} / {GetViewDisplayName(drawingView)}: {currentPositionText} -> {targetLabel}";
                    string details = referencedDocument == null
                        ? $"Could not map the base view '{GetViewDisplayName(drawingView)}' on sheet '{sheet.Name}' to a current parts-list row. The label will be changed to 'Pos ?'."
                        : $"Update the base-view label on sheet '{sheet.Name}' for view '{GetViewDisplayName(drawingView)}' to match the current parts-list position for '{System.IO.Path.GetFileName(referencedDocument.FullFileName)}'.";

                    // The foreach variable drawingView is new on each iteration, so each Apply
                    // delegate renames its own view to its own targetLabel. Tag keeps the view
                    // with the action.
                    actions.Add(new global::DrawingModule.UI.DrawingProposedAction
                    {
                        Kind = referencedDocument == null
                            ? global::DrawingModule.UI.DrawingProposedActionKind.SetUnknownViewLabel
                            : global::DrawingModule.UI.DrawingProposedActionKind.UpdateViewLabel,
                        Summary = summary,
                        Details = details,
                        Apply = () => SetViewPositionText(drawingView, targetLabel),
                        Tag = drawingView
                    });

                    m_host.Log($"Update views: queued action for sheet '{sheet.Name}', view '{viewName}' from '{currentPositionText}' to '{targetLabel}'.");
                }
            }

            m_host.Log($"Update views: generated {actions.Count} action(s).");
            return actions;
        }

        /// <summary>
        /// A base view is any view without a parent view. If reading ParentView raises a
        /// COMException, the view is treated as not a base view, which drops it from every scan
        /// that uses this test.
        /// </summary>
        private static bool IsBaseView(global::Inventor.DrawingView drawingView)
        {
            global::System.ArgumentNullException.ThrowIfNull(drawingView, nameof(drawingView));

            try
            {
                return drawingView.ParentView == null;
            }
            catch (global::System.Runtime.InteropServices.COMException)
            {
                return false;
            }
        }

        /// <summary>
        /// A blank or whitespace name becomes the fixed text "Unnamed view", which never passes
        /// LooksLikePositionLabel; other names are trimmed.
        /// </summary>
        private static string GetViewDisplayName(global::Inventor.DrawingView drawingView)
        {
            global::System.ArgumentNullException.ThrowIfNull(drawingView, nameof(drawingView));

            if (!string.IsNullOrWhiteSpace(drawingView.Name))
            {
                return drawingView.Name.Trim();
            }

            return "Unnamed view";
        }

        private static string GetViewTypeLabel(global::Inventor.DrawingView drawingView)
        {
            global::System.ArgumentNullException.ThrowIfNull(drawingView, nameof(drawingView));

            // The flat-pattern test comes first, so a flat-pattern view is named as such even
            // though it also has no parent view.
            if (IsFlatPatternView(drawingView))
            {
                return "Flat pattern base view";
            }

            return IsBaseView(drawingView)
                ? "Base View"
                : "Projected View";
        }

        private static bool IsFlatPatternView(global::Inventor.DrawingView drawingView)
        {
            global::System.ArgumentNullException.ThrowIfNull(drawingView, nameof(drawingView));

            try
            {
                // The property is read by name through late binding on the COM object. Any
                // exception, or a result that isn't a bool, falls through to the next probe.
                object? flatPatternState = drawingView.GetType().InvokeMember(
                    "IsFlatPatternView",
                    global::System.Reflection.BindingFlags.GetProperty,
                    null,
                    drawingView,
                    null);

                if (flatPatternState is bool isFlatPatternView)
                {
                    return isFlatPatternView;
                }
            }
            catch
            {
            }

            try
            {
                // Fallback for sheet-metal views: non-folded model => flat pattern view.
                object? sheetMetalState = drawingView.GetType().InvokeMember(
                    "SheetMetalFoldedModel",
                    global::System.Reflection.BindingFlags.GetProperty,
                    null,
                    drawingView,
                    null);

                // Only a bool result is used: folded false means flat pattern and folded true
                // means not. Anything else ends with false below.
                if (sheetMetalState is bool isFolded)
                {
                    return !isFolded;
                }
            }
            catch
            {
            }

            return false;
        }

        private static global::Inventor.Document? TryGetReferencedDocument(global::Inventor.DrawingView drawingView)
        {
            global::System.ArgumentNullException.ThrowIfNull(drawingView, nameof(drawingView));

            try
            {
                // Returns null when the view has no descriptor or the COM call fails; callers
                // treat null as unresolved.
                global::Inventor.DocumentDescriptor? documentDescriptor = drawingView.ReferencedDocumentDescriptor;
                return (global::Inventor.Document?)documentDescriptor?.ReferencedDocument;
            }
            catch (global::System.Runtime.InteropServices.COMException)
            {
                return null;
            }
        }

        private static string GetViewLabelText(global::Inventor.DrawingView drawingView)
        {
            global::System.ArgumentNullException.ThrowIfNull(drawingView, nameof(drawingView));

            try
            {
                string? formatted = drawingView.Label?.FormattedText;
                // The formatted label text carries markup. The regex removes every <…> tag, and
                // HtmlDecode then turns entities back into characters. Example:
                // "<StyleOverride>Pos 3</StyleOverride>" becomes "Pos 3", and "A &amp; B" becomes
                // "A & B". A missing label or whitespace-only text gives an empty string.
                string plainText = global::System.Text.RegularExpressions.Regex.Replace(formatted ?? string.Empty, "<[^>]+>", string.Empty);
                plainText = System.Net.WebUtility.HtmlDecode(plainText);
                return string.IsNullOrWhiteSpace(plainText) ? string.Empty : plainText.Trim();
            }
            catch (global::System.Runtime.InteropServices.COMException)
            {
                return string.Empty;
            }
        }

        private static string GetRawViewLabelText(global::Inventor.DrawingView drawingView)
        {
            global::System.ArgumentNullException.ThrowIfNull(drawingView, nameof(drawingView));

            try
            {
                // The raw text is returned unchanged for logging; a missing label or a COM failure
                // gives an empty string.
                return drawingView.Label?.FormattedText ?? string.Empty;
            }
            catch (global::System.Runtime.InteropServices.COMException)
            {
                return string.Empty;
            }
        }

        private static string GetCurrentPositionText(global::Inventor.DrawingView drawingView, string currentLabel, string viewName)
        {
            global::System.ArgumentNullException.ThrowIfNull(drawingView, nameof(drawingView));

            // The view name wins only when it looks like a position label; otherwise currentLabel
            // is returned as given, even if empty. Example: name "Pos 7" with label "Detail" gives
            // "Pos 7"; name "View1" with label "Pos 2" gives "Pos 2".
            if (!LooksLikePositionLabel(viewName))
            {
                return currentLabel;
            }

            return viewName.Trim();
        }

        private static void SetViewLabelText(global::Inventor.DrawingView drawingView, string labelText)
        {
            global::System.ArgumentNullException.ThrowIfNull(drawingView, nameof(drawingView));
            global::System.ArgumentException.ThrowIfNullOrWhiteSpace(labelText, nameof(labelText));

            // ShowLabel is turned on before writing, so a hidden label becomes visible. The
            // trimmed plain text replaces the whole formatted text, so any earlier formatting tags
            // are not kept.
            drawingView.ShowLabel = true;
            drawingView.Label.FormattedText = labelText.Trim();
        }

        private static void SetViewPositionText(global::Inventor.DrawingView drawingView, string labelText)
        {
            global::System.ArgumentNullException.ThrowIfNull(drawingView, nameof(drawingView));
            global::System.ArgumentException.ThrowIfNullOrWhiteSpace(labelText, nameof(labelText));

            // The view name is always overwritten. The label is rewritten only when its current
            // plain text already reads like "Pos …", so custom label text survives renumbering.
            drawingView.Name = labelText.Trim();
            if (LooksLikePositionLabel(GetViewLabelText(drawingView)))
            {
                SetViewLabelText(drawingView, labelText);
            }
        }

        private static bool LooksLikePositionLabel(string? value)
        {
            // Null, empty and whitespace-only values never match.
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            // Matches "Pos 1" but NOT bare "Pos" with no trailing content.
            return global::System.Text.RegularExpressions.Regex.IsMatch(
                value.Trim(),
                @"^pos\s+\S+",
                global::System.Text.RegularExpressions.RegexOptions.IgnoreCase | global::System.Text.RegularExpressions.RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Collapses runs of whitespace to a single space and trims the result.
        /// Used before comparing labels so spacing differences don't
        /// trigger false-positive update actions.
        /// </summary>
        private static string NormalizePositionLabel(string value)
        {
            // Example: " Pos \t 4 " becomes "Pos 4", and null becomes an empty string.
            return global::System.Text.RegularExpressions.Regex.Replace(value ?? string.Empty, @"\s+", " ").Trim();
        }

        // =======================================================================
        // Batch drawing
        // =======================================================================

        private void ProcessBatchDrawings(
            System.Collections.Generic.IReadOnlyList<global::DrawingModule.UI.BatchDocumentInfo> items,
            DrawingModule.MakeDrawingOptions options,
            global::DrawingModule.UI.BatchProgressDialog progressDialog,
            bool keepDrawingsOpen)
        {
            if (m_host == null)
            {
                throw new global::System.InvalidOperationException("The Drawing module has not been initialized.");
            }

            // The counters feed the closing summary. skipped counts items with no usable template,
            // an unopenable source, or no rooted save path; failed counts items whose processing
            // threw. Items not reached after a cancel are counted in neither.
            int total = items.Count;
            int succeeded = 0;
            int failed = 0;
            int skipped = 0;
            bool cancelled = false;

            // The configuration is loaded once and shared by the pre-pass, the collision check and
            // the main loop.
            DrawingModuleConfiguration configuration = DrawingConfigStore.Load(m_configPath);
            // Saving is tied to closing. When drawings are kept open, no collision check runs and
            // no file is written.
            bool saveToModelFolder = !keepDrawingsOpen;

            // Pre-compute mappings and tooltips so the dialog can be shown before processing.
            for (int i = 0; i < total; i++)
            {
                // The first pass fills every row before any drawing is made.
                // ResolveMappingForBatchItem can return an object held by the item or the
                // configuration, so the item stores what Clone returns instead of that object.
                CategoryTemplateMapping resolvedMapping =
                    ResolveMappingForBatchItem(items[i], configuration, options);
                items[i].ResolvedOptions = resolvedMapping.Clone();
                items[i].ResolvedTemplatePath = ResolveTemplateForBatchItem(items[i], configuration);
                // The tooltip is requested after ResolvedOptions and ResolvedTemplatePath are set
                // on the item, so it can reflect them.
                string tooltip = progressDialog.GetOptionsTooltip(items[i]);
                progressDialog.AddItem(items[i], tooltip);
                progressDialog.UpdateItem(i, "Pending…");
            }

            // RenameAll stays in effect when saving is off or no collision is found.
            global::DrawingModule.UI.CollisionResolution fileCollisionResolution =
                global::DrawingModule.UI.CollisionResolution.RenameAll;
            if (saveToModelFolder)
            {
                var collisions = new System.Collections.Generic.List<global::DrawingModule.UI.CollisionInfo>();
                foreach (global::DrawingModule.UI.BatchDocumentInfo item in items)
                {
                    string? template = ResolveTemplateForBatchItem(item, configuration);
                    // OverwriteAll is passed only to get the path the drawing would naturally
                    // take; a file already at that path is a collision. A null template is passed
                    // as an empty string.
                    string outputPath = BuildOutputPath(
                        GetOutputDirectoryForItem(item),
                        item,
                        global::DrawingModule.UI.CollisionResolution.OverwriteAll, // just compute the natural path
                        template ?? string.Empty);
                    if (System.IO.File.Exists(outputPath))
                    {
                        collisions.Add(new global::DrawingModule.UI.CollisionInfo(outputPath, outputPath));
                    }
                }

                if (collisions.Count > 0)
                {
                    using global::DrawingModule.UI.FileCollisionDialog fileCollisionDialog =
                        new(m_host.InventorApp, collisions);
                    // Cancel stops the whole batch before any drawing is created; MarkComplete
                    // ends the dialog's run and the rows stay as they were added.
                    if (fileCollisionDialog.ShowDialog(progressDialog) == System.Windows.Forms.DialogResult.Cancel)
                    {
                        progressDialog.MarkComplete();
                        m_host.Log("Batch drawing cancelled by user due to file collisions.");
                        return;
                    }

                    // The user's choice applies to every item through BuildOutputPath in the main
                    // loop.
                    fileCollisionResolution = fileCollisionDialog.Resolution;
                }
            }

            for (int i = 0; i < total; i++)
            {
                // Cancellation is checked only before each item starts, so an item in progress is
                // always finished. SkipRemaining receives the index of the first unprocessed row.
                if (cancelled || progressDialog.Cancelled)
                {
                    cancelled = true;
                    progressDialog.SkipRemaining(i);
                    break;
                }

                global::DrawingModule.UI.BatchDocumentInfo item = items[i];
                progressDialog.SetItemProgress(i + 1, total, item.FileName);
                progressDialog.UpdateItem(i, "Starting…");
                progressDialog.SelectRow(i);
                m_host.InventorApp.StatusBarText = $"Batch drawing {i + 1} of {total}: {item.FileName}";

                try
                {
                    // Resolve template.
                    string? templatePath = ResolveTemplateForBatchItem(item, configuration);
                    // The template is resolved again instead of reusing the pre-pass result, so a
                    // file removed in the meantime is caught. The existence check also covers the
                    // default template, which ResolveTemplateForBatchItem returns without
                    // checking.
                    if (string.IsNullOrWhiteSpace(templatePath) || !System.IO.File.Exists(templatePath))
                    {
                        progressDialog.UpdateItem(i, "Skipped", errorMessage: "Template not found or missing.");
                        skipped++;
                        continue;
                    }

                    // Open or find source document.
                    bool openedHere;
                    // openedHere records whether this call opened the document; only then does the
                    // finally below close it, so documents the user already had open stay open.
                    global::Inventor._Document? sourceDocument = FindOrOpenDocument(item.FullPath, out openedHere);
                    if (sourceDocument == null)
                    {
                        progressDialog.UpdateItem(i, "Skipped", errorMessage: "Could not open source document.");
                        skipped++;
                        continue;
                    }

                    try
                    {
                        // Resolve overrides.
                        CategoryTemplateMapping effectiveMapping =
                            ResolveMappingForBatchItem(item, configuration, options);
                        // The mapping's overrides are layered on the toolbar options. Sheet size
                        // and orientation prefer the item's own overrides, then the mapping.
                        DrawingModule.MakeDrawingOptions effectiveOptions =
                            ApplyCategoryOverrides(options, effectiveMapping);

                        // Create the drawing; each reported step is shown in the
                        // row and in the status bar.
                        progressDialog.UpdateItem(i, "Creating drawing…");
                        m_host.InventorApp.StatusBarText =
                            $"Batch drawing {i + 1} of {total}: {item.FileName} — Creating drawing…";

                        // Each step string that CreateDrawingForDocument reports is shown both in
                        // the item's row and in the status bar while the drawing is built.
                        global::Inventor.DrawingDocument? batchDrawing = CreateDrawingForDocument(
                            sourceDocument,
                            templatePath,
                            effectiveOptions,
                            null,
                            step =>
                            {
                                progressDialog.UpdateItem(i, step);
                                m_host.InventorApp.StatusBarText =
                                    $"Batch drawing {i + 1} of {total}: {item.FileName} — {step}";
                            },
                            item.SheetSizeOverride ?? effectiveMapping.SheetSizeLabel,
                            item.OrientationOverride ?? effectiveMapping.OrientationLabel);

                        // Register the open drawing with its row.
                        progressDialog.SetOpenDrawingDocument(i, (global::Inventor._Document)(object)batchDrawing);

                        // The path is computed with the collision choice the user made, so under a
                        // rename choice it can differ from the path checked earlier.
                        string targetPath = BuildOutputPath(
                            GetOutputDirectoryForItem(item), item, fileCollisionResolution, templatePath);

                        // The drawing is updated and its views given time to compute before
                        // anything is saved.
                        WaitForDrawingComputation(batchDrawing);

                        bool skipSavePhase = false;
                        // Suppress Inventor dialogs while saving.
                        bool wasSilent = m_host.InventorApp.SilentOperation;
                        m_host.InventorApp.SilentOperation = true;
                        try
                        {
                            if (saveToModelFolder)
                            {
                                // A path that isn't rooted means the model has no folder. The item
                                // is reported as skipped and its drawing is not saved.
                                if (!System.IO.Path.IsPathRooted(targetPath))
                                {
                                    progressDialog.UpdateItem(i, "Skipped",
                                        errorMessage: "The model file has no folder to save the drawing next to.");
                                    m_host.Log($"Batch drawing '{item.FileName}': no output directory — skipped saving.");
                                    skipSavePhase = true;
                                }
                                else
                                {
                                    progressDialog.UpdateItem(i, "Saving drawing…");
                                    // The target folder is created if it is missing. The extension
                                    // selects the save call: a ".dwg" target goes through
                                    // SaveAsInventorDWG, anything else through SaveAs.
                                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(targetPath)!);
                                    if (string.Equals(System.IO.Path.GetExtension(targetPath), ".dwg", global::System.StringComparison.OrdinalIgnoreCase))
                                    {
                                        batchDrawing.SaveAsInventorDWG(targetPath, true);
                                    }
                                    else
                                    {
                                        ((global::Inventor._Document)batchDrawing).SaveAs(targetPath, true);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            m_host.InventorApp.SilentOperation = wasSilent;
                        }

                        // Closing happens only after a save. A drawing that was skipped, or made
                        // while keepDrawingsOpen is set, stays open. A failed close is only
                        // logged, and the item still counts as succeeded.
                        if (!keepDrawingsOpen && saveToModelFolder && !skipSavePhase)
                        {
                            // Wait a brief moment for the drawing to finish any async operations
                            // before closing. In some cases, empty views need time to stabilize.
                            WaitForDrawingComputation(batchDrawing);
                            
                            try
                            {
                                batchDrawing.Close(true);
                            }
                            catch (global::System.Exception closeEx)
                            {
                                m_host.Log($"Failed to close drawing '{item.FileName}'.", closeEx);
                            }
                        }

                        // A skipped save counts as skipped, not failed. The continue still runs
                        // the finally that closes the source document.
                        if (skipSavePhase)
                        {
                            skipped++;
                            continue;
                        }

                        // With saving off, the item is still reported complete with its computed
                        // target path and counted as succeeded.
                        progressDialog.UpdateItem(i, "Complete", targetPath, null, true);
                        succeeded++;
                    }
                    finally
                    {
                        // This finally runs on success, on skip and on exception, so a source
                        // document opened by the batch is closed before the next item. Close
                        // errors are dropped.
                        if (openedHere && sourceDocument != null)
                        {
                            try
                            {
                                sourceDocument.Close(true);
                            }
                            catch (global::System.Exception)
                            {
                                // Ignore close-document failures during batch cleanup.
                            }
                        }
                    }
                }
                catch (global::System.Exception ex)
                {
                    // Any exception from opening the source onward lands here. It is logged with
                    // the item name, shown on the row and counted as failed, and the batch moves
                    // on to the next item.
                    m_host.Log($"Batch drawing failed for {item.FileName}.", ex);
                    progressDialog.UpdateItem(i, "Failed", errorMessage: ex.Message);
                    failed++;
                }

                // Brief 500ms delay to let Inventor stabilize before processing next file.
                System.DateTime delayStart = global::System.DateTime.Now;
                // The loop waits about 500 ms between items, pumping messages every 20 ms (about
                // 25 rounds) so the dialog stays responsive. A cancel ends the wait early and is
                // acted on at the top of the next iteration.
                while ((global::System.DateTime.Now - delayStart).TotalMilliseconds < 500)
                {
                    global::System.Windows.Forms.Application.DoEvents();
                    if (progressDialog.Cancelled)
                    {
                        break;
                    }

                    global::System.Threading.Thread.Sleep(20);
                }
            }

            try
            {
                // Any error while clearing the status bar is ignored.
                m_host.InventorApp.StatusBarText = string.Empty;
            }
            catch
            {
            }

            progressDialog.MarkComplete();

            // Example: 5 created, 1 skipped and 0 failed gives "5 drawing(s) created, 1 skipped."
            // Zero counts other than the created count are left out. The summary goes only to the
            // log.
            string completionSummary =
                $"{succeeded} drawing(s) created";
            if (skipped > 0)
            {
                completionSummary += $", {skipped} skipped";
            }

            if (failed > 0)
            {
                completionSummary += $", {failed} failed";
            }

            completionSummary += ".";

            m_host.Log($"Batch drawing complete. {completionSummary}");
        }

        /// <summary>
        /// Blocks until every DrawingView in <paramref name="drawingDocument"/> reports
        /// <c>IsUpdateComplete == True</c>, or a 6-second timeout elapses.
        /// Calls <c>Application.DoEvents()</c> on each poll so Inventor can make progress.
        /// </summary>
        private void WaitForDrawingComputation(global::Inventor.DrawingDocument drawingDocument)
        {
            // A null document or a missing host returns at once.
            if (drawingDocument == null || m_host == null)
            {
                return;
            }

            try
            {
                // Explicitly force an update so pending operations
                // (like hatch pattern resolution) are complete.
                drawingDocument.Update();
            }
            catch (global::System.Exception updateEx)
            {
                // If Update throws, the method logs the error and returns without polling.
                m_host.Log($"WaitForDrawingComputation: Update failed (continuing).", updateEx);
                return;
            }

            try
            {
                // Sixty polls, with a 100 ms sleep after each unfinished round, give about six
                // seconds of waiting plus the time the checks take. Each round pumps messages
                // first so Inventor can keep working.
                const int maxAttempts = 60;  // 60 * 100ms = 6 seconds
                for (int attempt = 0; attempt < maxAttempts; attempt++)
                {
                    // Check if all views are done computing.
                    bool allViewsComplete = true;
                    foreach (global::Inventor.Sheet sheet in drawingDocument.Sheets)
                    {
                        foreach (global::Inventor.DrawingView view in sheet.DrawingViews)
                        {
                            try
                            {
                                // The first unfinished view ends both inner loops for this round.
                                // A view whose IsUpdateComplete throws is treated as finished, so
                                // it can't hold up the wait.
                                if (!view.IsUpdateComplete)
                                {
                                    allViewsComplete = false;
                                    break;
                                }
                            }
                            catch
                            {
                                // Skip views that fail the IsUpdateComplete check.
                            }
                        }

                        if (!allViewsComplete)
                        {
                            break;
                        }
                    }

                    if (allViewsComplete)
                    {
                        return;  // All views done.
                    }

                    // Brief wait + UI pump.
                    global::System.Windows.Forms.Application.DoEvents();
                    global::System.Threading.Thread.Sleep(100);
                }

                // Timeout — log but continue anyway.
                m_host.Log($"WaitForDrawingComputation: timed out waiting for views in '{drawingDocument.DisplayName}'.");
            }
            catch (global::System.Exception ex)
            {
                // Errors while enumerating sheets or views are logged and swallowed; the caller
                // proceeds as if the wait had finished.
                m_host.Log($"WaitForDrawingComputation failed (continuing).", ex);
            }
        }

        private string ResolveTemplateForBatchItem(
            global::DrawingModule.UI.BatchDocumentInfo item,
            DrawingModuleConfiguration configuration)
        {
            // Each stored path is resolved against the folder of m_configPath. An empty string is
            // used when that path has no directory part.
            string configDirectory = System.IO.Path.GetDirectoryName(m_configPath) ?? string.Empty;

            // The search runs in this order: the item's custom template, the template mapped to
            // the item's category, the first mapping in the configuration with an existing
            // template whatever its category, the configuration's general template, and finally
            // the default. A candidate counts only if its resolved file exists. Example: if
            // "Frames" maps to a missing file and "Panels" to an existing one, a "Frames" item
            // gets the "Panels" template.
            if (!string.IsNullOrWhiteSpace(item.CustomTemplatePath))
            {
                string resolved = ResolveStoredTemplatePath(item.CustomTemplatePath, configDirectory);
                if (global::System.IO.File.Exists(resolved))
                {
                    return resolved;
                }
            }

            if (!string.IsNullOrWhiteSpace(item.CategoryName))
            {
                // The category name matches ignoring case, and only the first matching mapping is
                // consulted.
                CategoryTemplateMapping? mapping = configuration.CategoryTemplateMappings.FirstOrDefault(
                    m => global::System.StringComparer.OrdinalIgnoreCase.Equals(m.CategoryName, item.CategoryName));
                if (mapping != null && !string.IsNullOrWhiteSpace(mapping.TemplatePath))
                {
                    string resolved = ResolveStoredTemplatePath(mapping.TemplatePath, configDirectory);
                    if (global::System.IO.File.Exists(resolved))
                    {
                        return resolved;
                    }
                }
            }

            foreach (CategoryTemplateMapping mapping in configuration.CategoryTemplateMappings)
            {
                if (!string.IsNullOrWhiteSpace(mapping.TemplatePath))
                {
                    string resolved = ResolveStoredTemplatePath(mapping.TemplatePath, configDirectory);
                    if (global::System.IO.File.Exists(resolved))
                    {
                        return resolved;
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(configuration.TemplatePath))
            {
                string resolved = ResolveStoredTemplatePath(configuration.TemplatePath, configDirectory);
                if (global::System.IO.File.Exists(resolved))
                {
                    return resolved;
                }
            }

            // The default path is returned without an existence check; the batch loop checks it
            // before use.
            return GetDefaultDrawingTemplatePath();
        }

        /// <summary>
        /// Resolves the effective mapping for one batch item: per-item custom
        /// overrides take precedence, otherwise the mapping by category, and
        /// finally the current toolbar options.
        /// </summary>
        private static CategoryTemplateMapping ResolveMappingForBatchItem(
            global::DrawingModule.UI.BatchDocumentInfo item,
            DrawingModuleConfiguration configuration,
            DrawingModule.MakeDrawingOptions baseOptions)
        {
            // The objects found are returned as they are, not copied: the item's CustomOverrides
            // or the configuration's mapping. The pre-pass stores a Clone of the result in
            // ResolvedOptions.
            if (item.CustomOverrides != null)
            {
                return item.CustomOverrides;
            }

            // A blank category, or one with no mapping (matched ignoring case), falls back to a
            // mapping that BuildOptionsFallbackMapping builds from the toolbar options.
            if (!string.IsNullOrWhiteSpace(item.CategoryName))
            {
                CategoryTemplateMapping? mapping =
                    configuration.CategoryTemplateMappings.FirstOrDefault(
                        m => global::System.StringComparer.OrdinalIgnoreCase.Equals(m.CategoryName, item.CategoryName));
                if (mapping != null)
                {
                    return mapping;
                }
            }

            return DrawingModule.BuildOptionsFallbackMapping(baseOptions);
        }
    }
}
