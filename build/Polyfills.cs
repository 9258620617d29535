// Static members that net48's library lacks and the project calls, as C# 14 extension members in the
// global namespace, so that both plain and global::System-qualified calls find them.
using System.Windows.Forms;

/// <summary>
/// Each block adds members to an existing type, so calls written against the newer library compile
/// unchanged against net48.
/// </summary>
internal static class NetFrameworkPolyfills
{
    extension(System.ArgumentNullException)
    {
        // Without a name the exception carries a null parameter name.
        public static void ThrowIfNull(object argument, string paramName = null)
        {
            if (argument is null) throw new System.ArgumentNullException(paramName);
        }
    }

    extension(System.ArgumentException)
    {
        public static void ThrowIfNullOrWhiteSpace(string argument, string paramName = null)
        {
            // A null string is reported as ArgumentNullException, and empty or whitespace text as
            // ArgumentException, so callers can tell the two apart.
            if (argument is null) throw new System.ArgumentNullException(paramName);
            if (string.IsNullOrWhiteSpace(argument)) throw new System.ArgumentException("The value cannot be empty or whitespace.", paramName);
        }
    }

    extension(System.Math)
    {
        // The value is returned when inside the range and the nearer bound otherwise: Clamp(7, 0,
        // 4) gives 4, and Clamp(-2, 0, 4) gives 0.
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static double Clamp(double value, double min, double max) => value < min ? min : value > max ? max : value;
        public static decimal Clamp(decimal value, decimal min, decimal max) => value < min ? min : value > max ? max : value;
    }

    extension(FolderBrowserDialog dialog)
    {
        // net48's folder dialog has no separate title; the description is shown either way.
        public bool UseDescriptionForTitle { get => false; set { } }
    }

    extension(string text)
    {
        // Matches are found left to right and do not overlap: "aAa" with "a" replaced by "b" under
        // OrdinalIgnoreCase gives "bbb". The empty check prevents an endless loop, since an empty
        // match would never move start forward.
        public string Replace(string oldValue, string newValue, System.StringComparison comparisonType)
        {
            if (oldValue is null) throw new System.ArgumentNullException(nameof(oldValue));
            if (oldValue.Length == 0) throw new System.ArgumentException("The value cannot be empty.", nameof(oldValue));
            var result = new System.Text.StringBuilder();
            int start = 0, index;
            while ((index = text.IndexOf(oldValue, start, comparisonType)) >= 0)
            {
                result.Append(text, start, index - start).Append(newValue);
                start = index + oldValue.Length;
            }
            return result.Append(text, start, text.Length - start).ToString();
        }

        // Forwards to the char array overload, which net48 does have.
        public string[] Split(char separator, int count, System.StringSplitOptions options) =>
            text.Split(new[] { separator }, count, options);
    }

    // Used by the drawing module.
    extension(string text)
    {
        public string[] Split(char separator, System.StringSplitOptions options) =>
            text.Split(new[] { separator }, options);

        // An empty value is found at index 0, so it counts as contained.
        public bool Contains(string value, System.StringComparison comparisonType) =>
            text.IndexOf(value, comparisonType) >= 0;
    }

    extension<TKey, TValue>(System.Collections.Generic.KeyValuePair<TKey, TValue> pair)
    {
        // Lets dictionary entries be taken apart as (key, value) in foreach and assignments.
        public void Deconstruct(out TKey key, out TValue value)
        {
            key = pair.Key;
            value = pair.Value;
        }
    }

    extension(System.IO.Path)
    {
        public static string GetRelativePath(string relativeTo, string path)
        {
            // A trailing separator is added so the base is treated as a folder; without it, the
            // last folder of relativeTo would drop out of the result.
            string from = System.IO.Path.GetFullPath(relativeTo).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            var relative = new System.Uri(from).MakeRelativeUri(new System.Uri(System.IO.Path.GetFullPath(path)));
            // The URI result is unescaped and its slashes made native: a base of C:\a and a path
            // of C:\a\b\c.txt give b\c.txt, and equal paths give an empty result, returned as ".".
            string result = System.Uri.UnescapeDataString(relative.ToString()).Replace('/', System.IO.Path.DirectorySeparatorChar);
            return result.Length == 0 ? "." : result;
        }
    }
}
