/*
 * Supplies callers with an IDataService backed by a new DataService built from the configured
 * server URLs.
 */
namespace GarteLix
{
    /// <summary>
    /// 创建DataService
    /// </summary>
    class DataServiceLocator
    {
        /// <summary>
        /// 不要内联方法，构造DataService很耗时
        /// 如果内联会导致程序启动很耗时
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IDataService GetDataService()
        {
            // Each call constructs a new instance; nothing is cached here.
            return new DataService(AppConfig.ServerUrls);
        }
    }
}
