/*
 * Stand-in for the feature-flag service: the start program of FlagServer. Serves until stopped
 * (Ctrl+C). Usage: mono FlagServer.exe <port> [flags file]
 */
namespace FlagServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("Usage: FlagServer <port> [flags file]");
                return 2;
            }

            string flagsFile = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "flags.txt"));
            using (new FlagService(port, flagsFile))
            {
                Console.WriteLine("Flag service stand-in on http://127.0.0.1:" + port + "/ answering from " + flagsFile);
                Thread.Sleep(Timeout.Infinite);
            }

            return 0;
        }
    }
}
