namespace PRILATO.Common
{
    /// <summary>Kind of a report in GarteLix.Addin.config: Report, TempReport or SummaryReport.</summary>
    public enum ReportType
    {
        Regular,
        Temp,
        Summary
    }
}
