/*
 * Ribbon handler for the ClearSelectedMappingValue button, which empties mapped values in the
 * current selection. GetEnabled turns the button on for a report document that holds content
 * controls, or otherwise when the document context is a report. OnRibbonAction picks a path from
 * DocumentInfo. Report documents go through ClearSelectedRange, which blanks item-mapped content
 * controls and mapped table cells inside the selection. Any other document hands the selection to
 * ClearCCValuesFunc.
 */
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using PRILATO.Common.XbrlMapping.TreeNode;
using PRILATO.Common.XMLModel;
using IxlaLix.ReportSystem.WordAddinCommon;
using NetOffice.WordApi;
using System;
using System.Drawing;
using System.Linq;

namespace GarteLix.Addin.RibbonHandlers
{
    /// <summary>
    /// 清空数据
    /// </summary>
    internal class ClearData : RibbonHandlerBase
    {
        public override string[] RibbonIds => new[] { "ClearSelectedMappingValue" };

        public override Bitmap GetImage(NetOffice.OfficeApi.IRibbonControl control)
        {
            return ResourceHelper.TryGetImage("清除当前表格_32");
        }

        public override bool GetEnabled(NetOffice.OfficeApi.IRibbonControl control)
        {
            // GetHostingDoc may return null, which is checked below. The using disposes the
            // document wrapper each time Word asks for the state.
            using (var doc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                if (doc == null)
                {
                    return false;
                }

                var info = DocumentInfo.Get(doc);
                // A report document counts only when it holds at least one content control;
                // without any, the decision falls to the document context.
                if (info.IsReport && doc.ContentControls.Any())
                {
                    return true;
                }

                var context = DocumentContext.GetContext(doc);
                return context.IsReport;
            }
        }

        public override void OnRibbonAction(NetOffice.OfficeApi.IRibbonControl control, bool? pressed = null)
        {
            using (var doc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                var info = DocumentInfo.Get(doc);
                // The branch follows DocumentInfo only, not DocumentContext, so a document that
                // was enabled through the context alone takes the else path.
                if (info.IsReport)
                {
                    ClearSelectedRange(doc);
                }
                else
                {
                    ClearCCValuesFunc.ClearSelectedCCs(doc.Application.Selection);
                }
            }
        }

        /// <summary>
        /// 清除当前选中的报表数据
        /// </summary>
        /// <param name="wordDoc"></param>
        private void ClearSelectedRange(Document wordDoc)
        {
            try
            {
                var sel = wordDoc.Application.Selection;
                var rg = sel.Range;
                // A collapsed selection, where Start equals End (for example a bare caret at
                // 120..120), clears nothing.
                if (rg.Start == rg.End)
                {
                    return;
                }

                var mapping = DocumentInfo.Get(wordDoc).Mapping;
                if (mapping == null)
                {
                    return;
                }

                // The three scopes are nested, so the timer covers the whole clear and the inner
                // two are disposed first, right after the edits.
                using (new ProcessTimer(typeof(LogHelper), "清空当前选择的报表内容", 0))
                {
                    using (new WordAppLockScreen())
                    {
                        using (new TurnoffTrackVersion(wordDoc))
                        {
                            foreach (ContentControl cc in rg.ContentControls)
                            {
                                var tag = cc.Tag;
                                if (string.IsNullOrEmpty(tag))
                                {
                                    continue;
                                }

                                // 正常项目
                                if (tag.StartsWith(MappingElementType.Item.ToString(), StringComparison.OrdinalIgnoreCase)
                                    && mapping.GetMappingById(tag) != null)
                                {
                                    // A control is cleared only when its tag begins with the Item
                                    // element name, ignoring case, and the mapping also resolves
                                    // that tag as an id; other tagged controls are left as they
                                    // are.
                                    WordHelper.SetContentControlValue(cc, string.Empty);
                                }
                            }

                            foreach (Table table in rg.Tables)
                            {
                                // rg.Tables also yields tables the selection only partly covers,
                                // so each mapped cell is checked below against the selection
                                // before it is blanked.
                                var cellMappings = MappingUtils.GetCellMappings(table, mapping);
                                foreach (var cellMapping in cellMappings)
                                {
                                    // Cells whose mapping has no ItemMapping are skipped even when
                                    // they lie inside the selection.
                                    if (cellMapping.ItemMapping != null)
                                    {
                                        using (var rgCell = cellMapping.Cell.Range)
                                        {
                                            if (rgCell.InRange(rg))
                                            {
                                                WordHelper.SetCellValue(cellMapping.Cell, string.Empty, true, true);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure aborts the rest of the clear while edits already made stay; the
                // message is logged and also shown to the user.
                LogHelper.LogErrMsg(ex);
                MessageBoxHelper.Show(ex.Message);
            }
        }
    }
}
