/*
 * Stand-in for the feature-flag service that the add-in's remote switch asks (the real service can't
 * be had here). Listens on http://127.0.0.1:<port>/ and answers each POST that carries a distinct_id
 * with the flags of its own flags file, read anew for each request, as one JSON object.
 * Start by hand: mono FlagServer.exe <port> [flags file]   (default: flags.txt beside the exe);
 * the add-in finds it through <RemoteSwitch Url="http://127.0.0.1:<port>/flags"/> in Flow_config.xml.
 */
using System.Net;
using System.Text;
using System.Text.Json;

namespace FlagServer
{
    /// <summary>The stand-in service; started by Program, or by a test.</summary>
    public sealed class FlagService : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly string m_flagsFile;

        public FlagService(int port, string flagsFile)
        {
            m_flagsFile = flagsFile;
            m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            m_listener.Start();
            Task.Run(ServeAsync);
        }

        public void Dispose() => m_listener.Close();

        /// <summary>The flags file: one name=true|false a line; lines starting with # are comments.</summary>
        public static Dictionary<string, bool> ReadFlags(string path)
        {
            var flags = new Dictionary<string, bool>();
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                int equals = line.IndexOf('=');
                if (equals > 0 && bool.TryParse(line.Substring(equals + 1).Trim(), out bool value))
                    flags[line.Substring(0, equals).Trim()] = value;
            }

            return flags;
        }

        private async Task ServeAsync()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await m_listener.GetContextAsync().ConfigureAwait(false); }
                catch (Exception) { return; }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string answer = "{}";
            try
            {
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                using (JsonDocument request = JsonDocument.Parse(reader.ReadToEnd()))
                {
                    string distinctId = request.RootElement.GetProperty("distinct_id").GetString();
                    answer = JsonSerializer.Serialize(ReadFlags(m_flagsFile));
                    Console.WriteLine(distinctId + " -> " + answer);
                }
            }
            catch (Exception exception)
            {
                context.Response.StatusCode = 400;
                Console.WriteLine("Refused: " + exception.Message);
            }

            byte[] body = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
