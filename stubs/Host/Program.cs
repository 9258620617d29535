// Stand-in for the CAD host (not rebuilt): the start program. It creates the application and the
// main window, loads PropertyTools.dll from its own folder and activates the add-in, raises
// OnReady once the window has drawn and the message loop is idle, opens the files named on its
// command line and runs the message loop; closing the window raises OnQuit, closes the documents
// and deactivates the add-in.
// Options for runs under Xvfb: --click <button internal name> (after the files opened; repeatable),
// --press <text> (clicks the button of that text in an open window once it shows; repeatable, in
// order), --quit-after <seconds>.
using System.Globalization;
using System.Windows.Forms;

namespace Host
{
    public static partial class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // What the add-in starts by name (explorer.exe) is found beside the start program first.
            System.Environment.SetEnvironmentVariable("PATH", AppDomain.CurrentDomain.BaseDirectory + Path.PathSeparator + System.Environment.GetEnvironmentVariable("PATH"));
            List<string> files = new List<string>();
            List<string> clicks = new List<string>();
            Queue<string> presses = new Queue<string>();
            double quitAfter = 0;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--click" && i + 1 < args.Length)
                {
                    clicks.Add(args[++i]);
                }
                else if (args[i] == "--press" && i + 1 < args.Length)
                {
                    presses.Enqueue(args[++i]);
                }
                else if (args[i] == "--quit-after" && i + 1 < args.Length)
                {
                    quitAfter = double.Parse(args[++i], CultureInfo.InvariantCulture);
                }
                else
                {
                    files.Add(args[i]);
                }
            }

            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            System.Windows.Forms.Application.ThreadException += (s, e) => Console.Error.WriteLine("host: unhandled " + e.Exception);

            Application application = new Application();
            using MainForm form = new MainForm(application);
            application.MainWindow = form;
            form.CreateControl();

            AddInHost addIn = null;
            try
            {
                addIn = AddInHost.Load(application);
                Console.WriteLine("host: add-in activated");
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("host: loading the add-in failed: " + ex);
            }

            // Idle can come before the paint messages (Mono), so the menu's first paint is awaited too.
            bool drawn = false;
            form.MainMenuStrip.Paint += (s, e) => drawn = true;
            EventHandler ready = null;
            ready = (s, e) =>
            {
                if (!drawn)
                {
                    return;
                }

                System.Windows.Forms.Application.Idle -= ready;
                addIn?.Ready();
                Console.WriteLine("host: ready");
                foreach (string file in files)
                {
                    try
                    {
                        application.HostDocuments.OpenDocument(file);
                        Console.WriteLine("host: opened " + file);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("host: opening " + file + " failed: " + ex.Message);
                    }
                }

                form.RebuildRibbon();
                if (quitAfter > 0)
                {
                    // Closes what is open (a dialog a click opened, then the main window).
                    System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = (int)(quitAfter * 1000) };
                    timer.Tick += (ts, te) =>
                    {
                        timer.Stop();
                        foreach (Form open in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f != form).Reverse().ToList())
                        {
                            open.Close();
                        }

                        form.BeginInvoke(new Action(form.Close));
                    };
                    timer.Start();
                }

                if (presses.Count > 0)
                {
                    System.Windows.Forms.Timer presser = new System.Windows.Forms.Timer { Interval = 500 };
                    presser.Tick += (ts, te) =>
                    {
                        Button button = System.Windows.Forms.Application.OpenForms.Cast<Form>().Reverse()
                            .SelectMany(f => Descendants(f)).OfType<Button>()
                            .FirstOrDefault(b => b.Visible && b.Enabled && b.Text.Replace("&", "") == presses.Peek());
                        if (button != null)
                        {
                            Console.WriteLine("host: press " + presses.Dequeue());
                            if (presses.Count == 0)
                            {
                                presser.Stop();
                            }

                            button.PerformClick();
                        }
                    };
                    presser.Start();
                }

                form.BeginInvoke(new Action(() =>
                {
                    foreach (string click in clicks)
                    {
                        ControlDefinition definition = application.HostCommandManager.HostControlDefinitions.Items.FirstOrDefault(d => d.InternalName == click);
                        Console.WriteLine("host: click " + click + (definition == null ? " (no such button)" : ""));
                        definition?.Execute();
                    }
                }));
            };
            System.Windows.Forms.Application.Idle += ready;

            form.FormClosing += (s, e) =>
            {
                addIn?.Quit();
                Console.WriteLine("host: quit");
            };

            System.Windows.Forms.Application.Run(form);
            return 0;
        }

        private static IEnumerable<Control> Descendants(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control descendant in Descendants(child))
                {
                    yield return descendant;
                }
            }
        }
    }
}
