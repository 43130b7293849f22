namespace PRILATO.Common.DBRepositories
{
    /// <summary>
    /// Fixed setting keys of the document setting menu in KeyValueRepository.
    /// </summary>
    public static class TorreRelFixedItems
    {
        /// <summary>
        /// 高级设置：显示文档结构图 (True/False).
        /// </summary>
        public const string Advanced_DocumentMap = "Advanced_DocumentMap";
    }
}
