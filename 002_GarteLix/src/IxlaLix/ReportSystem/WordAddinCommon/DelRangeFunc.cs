/*
 * Deletes the current Word selection; if the selection holds content controls, it first checks
 * that tuple rows and their columns are selected whole. Controls are looked up in an XbrlMapping
 * built from the active document. Tuple controls must lie fully inside the selection, and every
 * column control tied to a tuple must have that tuple's control selected too. Only then, after the
 * user confirms, are the controls unlocked and the range deleted. That work sits inside one custom
 * undo record when Word allows it.
 */
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    class DelRangeFunc
    {
        /// <summary>
        /// 删除活动文档中选择的文本
        /// </summary>
        public static void DelSelectionRange(Document wordDoc)
        {
            // Declared outside the try so the finally block can dispose it on every path,
            // including exceptions.
            NetOffice.WordApi.Range range = null;
            try
            {
                NetOffice.WordApi.Application app = wordDoc.Application;
                range = app.Selection.Range;
                // A selection with no content controls is deleted directly, with no mapping
                // checks, confirmation or undo record.
                if (range.ContentControls.Count > 0)
                {
                    using (Document activeDoc = PRILATO.Common.WordAddin.WordHelper.TryGetActiveWordDocument(app))
                    {
                        // Set only when starting the custom undo record throws, so the matching
                        // EndCustomRecord call is skipped.
                        bool enable = false;
                        try
                        {
                            app.UndoRecord.StartCustomRecord("自定义删除文本");
                        }
                        catch
                        {
                            enable = true;
                        }
                        XbrlMapping mapping = new XbrlMapping(activeDoc);

                        // Holds the control IDs of the tuples that selected column controls belong
                        // to; checked against notRangeCCs once the scan is done.
                        List<string> tuples = new List<string>();
                        // Holds the IDs of tuple controls that lie wholly inside the selection.
                        List<string> notRangeCCs = new List<string>();
                        bool pass = true;
                        foreach (ContentControl cc in range.ContentControls)
                        {
                            // Controls with no mapping are ignored and do not block the delete.
                            Mapping m = mapping.FindMappingByCC(cc.ID);
                            if (m != null)
                            {
                                if (m.Type() == MappingType.Tuple)
                                {
                                    // A tuple control that reaches past the selection stops the
                                    // scan at once, so no partial row can be deleted.
                                    if (!cc.Range.InRange(range))
                                    {
                                        pass = false;
                                        MessageBoxHelper.Show("选中的行内必须包含完整的同行列表内容");
                                        break;
                                    }
                                    notRangeCCs.Add(cc.ID);
                                }
                                else if (!string.IsNullOrEmpty(m.TupleId))
                                {
                                    Mapping tupleM = mapping.FindMappingByID(m.TupleId);
                                    if (tupleM != null)
                                    {
                                        tuples.Add(tupleM.CCid);
                                    }
                                    else
                                    {
                                        pass = false;
                                        MessageBoxHelper.Show("映射中缺少行内当前列的关联列");
                                        break;
                                    }
                                }
                            }
                        }
                        if (pass)
                        {
                            foreach (string id in tuples)
                            {
                                // Example: if a selected column maps to a tuple with control ID
                                // "T1" but "T1" is not in notRangeCCs, only part of the row was
                                // selected and the delete is refused.
                                if (notRangeCCs.FindAll(tupleID => tupleID == id).Count == 0)
                                {
                                    pass = false;
                                    MessageBoxHelper.Show("选中的行内必须包含完整的同行列表内容");
                                    break;
                                }
                            }
                        }
                        if (pass)
                        {
                            if (MessageBoxHelper.Show("是否确认删除内容！", "确认", MessageBoxButtons.OKCancel, MessageBoxIcon.Error) == DialogResult.OK)
                            {
                                // The controls are unlocked first so that Delete can remove locked
                                // content controls.
                                WordHelper.UnlockRangeControl(range);
                                range.Delete();
                            }
                        }
                        if (!enable)
                        {
                            app.UndoRecord.EndCustomRecord();
                        }
                    }
                }
                else
                {
                    range.Delete();
                }

            }
            catch (System.Exception ex)
            {
                // Any exception is only logged, so a failed delete leaves the document as it was,
                // with no error raised.
                LogHelper.LogErrMsg("删除选中文本异常" + ex);
            }
            finally
            {
                if (range != null)
                    range.Dispose();
            }
        }

    }
}
