namespace GarteLix.Addin
{
    /// <summary>
    /// Concept names (local names in the taxonomy) the add-in looks facts up by.
    /// </summary>
    internal static class GarteLixConstant
    {
        public const string DEI_DOCUMENT_PERIOD_END_DATE = "DocumentPeriodEndDate";
        public const string LAND_APPRAISAL_REPORT_DATE = "LandAppraisalReportDate";
        public const string DOCUMENT_AND_REPORT_DATE = "DocumentAndReportDate";
    }
}
