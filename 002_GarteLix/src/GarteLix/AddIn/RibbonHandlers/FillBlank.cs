/*
 * Ribbon handler for the "cmFillBlank" control that finds report facts with empty values and lets
 * the user fill them in. For documents marked as reports, the parameterless Fill exports the
 * document through its mapping into a list of fact-to-location entries. It keeps the empty-valued
 * items mapped to a non-group content control or a table cell, and opens FillBlankFactWindow over
 * them. Other documents are handed to ClearCCValuesFunc.FillCC with "*". The overload taking a
 * sign collects the same entries and writes the sign into each of them through Replace.
 */
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using IxlaLix.ReportSystem.WordAddinCommon;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace GarteLix.Addin.RibbonHandlers
{
    /// <summary>
    /// 空白项替换。
    /// </summary>
    class FillBlank : RibbonHandlerBase
    {
        public override string[] RibbonIds
        {
            get
            {
                return _tabIds;
            }
        }

        /// <summary>
        /// The single ribbon control id this handler answers to; RibbonIds returns this same array
        /// instance.
        /// </summary>
        string[] _tabIds = new string[] { "cmFillBlank" };

 

        public override Bitmap GetImage(IRibbonControl control)
        {
            return ResourceHelper.TryGetImage("IxlaLix.ReportSystem.WordAddin.Wizard.Resources.fillBlank.png");        }

        /// <summary>
        /// Returns false when there is no hosting document. It returns true for a report document
        /// that contains at least one content control, and otherwise takes DocumentContext's
        /// IsReport.
        /// </summary>
        public override bool GetEnabled(IRibbonControl control)
        {
            using (var wordDoc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                if (wordDoc == null)
                {
                    return false;
                }

                var docInfo = DocumentInfo.Get(wordDoc);
                // A report document with no content controls is not enabled here; it falls through
                // to the context check below.
                if (docInfo.IsReport && wordDoc.ContentControls.Any())
                {
                    return true;
                }
                else
                {
                    var context = DocumentContext.GetContext(wordDoc);
                    return context.IsReport;
                }
            }
        }

        public override void OnRibbonAction(IRibbonControl control, bool? pressed = null)
        {
            using (var wordDoc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                var docInfo = DocumentInfo.Get(wordDoc);
                if (docInfo.IsReport)//已经是附注
                {
                    Fill(wordDoc);
                }
                else
                {
                    // Non-report documents get the content-control fill routine with "*" as the
                    // text; the two false flags are passed through unchanged.
                    ClearCCValuesFunc.FillCC(wordDoc, "*", false, false);
                }//if
            }//using
        }//method

        #region
        /// <summary>
        /// Returns silently when the document has no mapping. Otherwise it asks ExportReport.Export
        /// to populate factMaps, filters it, and then either shows a message or opens the modal
        /// fill dialog.
        /// </summary>
        public static void Fill(Document wordDoc)
        {
            var mapping = DocumentInfo.Get(wordDoc).Mapping;
            if (mapping == null)
            {
                return;
            }

            List<ExportReport.FactDocMappingInfo> factMaps = new List<ExportReport.FactDocMappingInfo>();
            List<ExportReport.FactDocMappingInfo> factMapsForFilling = new List<ExportReport.FactDocMappingInfo>();
            // The export and filtering run under WordAppLockScreen, which is disposed before the
            // message box or dialog is shown.
            using (new WordAppLockScreen())
            {
                ExportReport.Export(wordDoc, mapping, true, true, true, factMaps);
                foreach (var f in factMaps)
                {
                    // Only XBRLKernel.Item facts with a null or empty Value qualify. An entry
                    // whose control is a group is skipped for the control, but it still qualifies
                    // if it also has a mapped cell.
                    if (f.Fact is XBRLKernel.Item item && string.IsNullOrEmpty(item.Value))
                    {
                        if (f.MappedCC!=null&& f.MappedCC.Type != WdContentControlType.wdContentControlGroup)
                        {
                            factMapsForFilling.Add(f);
                        }
                        else if (f.MappedCell != null)
                        {
                            factMapsForFilling.Add(f);
                        }
                    }
                }//for
            }//using

            //有空白项吗？
            if (factMapsForFilling.Count == 0)
            {
                MessageBoxHelper.Show("没有任何空白项需要替换。");
                return;
            }
            
            // The selection-change handler is switched off only while the modal window is open and
            // switched back on after ShowDialog returns.
            SelectionChangeHandler.TurnOff = true;
            WpfParts.Run(() => new FillBlankFactWindow(wordDoc, factMapsForFilling).ShowDialog());
            SelectionChangeHandler.TurnOff = false;
            

        }//method

        //sign:*号替换，留空代表清空
        public static void Fill(Document wordDoc,string sign)
        {
            // Uses the same filter as the parameterless Fill, but here the export runs outside the
            // screen lock and no dialog is shown. Each collected location receives sign directly.
            var mapping = DocumentInfo.Get(wordDoc).Mapping;
            if (mapping == null)
            {
                return;
            }

            List<ExportReport.FactDocMappingInfo> factMaps = new List<ExportReport.FactDocMappingInfo>();
            ExportReport.Export(wordDoc, mapping, true, true, true, factMaps);
            List<ExportReport.FactDocMappingInfo> factMapsForFilling = new List<ExportReport.FactDocMappingInfo>();
            foreach (var f in factMaps)
            {
                if (f.Fact is XBRLKernel.Item item && string.IsNullOrEmpty(item.Value))
                {
                    if (f.MappedCC != null && f.MappedCC.Type != WdContentControlType.wdContentControlGroup)
                    {
                        factMapsForFilling.Add(f);
                    }
                    else if (f.MappedCell != null)
                    {
                        factMapsForFilling.Add(f);
                    }
                }
            }//for
            
            using (new WordAppLockScreen())
            {
                // The record label embeds the sign; for sign "*" it reads "替换空白项（*）.".
                using (new CustomRecord(string.Format("替换空白项（{0}）.", sign)))
                {
                    using (new TurnoffTrackVersion(wordDoc))
                    {
                        foreach (var f in factMapsForFilling)
                        {
                            // Emptiness is checked again per entry just before writing, so only
                            // items still without a value are replaced.
                            if (f.Fact is XBRLKernel.Item item && string.IsNullOrEmpty(item.Value))
                            {
                                Replace(f,sign);
                            }
                        }
                        // Returning here still disposes TurnoffTrackVersion, CustomRecord and
                        // WordAppLockScreen, in that order.
                        return;
                    }//using 
                }//using
            }//using
        }//method


        /// <summary>
        /// Uses the same precedence as the filter in Fill. A non-group content control gets the
        /// text in its range; otherwise a mapped cell is set through WordHelper.SetCellValue. An
        /// entry with neither is left untouched.
        /// </summary>
        public static void Replace(ExportReport.FactDocMappingInfo factMap, string replaceText)
        {
            if (factMap.MappedCC != null && factMap.MappedCC.Type != WdContentControlType.wdContentControlGroup)
            {
                try
                {
                    // Any exception from assigning the range text is caught and ignored, so one
                    // failing control does not stop the loop in the sign overload of Fill.
                    factMap.MappedCC.Range.Text = replaceText;
                }
                catch
                {

                }
            }
            else if (factMap.MappedCell != null)
            {
                WordHelper.SetCellValue(factMap.MappedCell, replaceText, true, true);
            }
        }
        #endregion
    }//class
}//ns
