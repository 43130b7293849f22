/*
 * Settable holder pairing a NetOffice Word WdRevisionsMarkup value with a boolean display flag.
 */
using NetOffice.WordApi.Enums;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class RevisionsMarkupInfo
    {
        public WdRevisionsMarkup Markup { get; set; }

        public bool ShowRevisionsAndComments { get; set; }
    }
}
