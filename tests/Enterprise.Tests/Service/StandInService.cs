using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using GarteLixService;

namespace Enterprise.Tests.Service
{
    /// <summary>
    /// The stand-in GarteLix service (stubs/GarteLixService), run in-process on a free loopback
    /// port with its own bug-report folder; disposed at the end of each test.
    /// </summary>
    sealed class StandInService : IDisposable
    {
        /// <summary>xunit collection of the tests that read or rewrite UpgradeUrl.xml beside the add-in.</summary>
        public const string FilesBesideTheAddIn = "Files beside the add-in";

        public readonly StandInServer Server;

        public StandInService(string appVersion = "1.0.0.0")
        {
            string folder = Path.Combine(Path.GetTempPath(), "gartelix-bugs-" + Guid.NewGuid().ToString("N"));
            Server = new StandInServer(FreePort(), folder, appVersion);
            Server.Start();
        }

        /// <summary>The server URL as the shipped config gives it: host:port.</summary>
        public string Address { get { return "127.0.0.1:" + Server.Port; } }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            Server.Dispose();
            try { Directory.Delete(Server.BugReportFolder, true); } catch (Exception) { }
        }
    }
}
