// Stand-in for gup.exe, the outside updater that CheckUpgradeTimer starts from the add-in's folder
// (<dll>\gup.exe). It updates nothing: it prints what it was asked and exits.
using System;
using System.IO;

namespace Gup
{
    static class Program
    {
        static int Main(string[] args)
        {
            Console.WriteLine("gup (stand-in): asked to update from " + Environment.CurrentDirectory
                + (args.Length == 0 ? " with no arguments" : " with arguments: " + string.Join(" ", args)));
            string upgradeUrl = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpgradeUrl.xml");
            if (File.Exists(upgradeUrl))
                Console.WriteLine("gup (stand-in): UpgradeUrl.xml beside it: " + File.ReadAllText(upgradeUrl).Trim());
            Console.WriteLine("gup (stand-in): nothing was downloaded or installed.");
            return 0;
        }
    }
}
