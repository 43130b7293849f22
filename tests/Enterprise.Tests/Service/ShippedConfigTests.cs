using System;
using System.IO;
using System.Linq;
using System.Xml;
using GarteLix;
using PRILATO.Common.Utils;
using Xunit;

namespace Enterprise.Tests.Service
{
    /// <summary>
    /// The shipped 董秘助手.config and UpgradeUrl.xml (002_GarteLix/data, copied beside the add-in
    /// DLL) are read as the add-in reads them and point only at the stand-in service on loopback.
    /// </summary>
    [Collection(StandInService.FilesBesideTheAddIn)]
    public class ShippedConfigTests
    {
        [Fact]
        public void ShippedSettings_PointAtTheLoopbackStandIn()
        {
            AppConfig.Init("董秘助手");
            Assert.Equal(new[] { "127.0.0.1:28517" }, AppConfig.ServerUrls);
            Assert.StartsWith("http://127.0.0.1:28517/", AppConfig.WebUrl);

            var upgradeUrl = new XmlDocument();
            upgradeUrl.Load(Path.Combine(DllPathHelper.GetDllLocation(), "UpgradeUrl.xml"));
            Assert.Equal("http://127.0.0.1:28517/", upgradeUrl.SelectSingleNode("upgrade/url").InnerText);
        }
    }
}
