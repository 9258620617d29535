/*
 * The add-in's log file (PropertyTools.log in the configuration folder). Write obeys the logging
 * switch of the main configuration; WriteAlways writes whatever it says. Thread-safe: the startup
 * watchdog writes from a pool thread.
 */
using PropertyTools.Configuration;

namespace PropertyTools.Utilities
{
    public static class PropertyToolsLog
    {
        private static readonly object s_sync = new object();
        private static bool s_enabled = true;

        public static string LogFilePath => Path.Combine(PropertyToolsConfigurationStore.ConfigDirectory, "PropertyTools.log");

        /// <summary>Takes the logging switch from the loaded configuration.</summary>
        public static void ApplyConfiguration(PropertyToolsConfiguration configuration)
        {
            if (configuration == null) return;
            lock (s_sync) s_enabled = configuration.LoggingEnabled;
        }

        public static void Write(string source, string message)
        {
            if (s_enabled) Append(source, message);
        }

        public static void Write(string source, string message, Exception exception)
        {
            if (s_enabled) Append(source, exception == null ? message : message + " " + exception);
        }

        public static void WriteAlways(string source, string message) => Append(source, message);

        private static void Append(string source, string message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{source}] {message}{System.Environment.NewLine}";
            lock (s_sync)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    File.AppendAllText(LogFilePath, line);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
