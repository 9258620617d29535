// Stand-in for the CAD host (not rebuilt): the plain text format of the stand-in's documents
// (.ipt .iam .idw .dwg .ipn). A file is a list of sections; each starts with a line
// "[kind]" or "[kind name]" and holds "key=value" lines. Values escape backslash and line breaks
// (\\, \n, \r). Lines starting with '#' and blank lines are ignored.
using System.Globalization;
using System.Text;

namespace Host
{
    public sealed partial class HostFileSection
    {
        public HostFileSection(string kind, string name = "")
        {
            Kind = kind;
            Name = name ?? "";
        }

        public string Kind { get; }

        public string Name { get; }

        public List<KeyValuePair<string, string>> Entries { get; } = new List<KeyValuePair<string, string>>();

        public string this[string key]
        {
            get
            {
                foreach (KeyValuePair<string, string> entry in Entries)
                {
                    if (entry.Key == key)
                    {
                        return entry.Value;
                    }
                }

                return null;
            }
            set
            {
                int index = Entries.FindIndex(e => e.Key == key);
                if (value == null)
                {
                    if (index >= 0) Entries.RemoveAt(index);
                }
                else if (index >= 0)
                {
                    Entries[index] = new KeyValuePair<string, string>(key, value);
                }
                else
                {
                    Entries.Add(new KeyValuePair<string, string>(key, value));
                }
            }
        }

        public HostFileSection Set(string key, object value)
        {
            this[key] = HostFile.Format(value);
            return this;
        }

        public string Text(string key, string fallback = "") => this[key] ?? fallback;

        public double Number(string key, double fallback = 0)
        {
            string text = this[key];
            return text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : fallback;
        }

        public bool Flag(string key, bool fallback = false)
        {
            string text = this[key];
            return text == null ? fallback : text == "true" || text == "1";
        }

        public double[] Numbers(string key, int count)
        {
            double[] result = new double[count];
            string text = this[key];
            if (text == null)
            {
                return result;
            }

            string[] parts = text.Split(',');
            for (int i = 0; i < count && i < parts.Length; i++)
            {
                double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result[i]);
            }

            return result;
        }
    }

    public sealed partial class HostFile
    {
        public List<HostFileSection> Sections { get; } = new List<HostFileSection>();

        public IEnumerable<HostFileSection> All(string kind) => Sections.Where(s => s.Kind == kind);

        public HostFileSection First(string kind) => Sections.FirstOrDefault(s => s.Kind == kind);

        public HostFileSection Add(string kind, string name = "")
        {
            HostFileSection section = new HostFileSection(kind, name);
            Sections.Add(section);
            return section;
        }

        /// <summary>
        /// Reads only this text format, not document files written by the host itself.
        /// </summary>
        public static HostFile Read(string path)
        {
            HostFile file = new HostFile();
            HostFileSection current = null;
            foreach (string raw in File.ReadAllLines(path, Encoding.UTF8))
            {
                string line = raw.TrimEnd('\r');
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    string header = line.Substring(1, line.Length - 2);
                    int space = header.IndexOf(' ');
                    current = space < 0
                        ? file.Add(header)
                        : file.Add(header.Substring(0, space), Unescape(header.Substring(space + 1)));
                    continue;
                }

                int equals = line.IndexOf('=');
                if (current == null || equals < 0)
                {
                    throw new FormatException(path + ": not a stand-in document line: " + line);
                }

                current.Entries.Add(new KeyValuePair<string, string>(Unescape(line.Substring(0, equals)), Unescape(line.Substring(equals + 1))));
            }

            return file;
        }

        /// <summary>
        /// Writes this text format under the host's file extensions, so the host itself cannot open
        /// a document saved here.
        /// </summary>
        public void Write(string path)
        {
            StringBuilder text = new StringBuilder();
            text.Append("# stand-in host document\n");
            foreach (HostFileSection section in Sections)
            {
                text.Append('[').Append(section.Kind);
                if (section.Name.Length > 0)
                {
                    text.Append(' ').Append(Escape(section.Name));
                }

                text.Append("]\n");
                foreach (KeyValuePair<string, string> entry in section.Entries)
                {
                    text.Append(Escape(entry.Key).Replace("=", "\\e")).Append('=').Append(Escape(entry.Value)).Append('\n');
                }
            }

            string directory = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(directory);
            File.WriteAllText(path, text.ToString(), new UTF8Encoding(false));
        }

        public static string Format(object value)
        {
            switch (value)
            {
                case null: return null;
                case bool flag: return flag ? "true" : "false";
                case double number: return number.ToString("R", CultureInfo.InvariantCulture);
                case float number: return number.ToString("R", CultureInfo.InvariantCulture);
                case DateTime date: return date.ToString("o", CultureInfo.InvariantCulture);
                case double[] numbers: return string.Join(",", numbers.Select(n => n.ToString("R", CultureInfo.InvariantCulture)));
                case IFormattable formattable: return formattable.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        private static string Escape(string text) =>
            (text ?? "").Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");

        private static string Unescape(string text)
        {
            if (text.IndexOf('\\') < 0)
            {
                return text;
            }

            StringBuilder result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    char next = text[++i];
                    result.Append(next switch { 'n' => '\n', 'r' => '\r', 'e' => '=', _ => next });
                }
                else
                {
                    result.Append(c);
                }
            }

            return result.ToString();
        }
    }
}
