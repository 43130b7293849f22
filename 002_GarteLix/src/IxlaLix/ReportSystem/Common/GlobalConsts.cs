using System.IO;

namespace IxlaLix.ReportSystem.Common
{
    /// <summary>
    /// Constant containers grouped by area: paths, XBRL and message types.
    /// </summary>
    class GlobalConsts
    {
        public class Path
        {
        }

        /// <summary>
        /// xbrl相关常量
        /// </summary>
        public class XBRL
        {
        }

        /// <summary>
        /// 消息类型
        /// </summary>
        public class MsgNum
        {
        }
    }
}
