namespace PropertyTools.Tests
{
    /// <summary>
    /// Gives a test its own HOME (and so its own application-data folder and Mono registry), and
    /// puts the old one back when disposed.
    /// </summary>
    internal sealed class TestHome : IDisposable
    {
        private readonly string m_previousHome = System.Environment.GetEnvironmentVariable("HOME");
        private readonly string m_previousConfig = System.Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public TestHome()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pt-home-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            System.Environment.SetEnvironmentVariable("HOME", Path);
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(Path, ".config"));
        }

        public string Path { get; }

        public void Dispose()
        {
            System.Environment.SetEnvironmentVariable("HOME", m_previousHome);
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_previousConfig);
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
