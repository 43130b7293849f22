using System;
using System.IO;
using PRILATO.Common.Utils.Logger;

namespace PRILATO.Common.Utils
{
    /// <summary>
    /// Runs a part of a job that names WPF types. Under Mono there is no WPF (PresentationFramework
    /// does not load), and a method that names a WPF type fails as a whole when it is compiled; the
    /// part is therefore passed as a lambda, compiled on its own, so that only the WPF part fails
    /// (and is logged) while the rest of the job runs. Where WPF loads, the part runs as written.
    /// </summary>
    public static class WpfParts
    {
        public static void Run(Action part)
        {
            try
            {
                part();
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is TypeLoadException)
            {
                LogHelper.LogErrMsg(ex, "WPF部分无法运行");
            }
        }
    }
}
