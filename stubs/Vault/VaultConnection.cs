/*
 * Stand-in for a Vault server connection (no Vault server exists on these machines). It serves the
 * file numbering schemes listed in its own settings file, VaultStandIn/NumberingSchemes.txt in the
 * user's application-data folder, one scheme a line: name;prefix;digits;next number. Without that
 * file there is no connection. GenerateNumber hands out the next number of a scheme and writes the
 * counter back.
 */
namespace VaultStandIn
{
    public sealed class VaultConnection
    {
        private readonly string m_settingsPath;

        private VaultConnection(string settingsPath)
        {
            m_settingsPath = settingsPath;
        }

        /// <summary>The connection of the logged-in user, or null when none is set up.</summary>
        public static VaultConnection Current
        {
            get
            {
                string path = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "VaultStandIn", "NumberingSchemes.txt");
                return File.Exists(path) ? new VaultConnection(path) : null;
            }
        }

        public IReadOnlyList<string> GetNumberingSchemes() => ReadSchemes().Select(s => s[0]).ToList();

        /// <summary>The next number of the named scheme (blank: the first scheme).</summary>
        public string GenerateNumber(string schemeName)
        {
            List<string[]> schemes = ReadSchemes();
            string[] scheme = string.IsNullOrWhiteSpace(schemeName)
                ? schemes.FirstOrDefault()
                : schemes.FirstOrDefault(s => string.Equals(s[0], schemeName, StringComparison.OrdinalIgnoreCase));
            if (scheme == null)
                throw new InvalidOperationException("Unknown numbering scheme: " + schemeName);

            long next = long.Parse(scheme[3]);
            scheme[3] = (next + 1).ToString();
            File.WriteAllLines(m_settingsPath, schemes.Select(s => string.Join(";", s)));
            return scheme[1] + next.ToString().PadLeft(int.Parse(scheme[2]), '0');
        }

        private List<string[]> ReadSchemes() => File.ReadAllLines(m_settingsPath)
            .Where(l => !string.IsNullOrWhiteSpace(l))
            .Select(l => l.Split(';').Select(p => p.Trim()).ToArray())
            .Where(p => p.Length == 4)
            .ToList();
    }
}
