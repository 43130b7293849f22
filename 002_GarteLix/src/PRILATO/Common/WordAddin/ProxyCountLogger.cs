using System;
using PRILATO.Common.Utils.Logger;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// Watches a block for leaked Word proxies: notes NetOffice's count of live proxies when created
    /// and logs the count at the end of the block (with <see cref="Option.WhenCountIncreased"/> only
    /// when it grew, i.e. the block left proxies undisposed).
    /// </summary>
    public class ProxyCountLogger : IDisposable
    {
        public enum Option
        {
            WhenCountIncreased
        }

        private readonly string name;
        private readonly Option option;
        private readonly int startCount;
        private bool disposed;

        public ProxyCountLogger(string name, Option option)
        {
            this.name = name;
            this.option = option;
            startCount = NetOffice.Core.Default.ProxyCount;
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            int endCount = NetOffice.Core.Default.ProxyCount;
            if (option == Option.WhenCountIncreased && endCount <= startCount)
                return;
            LogHelper.LogDebugMsg("{0}: Word代理对象数 {1} -> {2}", name, startCount, endCount);
        }

        /// <summary>The name of the watched block (shown by a <see cref="PRILATO.Common.Utils.ProcessTimer"/> it is passed to).</summary>
        public override string ToString()
        {
            return name;
        }
    }
}
