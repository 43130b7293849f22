using System.IO;
using PRILATO.Common.Utils;

namespace PRILATO.Common
{
    public static class ReportConfigExt
    {
        /// <summary>The report's extension folder: &lt;add-in folder&gt;\Ext\&lt;report code&gt;.</summary>
        public static string GetExtDir(this ReportConfig config)
        {
            // This only builds the path; it does not check whether the folder exists.
            return Path.Combine(DllPathHelper.GetDllLocation(), Global.ExtDir, config.Code);
        }
    }
}
