using System.Net;
using System.Net.Sockets;
using FlagServer;
using PropertyTools.Configuration;
using PropertyTools.Utilities;
using Xunit;

namespace PropertyTools.Tests
{
    public class RemoteSwitchTests
    {
        [Fact]
        public void FlagServiceAnsweringFalse_TakesTheFeatureButtonsOffTheRibbon()
        {
            using (var home = new TestHome())
            {
                // Binding to port 0 lets the system pick a free port. The listener is stopped so
                // FlagService can take that port.
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                int port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                string flags = Path.Combine(home.Path, "flags.txt");
                File.WriteAllText(flags, "addon_enabled=false\n");
                Directory.CreateDirectory(PropertyToolsConfigurationStore.ConfigDirectory);
                File.WriteAllText(PropertyToolsConfigurationStore.ConfigFilePath,
                    "<Config><RemoteSwitch Url=\"http://127.0.0.1:" + port + "/flags\"/></Config>");

                using (new FlagService(port, flags))
                {
                    var application = new Host.Application();
                    Host.AddInHost addIn = Host.AddInHost.Load(application, Path.GetDirectoryName(typeof(AddInServer).Assembly.Location));
                    try
                    {
                        // The button is present right after loading, so the switch result arrives
                        // later and the loop below waits for it.
                        Assert.Contains("PropertyTools.PropertyCopy", StartTests.AddInControls(application, "ZeroDoc"));

                        DateTime until = DateTime.UtcNow.AddSeconds(10);
                        // Polls every 20 ms for up to 10 seconds, with DoEvents letting queued
                        // window messages run meanwhile. If the button never goes, the assert
                        // below fails.
                        while (DateTime.UtcNow < until && StartTests.AddInControls(application, "ZeroDoc").Contains("PropertyTools.PropertyCopy"))
                        {
                            System.Windows.Forms.Application.DoEvents();
                            Thread.Sleep(20);
                        }

                        List<string> controls = StartTests.AddInControls(application, "ZeroDoc");
                        Assert.DoesNotContain("PropertyTools.PropertyCopy", controls);
                        Assert.Contains("PropertyTools.Configuration", controls);
                    }
                    finally
                    {
                        addIn.Quit();
                    }
                }
            }
        }

        [Fact]
        public void Evaluation_WithNoSetting_Faults()
        {
            using (new TestHome())
            {
                // A fresh test home has no RemoteSwitch setting. The task is checked without
                // awaiting, so it has already faulted by the time the call returns, with an
                // InvalidOperationException inside the AggregateException.
                Task<bool> evaluation = RemoteSwitch.EvaluateAddonEnabledAsync("designer");

                Assert.True(evaluation.IsFaulted);
                Assert.IsType<InvalidOperationException>(evaluation.Exception.InnerException);
            }
        }
    }
}
