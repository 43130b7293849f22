using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using PRILATO.Common.Utils.Logger;

namespace PRILATO.Common.Utils
{
    /// <summary>
    /// Times the block of a <c>using</c> and logs how long it took, when it took at least
    /// <c>threshold</c> milliseconds. <c>logger</c> names who is timing: <c>typeof(LogHelper)</c> or a
    /// <see cref="PRILATO.Common.WordAddin.ProxyCountLogger"/>.
    /// </summary>
    public class ProcessTimer : IDisposable
    {
        private readonly object logger;
        private readonly string msg;
        private readonly int threshold;
        private readonly Stopwatch stopwatch;

        public ProcessTimer(object logger, [CallerMemberName] string msg = null, int threshold = 0)
        {
            this.logger = logger;
            this.msg = msg;
            this.threshold = threshold;
            stopwatch = Stopwatch.StartNew();
        }

        public void Dispose()
        {
            if (!stopwatch.IsRunning)
                return;
            stopwatch.Stop();
            long ms = stopwatch.ElapsedMilliseconds;
            if (ms < threshold)
                return;
            if (logger == null || logger is Type)
                LogHelper.LogDebugMsg("{0} 耗时 {1} ms", msg, ms);
            else
                LogHelper.LogDebugMsg("[{0}] {1} 耗时 {2} ms", logger, msg, ms);
        }
    }
}
