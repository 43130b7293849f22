// Stand-in for the GarteLix web service: the console start of StandInServer (see there).
// Usage: GarteLixService.exe [-port 28517] [-bugs <folder>] [-app-version 1.0.0.0] [-seconds N]
// It listens on 127.0.0.1 only and stops on GET/POST /stop, after -seconds N, or on Ctrl+C.
using System;
using System.IO;
using System.Threading;

namespace GarteLixService
{
    static class Program
    {
        static int Main(string[] args)
        {
            int port = 28517;
            string bugs = Path.Combine(Environment.CurrentDirectory, "BugReports");
            string appVersion = "1.0.0.0";
            int seconds = -1;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i].TrimStart('-'))
                {
                    case "port": port = int.Parse(args[i + 1]); break;
                    case "bugs": bugs = Path.GetFullPath(args[i + 1]); break;
                    case "app-version": appVersion = args[i + 1]; break;
                    case "seconds": seconds = int.Parse(args[i + 1]); break;
                    default:
                        Console.Error.WriteLine("Unknown option " + args[i]);
                        return 2;
                }
            }

            using (var server = new StandInServer(port, bugs, appVersion))
            {
                server.Start();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; server.Dispose(); };
                Console.WriteLine("GarteLixService listening on " + server.BaseUrl + " (bug reports in " + bugs + ")");
                Console.Out.Flush();
                bool asked = server.WaitForStop(seconds < 0 ? Timeout.InfiniteTimeSpan : TimeSpan.FromSeconds(seconds));
                Console.WriteLine(asked ? "GarteLixService stopped." : "GarteLixService: time limit reached, stopped.");
                // Lets the /stop answer leave before the listener closes.
                Thread.Sleep(100);
            }
            return 0;
        }
    }
}
