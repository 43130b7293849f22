// Stand-in for WinRAR.exe, the outside archiver that Nordalio's RARHelper finds through the
// registry key HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Winrar.exe and starts.
// It takes the two commands RARHelper gives, "a" (add) and "x" (extract), with the switches
// RARHelper passes. No RAR writer can be had here, so its archives are zip containers.
// "WinRAR --register" writes its own path into that registry key, as the archiver's installer does.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.Win32;

namespace WinRAR
{
    internal static class Program
    {
        private const string AppPathKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Winrar.exe";

        private static int Main(string[] args)
        {
            try
            {
                if (args.Length == 1 && args[0] == "--register")
                {
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(AppPathKey))
                    {
                        key.SetValue("", typeof(Program).Assembly.Location);
                    }
                    return 0;
                }
                List<string> names = args.Where(a => !a.StartsWith("-")).ToList();
                List<string> switches = args.Where(a => a.StartsWith("-")).ToList();
                if (names.Count >= 3 && names[0] == "a")
                {
                    return Add(names[1], names.Skip(2).ToList(), switches);
                }
                if (names.Count >= 2 && names[0] == "x")
                {
                    return Extract(names[1], names.Count > 2 ? names[2] : Directory.GetCurrentDirectory());
                }
                Console.Error.WriteLine("usage: WinRAR a <archive> <files> [-ep] [-r] [-dr] [-ag<format>] | x <archive> [<folder>] [-y]");
                return 7;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 2;
            }
        }

        private static int Add(string archive, List<string> sources, List<string> switches)
        {
            bool withoutPaths = switches.Contains("-ep");
            bool recurse = switches.Contains("-r");
            string stamp = switches.FirstOrDefault(s => s.StartsWith("-ag"));
            if (stamp != null)
            {
                string ext = Path.GetExtension(archive);
                // A bare -ag adds nothing to the name here; WinRAR then uses its default format
                // YYYYMMDDHHMMSS.
                archive = archive.Substring(0, archive.Length - ext.Length) + FormatStamp(stamp.Substring(3), DateTime.Now) + ext;
            }
            List<string> files = new List<string>();
            foreach (string source in sources)
            {
                string full = Path.GetFullPath(source);
                if (Directory.Exists(full))
                {
                    files.AddRange(Directory.GetFiles(full, "*", recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));
                }
                else if (File.Exists(full))
                {
                    files.Add(full);
                }
            }
            if (files.Count == 0)
            {
                return 10;
            }
            using (ZipArchive zip = ZipFile.Open(Path.GetFullPath(archive), ZipArchiveMode.Update))
            {
                string root = Directory.GetCurrentDirectory().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                foreach (string file in files)
                {
                    string entry = withoutPaths || !file.StartsWith(root) ? Path.GetFileName(file) : file.Substring(root.Length);
                    zip.GetEntry(entry)?.Delete();
                    zip.CreateEntryFromFile(file, entry);
                }
            }
            if (switches.Contains("-dr"))
            {
                // There is no recycle bin here: the sources are deleted.
                files.ForEach(File.Delete);
            }
            return 0;
        }

        private static int Extract(string archive, string folder)
        {
            Directory.CreateDirectory(folder);
            using (ZipArchive zip = ZipFile.OpenRead(Path.GetFullPath(archive)))
            {
                foreach (ZipArchiveEntry entry in zip.Entries.Where(e => e.Name.Length > 0))
                {
                    string target = Path.Combine(folder, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            }
            return 0;
        }

        // The -ag format: YYYY year, first MM month, DD day, HH hour, MM after HH minutes, SS seconds.
        private static string FormatStamp(string format, DateTime now)
        {
            int hour = format.IndexOf("HH", StringComparison.Ordinal);
            int month = format.IndexOf("MM", StringComparison.Ordinal);
            string text = format.Replace("YYYY", now.ToString("yyyy")).Replace("DD", now.ToString("dd")).Replace("SS", now.ToString("ss")).Replace("HH", now.ToString("HH"));
            if (month >= 0 && (hour < 0 || month < hour))
            {
                int at = text.IndexOf("MM", StringComparison.Ordinal);
                text = text.Substring(0, at) + now.ToString("MM") + text.Substring(at + 2);
            }
            return text.Replace("MM", now.ToString("mm"));
        }
    }
}
