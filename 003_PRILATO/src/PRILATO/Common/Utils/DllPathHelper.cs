/*
 * Finds the folder this assembly is loaded from, so files next to it can be found wherever the
 * host places it.
 */
using System;
using System.IO;
using System.Reflection;

namespace PRILATO.Common.Utils
{
    class DllPathHelper
    {
        /// <summary>
        /// 获取DLL位置
        /// 注：这样比获取exe位置要健壮。在其他应用程序集成本插件时，可以放到其他位置。
        /// </summary>
        /// <returns></returns>
        public static string GetDllLocation()
        {
            // With shadow copying on, Assembly.Location points into the shadow-copy cache, so the
            // domain base directory is used.
            if (AppDomain.CurrentDomain.ShadowCopyFiles)
                return AppDomain.CurrentDomain.BaseDirectory;
            else
                return Path.GetDirectoryName(typeof(DllPathHelper).Assembly.Location);
        }
    }
}
