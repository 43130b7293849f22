namespace PRILATO.Common
{
    /// <summary>
    /// Names shared by the add-in's own custom XML parts.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Namespace of the custom XML part in which the add-in keeps the check boxes' status: none, as
        /// the part's root (CheckboxStatus) has none, so that the unprefixed XPaths match it.
        /// </summary>
        public const string NamespaceURI_HRReportAddin = "";
    }
}
