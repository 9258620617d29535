/*
 * Decides which drawing template and default options a model gets by matching it against
 * categories read from an XML file in the folder of m_configPath, then shows the options dialog
 * and turns its answers into drawing options. Category matching loads the XML, walks the
 * categories by SortOrder and returns the first one whose every Rule passes; EvaluateRule sends
 * each rule, by its SourceType, to a property, extension, file-name, document-type, subtype or
 * special check. ResolveTemplateForDocument and ResolveDefaultsForDocument each rerun that match
 * and look the name up in CategoryTemplateMappings, falling back to the flat TemplatePath and then
 * to a template in the folder from ResolveInventorTemplatesFolder. Helpers also list the available
 * templates, find a same-named .ipn beside an assembly, and force a sheet to refresh after break
 * edits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DrawingModule.UI;

namespace DrawingModule {
    public sealed partial class DrawingModule : PropertyTools.Modules.IPropertyToolsModule, IDisposable {

        /// <summary>
        /// Sends the step name to the progress screen when there is one, otherwise to reportStatus;
        /// never to both, and nowhere when both are null.
        /// </summary>
        private static void ReportProgress(MakeDrawingProgressScreen? progressScreen, Action<string>? reportStatus, string stepName) {
            if (progressScreen is not null) {
                progressScreen.ReportStep(stepName);
                return;
            }

            reportStatus?.Invoke(stepName);
        }

        /// <summary>
        /// Turns a configured template path into an absolute one. Blank input falls back to
        /// GetDefaultDrawingTemplatePath, which may give empty. A rooted path is normalized by
        /// GetFullPath. A relative path is resolved against the folder of m_configPath, so
        /// "Templates\A.idw" with m_configPath "C:\Cfg\x.xml" becomes "C:\Cfg\Templates\A.idw". The
        /// trimmed relative text is returned as is only when that folder is unknown.
        /// </summary>
        private string ResolveTemplatePath(string? configuredPath) {
            if (string.IsNullOrWhiteSpace(configuredPath)) {
                string defaultPath = GetDefaultDrawingTemplatePath();
                if (!string.IsNullOrWhiteSpace(defaultPath)) {
                    return defaultPath;
                }

                return string.Empty;
            }

            // Trimmed so that whitespace around the value in the config does not end up in the
            // path.
            string normalized = configuredPath.Trim();
            if (Path.IsPathRooted(normalized)) {
                return Path.GetFullPath(normalized);
            }

            string configDir = Path.GetDirectoryName(m_configPath) ?? string.Empty;
            if (!string.IsNullOrWhiteSpace(configDir)) {
                return Path.GetFullPath(Path.Combine(configDir, normalized));
            }

            return normalized;
        }

        /// <summary>
        /// Returns the resolved template path for the given document by first attempting to match it
        /// against Flow categories and using that category's mapped template. Falls back to the flat
        /// TemplatePath when no category matches or the matched category has no template assigned.
        /// </summary>
        private string ResolveTemplateForDocument(DrawingModuleConfiguration configuration, Inventor._Document activeDocument) {
            ArgumentNullException.ThrowIfNull(configuration);
            ArgumentNullException.ThrowIfNull(activeDocument);

            // The category XML is read from disk again on every call. Names are compared
            // case-insensitively below, so a category "Sheet Metal" finds a mapping named "sheet
            // metal".
            string? categoryName = MatchDocumentToCategoryName(Path.GetDirectoryName(m_configPath) ?? string.Empty, activeDocument);

            if (!string.IsNullOrWhiteSpace(categoryName)) {
                // When several mappings share a name, the first one wins. A null mapping list
                // gives no mapping.
                CategoryTemplateMapping? mapping = configuration.CategoryTemplateMappings?
                    .FirstOrDefault(m => string.Equals(m.CategoryName, categoryName, StringComparison.OrdinalIgnoreCase));

                // A matched mapping with a blank TemplatePath does not end the search; it falls
                // through to the flat TemplatePath.
                if (mapping is not null && !string.IsNullOrWhiteSpace(mapping.TemplatePath)) {
                    return ResolveTemplatePath(mapping.TemplatePath);
                }
            }

            if (!string.IsNullOrWhiteSpace(configuration.TemplatePath)) {
                return ResolveTemplatePath(configuration.TemplatePath);
            }

            // Passing null takes the default-template lookup, which returns empty when no .idw or
            // .dwg is found.
            return ResolveTemplatePath(null);
        }

        /// <summary>
        /// Returns a copy of the stored defaults for the matched Flow category, or a template-only
        /// default set when no category matches.
        /// </summary>
        private CategoryTemplateMapping ResolveDefaultsForDocument(DrawingModuleConfiguration configuration, Inventor._Document activeDocument) {
            ArgumentNullException.ThrowIfNull(configuration);
            ArgumentNullException.ThrowIfNull(activeDocument);

            // Repeats the same category match as ResolveTemplateForDocument, so both methods agree
            // on the category as long as the XML does not change between calls.
            string? categoryName = MatchDocumentToCategoryName(
                Path.GetDirectoryName(m_configPath) ?? string.Empty, activeDocument);

            if (!string.IsNullOrWhiteSpace(categoryName)) {
                CategoryTemplateMapping? mapping = configuration.CategoryTemplateMappings?
                    .FirstOrDefault(m => string.Equals(m.CategoryName, categoryName, StringComparison.OrdinalIgnoreCase));

                if (mapping is not null) {
                    // Callers get Clone() of the stored mapping and not the stored object itself.
                    return mapping.Clone();
                }
            }

            // No category matched — surface the configured default as a template-only default set.
            return new CategoryTemplateMapping {
                CategoryName = categoryName ?? string.Empty,
                TemplatePath = configuration.TemplatePath
            };
        }

        /// <summary>
        /// Gives defaults for the make-one-drawing path, which do not depend on any document. A
        /// missing MakeOneDrawingDefaults becomes a fresh mapping before cloning. A blank
        /// TemplatePath is filled from the flat TemplatePath as stored, so it stays unresolved and
        /// may be relative.
        /// </summary>
        private static CategoryTemplateMapping ResolveMakeOneDrawingDefaults(DrawingModuleConfiguration configuration) {
            ArgumentNullException.ThrowIfNull(configuration);

            CategoryTemplateMapping defaults = (configuration.MakeOneDrawingDefaults ?? new CategoryTemplateMapping()).Clone();
            if (string.IsNullOrWhiteSpace(defaults.TemplatePath)) {
                defaults.TemplatePath = configuration.TemplatePath;
            }

            return defaults;
        }

        // -----------------------------------------------------------------------
        // Category matching — reads Flow_config.xml at runtime
        // -----------------------------------------------------------------------

        /// <summary>
        /// Reads Flow_config.xml from <paramref name="configDirectory"/>, iterates categories in
        /// SortOrder, and returns the name of the first category whose rules all match
        /// <paramref name="document"/>. Returns null when no category matches.
        /// </summary>
        public static string? MatchDocumentToCategoryName(string configDirectory, Inventor._Document document) {
            // A blank directory means there is nowhere to read categories from, so no category
            // matches.
            if (string.IsNullOrWhiteSpace(configDirectory)) return null;

            // Flow_config.xml is preferred. Property-tools_config.xml is used only when the first
            // file is absent, and with neither file present the result is null.
            string flowConfigPath = Path.Combine(configDirectory, "Flow_config.xml");
            if (!File.Exists(flowConfigPath)) {
                // Also try the combined config file name
                string altPath = Path.Combine(configDirectory, "Property-tools_config.xml");
                if (File.Exists(altPath)) flowConfigPath = altPath;
                else return null;
            }

            // Any exception while loading, parsing or evaluating is swallowed and ends in null,
            // the same as no match.
            try {
                var root = System.Xml.Linq.XDocument.Load(flowConfigPath).Root;
                // A missing root, DocCategory or Categories element gives an empty list and not an
                // exception.
                var categories = root?.Element("DocCategory")?.Element("Categories")?.Elements("Category") is { } cats
                    ? cats.ToList()
                    : new List<System.Xml.Linq.XElement>();

                // Categories without a SortOrder sort last through int.MaxValue, and OrderBy is
                // stable, so ties keep file order. For example, SortOrder values 2, none and 1 are
                // evaluated in the order 1, 2, none.
                foreach (var catEl in categories.OrderBy(c => (int?)c.Attribute("SortOrder") ?? int.MaxValue)) {
                    var name = catEl.Attribute("Name")?.Value;
                    // Categories without a name are skipped even when their rules would match.
                    if (string.IsNullOrWhiteSpace(name)) continue;

                    // A category with no Rule elements keeps allMatch true and so matches every
                    // document, hiding every category after it in sort order.
                    bool allMatch = true;
                    foreach (var ruleEl in catEl.Elements("Rule")) {
                        // Rules are combined with AND, and checking stops at the first rule that
                        // fails.
                        if (!EvaluateRule(ruleEl, document)) {
                            allMatch = false;
                            break;
                        }
                    }

                    if (allMatch)
                        return name;
                }
            }
            catch { /* ignore parse errors */ }

            return null;
        }

        /// <summary>
        /// Missing attributes get defaults, and a missing Operator means "Is". Property rules
        /// return directly because EvaluatePropertyRule applies the operator itself. The other
        /// kinds yield a plain match, and only "Is not" inverts it afterwards. Operators such as
        /// "Exists" act like "Is" for those kinds.
        /// </summary>
        private static bool EvaluateRule(System.Xml.Linq.XElement ruleEl, Inventor._Document document) {
            string sourceType = ruleEl.Attribute("SourceType")?.Value ?? string.Empty;
            string op         = ruleEl.Attribute("Operator")?.Value ?? "Is";
            string propName   = ruleEl.Attribute("PropertyName")?.Value ?? string.Empty;
            string value      = ruleEl.Attribute("Value")?.Value ?? string.Empty;

            bool result;
            if (string.Equals(sourceType, "Property", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(sourceType, "iProperty", StringComparison.OrdinalIgnoreCase)) {
                return EvaluatePropertyRule(propName, value, document, op);
            } else if (sourceType == "File extension") {
                result = EvaluateFileExtensionRule(value, document);
            } else if (sourceType == "Document sub-type") {
                result = EvaluateSubTypeRule(value, document);
            } else if (sourceType == "Special") {
                result = EvaluateSpecialRule(value, document);
            } else if (sourceType == "Document type") {
                result = EvaluateDocTypeRule(value, document);
            } else if (sourceType == "File name") {
                result = EvaluateFileNameRule(value, document);
            } else {
                // The SourceType value may itself be the iProperty name.
                return EvaluatePropertyRule(string.IsNullOrWhiteSpace(propName) ? sourceType : propName, value, document, op);
            }

            bool isNegated = string.Equals(op, "Is not", StringComparison.OrdinalIgnoreCase);
            return isNegated ? !result : result;
        }

        /// <summary>
        /// Compares the enum member's name, so the value must read like "kAssemblyDocumentObject"
        /// to match an assembly. Any failure reading the type counts as no match.
        /// </summary>
        private static bool EvaluateDocTypeRule(string value, Inventor._Document document) {
            try {
                var dt = document.DocumentType;
                return string.Equals(dt.ToString(), value, StringComparison.OrdinalIgnoreCase);
            } catch { return false; }
        }

        /// <summary>
        /// Case-insensitive substring match on the file name including its extension, so "bracket"
        /// matches "Bracket-01.ipt". An empty value matches every document because IndexOf of an
        /// empty string returns 0.
        /// </summary>
        private static bool EvaluateFileNameRule(string value, Inventor._Document document) {
            try {
                string name = Path.GetFileName(document.FullFileName) ?? string.Empty;
                return name.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
            } catch { return false; }
        }

        /// <summary>
        /// Walks every property set in order through dynamic late binding and decides on the first
        /// property whose name matches case-insensitively, so a name found in two sets uses the
        /// first. "Exists" and "Do not exist" return at once. Otherwise the value is stringified,
        /// trimmed and compared case-insensitively, and the result is inverted for "Is not".
        /// </summary>
        private static bool EvaluatePropertyRule(string propName, string value, Inventor._Document document, string operatorName) {
            try {
                foreach (dynamic pSet in document.PropertySets) {
                    foreach (dynamic prop in pSet) {
                        if (string.Equals(prop.Name, propName, StringComparison.OrdinalIgnoreCase)) {
                            if (string.Equals(operatorName, "Exists", StringComparison.OrdinalIgnoreCase))
                                return true;
                            if (string.Equals(operatorName, "Do not exist", StringComparison.OrdinalIgnoreCase))
                                return false;

                            // A null property value becomes empty, so "Is" with an empty Value
                            // matches a blank property.
                            string cur = prop.Value?.ToString()?.Trim() ?? string.Empty;
                            bool isMatch = string.Equals(cur, value, StringComparison.OrdinalIgnoreCase);
                            return string.Equals(operatorName, "Is not", StringComparison.OrdinalIgnoreCase) ? !isMatch : isMatch;
                        }
                    }
                }
            } catch { }

            // Reached when no property has the name, or when enumeration throws. Only "Do not
            // exist" and "Is not" succeed here, so "Is not" with Value "Steel" passes for a
            // document that lacks the property.
            return string.Equals(operatorName, "Do not exist", StringComparison.OrdinalIgnoreCase)
                || string.Equals(operatorName, "Is not", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// "Virtual" matches a document with no saved path or whose file is not on disk. Any other
        /// value is handed on as a subtype name.
        /// </summary>
        private static bool EvaluateSpecialRule(string value, Inventor._Document document) {
            if (string.Equals(value, "Virtual", StringComparison.OrdinalIgnoreCase)) {
                try {
                    string path = document.FullFileName;
                    return string.IsNullOrWhiteSpace(path) || !File.Exists(path);
                } catch {
                    return false;
                }
            }

            return EvaluateSubTypeRule(value, document);
        }

        /// <summary>
        /// The value may list several extensions separated by '/', '|', ';' or ',', written without
        /// the dot, so "ipt/iam" matches "Frame.iam". Only the document's extension has its dot
        /// removed, so a candidate written as ".ipt" never matches.
        /// </summary>
        private static bool EvaluateFileExtensionRule(string value, Inventor._Document document) {
            if (string.IsNullOrWhiteSpace(value)) return false;
            string fullFileName = string.Empty;
            // Reading FullFileName on the document object can throw, and that counts as no match.
            try { fullFileName = document.FullFileName; } catch { return false; }
            string extension = Path.GetExtension(fullFileName)?.TrimStart('.') ?? string.Empty;
            var candidates = value.Split(new[] { '/', '|', ';', ',' });
            return candidates.Any(ext => string.Equals(ext.Trim(), extension, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Part documents and, for the weldment value, assembly documents can match. The value
        /// selects one of three fixed SubType strings,
        /// which are compared exactly and case-sensitively. Any other value, any other document
        /// type, or a failure reading SubType gives false.
        /// </summary>
        private static bool EvaluateSubTypeRule(string value, Inventor._Document document) {
            if (string.IsNullOrWhiteSpace(value)) return false;
            try {
                var ad = document as Inventor.AssemblyDocument;
                if (ad != null && string.Equals(value, "Weldment assembly", StringComparison.OrdinalIgnoreCase)) {
                    return ad.SubType == "{28EC8354-9024-440F-A8A2-0E0E55D635B0}";
                }
                var pd = document as Inventor.PartDocument;
                if (pd != null) {
                    if (string.Equals(value, SheetMetalSheetBaseName, StringComparison.OrdinalIgnoreCase)) {
                        return pd.SubType == "{9C464203-9BAE-11D3-8BAD-0060B0CE6BB4}";
                    } else if (string.Equals(value, "Weldment assembly", StringComparison.OrdinalIgnoreCase)) {
                        return pd.SubType == "{28EC8354-9024-440F-A8A2-0E0E55D635B0}";
                    } else if (string.Equals(value, "Content Center part", StringComparison.OrdinalIgnoreCase)) {
                        return pd.SubType == "{9C464205-9BAE-11D3-8BAD-0060B0CE6BB4}";
                    }
                }
            } catch { /* not a part doc or property not available */ }
            return false;
        }

        /// <summary>
        /// Shows the options dialog modally, seeded with the defaults and the template list. Any
        /// result other than OK returns null so the caller can stop. Without an explicit
        /// application, the host's InventorApp is used, which may still be null.
        /// </summary>
        private MakeDrawingOptions? ShowMakeDrawingOptionsDialog(
            bool hasPresentationDocument,
            IReadOnlyList<string> templatePaths,
            CategoryTemplateMapping defaults,
            bool isAssemblyDocument,
            bool forExistingDrawing = false,
            PartDocumentKind partKind = PartDocumentKind.Generic,
            Inventor.Application? inventorApp = null) {

            inventorApp = inventorApp ?? m_host?.InventorApp;
            // The using declaration disposes the dialog when the method returns, after its values
            // have been copied into the options.
            using var dialog = new MakeDrawingOptionsDialog(
                hasPresentationDocument, templatePaths, defaults, isAssemblyDocument, forExistingDrawing, partKind, inventorApp);

            if (dialog.ShowDialog() != DialogResult.OK) {
                return null;
            }

            // CreateBaseView is always true and DrawingMode is always ActiveDocument,
            // whatever the dialog shows. Every other field is copied from the dialog.
            return new MakeDrawingOptions(
                BaseViewShaded: dialog.BaseViewShaded,
                CreateBaseView: true,
                CreateSideView: dialog.CreateSideView,
                IsoViewShaded: dialog.IsoViewShaded,
                CreateIsoView: dialog.CreateIsoView,
                PlacePartsList: dialog.PlacePartsList,
                AutoDimension: dialog.AutoDimension,
                ModelDimensions: dialog.ModelDimensions,
                ApplyIsoExtentDimensions: dialog.ApplyIsoExtentDimensions,
                ViewLabelVisibility: dialog.ViewLabelVisibility,
                ShowProgress: dialog.ShowProgress,
                MakeIndividualProfileViews: dialog.MakeIndividualProfileViews,
                ProfilesHiddenLinesRemoved: dialog.ProfilesHiddenLinesRemoved,
                ProfilesOverridePrecision: dialog.ProfilesOverridePrecision,
                ProfilesPrecision: dialog.ProfilesPrecision,
                LayoutScaleMode: dialog.LayoutScaleMode,
                CreatePresentationSheet: dialog.CreatePresentationSheet,
                PresentationViewShaded: dialog.PresentationViewShaded,
                PresentationPartsList: dialog.PresentationPartsList,
                LayoutSheetName: dialog.LayoutSheetName,
                PresentationSheetName: dialog.PresentationSheetName,
                TemplatePath: dialog.TemplatePath,
                ProfilesBreakSymbolCount: dialog.ProfilesBreakSymbolCount,
                ProfilesBreakGapMm: dialog.ProfilesBreakGapMm,
                ProfilesBreakDisplayLevel: dialog.ProfilesBreakDisplayLevel,
                ProfilesBreakStructural: dialog.ProfilesBreakStructural,
                ProfilesBreakView: dialog.ProfilesBreakView,
                ProfilesBreakIsoView: dialog.ProfilesBreakIsoView,
                PlaceSheetMetalViews: dialog.PlaceSheetMetalViews,
                ShowFrontSideView: dialog.ShowFrontSideView,
                ShowFlatPatternView: dialog.ShowFlatPatternView,
                SheetMetalHiddenLinesRemoved: dialog.SheetMetalHiddenLinesRemoved,
                MakeScaleBigger: dialog.MakeScaleBigger,
                PlaceOtherPartViews: dialog.PlaceOtherPartViews,
                OtherPartsShowFrontSideView: dialog.OtherPartsShowFrontSideView,
                OtherPartsHiddenLinesRemoved: dialog.OtherPartsHiddenLinesRemoved,
                OtherPartsShowIsoView: dialog.OtherPartsShowIsoView,
                OtherPartsIsoShaded: dialog.OtherPartsIsoShaded,
                OtherPartsApplyIsoExtentDimensions: dialog.OtherPartsApplyIsoExtentDimensions,
                MakeOtherPartScaleBigger: dialog.MakeOtherPartScaleBigger,
                PlaceAssemblyViews: dialog.PlaceAssemblyViews,
                AssemblyShowFrontSideView: dialog.AssemblyShowFrontSideView,
                AssemblyHiddenLinesRemoved: dialog.AssemblyHiddenLinesRemoved,
                AssemblyShowIsoView: dialog.AssemblyShowIsoView,
                AssemblyIsoShaded: dialog.AssemblyIsoShaded,
                AssemblyApplyIsoExtentDimensions: dialog.AssemblyApplyIsoExtentDimensions,
                MakeAssemblyScaleBigger: dialog.MakeAssemblyScaleBigger,
                DrawingMode: DrawingMode.ActiveDocument,
                SheetSizeLabel: dialog.SheetSizeLabel,
                OrientationLabel: dialog.OrientationLabel);
        }

        /// <summary>
        /// Pushes Inventor to settle after a break edit. It stops the active command, clears the
        /// selection, updates the sheet, switches away from it and back, then updates the broken
        /// view's parent. Each step has its own try, so a failure is logged and the later steps
        /// still run.
        /// </summary>
        private void FlushBreakEditState(Inventor.Sheet layoutSheet, Inventor.DrawingView brokenView) {
            ArgumentNullException.ThrowIfNull(layoutSheet);
            ArgumentNullException.ThrowIfNull(brokenView);

            // The cast throws before any step runs if the sheet's parent is not a drawing
            // document.
            Inventor.DrawingDocument drawingDocument = (Inventor.DrawingDocument)layoutSheet.Parent;

            try {
                m_host.InventorApp.CommandManager.StopActiveCommand();
            } catch (Exception ex) {
                m_host.Log("FlushBreakEditState: StopActiveCommand failed (non-fatal).", ex);
            }

            try {
                drawingDocument.SelectSet.Clear();
            } catch (Exception ex) {
                m_host.Log("FlushBreakEditState: SelectSet.Clear failed (non-fatal).", ex);
            }

            try {
                layoutSheet.Update();
            } catch (Exception ex) {
                m_host.Log("FlushBreakEditState: layoutSheet.Update failed (non-fatal).", ex);
            }

            try {
                // Reference inequality picks any sheet that is not layoutSheet; which sheet it
                // picks does not matter, only that the active sheet changes.
                Inventor.Sheet? otherSheet = drawingDocument.Sheets.Cast<Inventor.Sheet>()
                    .FirstOrDefault(sheet => sheet != layoutSheet);

                if (otherSheet is not null) {
                    ActivateSheet(otherSheet);
                    ActivateSheet(layoutSheet);
                } else {
                    // With only one sheet, a temporary copy gives something to switch to. The
                    // finally block deletes it even if activation fails.
                    Inventor.Sheet tempSheet = layoutSheet.CopyTo(drawingDocument);
                    try {
                        ActivateSheet(tempSheet);
                        ActivateSheet(layoutSheet);
                    } finally {
                        try {
                            tempSheet.Delete(false);
                        } catch (Exception ex) {
                            m_host.Log("FlushBreakEditState: temp-sheet delete failed (non-fatal).", ex);
                        }
                    }
                }
            } catch (Exception ex) {
                m_host.Log("FlushBreakEditState: sheet switch failed (non-fatal).", ex);
            }

            try {
                brokenView.Parent.Update();
            } catch (Exception ex) {
                m_host.Log("FlushBreakEditState: final sheet update failed (non-fatal).", ex);
            }
        }

        /// <summary>
        /// Only assemblies with a saved path can have a presentation. It looks for "&lt;base
        /// name&gt;.ipn" in the model's folder, so "C:\P\Frame.iam" gives "C:\P\Frame.ipn" when
        /// that file exists, and empty otherwise.
        /// </summary>
        internal static string GetMatchingPresentationDocumentPath(Inventor._Document modelDocument) {
            ArgumentNullException.ThrowIfNull(modelDocument);

            if (modelDocument.DocumentType != Inventor.DocumentTypeEnum.kAssemblyDocumentObject) {
                return string.Empty;
            }

            string modelPath = modelDocument.FullFileName;
            if (string.IsNullOrWhiteSpace(modelPath)) {
                return string.Empty;
            }

            string modelDirectory = Path.GetDirectoryName(modelPath) ?? string.Empty;
            string modelBaseName = Path.GetFileNameWithoutExtension(modelPath);
            if (string.IsNullOrWhiteSpace(modelDirectory) || string.IsNullOrWhiteSpace(modelBaseName)) {
                return string.Empty;
            }

            string presentationPath = Path.Combine(modelDirectory, modelBaseName + ".ipn");
            return File.Exists(presentationPath) ? presentationPath : string.Empty;
        }

        private string GetDefaultDrawingTemplateDirectory() {
            return ResolveInventorTemplatesFolder(m_host?.InventorApp);
        }

        /// <summary>
        /// Prefers Standard.idw, then Standard.dwg, then the first top-level .idw, then the first
        /// .dwg. It returns empty when the folder is missing or holds none of these. "First" is
        /// whatever order Directory.GetFiles returns.
        /// </summary>
        private string GetDefaultDrawingTemplatePath() {
            string templateDirectory = GetDefaultDrawingTemplateDirectory();
            if (string.IsNullOrWhiteSpace(templateDirectory) || !Directory.Exists(templateDirectory)) {
                return string.Empty;
            }

            string[] preferredTemplates = {
                Path.Combine(templateDirectory, "Standard.idw"),
                Path.Combine(templateDirectory, "Standard.dwg")
            };

            foreach (string preferredTemplate in preferredTemplates) {
                if (File.Exists(preferredTemplate)) {
                    return preferredTemplate;
                }
            }

            foreach (string pattern in new[] { "*.idw", "*.dwg" }) {
                string[] files = Directory.GetFiles(templateDirectory, pattern, SearchOption.TopDirectoryOnly);
                if (files.Length > 0) {
                    return files[0];
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Resolves a path the same way as ResolveTemplatePath, but with an explicit directory and
        /// no default fallback: a blank input gives empty and a relative path with no directory
        /// stays as is.
        /// </summary>
        internal static string ResolveStoredTemplatePath(string? templatePath, string configDirectory) {
            if (string.IsNullOrWhiteSpace(templatePath)) {
                return string.Empty;
            }

            string normalized = templatePath.Trim();
            if (Path.IsPathRooted(normalized)) {
                return Path.GetFullPath(normalized);
            }

            return string.IsNullOrWhiteSpace(configDirectory)
                ? normalized
                : Path.GetFullPath(Path.Combine(configDirectory, normalized));
        }

        /// <summary>
        /// Collects the top-level .idw files and then the .dwg files from the template folder,
        /// skipping case-insensitive duplicates. The selected path is put at index 0 only when it
        /// is not already listed, so a template from elsewhere comes first while one already in the
        /// folder keeps its place. A blank selection adds nothing, and the list may be empty.
        /// </summary>
        private IReadOnlyList<string> GetDrawingTemplatePaths(string selectedTemplatePath) {
            var templatePaths = new List<string>();
            string templateDirectory = GetDefaultDrawingTemplateDirectory();

            if (!string.IsNullOrWhiteSpace(templateDirectory) && Directory.Exists(templateDirectory)) {
                foreach (string pattern in new[] { "*.idw", "*.dwg" }) {
                    string[] files = Directory.GetFiles(templateDirectory, pattern, SearchOption.TopDirectoryOnly);
                    foreach (string file in files) {
                        if (!templatePaths.Any(existingPath => string.Equals(existingPath, file, StringComparison.OrdinalIgnoreCase))) {
                            templatePaths.Add(file);
                        }
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(selectedTemplatePath)
                && !templatePaths.Any(existingPath => string.Equals(existingPath, selectedTemplatePath, StringComparison.OrdinalIgnoreCase))) {
                templatePaths.Insert(0, selectedTemplatePath);
            }

            return templatePaths;
        }
    }
}
