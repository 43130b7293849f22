using Enterprise.Tests.ContextReport;
using PRILATO.Common;
using Xunit;

namespace Enterprise.Tests.Jobs
{
    /// <summary>
    /// Input validation and optional-paragraph updates on a context report of the shipped report code, whose context has the demo taxonomy,
    /// with the add-in connected as WordHost connects it.
    /// </summary>
    [Collection(ContextDoc.Collection)]
    public class ContextReportInputTests
    {
        [Fact]
        public void LeavingAMappedNumberHoldingText_SaysTheInputIsWrong_AndKeepsTheCursorInIt()
        {
            NetOffice.WordApi.ContentControl revenue = null;
            // The control is made before the add-in connects: it deletes controls a user adds.
            using (var job = new SampleReportJob(app =>
            {
                var doc = app.Documents.Add();
                doc.Content.Text = "abc\r其他";
                new XbrlInfo { ReportCode = "DEMOAR" }.SaveToWord(doc);
                revenue = ContextDoc.Wrap(doc, 1);
                revenue.Tag = "ctx.Revenue";
                ContextDoc.MapItem(doc, revenue, "Revenue");
                return doc;
            }))
            {
                job.Host.Run("--select", "ctx.Revenue");
                job.Host.Run("--select-at", "5");

                Assert.Equal(new[] { "输入数据错误！" }, job.Messages);
                Assert.True(job.App.Selection.Start < revenue.Range.End);
            }
        }
    }
}
