using System;
using System.IO;
using System.Linq;
using Enterprise.Tests.ContextReport;
using GarteLix.Addin;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using Xunit;

namespace Enterprise.Tests.Panes
{
    /// <summary>
    /// 控件树 (ContentControlPanelViewModel, which loads under Mono; its view does not): the tree
    /// of the active document's content controls, in the add-in as WordHost connects it.
    /// </summary>
    [Collection(ContextDoc.Collection)]
    public class ContentControlTreeTests
    {
        [Fact]
        public void ControlsNestUnderTheInnermostControlHoldingThem_AndUnmappedOnesAreMarked()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "002_GarteLix/example/samples/report.docx")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            string file = Path.Combine(Path.GetTempPath(), "g5-cctree-" + Guid.NewGuid().ToString("N") + ".docx");
            File.Copy(Path.Combine(dir, "002_GarteLix/example/samples/report.docx"), file);
            var app = new Application();
            Document doc = app.Documents.Open(file);
            // A control inside the company name, with a tag the mapping lacks (made before the
            // add-in connects: it takes away controls a user adds).
            Range name = doc.ContentControls.Cast<ContentControl>().First(c => c.Tag == "Item.CompanyName").Range;
            doc.ContentControls.Add(WdContentControlType.wdContentControlText, doc.Range(name.Start + 1, name.Start + 2)).Tag = "Unknown";
            var host = new WordHost.Host(app);
            host.Connect(new GarteLixAddin());
            try
            {
                var model = new ContentControlPanelViewModel();
                model.GenerateCCTree();

                // One root a section; the tuples' fields under their own tuple, the check boxes and
                // their labels under their (unmapped) group.
                Assert.Equal("XBRL.BasicInfo(Item.CompanyName(Unknown!),Item.ReportDate,Item.NumberOfEmployees,Item.NumberOfEmployees.Again,Placeholder.Revenue,"
                    + "Placeholder.OperatingCosts,Placeholder.OperatingProfit,Tuple.MajorShareholder(Item.ShareholderName,Item.ShareholdingRatio),"
                    + "Tuple.MajorShareholder(Item.ShareholderName,Item.ShareholdingRatio));"
                    + "XBRL.OtherMatters(同时选中时即视为选择\"是\"和\"否\"两者!(Item.MaterialLitigation,!,!,!),XBRL.NoLitigation,Item.AuditOpinion,XBRL.StandardOpinion);"
                    + "XBRL.FinancialReport", string.Join(";", model.ContentControls.Select(Show)));
            }
            finally
            {
                host.Shutdown();
                File.Delete(file);
            }
        }

        private static string Show(CCModel m)
        {
            return m.Tag + (m.IsMapped ? "" : "!") + (m.Children.Count > 0 ? "(" + string.Join(",", m.Children.Select(Show)) + ")" : "");
        }
    }
}
