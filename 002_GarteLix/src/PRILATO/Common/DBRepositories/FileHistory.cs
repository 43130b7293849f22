using System;

namespace PRILATO.Common.DBRepositories
{
    /// <summary>
    /// One entry of the recent-file history.
    /// </summary>
    public class FileHistory
    {
        public string FileFullPath { get; set; }
        public DateTime LastAccessTime { get; set; }
        public XBRLInfo XbrlInfo { get; set; }
    }
}
