using System.Linq;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using Xunit;

namespace Enterprise.Tests.Jobs
{
    /// <summary>
    /// The check-box pair that CheckBoxFix's repair rebuilds in place of a lost one: the group is
    /// added at an empty range (so it shows its placeholder) and the boxes go inside it.
    /// </summary>
    [Collection(Enterprise.Tests.ContextReport.ContextDoc.Collection)]
    public class CheckBoxGroupTests
    {
        [Fact]
        public void RebuiltGroup_HoldsBothBoxesWithTheirLabels_AndTheCheckedOne()
        {
            using (var job = new SampleReportJob())
            {
                Range at = job.Doc.Range(2, 2);
                string err;
                // As CheckBoxFix's repair does it: with the add-control ban lifted.
                using (new GarteLix.Addin.TurnOffContentControlAddFobidden())
                {
                    Assert.True(PRILATO.Common.WordAddin.CheckBoxHandler.InsertCheckboxGroup(at, "是", "否", true, out err, "Item.Audited"));
                }
                ContentControl group = job.Doc.ContentControls.Cast<ContentControl>().First(c => c.Tag != null && c.Tag.StartsWith("同时选中时即视为选择"));
                Assert.False(group.ShowingPlaceholderText);
                var boxes = group.Range.ContentControls.Cast<ContentControl>().Where(c => c.Type == WdContentControlType.wdContentControlCheckBox).ToList();
                Assert.Equal(new[] { true, false }, boxes.Select(b => b.Checked));
                Assert.Equal("Item.Audited", boxes[0].Tag);
                Assert.Equal("\u221A是 \u25A1否", group.Range.Text);
            }
        }
    }
}
