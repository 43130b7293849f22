using System;
using System.IO;
using Xunit;

namespace Enterprise.Tests.Jobs
{
    /// <summary>
    /// The PasteTable button and Ctrl+V on a report: a range copied from Excel is on the
    /// clipboard as "HTML Format"; its values fill the report's table from the cell the cursor is in.
    /// </summary>
    [Collection(Enterprise.Tests.ContextReport.ContextDoc.Collection)]
    public class PasteTableTests
    {
        private static readonly Type Clipboard = Type.GetType("System.Windows.Forms.Clipboard, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");

        [Theory]
        [InlineData("--click", "PasteTable")]
        [InlineData("--mso", "Paste")]
        public void AnExcelRangeOnTheClipboard_FillsTheReportsTableCells(string action, string id)
        {
            using (var job = new SampleReportJob())
            {
                string html = Path.Combine(job.Dir, "range.html");
                File.WriteAllText(html, "Version:0.9\r\nStartHTML:0000000105\r\n<html><head><meta name=ProgId content=Excel.Sheet></head><body>"
                    + "<table><tr><td>15000000</td></tr><tr><td>9000000</td></tr></table></body></html>");
                job.Host.Run("--clipboard-html", html);
                try
                {
                    // The cursor in the revenue amount (row 2, column 2).
                    job.App.Selection.SetRange(job.Doc.Tables[1].Cell(2, 2).Range.Start, job.Doc.Tables[1].Cell(2, 2).Range.Start);
                    job.Host.Run(action, id);
                }
                finally
                {
                    Clipboard.GetMethod("Clear").Invoke(null, null);
                }
                Assert.Equal("15,000,000.00\r\a", job.Doc.Tables[1].Cell(2, 2).Range.Text);
                Assert.Equal("9,000,000.00\r\a", job.Doc.Tables[1].Cell(3, 2).Range.Text);
                Assert.Equal("4,000,000.00\r\a", job.Doc.Tables[1].Cell(4, 2).Range.Text);
            }
        }
    }
}
