using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using PRILATO.Common.WordAddin;
using Xunit;

namespace Enterprise.Tests.Ribbon
{
    /// <summary>
    /// Ribbon clicks go through WordAddinBase's generic callbacks to the handler of the control id,
    /// here on the Word stand-in. WordAddinBase.Instance is process-wide, so tests that create an
    /// add-in share this collection.
    /// </summary>
    [Collection(Enterprise.Tests.ContextReport.ContextDoc.Collection)]
    public class RibbonToggleTests
    {
        private class RoutingAddin : WordAddinBase
        {
            public override string ProgId => "Enterprise.Tests.RoutingAddin";
        }

        private const string W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        [Fact]
        public void CellAlignmentToggleActsOnlyOnThePressedValueOfOnToggleRibbonAction()
        {
            var app = new Application();
            var addin = new RoutingAddin();
            addin.Connect(app);
            try
            {
                var doc = app.Documents.Add();
                // One row of two cells, then a paragraph.
                doc.Content.InsertXML("<document xmlns='" + W + "'><body><tbl><tr><tc><p><r><t>12</t></r></p></tc>"
                    + "<tc><p><r><t>34</t></r></p></tc></tr></tbl><p/></body></document>");
                doc.Tables[1].Cell(1, 1).Range.Select();
                var bottomRight = new RibbonControl("AlignBottomRight");

                // A plain button click carries no pressed value: nothing changes.
                addin.OnRibbonAction(bottomRight);
                Assert.Equal(WdCellVerticalAlignment.wdCellAlignVerticalTop, doc.Tables[1].Cell(1, 1).VerticalAlignment);

                addin.OnToggleRibbonAction(bottomRight, true);
                var cell = doc.Tables[1].Cell(1, 1);
                Assert.Equal(WdCellVerticalAlignment.wdCellAlignVerticalBottom, cell.VerticalAlignment);
                Assert.Equal(WdParagraphAlignment.wdAlignParagraphRight, cell.Range.ParagraphFormat.Alignment);
                // Only the selected cell is aligned.
                Assert.Equal(WdCellVerticalAlignment.wdCellAlignVerticalTop, doc.Tables[1].Cell(1, 2).VerticalAlignment);

                // The toggles now show the selection's alignment, and the group shows in a table.
                Assert.True(addin.GetPressed(bottomRight));
                Assert.False(addin.GetPressed(new RibbonControl("AlignTopLeft")));
                Assert.True(addin.GetVisible(new RibbonControl("TableCellAlign")));
                Assert.Contains("AlignTopLeft", addin.RibbonUI.InvalidatedControls);

                // Releasing a toggle (pressed false) leaves the cell as it is.
                addin.OnToggleRibbonAction(new RibbonControl("AlignTopLeft"), false);
                Assert.Equal(WdCellVerticalAlignment.wdCellAlignVerticalBottom, doc.Tables[1].Cell(1, 1).VerticalAlignment);
            }
            finally
            {
                addin.Disconnect();
            }
        }
    }
}
