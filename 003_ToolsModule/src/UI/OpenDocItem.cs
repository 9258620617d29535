/*
 * Wraps an open Inventor document as a list entry, reading its saved path, a display file name and
 * a few descriptive properties once, at construction. Every lookup that can throw is caught and
 * becomes an empty string or null, so even an unsaved document or a missing property set yields a
 * usable item.
 */
using Inventor;
using System.IO;

namespace ToolsModule.UI
{
    /// <summary>
    /// Represents an open Inventor document for the replace-placed dialog.
    /// </summary>
    internal sealed class OpenDocItem
    {
        internal Document Doc { get; }
        internal string FullFileName { get; }
        internal string FileNameOnly { get; }
        internal string Title { get; }
        internal string Description { get; }
        internal string Subject { get; }
        internal string Material { get; }
        internal bool IsPlaceable { get; }

        internal OpenDocItem(Document doc)
        {
            Doc = doc;
            string full = string.Empty;
            // An unsaved document can throw here or give no path; either way full stays empty and
            // the item is marked not placeable.
            try { full = doc.FullFileName; } catch { }

            FullFileName = full;
            IsPlaceable = !string.IsNullOrWhiteSpace(full) && System.IO.File.Exists(full);
            FileNameOnly = IsPlaceable
                ? System.IO.Path.GetFileName(full)
                : doc.DisplayName + " (unsaved)";

            PropertySet dtPs = GetPropertySet(doc, "Design Tracking Properties");
            PropertySet sumPs = GetPropertySet(doc, "Summary Information");

            Title = ReadProp(sumPs, "Title");
            Description = ReadProp(dtPs, "Description");
            // Subject is read from the design tracking set when the summary set cannot be fetched.
            Subject = ReadProp(sumPs ?? dtPs, "Subject");
            Material = ReadProp(dtPs, "Material");
        }

        public override string ToString() => FileNameOnly;

        private static PropertySet GetPropertySet(Document doc, string name)
        {
            try { return doc.PropertySets[name]; } catch { return null; }
        }

        private static string ReadProp(PropertySet ps, string name)
        {
            if (ps == null) return string.Empty;
            // A value that is not a string reads as empty, and a missing property lands in the
            // catch with the same result.
            try { return ps[name].Value as string ?? string.Empty; }
            catch { return string.Empty; }
        }
    }
}
