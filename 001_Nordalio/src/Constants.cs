namespace Nordalio
{
    /// <summary>
    /// Names and texts the file logger uses for encodings, folders, file names and size units.
    /// </summary>
    internal static class Constants
    {
        public const string GBK = "GBK";
        public const string LOG = "log";
        public const string KB = "KB";
        public const string MB = "MB";
        public const string GB = "GB";
        public const string LOG_EXT = ".log";
        // The finished log is packed by ZipClass, so the archive is a zip file.
        public const string RAR_EXT = ".zip";
        public const string CHANGE_LINE = "\r\n";
        public const string LINEMSG = "==================== {0} ====================" + CHANGE_LINE;
    }
}
