namespace PRILATO.Common.DBRepositories
{
    /// <summary>
    /// Keys of the user's settings in KeyValueRepository.
    /// </summary>
    public static class UserSettingKeys
    {
        /// <summary>
        /// Whether the report settings window shows the document map (True/False).
        /// </summary>
        public const string ShowDocumentMap = "ShowDocumentMap";
    }
}
