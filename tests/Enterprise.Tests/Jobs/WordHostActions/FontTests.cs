using Xunit;

namespace Enterprise.Tests.Jobs
{
    /// <summary>
    /// On the sample report: the bold button follows what the text shows, and a value
    /// formatted when the cursor leaves its cell keeps the cell's formatting.
    /// </summary>
    [Collection(Enterprise.Tests.ContextReport.ContextDoc.Collection)]
    public class FontTests
    {
        [Fact]
        public void R29_AHeadingBoldByItsStyle_IsUnboldedByOneClick()
        {
            using (var job = new SampleReportJob())
            {
                // "一、公司基本情况", bold by its Heading1 style.
                job.Host.Run("--select-at", "7");
                Assert.Equal(-1, job.Doc.Range(7, 8).Font.Bold);
                job.Click("setBoldButton");
                Assert.Equal(0, job.Doc.Range(7, 8).Font.Bold);
            }
        }

        [Fact]
        public void E5_LeavingACellItFormats_KeepsTheBoldSetThere()
        {
            using (var job = new SampleReportJob())
            {
                var cell = job.Doc.Tables[1].Cell(2, 2).Range;
                job.App.Selection.SetRange(cell.Start, cell.Start);
                job.Host.Run("--toggle", "setBoldButton=true");
                job.Host.Run("--type", "5");
                job.Host.Run("--select-at", "0");
                cell = job.Doc.Tables[1].Cell(2, 2).Range;
                Assert.Equal("512,000,000.00\r\a", cell.Text);
                Assert.Equal(-1, cell.Font.Bold);
            }
        }
    }
}
