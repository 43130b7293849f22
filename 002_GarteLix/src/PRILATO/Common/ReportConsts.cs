namespace PRILATO.Common
{
    public static class ReportConsts
    {
        /// <summary>Namespace of the report-information part the add-in keeps in a document.</summary>
        public const string XbrlInfoNamespace = XbrlInfo.NAMESPACE;
        /// <summary>Name of the condition that lists a report's financial statement types.</summary>
        public const string ReportTypeCondtionName = "财务报表类型";
    }
}
