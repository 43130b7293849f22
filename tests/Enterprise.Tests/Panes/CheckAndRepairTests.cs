using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarteLix.Addin;
using NetOffice.WordApi;
using PRILATO.Common.WordAddin;
using Xunit;

namespace Enterprise.Tests.Panes
{
    /// <summary>
    /// 检查和修复: CheckResultViewModel lists the mapped sections the document lacks, as the nodes
    /// that DocumentMap marks Deleted against the report's standard map. CheckResultViewModel (its
    /// field 'view' is the WPF CheckResultPanel) and the node model HeaderModel (a field of
    /// System.Windows.Visibility, PresentationCore) do not load under Mono, so the findings are
    /// tested at DocumentMap, the part that loads.
    /// </summary>
    [Collection(Enterprise.Tests.ContextReport.ContextDoc.Collection)]
    public class CheckAndRepairTests
    {
        [Fact]
        public void ASectionOfTheStandardMapThatTheDocumentLacksIsFoundDeleted()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "002_GarteLix/example/samples/report.docx")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            string file = Path.Combine(Path.GetTempPath(), "g5-check-" + Guid.NewGuid().ToString("N") + ".docx");
            File.Copy(Path.Combine(dir, "002_GarteLix/example/samples/report.docx"), file);
            var app = new Application();
            Document doc = app.Documents.Open(file);
            var host = new WordHost.Host(app);
            host.Connect(new GarteLixAddin());
            try
            {
                Assert.Equal(new[] { "XBRL.BasicInfo:False", "XBRL.OtherMatters:False", "XBRL.FinancialReport:False" }, Findings(doc));

                // The section's control goes (its text stays): the standard map still has it.
                doc.ContentControls.Cast<ContentControl>().Single(c => c.Tag == "XBRL.BasicInfo").Delete(false);
                Assert.Equal(new[] { "XBRL.BasicInfo:True", "XBRL.OtherMatters:False", "XBRL.FinancialReport:False" }, Findings(doc));
            }
            finally
            {
                host.Shutdown();
                File.Delete(file);
            }
        }

        /// <summary>The mapped sections of the outline, as CheckResultViewModel.Check reads it.</summary>
        private static IEnumerable<string> Findings(Document doc)
        {
            var docInfo = DocumentInfo.Get(doc);
            return DocumentMap.GetHierarchicalHeadersAndSections(doc, docInfo.Mapping, null, docInfo.DocumentMap)
                .Select(i => i.Header).OfType<DocumentMap.SectionInfo>()
                .Select(s => s.Mapping.Id + ":" + s.Deleted);
        }
    }
}
