namespace PRILATO.Common
{
    /// <summary>
    /// Names shared by the add-in's own custom XML parts.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Namespace of the custom XML part in which the add-in keeps the check boxes' status.
        /// </summary>
        public const string NamespaceURI_HRReportAddin = "urn:PRILATO:HRReportAddin";
    }
}
