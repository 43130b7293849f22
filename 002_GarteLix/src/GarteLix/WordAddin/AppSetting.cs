namespace GarteLix.WordAddin
{
    /// <summary>
    /// Names under which the add-in keeps its settings in a document.
    /// </summary>
    static class AppSetting
    {
        /// <summary>
        /// Namespace of the custom XML part that holds a report's custom format settings
        /// (ReportLibraryUtils.CustomFormatSettings).
        /// </summary>
        public const string CustomFormatNodeName = "http://wwww.quanevio.com/xbrl/CustomFormat";
    }
}
