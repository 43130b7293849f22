/*
 * Covers the rules the context-report jobs rest on. Mapping records are saved into a document and
 * read back by a fresh XbrlMapping. FormateValue formats numbers against a two-element taxonomy. A
 * repeated block is copied and deleted together with its mappings. A paragraph linked to a
 * dropdown choice is switched off. Each test builds its own document through ContextDoc and runs
 * in the shared collection with the other tests that set the add-in instance.
 */
using System;
using System.Linq;
using IxlaLix.ReportSystem.WordAddinCommon;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using XBRLKernel;
using Xunit;

namespace Enterprise.Tests.ContextReport
{
    /// <summary>
    /// The rules the context-report jobs rest on: the mapping store, number formatting on input,
    /// repeating and removing tuples, and linked paragraphs that do not apply.
    /// </summary>
    [Collection(ContextDoc.Collection)]
    public class ContextReportRuleTests
    {
        /// <summary>
        /// Ids 11 and 12 are plain strings with no controls behind them. The mapping store keeps
        /// them as given, and an unknown id such as 99 gives null.
        /// </summary>
        [Fact]
        public void Mapping_SavedAndReadBack_KeepsItemsAndTuplesAndFindsThem()
        {
            var doc = ContextDoc.Create("x");
            var mapping = new XbrlMapping(doc);
            var tuple = mapping.Add(new TupleMapping("", "11", "Holder"));
            // The item points to its tuple through tuple.Id. Decimals -3 and the format string
            // must survive the save.
            mapping.Add(new ItemMapping("", "12", "HolderName", tuple.Id) { ContextId = "Cur", Decimals = -3, Format = "千分位,四舍五入", Unit = "CNY" });
            mapping.SaveToWord(doc);

            // Reading through a new XbrlMapping shows the data was stored in the document, not
            // just kept in memory.
            var read = new XbrlMapping(doc);

            var item = Assert.IsType<ItemMapping>(read.FindMappingByCC("12"));
            Assert.Equal(tuple.Id, item.TupleId);
            Assert.Equal(-3, item.Decimals);
            Assert.Equal("千分位,四舍五入", item.Format);
            Assert.Equal("Cur", item.ContextId);
            Assert.IsType<TupleMapping>(read.FindMappingByID(tuple.Id));
            Assert.Single(read.FindTupleMappingsByEleName("Holder", ""));
            Assert.Equal("HolderName", read.GetEleNameFromCCid("12"));
            Assert.Null(read.GetEleNameFromCCid("99"));
        }

        [Fact]
        public void FormateValue_GroupsThousands_RoundsOnlyWhenAsked_AndRejectsText()
        {
            var taxonomy = XbrlTaxonomy.GetXbrlTaxonomy(new[] { ContextDoc.WriteTaxonomy(ContextDoc.TempDir()) });

            // The format asks for both grouping and rounding. With 2 decimals, 1234567.891 becomes
            // 1,234,567.89.
            Assert.Equal("1,234,567.89", InputValidationAndOptionalParaUpdateFunc.FormateValue("Cash", "1234567.891", taxonomy, 2, "千分位,四舍五入"));
            // With no format, the value is still grouped but not rounded, so all three decimals
            // stay.
            Assert.Equal("1,234,567.891", InputValidationAndOptionalParaUpdateFunc.FormateValue("Cash", "1234567.891", taxonomy, 2, null));
            // Decimals -3 rounds to thousands: 1,234,567 becomes 1,235,000. Input that already has
            // commas is accepted.
            Assert.Equal("1,235,000", InputValidationAndOptionalParaUpdateFunc.FormateValue("Cash", "1,234,567", taxonomy, -3, "千分位,四舍五入"));
            // A value in parentheses is read as negative, and with no decimals nothing is rounded.
            Assert.Equal("-1,234", InputValidationAndOptionalParaUpdateFunc.FormateValue("Cash", "(1234)", taxonomy, null, null));
            // Blank input gives an empty string, not an error.
            Assert.Equal("", InputValidationAndOptionalParaUpdateFunc.FormateValue("Cash", "  ", taxonomy, 2, null));
            Assert.Equal("abc", InputValidationAndOptionalParaUpdateFunc.FormateValue("CompanyName", "abc", taxonomy, null, null));
            // Text is rejected only for the money element. The text element CompanyName passed
            // through unchanged above.
            Assert.Throws<FormatException>(() => InputValidationAndOptionalParaUpdateFunc.FormateValue("Cash", "abc", taxonomy, 2, null));
        }

        /// <summary>
        /// A tuple control holds a nested item control. Duplicating the block below creates a
        /// second tuple mapping, with new control ids and a new item mapping tied to the new tuple.
        /// Deleting the copy removes both of its mappings and its controls.
        /// </summary>
        [Fact]
        public void TuplePara_DuplicateCopiesTheMappingsForTheCopy_AndDeleteDropsThem()
        {
            var doc = ContextDoc.Create("Zhang San", "end");
            var tupleCC = ContextDoc.Wrap(doc, 1, WdContentControlType.wdContentControlRichText);
            // The item control is added over the tuple control's whole range, so it is nested
            // inside the tuple control.
            var nameCC = doc.ContentControls.Add(WdContentControlType.wdContentControlText, tupleCC.Range);
            var mapping = new XbrlMapping(doc);
            var tuple = mapping.Add(new TupleMapping("", tupleCC.ID, "Holder"));
            mapping.Add(new ItemMapping("", nameCC.ID, "HolderName", tuple.Id));
            mapping.SaveToWord(doc);

            tupleCC.DuplicateTuplePara(TupleUtils.DuplicateBlockPosition.Below);

            var copied = new XbrlMapping(doc);
            var tuples = copied.FindTupleMappingsByEleName("Holder", "");
            Assert.Equal(2, tuples.Count);
            var copy = tuples.Single(t => t.Id != tuple.Id);
            Assert.NotEqual(tupleCC.ID, copy.CCid);
            var copyItem = copied.ItemMappings.Single(m => m.TupleId == copy.Id);
            Assert.NotEqual(nameCC.ID, copyItem.CCid);
            var copyCC = doc.ContentControls.Cast<ContentControl>().Single(c => c.ID == copy.CCid);
            Assert.Equal("Zhang San", nameCC.Range.Text);

            copyCC.DeleteTuplePara();

            var afterDelete = new XbrlMapping(doc);
            Assert.Single(afterDelete.FindTupleMappingsByEleName("Holder", ""));
            Assert.Null(afterDelete.FindMappingByCC(copyItem.CCid));
            // Two controls remain: the original tuple and its nested item.
            Assert.Equal(2, doc.ContentControls.Count);
        }

        /// <summary>
        /// Links a dropdown to a paragraph control. Switching the link off removes the paragraph's
        /// text and leaves a bookmark named with the prefix plus the control id. It also records
        /// the removed text with that id and sets the dropdown to its second entry.
        /// </summary>
        [Fact]
        public void LinkNotSuitable_RemovesTheParagraph_RecordsItAndSetsTheChoice()
        {
            var doc = ContextDoc.Create("", "本期无重大诉讼。");
            var choice = ContextDoc.Wrap(doc, 1, WdContentControlType.wdContentControlDropdownList);
            choice.DropdownListEntries.Add("适用");
            choice.DropdownListEntries.Add("不适用");
            var linked = ContextDoc.Wrap(doc, 2);
            string linkedId = linked.ID;
            var rule = new XbrlRule(doc);
            rule.RulerLinks.Add(new RulerLink { FromCC = choice.ID, ToCC = linkedId });
            rule.SaveToWord(doc);
            // The link is read back from the document so that the test works on the saved rule.
            var link = new XbrlRule(doc).RulerLinks.Single();
            // Before the update, the link still counts as suitable.
            Assert.True(SwitchOptionParaFunc.IsRuleLinkSuitable(link, ContextDoc.Controls(doc)));

            SwitchOptionParaFunc.UpdateLinkPara(link, doc, false);

            var ccs = ContextDoc.Controls(doc);
            Assert.False(SwitchOptionParaFunc.IsRuleLinkSuitable(link, ccs));
            Assert.DoesNotContain("本期无重大诉讼", doc.Content.Text);
            Assert.Contains(doc.Bookmarks.Cast<Bookmark>(), b => b.Name == SwitchOptionParaFunc.BookmarkPrefix + linkedId);
            Assert.Contains(DeteleViewInfo.GetCommentInfo(doc).DeteleViews, v => v.Id == linkedId && v.Content == "本期无重大诉讼。");
            Assert.Equal("不适用", ccs[choice.ID].Range.Text);
        }
    }
}
