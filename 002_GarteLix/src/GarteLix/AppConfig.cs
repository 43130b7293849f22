/*
 * Reads a fixed set of app settings into static properties, which other code can read but only
 * Init can set. Init takes them either from the running process's own configuration or from the
 * configuration opened for a named executable in the add-in's DLL folder. Every key is looked up
 * through ProtectedStrings.Get, and both branches fill the same properties in the same order. Each
 * property stays null until Init runs, so Init must be called before any of them is read.
 */
using System;
using System.Runtime.CompilerServices;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.StringProtection;
using System.Configuration;
using System.IO;

namespace GarteLix
{
    /// <summary>
    /// 应用程序的配置信息
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// The job file (AppParas) the main program writes beside the add-in for the document it opens.
        /// </summary>
        public const string AppParaFileName = "AppParas.json";

        /// <summary>
        /// 服务器的网址
        /// </summary>
        /// <value>
        /// The urls of server.
        /// </value>
        public static string[] ServerUrls { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }
        /// <summary>
        /// 网站（用于注册）的地址
        /// </summary>
        /// <value>The web URL.</value>
        public static string WebUrl { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }
        /// <summary>
        /// 微信公众号的地址
        /// </summary>
        /// <value>The wx img URL.</value>
        public static string WxImgUrl { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }
        /// <summary>
        /// 二维码的地址
        /// </summary>
        /// <value>The r qn code URL.</value>
        public static string RQCodeUrl { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }
        /// <summary>
        /// 是否已经绑定客户端了
        /// </summary>
        /// <value>The is binding user.</value>
        public static string IsBindingUser { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// Set only by Init, like the other settings here, and null before Init runs.
        /// </summary>
        public static string URLForShareFile { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        public static string URLForSearchReportFile { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// URL地址：市值速览
        /// </summary>
        public static string URLMarketValueExpress { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// 初始化配置
        /// </summary>
        /// <param name="exeFileName">可执行文件的名称</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Init(string exeFileName = null)
        {
            try
            {
                // A null or empty name reads the current process's AppSettings, and any other
                // value opens a separate configuration through the DLL folder.
                if (string.IsNullOrEmpty(exeFileName))
                {
                    // The NameValueCollection indexer gives null for a missing key, so here only a
                    // missing server-list key fails, through Split on null. Any other missing key
                    // just leaves its property null.
                    var setting = ConfigurationManager.AppSettings;
                    // Empty entries are dropped, so doubled or trailing separators add no blank
                    // URL. A value made only of separators gives an empty array.
                    ServerUrls = setting[ProtectedStrings.Get(42198)].Split(new string[] { ProtectedStrings.Get(41032) }, StringSplitOptions.RemoveEmptyEntries);
                    WebUrl = setting[ProtectedStrings.Get(42220)];
                    WxImgUrl = setting[ProtectedStrings.Get(42236)];
                    RQCodeUrl = setting[ProtectedStrings.Get(42250)];
                    IsBindingUser = setting[ProtectedStrings.Get(42272)];
                    URLForShareFile = setting[ProtectedStrings.Get(42302)];
                    URLForSearchReportFile = setting[ProtectedStrings.Get(42336)];
                    URLMarketValueExpress = setting[ProtectedStrings.Get(42384)];
                }
                else
                {
                    // Path.Combine returns exeFileName unchanged when it is an absolute path, so
                    // the DLL folder is used only for relative names.
                    var exeConfigFile = Path.Combine(DllPathHelper.GetDllLocation(), exeFileName);
                    var config = ConfigurationManager.OpenExeConfiguration(exeConfigFile);
                    // Looking up a missing key in this collection gives null, so the .Value calls
                    // below fail for any missing key, unlike the first branch.
                    var settings = config.AppSettings.Settings;
                    ServerUrls = settings[ProtectedStrings.Get(42198)].Value.Split(new string[] { ProtectedStrings.Get(41032) }, StringSplitOptions.RemoveEmptyEntries);
                    WebUrl = settings[ProtectedStrings.Get(42220)].Value;
                    WxImgUrl = settings[ProtectedStrings.Get(42236)].Value;
                    RQCodeUrl = settings[ProtectedStrings.Get(42250)].Value;
                    IsBindingUser = settings[ProtectedStrings.Get(42272)].Value;
                    URLForShareFile = settings[ProtectedStrings.Get(42302)].Value;
                    URLForSearchReportFile = settings[ProtectedStrings.Get(42336)].Value;
                    URLMarketValueExpress = settings[ProtectedStrings.Get(42384)].Value;
                }
            }
            catch (Exception e)
            {
                // The original error is kept as InnerException. Properties already assigned before
                // the failure keep their new values.
                throw new Exception(ProtectedStrings.Get(42430), e);
            }
        }
    }
}
