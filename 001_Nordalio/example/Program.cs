// Example of Nordalio: writes a log line through its file logger, then compresses the log folder
// with RARHelper and extracts the archive again. RARHelper starts the archiver that the registry
// names (here the stand-in stubs/WinRAR, registered by `mono WinRAR.exe --register`).
using System;
using System.IO;
using System.Linq;
using Nordalio;
using Nordalio.Config;

internal static class Program
{
    private static int Main()
    {
        // Each run gets a fresh folder named by the local time to the second, so the later
        // logs-*.rar search only sees this run's archive unless two runs start in the same second.
        string work = Path.Combine(Path.GetTempPath(), "nordalio-example", DateTime.Now.ToString("yyyyMMdd-HHmmss"));
        string logs = Path.Combine(work, "logs");

        NordalioConfig config = new NordalioConfig();
        config.LogPath.Path = logs;
        // The mode is set as the enum member's name, here "Daily".
        config.FolderMode.Mode = Nordalio.FolderMode.Daily.ToString();
        config.LogEncoding.Encoding = "UTF-8";
        NordalioFileLogger logger = new NordalioFileLogger(config, "Example");
        logger.Open();
        logger.Write(new NordalioCaller("Example", Path.GetFileName(NordalioUtil.GetFileName()), NordalioUtil.GetLineNum()) + " compressing " + logs + Environment.NewLine, true);
        logger.Close();
        // Files are listed recursively because the logger writes into a sub-folder named by the
        // folder mode, not directly into logs.
        foreach (string file in Directory.GetFiles(logs, "*", SearchOption.AllDirectories))
        {
            Console.Write("logged to {0}:\n  {1}", file, File.ReadAllText(file));
        }

        // Exits with code 1 when no archiver is registered, because the compress and extract steps
        // need one.
        if (!RARHelper.Exists())
        {
            Console.WriteLine("no archiver registered: run `mono stubs/WinRAR/bin/Release/net48/WinRAR.exe --register`");
            return 1;
        }
        Console.WriteLine("RARHelper.CompressRAR(logs -> logs.rar): {0}", RARHelper.CompressRAR(work, "logs", "logs.rar"));
        // The archive is found by the pattern logs-*.rar, not by the requested name, and Single
        // throws unless exactly one file matches.
        string archive = Directory.GetFiles(work, "logs-*.rar").Single();
        // The count of files left in logs shows whether compressing removed the source files.
        Console.WriteLine("archive {0}, files left in logs: {1}", archive, Directory.GetFiles(logs, "*", SearchOption.AllDirectories).Length);

        string extracted = Path.Combine(work, "extracted");
        Console.WriteLine("RARHelper.unCompressRAR(archive -> extracted): {0}", RARHelper.unCompressRAR(extracted, archive));
        foreach (string file in Directory.GetFiles(extracted, "*", SearchOption.AllDirectories))
        {
            Console.Write("extracted {0}:\n  {1}", file, File.ReadAllText(file));
        }
        return 0;
    }
}
