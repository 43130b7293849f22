using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using GarteLix.Addin;
using PRILATO.Common.Utils;
using Xunit;

namespace Enterprise.Tests.Service
{
    /// <summary>
    /// The update check (CheckUpgradeTimer.CheckAppVersion) against the stand-in service's
    /// Upgrade.xml. It reads UpgradeUrl.xml and Upgrade.xml beside the add-in DLL, so the test puts
    /// its own there and puts the shipped ones back afterwards. The timer and its WPF prompt are not
    /// touched (WPF does not run under Mono).
    /// </summary>
    [Collection(StandInService.FilesBesideTheAddIn)]
    public class CheckUpgradeTests
    {
        [Fact]
        public void UpdateCheck_FindsANewerVersion_AndNoneWhenEqual()
        {
            string dir = DllPathHelper.GetDllLocation();
            string upgradeUrlXml = Path.Combine(dir, "UpgradeUrl.xml");
            string upgradeXml = Path.Combine(dir, "Upgrade.xml");
            string savedUrl = File.Exists(upgradeUrlXml) ? File.ReadAllText(upgradeUrlXml) : null;
            string savedUpgrade = File.Exists(upgradeXml) ? File.ReadAllText(upgradeXml) : null;
            try
            {
                using (var service = new StandInService(appVersion: "2.1.0.0"))
                {
                    File.WriteAllText(upgradeUrlXml, "<upgrade><url>" + service.Server.BaseUrl + "</url></upgrade>");
                    File.WriteAllText(upgradeXml, "<Upgrade>\n  <AppVersion>2.0.0.0</AppVersion>\n</Upgrade>");
                    // CheckAppVersion needs no Word application and no timer.
                    var timer = (CheckUpgradeTimer)FormatterServices.GetUninitializedObject(typeof(CheckUpgradeTimer));
                    MethodInfo check = typeof(CheckUpgradeTimer).GetMethod("CheckAppVersion", BindingFlags.Instance | BindingFlags.NonPublic);

                    Assert.Equal("2.1.0.0", (string)check.Invoke(timer, null));

                    service.Server.AppVersion = "2.0.0.0";
                    Assert.Null(check.Invoke(timer, null));
                }
            }
            finally
            {
                Restore(upgradeUrlXml, savedUrl);
                Restore(upgradeXml, savedUpgrade);
            }
        }

        static void Restore(string path, string text)
        {
            if (text == null)
                File.Delete(path);
            else
                File.WriteAllText(path, text);
        }
    }
}
