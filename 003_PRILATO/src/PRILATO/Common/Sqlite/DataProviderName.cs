namespace PRILATO.Common.Sqlite
{
    /// <summary>
    /// 数据库类型
    /// </summary>
    public static class DataProviderName
    {
        /// <summary>
        /// Access 2007+
        /// </summary>
        public const string Access = "Access";
        /// <summary>
        /// Provider names are compared as plain strings, so renaming a value breaks any stored
        /// configuration that still carries the old text.
        /// </summary>
        public const string SQLite = "SQLite";
    }
}
