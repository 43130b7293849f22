/*
 * Checks every ten minutes whether a newer version of the add-in is published and, if the user
 * agrees, starts the external `gup.exe` updater. `Register` builds the single static instance
 * around Word's application and starts a WPF `DispatcherTimer`, and `Unregister` stops it. On each
 * tick `CheckAppVersion` reads a base URL from `UpgradeUrl.xml` and downloads `Upgrade.xml` from
 * there. It pulls out the `AppVersion` value and compares it with the value `GetAppVersion` reads
 * from the local `Upgrade.xml`. Once an upgrade is offered the timer is stopped and nothing here
 * restarts it, so declining ends the checks until `Register` runs again.
 */
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Linq;
using System.Windows;
using System.Xml;

namespace GarteLix.Addin
{
    public class CheckUpgradeTimer
    {
        private System.Windows.Threading.DispatcherTimer t;
        private NetOffice.WordApi.Application wordApp;
        /// <summary>
        /// Set by `Register`; `Unregister` does nothing while it is still null.
        /// </summary>
        private static CheckUpgradeTimer instance;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Register()
        {
            instance = new CheckUpgradeTimer(WordAddinBase.Instance.Application);
            instance.StartTimer();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Unregister()
        {
            if(instance!=null)
               instance.t.Stop();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected CheckUpgradeTimer(NetOffice.WordApi.Application wordApp)
        {
            this.wordApp = wordApp;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void StartTimer()
        {
            t = new System.Windows.Threading.DispatcherTimer();
            t.Tick += new System.EventHandler(CheckUpgrade);
            // Ten minutes (hours, minutes, seconds); a `DispatcherTimer` first ticks one full
            // interval after `Start`, not immediately.
            t.Interval = new TimeSpan(0, 10, 0);
            t.Start();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void CheckUpgrade(object sender, EventArgs e)
        {
            // `CheckAppVersion` returns null or an empty string when no upgrade applies, so only a
            // non-empty version string triggers the prompt.
            var versionUrl=CheckAppVersion();
            bool isNeedUpgrade = false;
            if (!string.IsNullOrEmpty(versionUrl))
            {
                isNeedUpgrade = true;
            }

            if (isNeedUpgrade)
            {
                // Stopped before the modal prompt so later ticks cannot raise a second prompt
                // while this one is open or after it is answered.
                t.Stop();
                bool yes = false;
                // The lambda writes the user's answer into `yes`, which the next check reads.
                WpfParts.Run(() => yes = MessageBox.Show("发现新版本，现进行程序升级", "程序升级提示", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes);
                if (yes)
                {
                    try
                    {
                        // Any running process named exactly `gup` is killed before a fresh updater
                        // starts, and failures here are swallowed so the launch below still
                        // happens.
                        Process[] pro = Process.GetProcesses();
                        foreach (var item in pro)
                        {
                            if (item.ProcessName == "gup")
                            {
                                item.Kill();
                            }
                        }
                    }
                    catch (Exception)
                    { }
                    Process.Start(Path.Combine(DllPathHelper.GetDllLocation(), "gup.exe"));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        string CheckAppVersion()
        {
            string updateXml = Path.Combine(DllPathHelper.GetDllLocation(), "UpgradeUrl.xml");
            if (File.Exists(updateXml))
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, the loader does not fetch external DTDs or entities referenced
                // by the file.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(updateXml);
                string url = "";
                try
                {
                    // A missing `upgrade/url` node makes `SelectSingleNode` return null; the
                    // resulting exception is swallowed and `url` stays empty.
                    url = xmlDoc.SelectSingleNode("upgrade/url").InnerText;
                    // The suffix is appended directly, so the configured base must already end
                    // with a path separator.
                    url += "Upgrade.xml";
                }
                catch
                {}
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                string result = "";
                try
                {
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                        {
                            // Lines are read until one contains the opening tag, so the element
                            // and its closing tag must sit on that same line.
                            while (!result.Contains("<AppVersion>"))
                            {
                                result = sr.ReadLine();
                            }
                            Regex reg = new Regex(@">.*?<");
                            result = reg.Match(result).Value.Remove(0,1);
                            result = result.Remove(result.Count() - 1);
                        }
                    }
                }
                catch (Exception)
                { }
                // Plain string equality, so any difference, including an older remote version,
                // counts as an upgrade. After a swallowed error `result` stays empty, which the
                // caller ignores.
                if (result == GetAppVersion())
                {
                    return null;
                }
                return result;
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        string GetAppVersion()
        {
            // The local version comes from a copy of the same `Upgrade.xml` kept next to the
            // add-in DLL.
            string upgradeXml = Path.Combine(DllPathHelper.GetDllLocation(), "Upgrade.xml");
            if (File.Exists(upgradeXml))
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(upgradeXml);
                    XmlNodeList nodeList1 = xmlDoc.DocumentElement.SelectNodes("AppVersion");

                    if (nodeList1.Count == 1)
                        return nodeList1[0].InnerText;
                }
                catch (Exception ex)
                {
                    // Read or parse errors are shown to the user, and then the default version is
                    // returned.
                    MessageBoxHelper.Show(ex.Message);
                }

            }
            return "1.0.0.0";
        }
    }
}
