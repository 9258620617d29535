/*
 * Writes a JSON element in the canonical form that licence signatures are made over: no
 * whitespace, object members sorted by name (ordinal, UTF-16 code units), array order kept,
 * strings with only the escapes JSON requires (\" \\ \b \f \n \r \t, other control characters as
 * \u00xx), integers in plain decimal, other numbers as written, and true, false, null.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace PropertyTools.Utilities
{
    /// <summary>
    /// Every member is static and no state is held between calls, so concurrent callers need no
    /// locking.
    /// </summary>
    public static class CanonicalJsonWriter
    {
        /// <summary>
        /// Builds the whole text in one StringBuilder in a single recursive pass; for example
        /// {"b":1,"a":[true,null]} comes out as {"a":[true,null],"b":1}.
        /// </summary>
        public static string Canonicalize(JsonElement element)
        {
            var builder = new StringBuilder();
            Write(element, builder);
            return builder.ToString();
        }

        /// <summary>
        /// Appends one element and recurses into object members and array items, so nesting depth
        /// is bounded only by the stack; a default JsonElement has kind Undefined and reaches the
        /// throw at the end.
        /// </summary>
        private static void Write(JsonElement element, StringBuilder builder)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    builder.Append('{');
                    // The flag puts commas only between members, so an empty object is written as
                    // {}.
                    bool firstMember = true;
                    // Ordinal order compares UTF-16 code units, so "B" (0x42) sorts before "a"
                    // (0x61) whatever the current culture; OrderBy is stable, so duplicate member
                    // names keep their document order.
                    foreach (var property in element.EnumerateObject().OrderBy(p => p.Name, StringComparer.Ordinal))
                    {
                        if (!firstMember) builder.Append(',');
                        firstMember = false;
                        WriteString(property.Name, builder);
                        builder.Append(':');
                        Write(property.Value, builder);
                    }
                    builder.Append('}');
                    break;
                case JsonValueKind.Array:
                    builder.Append('[');
                    bool firstItem = true;
                    foreach (var item in element.EnumerateArray())
                    {
                        if (!firstItem) builder.Append(',');
                        firstItem = false;
                        Write(item, builder);
                    }
                    builder.Append(']');
                    break;
                case JsonValueKind.String:
                    WriteString(element.GetString(), builder);
                    break;
                case JsonValueKind.Number:
                    // A number that parses as a long is printed from its value; anything else,
                    // such as 2.50, 1e3 or 9223372036854775808 (beyond the long range), is copied
                    // from the source text unchanged, so 2.50 and 2.5 canonicalize differently.
                    builder.Append(element.TryGetInt64(out long integer)
                        ? integer.ToString(CultureInfo.InvariantCulture)
                        : element.GetRawText());
                    break;
                case JsonValueKind.True:
                    builder.Append("true");
                    break;
                case JsonValueKind.False:
                    builder.Append("false");
                    break;
                case JsonValueKind.Null:
                    builder.Append("null");
                    break;
                default:
                    throw new InvalidOperationException("Cannot canonicalize a JSON element of kind " + element.ValueKind + ".");
            }
        }

        /// <summary>
        /// Works one UTF-16 char at a time, so characters above 0x7F and both halves of a surrogate
        /// pair pass through unescaped.
        /// </summary>
        private static void WriteString(string value, StringBuilder builder)
        {
            builder.Append('"');
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if (c < 0x20) builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else builder.Append(c);
                        break;
                }
            }
            builder.Append('"');
        }
    }
}
