/*
 * Plain data holder with two independent public boolean lock flags, both false by default.
 */
namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class ContentControlLockInfo
    {
        public bool LockContents;

        public bool LockContentControl;
    }
}
