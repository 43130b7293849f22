/*
 * Numbers six operation kinds from 1, leaving the default value 0 unnamed.
 */
namespace GarteLix
{
    public enum OperationType
    {
        BuildReport = 1,
        ImportXBRLInstance = 2,
        CombineWord = 3,
        GenerateSummary = 4,
        ParseCleanDoc = 5,
        CompareReports = 6
    }
}
