/*
 * Exports a Word report from a ribbon button into an output folder holding a PDF and, for XBRL
 * reports, an XBRL instance and a copy of the saved Word file. OnRibbonAction sends report
 * documents to the private Export, which checks the document and picks target paths. It then
 * builds the instance by walking the hierarchical mapping over tagged content controls and table
 * placeholders, validates it, and writes instance and PDF to temporary files before copying them
 * out. The public Export and the tuple, section and item methods share one ExportContext through
 * that recursive walk. The PDF carries report metadata and the XBRL text as custom values, and the
 * PDF's MD5 is then appended to the XBRL file.
 */
using Logger = PRILATO.Common.Utils.Logger;
using PRILATO.Common;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using Mapping = PRILATO.Common.XbrlMapping.Mapping;
using IxlaLix.ReportSystem.WordAddinCommon;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using XBRLKernel;
using XbrlValidation = GarteLix.Addin.RibbonHandlers.XbrlValidation;
using Item = XBRLKernel.Item;
using Tuple = XBRLKernel.Tuple;
using Section = PRILATO.Common.XbrlMapping.Section;

namespace GarteLix.Addin.RibbonHandlers
{
    internal class ExportReport : RibbonHandlerBase
    {
        /// <summary>
        /// The single ribbon control id this handler serves; GetImage, GetEnabled and
        /// OnRibbonAction are called for it.
        /// </summary>
        public override string[] RibbonIds
        {
            get
            {
                return new string[]
                {
                    "bnExportingDoc"
                };
            }
        }

        public override System.Drawing.Bitmap GetImage(IRibbonControl control)
        {
            return ResourceHelper.TryGetImage("images.exportPdf");
        }

        /// <summary>
        /// Enabled only when a hosting document is found and it counts as a report: by DocumentInfo
        /// when it also has at least one content control, otherwise by its DocumentContext. The
        /// using block disposes the document wrapper once the check is done.
        /// </summary>
        public override bool GetEnabled(IRibbonControl control)
        {
            using (var activeWordDoc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                if (activeWordDoc == null)
                {
                    return false;
                }

                // Tested first; DocumentContext is consulted only when this test fails.
                var docInfo = DocumentInfo.Get(activeWordDoc);
                if (docInfo.IsReport && activeWordDoc.ContentControls.Any())
                {
                    return true;
                }

                var context = DocumentContext.GetContext(activeWordDoc);
                return context.IsReport;
            }
        }

        /// <summary>
        /// Documents that DocumentInfo marks as reports go through this class's own Export, which
        /// also disposes the document. Other documents are routed by their DocumentContext's IsXBRL
        /// flag to ExportPDFAndXbrl or ExportPDFFunc, each given an empty second argument.
        /// </summary>
        public override void OnRibbonAction(IRibbonControl control, bool? pressed)
        {
            Document activeWordDoc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control);
            if (activeWordDoc == null)
            {
                return;
            }

            var docInfo = DocumentInfo.Get(activeWordDoc);
            if (docInfo.IsReport)
            {
                Export(activeWordDoc);
            }
            else
            {
                var context = DocumentContext.GetContext(activeWordDoc);
                if (context.ReportConfig.IsXBRL)
                {
                    ExportPDFAndXbrl.Export(activeWordDoc, string.Empty);
                }
                else
                {
                    ExportPDFFunc.Export(activeWordDoc, string.Empty);
                }
            }
        }


        /// <summary>
        /// Custom-value keys written into the PDF as plain strings; any key not in this array is
        /// stored as a PdfCustomValue of UTF-8 bytes by CovertWordDocToPDF.
        /// </summary>
        static readonly string[] pdfKeys = new string[] { Constants.XbrlMd5Key, Constants.SubmitDateTimeKey, Constants.ReportTypeKey,
                                            Constants.ReportDateKey, Constants.MainUnitNameKey, "SettlementDate" };

        /// <summary>
        /// Export pipeline for a DocumentInfo report. The checks run in a fixed order: mapping
        /// present, PDF hotfix present, document saved, target files free, overwrite confirmed, and
        /// each early exit disposes the Word document. Output is built in temporary files inside
        /// WordAppLockScreen and copied to the target folder only at the end.
        /// </summary>
        private static void Export(NetOffice.WordApi.Document wordDoc)
        {
            DocumentInfo docInfo = DocumentInfo.Get(wordDoc);
            var mapping = docInfo.Mapping;
            var isXbrl = docInfo.Config.IsXBRL;

            // Without a mapping nothing is exported, not even a plain PDF.
            if (mapping == null)
            {
                try { wordDoc.Dispose(); } catch { }
                return;
            }

            if (!PdfHotfixCheck.CheckPdfHotfix(wordDoc))
            {
                // Without the PDF hotfix the prompt is shown and the export stops before the user
                // is asked to save anything.
                WpfParts.Run(() => new PdfHotfixPrompt().ShowDialog());
                try { wordDoc.Dispose(); } catch { }
                return;
            }

            bool hasInvalidHyperlinks;
            // ValidateDoc has to run before GetExportFileNames, because the names are built from
            // wordDoc.Path and wordDoc.Name, and the later File.Copy reads the saved file from
            // disk.
            if (!ValidateDoc(wordDoc, out hasInvalidHyperlinks))
            {
                try { wordDoc.Dispose(); } catch { }
                return;
            }

            // 准备导出文件名
            string targetWordFilePath, targetPdfFilePath, targetXbrlFilePath;
            // submitDateTime is passed as reportDate; GetExportFileNames replaces it for regular
            // GB0101 and GB0301 reports or when an announcement date is set, so the current date
            // reaches the XBRL file name only in the remaining cases.
            DateTime submitDateTime = DateTime.Now;

            if (!GetExportFileNames(wordDoc, DateTime.Now, submitDateTime, out targetWordFilePath, out targetPdfFilePath, out targetXbrlFilePath))
            {
                try { wordDoc.Dispose(); } catch { }
                return;
            }

            // Only the PDF target triggers the overwrite question; the XBRL and Word targets are
            // overwritten without asking.
            if (File.Exists(targetPdfFilePath))
            {
                if (MessageBoxHelper.Show(string.Format("文件\"{0}\"已存在，是否确定要覆盖？", Path.GetFileName(targetPdfFilePath)),
                    "是否覆盖文件",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    try { wordDoc.Dispose(); } catch { }
                    return;
                }
            }

            // Three temporary files stand in for the outputs until the final copy step; the
            // finally block below deletes them.
            string targetXbrlTempFilePath = Path.GetTempFileName();
            string targetPdfTempFilePath = Path.GetTempFileName();
            string wordTmpFilePath = Path.GetTempFileName();
            // Starts true so that non-XBRL exports keep their usual flow; for XBRL exports it
            // becomes the validation result.
            bool isCopyXbrlAndWord = true;

            using (new WordAppLockScreen())
            {
                if (isXbrl)
                {
                    List<FactDocMappingInfo> factToDocMapping = new List<FactDocMappingInfo>();
                    XbrlInstance xbrlInstance = null;
                    XbrlValidation.ValidationResult result = null;
                    wordDoc.Application.StatusBar = "正在转换为XBRL实例文档……";
                    var itemList = new List<Item>();
                    using (new ProcessTimer(typeof(Logger.LogHelper), "生成XBRL实例文档"))
                    {
                        // Built with placeholder contexts, empty facts and repeated facts all
                        // kept, so validation and the result view see every mapped cell.
                        // factToDocMapping links each fact to its cell or control, and itemList
                        // collects facts whose text could not be formatted.
                        xbrlInstance = Export(wordDoc, mapping, true, true, true, factToDocMapping, itemList);
                    }

                    using (new ProcessTimer(typeof(Logger.LogHelper), "XBRL实例文档验证"))
                    {
                        wordDoc.Application.StatusBar = "正在执行XBRL事实验证……";
                        result = XbrlValidation.Validate(xbrlInstance, mapping.XbrlCheck);
                        // Facts that failed formatting during extraction are attached to the
                        // validation result next to the rule failures, before filtering runs.
                        result.InvalidItems = itemList;
                        XbrlValidation.FilterValidationResult(result, mapping);
                        wordDoc.Application.StatusBar = "XBRL事实验证完成。";
                    }

                    isCopyXbrlAndWord = result.IsPerfect;
                    // On failed validation the result window is shown and the user may cancel;
                    // choosing OK continues the export with the failing instance.
                    if (!isCopyXbrlAndWord)
                    {
                        WpfParts.Run(() => XbrlValidation.ShowValidateResult(wordDoc, xbrlInstance, factToDocMapping, result));
                        if (MessageBoxHelper.Show("XBRL事实验证没有通过，可以继续导出XBRL实例文档，但是递交的时候可能会被驳回。还要继续导出吗？", "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                        {
                            return;
                        }
                    }

                    // The cleanup the generating Export skipped because all keep flags were true:
                    // trim, drop empty and repeated items, then resolve placeholder context ids
                    // and identifiers, all before serialising to XML.
                    xbrlInstance.Trim();
                    RemoveEmptyAndRepeat(xbrlInstance);
                    ProcessContextAndRef(xbrlInstance, wordDoc);
                    var xmlDoc = xbrlInstance.ToXml();
                    AddCommentsToXbrlInstance(xmlDoc, wordDoc);
                    xmlDoc.Save(targetXbrlTempFilePath);

                    // This MD5 is taken before AppendPdfMd5ToXbrl changes the file, so the value
                    // embedded in the PDF describes the instance without the PDF hash line.
                    var xbrlMd5 = PRILATO.Common.Utils.MD5Helper.GetFileMD5(targetXbrlTempFilePath);

                    // "另存为原始Word导出Pdf"时导出PDF
                    File.Copy(wordDoc.FullName, wordTmpFilePath, true);

                    // "隐藏文档修订"时导出PDF
                    bool needOpenWord = false;
                    // Only Temp reports export from a separate copy; Regular and every other
                    // report type export the open document directly.
                    if (docInfo.Config.Type == ReportType.Temp)
                    {
                        needOpenWord = true;
                    }
                    else if (docInfo.Config.Type == ReportType.Regular)
                    {
                        needOpenWord = false;
                    }

                    if (needOpenWord)
                    {
                        // The copy is opened with Visible false, so border changes and the export
                        // happen outside the user's window; the finally block closes it without
                        // saving, leaving both the copy on disk and the original unchanged.
                        using (var docTmp = WordAddinBase.Instance.Application.Documents.Open(wordTmpFilePath, false, false, false, Type.Missing, Type.Missing, true, Type.Missing, Type.Missing, Type.Missing, Type.Missing, false) as Document)
                        {
                            try
                            {
                                // Applied to the copy only, so one-cell tables lose their outside
                                // border in the PDF but keep it in the user's document.
                                RemoveSingleCellsBorder(docTmp);
                                // ExportPdf reads the XBRL temp file into the PDF's custom values,
                                // so the instance must already be saved at this point; xbrlMd5 is
                                // stored alongside it.
                                if (!ExportPdf(docTmp, targetPdfTempFilePath, targetXbrlTempFilePath, xbrlMd5))
                            {
                                return;
                            }
                            }
                            finally
                            {
                                docTmp.Close(false);
                            }
                        }
                    }
                    else
                    {
                        if (!ExportPdf(wordDoc, targetPdfTempFilePath, targetXbrlTempFilePath, xbrlMd5))
                        {
                            return;
                        }
                    }

                    // Order matters: the PDF is final before it is hashed, and the hash line goes
                    // into the XBRL file only after the XBRL content was embedded in the PDF.
                    var pdfMd5 = MD5Helper.GetFileMD5(targetPdfTempFilePath);
                    AppendPdfMd5ToXbrl(targetXbrlTempFilePath, pdfMd5);
                }
                else
                {
                    // Non-XBRL reports get a PDF without custom values, so no metadata is attached
                    // to it.
                    CovertWordDocToPDF(wordDoc, targetPdfTempFilePath, null);
                }

                try
                {
                    // The target folder is the dated subfolder built by GetExportFileNames; all
                    // three targets share it, so it is created once here.
                    var tmpDir = System.IO.Path.GetDirectoryName(targetWordFilePath);
                    if (!System.IO.Directory.Exists(tmpDir))
                        System.IO.Directory.CreateDirectory(tmpDir);

                    // Despite its name, true means every target is free; IsFileFree shows a
                    // warning for the first open file it meets and the remaining files are not
                    // checked.
                    bool isOpened = false;
                    if (isXbrl)
                    {
                        isOpened = IsFileFree(targetPdfFilePath) && IsFileFree(targetWordFilePath) && IsFileFree(targetXbrlFilePath);
                    }
                    else
                    {
                        isOpened = IsFileFree(targetPdfFilePath);
                    }


                    if (isOpened)
                    {
                        // Overwriting is allowed here, the user having confirmed for the PDF
                        // earlier. Only XBRL exports copy the instance and the saved Word file, so
                        // a non-XBRL export leaves just the PDF in the folder.
                        File.Copy(targetPdfTempFilePath, targetPdfFilePath, true);
                        if (isXbrl)
                        {
                            File.Copy(targetXbrlTempFilePath, targetXbrlFilePath, true);
                            File.Copy(wordTmpFilePath, targetWordFilePath, true);
                        }

                        try
                        {
                            // Opens the output folder in the shell; a failure here is only logged
                            // and does not undo the copies.
                            Process.Start(Path.GetDirectoryName(targetWordFilePath));
                        }
                        catch (Exception exc)
                        {
                            Logger.LogHelper.LogErrMsg(exc);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors during the copy step are logged without any message to the user.
                    Logger.LogHelper.LogErrMsg(ex);
                }
                finally
                {
                    // Temporary files are deleted whatever happened in the copy step.
                    TryDelFile(targetPdfTempFilePath);
                    TryDelFile(wordTmpFilePath);
                    if (isXbrl)           
                    {
                        TryDelFile(targetXbrlTempFilePath);

                        // 只有Xbrl验证无误的时候才关闭文档
                        if (isCopyXbrlAndWord)
                        {
                            try
                            {
                                wordDoc.Dispose();
                            }
                            catch
                            {

                            }
                        }
                    }
                    else
                    {
                        // Non-XBRL exports always release the document wrapper here.
                        try
                        {
                            wordDoc.Dispose();
                        }
                        catch
                        {

                        }
                    }
                }
            }
        }

        // 导出PDF时，去掉只含有一个单元格的表格的边框，使其看起来为一个段落样式。
        private static void RemoveSingleCellsBorder(Document wordDoc)
        {
            // Only the outside border of tables whose range holds exactly one cell is cleared;
            // inner borders and tables with two or more cells stay as they are.
            using (var wordTables = wordDoc.Tables)
            {
                foreach (NetOffice.WordApi.Table wordTable in wordTables)
                {
                    if (wordTable.Range.Cells.Count == 1)
                    {
                        wordTable.Borders.OutsideLineStyle = NetOffice.WordApi.Enums.WdLineStyle.wdLineStyleNone;
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for the instance's top-level fact list; nested tuples are handled by the
        /// recursive overload.
        /// </summary>
        private static void RemoveEmptyAndRepeat(XbrlInstance xbrlInstance)
        {
            RemoveEmptyAndRepeat(xbrlInstance.Facts);
        }

        /// <summary>
        /// For one fact list: removes items with a null or empty value, recurses into each tuple,
        /// then keeps only the first item of each group sharing concept name, unit and context.
        /// Example: three items for one concept, context and unit with values "5", "" and "7" leave
        /// only "5"; the empty one goes in the first pass and "7" as a repeat. Tuples themselves
        /// are never compared or removed here.
        /// </summary>
        private static void RemoveEmptyAndRepeat(List<Fact> facts)
        {
            if (facts == null)
            {
                return;
            }

            // Empty removal runs first, so an empty item can never be the one kept in a group
            // below.
            facts.RemoveAll(f => f is Item && string.IsNullOrEmpty((f as Item).Value));

            var items = new List<Item>();
            foreach (var fact in facts)
            {
                if (fact is Tuple)
                {
                    RemoveEmptyAndRepeat((fact as Tuple).Facts);
                }
                else if (fact is Item)
                {
                    items.Add(fact as Item);
                }
            }

            // The anonymous-type key compares its three properties by value, so two items match
            // when concept name, unit ref name and context ref name are all equal; a null unit
            // name matches another null.
            var groups = items.GroupBy(i => new {QName = i.QualifiedName, UnitRef = i.UnitRefName, ContextRef = i.ContextRefName});
            foreach (var group in groups)
            {
                if (group.Count() > 1)
                {
                    // Skip(1) keeps the first item in list order. The groups are built from the
                    // separate items list, so removing from facts here does not disturb the
                    // enumeration.
                    foreach (var item in group.Skip(1))
                    {
                        facts.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// 增加注释。
        /// </summary>
        internal static void AddCommentsToXbrlInstance(System.Xml.XmlDocument xmlDoc, NetOffice.WordApi.Document wordDoc)
        {
            // One timestamp feeds both the CreateTime and GenTime entries, so they agree.
            var now = DateTime.Now;

            // The default taxonomy version is replaced for GB0101 and GB0301 documents by the
            // versions configured for them.
            var taxonomyVersion = PRILATO.Common.Configuration.GetTaxonomyVersion();

            // 根据当前文档类型，使用不同的税务分类版本
            var docInfo = DocumentInfo.Get(wordDoc);
            if (docInfo.Config.Code == Constants.DocCodes.GB0101)
            {
                taxonomyVersion = PRILATO.Common.Configuration.GetGB0101TaxonomyVersion();
            }
            else if (docInfo.Config.Code == Constants.DocCodes.GB0301)
            {
                taxonomyVersion = PRILATO.Common.Configuration.GetGB0301TaxonomyVersion();
            }
            
            var templateVersion = PRILATO.Common.Configuration.GetTemplateVersion();

            var buildBy = xmlDoc.CreateComment(PRILATO.Common.Configuration.BuildBy);
            // Each comment is inserted before the document's last child, so the four comments end
            // up in insertion order directly ahead of that node, which is the root element when it
            // comes last.
            xmlDoc.InsertBefore(buildBy, xmlDoc.LastChild);

            // Source is the taxonomy version text before its first space; the version must contain
            // a space, because IndexOf returns -1 otherwise and Substring then throws.
            var comCreateTime = xmlDoc.CreateComment(string.Format("\n\t<Meta name=\"CreateTime\" content=\"{0}\"/>\n\t<Meta name=\"Source\" content=\"{1}\"/>", now, taxonomyVersion.Substring(0, taxonomyVersion.IndexOf(' '))));
            xmlDoc.InsertBefore(comCreateTime, xmlDoc.LastChild);
            var comBase = xmlDoc.CreateComment(string.Format("\n\t<Meta name=\"ExportByTemplate\" content=\"{0}\"/>", templateVersion));
            xmlDoc.InsertBefore(comBase, xmlDoc.LastChild);


            var comment = xmlDoc.CreateComment(string.Format("\n" +
                                   "\t<Meta name=\"GeneratedBy\" content=\"元信财务报告解决方案\"/>\n" +
                                   "\t<Meta name=\"GenTime\" content=\"{0}\"/>\n" +
                                   "\t<Meta name=\"BasedOnPrimaryTaxonomy\" content=\"{1}\"/>\n",
                                   now, taxonomyVersion));
            xmlDoc.InsertBefore(comment, xmlDoc.LastChild);
            // Removes whatever top-level node now comes first; the comments sit right before the
            // last node, so they remain as long as some other node preceded them.
            xmlDoc.RemoveChild(xmlDoc.FirstChild);
        }

        /// <summary>
        /// Returns true when the document is saved to a rooted path with no pending changes, or
        /// when the user agrees to save; answering No stops the export. hasInvalidHyperlinks is
        /// always set to false.
        /// </summary>
        private static bool ValidateDoc(NetOffice.WordApi.Document wordDoc, out bool hasInvalidHyperlinks)
        {
            hasInvalidHyperlinks = false;

            // 验证文件是否保存
            if (string.IsNullOrEmpty(wordDoc.FullName) || !System.IO.Path.IsPathRooted(wordDoc.FullName))
            {
                // An empty or non-rooted FullName is taken to mean the document was never saved to
                // disk, so saving is offered.
                if (
                    MessageBoxHelper.Show("您没有保存该文档，是否保存？", "抱歉", MessageBoxButtons.YesNo,
                                          MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    wordDoc.Save();
                }
                else
                {
                    return false;
                }
            }
            else if (!wordDoc.Saved)
            {
                // A saved file with pending edits is also saved on request, since the export
                // copies and names files from the document on disk.
                if (
                    MessageBoxHelper.Show("您对文件的修改没有保存，是否保存？", "抱歉", MessageBoxButtons.YesNo,
                                          MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    wordDoc.Save();
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds an instance from the mapping's template, walks the mapping over the document and
        /// returns the result. The defaults give final output: placeholder contexts resolved, empty
        /// and repeated facts dropped. factToDocMapping and invalidFacts are filled as side outputs
        /// when non-null; their entries hold Word objects that have their own Dispose.
        /// </summary>
        public static XbrlInstance Export(Document wordDoc, Mapping mapping,
            bool keepContextPlaceholder = false, bool keepEmptyFact = false,
            bool keepRepeatFact = false, List<FactDocMappingInfo> factToDocMapping = null,
            List<Item> invalidFacts = null)
        {
            var xbrlInstance = MappingUtils.GenerateXbrlInstance(mapping);
            // TupleIdSeq starts at zero for each export, so tuple ids restart at T1 in every
            // instance.
            var exportContext = new ExportContext()
            {
                XbrlInstance = xbrlInstance,
                WordDoc = wordDoc,
                Mapping = mapping,
                PlaceholderInfoCache = new PlaceholderInfoCache(wordDoc),
                TupleIdSeq = 0,
                KeepContextPlaceholder = keepContextPlaceholder,
                KeepEmptyFact = keepEmptyFact,
                KeepRepeatFact = keepRepeatFact,
                FactToDocInfo = factToDocMapping,
                InvalidFacts = invalidFacts,
            };

            // Init must run before the walk, which reads placeholders through the cache; the cache
            // is disposed once the walk returns.
            exportContext.PlaceholderInfoCache.Init();
            ExportToXbrl(exportContext);
            exportContext.PlaceholderInfoCache.Dispose();

            return xbrlInstance;
        }

        /// <summary>
        /// Mutable state shared by every recursive export call: the document and instance being
        /// built, option flags, the placeholder cache, the tuple counter and optional collectors; a
        /// null collector turns off that recording.
        /// </summary>
        internal class ExportContext
        {
            public NetOffice.WordApi.Document WordDoc;
            public bool KeepContextPlaceholder;
            public bool KeepEmptyFact;
            public bool KeepRepeatFact;
            public PlaceholderInfoCache PlaceholderInfoCache;
            public PRILATO.Common.XbrlMapping.Mapping Mapping;
            public XbrlInstance XbrlInstance;
            /// <summary>
            /// Incremented once per tuple content control across all nesting levels, giving ids T1,
            /// T2 and so on; tuples that end up empty still use a number but are never added, so
            /// the emitted ids can have gaps.
            /// </summary>
            public int TupleIdSeq;
            /// <summary>
            /// When non-null, every created item gets an entry linking it to the cell or content
            /// control it was read from.
            /// </summary>
            public List<FactDocMappingInfo> FactToDocInfo;
            /// <summary>
            /// When non-null, collects the items whose text could not be formatted into an XBRL
            /// value.
            /// </summary>
            public List<Item> InvalidFacts;
        }

        /// <summary>
        /// Links a fact to the Word object it came from: MappedCC for direct-bound controls,
        /// MappedCell for table cells, and the export sets one of the two. The class does not
        /// implement IDisposable, so its Dispose must be called explicitly; errors while disposing
        /// are ignored.
        /// </summary>
        internal class FactDocMappingInfo
        {
            public Fact Fact;
            public Cell MappedCell;
            public ContentControl MappedCC;

            public void Dispose()
            {
                if (MappedCC != null)
                {
                    try { MappedCC.Dispose(); }
                    catch { }
                }
                if (MappedCell != null)
                {
                    try { MappedCell.Dispose(); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Top-level driver: walks the mapping into the instance's root fact list, tidies the
        /// instance according to the flags, then fills report-level facts. Trim is used only when
        /// empty facts are not kept; otherwise only unused contexts and units are removed and tuple
        /// facts are reordered.
        /// </summary>
        private static void ExportToXbrl(ExportContext exportContext)
        {
            ExportToXbrl(exportContext, exportContext.Mapping.HierarchicalMappings, exportContext.XbrlInstance.Facts);

            if (!exportContext.KeepEmptyFact)
            {
                exportContext.XbrlInstance.Trim();
            }
            else
            {
                exportContext.XbrlInstance.RemoveUnusedContext();
                exportContext.XbrlInstance.RemoveUnusedUnit();
                exportContext.XbrlInstance.OrderTupleFacts();
            }
            
            // With placeholders kept, contexts keep their template ids and only the entity
            // identifier is set, so the caller has to run ProcessContextAndRef later, as the
            // private Export does.
            if (!exportContext.KeepContextPlaceholder)
            {
                ProcessContextAndRef(exportContext.XbrlInstance, exportContext.WordDoc);
            }
            else
            {
                SetContextIdentifier(exportContext.XbrlInstance, exportContext.WordDoc);
            }

            
            // These run after context processing, so the facts they add refer to contexts already
            // renamed when placeholders are not kept. They look at and add facts only at the top
            // level of the instance.
            AddReportSNAndDate(exportContext.XbrlInstance, exportContext.WordDoc);
            SetFinacialStatement(exportContext.XbrlInstance, exportContext.WordDoc);
            SetBaoGaoYiWuRenDaiMa(exportContext.XbrlInstance, exportContext.WordDoc);
            DocumentInfo.Get(exportContext.WordDoc).ReloadXbrlMapping();
        }

        /// <summary>
        /// Recursive walk over one mapping level. Items are read directly; tuples and sections look
        /// up content controls whose tag equals their Id, limited to those inside parentCC when one
        /// is given, and then recurse. HideReversions is entered on every call, nested ones
        /// included.
        /// </summary>
        private static void ExportToXbrl(ExportContext exportContext,
            IEnumerable<MappingElementBase> mappingEles, List<Fact> facts,
            ContentControl parentCC = null)
        {
            using (new HideReversions(exportContext.WordDoc))
            {
                foreach (var mappingEle in mappingEles)
                {
                    if (mappingEle is PRILATO.Common.XbrlMapping.Item)
                    {
                        var itemMapping = mappingEle as PRILATO.Common.XbrlMapping.Item;
                        ExportItemToXbrl(exportContext, itemMapping, facts, parentCC);
                    }
                    else if (mappingEle is PRILATO.Common.XbrlMapping.Tuple)
                    {
                        // SelectContentControlsByTag searches the whole document, so the InRange
                        // test below is what ties nested elements to their parent control.
                        using (var matchingcommoditys = exportContext.WordDoc.SelectContentControlsByTag((mappingEle as PRILATO.Common.XbrlMapping.Tuple).Id))
                        {
                            List<ContentControl> matchingCCs = null;

                            if (parentCC != null)
                            {
                                var parentCCRange = parentCC.Range;
                                matchingCCs = new List<ContentControl>();
                                foreach (ContentControl matchingcommodity in matchingcommoditys)
                                {
                                    if (matchingcommodity.Range.InRange(parentCCRange))
                                    {
                                        matchingCCs.Add(matchingcommodity);
                                    }
                                }
                            }
                            else
                            {
                                // At top level every control with the tag is used.
                                matchingCCs = matchingcommoditys.ToList();
                            }
                            
                            ExportTupleToXbrl(exportContext, (mappingEle as PRILATO.Common.XbrlMapping.Tuple), matchingCCs, facts, parentCC);
                        }
                    }
                    else if (mappingEle is Section)
                    {
                        using (var matchingcommoditys = exportContext.WordDoc.SelectContentControlsByTag((mappingEle as Section).Id))
                        {
                            List<ContentControl> matchingCCs = null;

                            if (parentCC != null)
                            {
                                matchingCCs = new List<ContentControl>();
                                var parentCCRange = parentCC.Range;
                                foreach (ContentControl matchingcommodity in matchingcommoditys)
                                {
                                    if (matchingcommodity.Range.InRange(parentCCRange))
                                    {
                                        matchingCCs.Add(matchingcommodity);
                                    }
                                }
                            }
                            else
                            {
                                matchingCCs = matchingcommoditys.ToList();
                            }

                            // Sections add no fact of their own; their children's facts go
                            // straight into the current list.
                            ExportSectionToXbrl(exportContext, (mappingEle as Section), matchingCCs, facts);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the section's children once per matching control, bounding each pass to that
        /// control, so two controls for one section both feed the same fact list.
        /// </summary>
        public static void ExportSectionToXbrl(ExportContext exportContext,
            Section sectionMapping, IEnumerable<ContentControl> matchingCCs,
            List<Fact> facts)
        {
            foreach (var matchingCC in matchingCCs)
            {

                ExportToXbrl(exportContext, sectionMapping.Children, facts, matchingCC);
            }
        }

        /// <summary>
        /// Creates one Tuple fact per matching control in document order and fills it from the
        /// tuple's children, bounded to that control. Nested tuples and sections are always limited
        /// to the current control's range, and a tuple with no child facts is not added.
        /// </summary>
        public static void ExportTupleToXbrl(ExportContext exportContext,
            PRILATO.Common.XbrlMapping.Tuple tupleMapping, IEnumerable<ContentControl> matchingCCs,
            List<Fact> facts, ContentControl parentCC = null)
        {
            // Sorting by range start makes tuple order follow the document rather than the order
            // the controls were returned in; the query is lazy and runs in the loop below.
            matchingCCs = matchingCCs.OrderBy(c => c.Range.Start);
            var tupleElement = exportContext.XbrlInstance.Taxonomy.GetElement(tupleMapping.Concept);
            foreach (var matchingCC in matchingCCs)
            {
                exportContext.TupleIdSeq++;
                // The tuple starts with an empty list and is attached to facts only at the end, so
                // its children are collected in tuple.Facts.
                var tuple = new Tuple(exportContext.XbrlInstance, tupleElement, new List<Fact>(), "T" + exportContext.TupleIdSeq.ToString());
                foreach (var mappingEle in tupleMapping.Children)
                {
                    if (mappingEle is PRILATO.Common.XbrlMapping.Item)
                    {
                        var itemMapping = mappingEle as PRILATO.Common.XbrlMapping.Item;
                        ExportItemToXbrl(exportContext, itemMapping, tuple.Facts, matchingCC);
                    }
                    else if (mappingEle is PRILATO.Common.XbrlMapping.Tuple)
                    {
                        using (var matchingCommoditys = exportContext.WordDoc.SelectContentControlsByTag((mappingEle as PRILATO.Common.XbrlMapping.Tuple).Id))
                        {
                            List<ContentControl> tupleCCs = null;

                            tupleCCs = new List<ContentControl>();
                            var parentCCRange = matchingCC.Range;
                            foreach (ContentControl tupleCC in matchingCommoditys)
                            {
                                if (tupleCC.Range.InRange(parentCCRange))
                                {
                                    tupleCCs.Add(tupleCC);
                                }
                            }

                            ExportTupleToXbrl(exportContext, (mappingEle as PRILATO.Common.XbrlMapping.Tuple), tupleCCs, tuple.Facts, matchingCC);
                        }
                    }
                    else if (mappingEle is Section)
                    {
                        using (var matchingCommoditys = exportContext.WordDoc.SelectContentControlsByTag((mappingEle as Section).Id))
                        {
                            List<ContentControl> sectionCCs = null;

                            var parentCCRange = matchingCC.Range;
                            sectionCCs = new List<ContentControl>();
                            foreach (ContentControl sectionCC in matchingCommoditys)
                            {
                                if (sectionCC.Range.InRange(parentCCRange))
                                {
                                    sectionCCs.Add(sectionCC);
                                }
                            }

                            ExportSectionToXbrl(exportContext, (mappingEle as Section), sectionCCs, tuple.Facts);
                        }
                    }
                }

                if (tuple.Facts.Count > 0)
                {
                    facts.Add(tuple);
                }
            }
        }

        /// <summary>
        /// Reads one mapped item and appends Item facts to facts. Three sources are tried: direct
        /// binding to controls tagged with the item Id, an X placeholder in a table with an
        /// optional Y placeholder naming the data column, or, inside a repeating tuple, the table
        /// row of the parent control. Concept, context and unit are looked up by the mapping's
        /// names; a missing context or unit is passed on as null.
        /// </summary>
        public static void ExportItemToXbrl(ExportContext exportContext, PRILATO.Common.XbrlMapping.Item itemMapping,
                                     List<Fact> facts, ContentControl parentCC = null)
        {
            var wordDoc = exportContext.WordDoc;
            var xbrlInstance = exportContext.XbrlInstance;
            var concept = xbrlInstance.Taxonomy.GetElement(itemMapping.Concept);
            var context = xbrlInstance.Contexts.FirstOrDefault(c => c.Id == itemMapping.ContextRef);
            var unit = xbrlInstance.Units.FirstOrDefault(u => u.Id == itemMapping.UnitRef);

            // 前面可能有相同的item，先查找事实表中已有的事实（无单位值也算已有事实），如果已有则不再添加
            if (!exportContext.KeepRepeatFact)
            {
                // Matching uses the concept's qualified name and the context and unit object
                // references. An existing item with a value wins and this mapping is skipped; an
                // existing empty one is removed so the newly read value replaces it. With
                // KeepRepeatFact set, every mapping is read.
                if (facts.FirstOrDefault(f => f is Item && f.QualifiedName == itemMapping.Concept && (f as Item).ContextRef == context && (f as Item).UnitRef == unit) is Item check)
                {
                    if (!string.IsNullOrEmpty(check.Value))
                    {
                        return;
                    }
                    else
                    {
                        // 如果具有相同的concept和上下文，但没有值，那么删除
                        facts.Remove(check);
                    }
                }
            }

            // 确定item是否在对应的项目范围中
            // 段落样式下（直接绑定和文本编辑），以容器为界，只提取容器中的值
            Range parentCCRange = null;
            Table matchingTable = null;
            if (parentCC != null)
            {
                parentCCRange = parentCC.Range;

                // For non-direct items under a repeating tuple, the parent control's range is
                // widened to its whole row and the first table of that range becomes
                // matchingTable, used later by the parentCC branch.
                if (!(itemMapping.IsDirectBinding))
                {
                    var tuple = itemMapping.Parent as PRILATO.Common.XbrlMapping.Tuple;
                    if (tuple != null && tuple.Type == TupleType.Repeate)
                    {
                        // Expand changes parentCCRange in place, so the later IsTableInCCRange
                        // test and cell scans use the widened row rather than just the control.
                        parentCCRange.Expand(WdUnits.wdRow);
                        using (parentCCRange.Tables)
                        {
                            matchingTable = parentCCRange.Tables.FirstOrDefault();
                            if (matchingTable != null)
                            {
                                WordHelper.ResetParentObject(matchingTable, parentCCRange);
                            }
                        }
                    }
                }
            }

            var placeholderCache = exportContext.PlaceholderInfoCache;
            int? decimals = null;
            ItemUnit? itemUnit;
            var formatSettings = DocumentInfo.Get(exportContext.WordDoc).FormatSettings;
            // Only decimals and the unit kind are used; the format output is discarded. A null
            // decimals later produces an empty decimals string, because a null int? formats as "".
            ItemFormatHelper.GetDecimalsAndFormat(itemMapping, concept, formatSettings, out decimals, out _, out itemUnit);

            // Direct binding: every control with the item's tag inside the parent, or anywhere
            // when there is no parent, yields one item even when its value is null; the method
            // then returns without trying placeholders.
            if (itemMapping.IsDirectBinding)
            {
                using (var wordCCs = wordDoc.SelectContentControlsByTag(itemMapping.Id))
                {
                    foreach (var wordCC in wordCCs)
                    {
                        var matchingRange = wordCC.Range;
                        if (parentCC == null || matchingRange.InRange(parentCCRange))
                        {
                            // A false isSuccess marks the item invalid, but it is still added with
                            // whatever value TryGetCCValue left.
                            var isSuccess = TryGetCCValue(wordCC, itemMapping, xbrlInstance.Taxonomy, concept, decimals, itemUnit, out var value);
                            var item = new Item(xbrlInstance, concept, context, value, unit,
                                decimals.ToString(), null, null, null);
                            facts.Add(item);

                            if (exportContext.FactToDocInfo != null)
                            {
                                // ResetParentObject is applied only when the control is being kept
                                // in FactToDocInfo.
                                WordHelper.ResetParentObject(wordCC, exportContext.WordDoc);
                                exportContext.FactToDocInfo.Add(new FactDocMappingInfo()
                                {
                                    Fact = item,
                                    MappedCC = wordCC,
                                });
                            }

                            if (!isSuccess && exportContext.InvalidFacts != null)
                            {
                                exportContext.InvalidFacts.Add(item);
                            }
                        }
                    }
                }

                return;
            }

            // X placeholder path: each X placeholder marks a row; the value is read from the Y
            // placeholder's adjusted column when a Y placeholder exists in the same table, else
            // from the column right after X.
            if (!string.IsNullOrEmpty(itemMapping.PlaceholderX))
            {
                var xPlaces = placeholderCache.Get(itemMapping.PlaceholderX);
                var isMergePY = !string.IsNullOrEmpty(itemMapping.PlaceholderY);
                List<PlaceholderInfoCache.PlaceholderInfo> YPlaces = null;
                if (isMergePY)
                {
                    YPlaces = placeholderCache.Get(itemMapping.PlaceholderY);
                    // A Y placeholder name with no cached placeholders means no column can be
                    // located, so no fact is produced.
                    if (YPlaces == null || YPlaces.Count == 0)
                    {
                        return;
                    }

                    foreach (var yp in YPlaces)
                    {
                        // The Y placeholders' table ranges are fetched again so the start and end
                        // comparison below uses current positions.
                        yp.ReFetchHostingTableRange();
                    }
                }

                foreach (var pX in xPlaces)
                {
                    // Outside a parent every X placeholder counts; inside one, only those whose
                    // table lies in the parent range. Placeholders without a hosting table are
                    // skipped.
                    if (parentCC == null || WordHelper.IsTableInCCRange(pX.HostingTable, parentCCRange))
                    {
                        if (pX.HostingTable != null)
                        {
                            PlaceholderInfoCache.PlaceholderInfo pY = null;
                            if (isMergePY)
                            {
                                // A Y placeholder belongs to the same table when its hosting table
                                // range has the same start and the same end.
                                pY = YPlaces.FirstOrDefault(p => p.HostingTableRangeStart == pX.HostingTableRangeStart && p.HostingTableRangeEnd == pX.HostingTableRangeEnd);
                                // 无法找到匹配的表格，跳过
                                if (pY == null)
                                {
                                    continue;
                                }
                            }

                            var rxIndex = pX.RowIndex;
                            var cYIndex = 1;

                            if (pY != null)
                            {
                                // Example: X in column 2 with no Y placeholder reads column 3;
                                // with a Y placeholder at adjusted column 5, column 5 is read.
                                cYIndex = pY.AdjustedColIndex;
                            }
                            else
                            {
                                // 如果沒有設置Y占位符，那麼默認把數據列設置爲X的緊接列
                                cYIndex = pX.ColIndex + 1;
                            }

                            Cell matchingCell = null;
                            var hostingTableRange = pX.Cell.Range;
                            // Expand成Row时，可能把前面段落也扩展进Range，访问可能产生非本表的cell
                            hostingTableRange.Expand(WdUnits.wdRow);
                            // Each cell of the X row is compared by column index, mapped through
                            // the table cache only when a Y placeholder is used so it lines up
                            // with the Y placeholder's adjusted column. With no break, the last
                            // matching cell is the one kept.
                            foreach (var rangeCell in hostingTableRange.Cells)
                            {
                                int adjColIndex = rangeCell.ColumnIndex;
                                if (pX.TableCache != null && pY != null)
                                {
                                    adjColIndex = pX.TableCache.GetAdjColIndex(rxIndex, adjColIndex);
                                }

                                if (adjColIndex == cYIndex)
                                {
                                    matchingCell = rangeCell;
                                }
                            }

                            if (matchingCell != null)
                            {
                                // Text such as only underscores or the default control text
                                // becomes empty. Empty values are still stored, as null-valued
                                // items, when KeepEmptyFact is set, and formatting is attempted
                                // only for non-empty text.
                                string value = WordHelper.GetCellValue(matchingCell);
                                value = ResetInvalidFactValue(value);
                                if (exportContext.KeepEmptyFact || !string.IsNullOrEmpty(value))
                                {
                                    var isSuccess = true;
                                    string valueFormated = null;
                                    if (!string.IsNullOrEmpty(value))
                                        isSuccess = ItemFormatHelper.TryFormatToRestore(value, concept, xbrlInstance.Taxonomy, decimals, itemUnit, out valueFormated);
                                    var item = new Item(xbrlInstance, concept, context, valueFormated, unit,
                                        decimals.ToString(), null, null, null);
                                    facts.Add(item);

                                    if (exportContext.FactToDocInfo != null)
                                    {
                                        WordHelper.ResetParentObject(matchingCell, exportContext.WordDoc);
                                        exportContext.FactToDocInfo.Add(new FactDocMappingInfo()
                                        {
                                            Fact = item,
                                            MappedCell = matchingCell,
                                        });
                                    }

                                    if (!isSuccess && exportContext.InvalidFacts != null)
                                    {
                                        exportContext.InvalidFacts.Add(item);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (parentCC != null)
            {
                // Row path for items under a repeating tuple without an X placeholder; it reads
                // only when a matchingTable was found above.
                var isMergePY = !string.IsNullOrEmpty(itemMapping.PlaceholderY);
                if (matchingTable != null)
                {
                    int cYIndex = 0;
                    Cell matchingCell = null;
                    if (isMergePY)
                    {
                        var yPlaceholders = placeholderCache.Get(itemMapping.PlaceholderY);
                        if (yPlaceholders == null || yPlaceholders.Count == 0)
                        {
                            return;
                        }

                        foreach (var yp in yPlaceholders)
                        {
                            yp.ReFetchHostingTableRange();
                        }

                        // The Y placeholder is matched to matchingTable by identical range start
                        // and end, as in the X path.
                        var pXRange = matchingTable.Range;
                        var hostingTableRangeStart = pXRange.Start;
                        var hostingTableRangeEnd = pXRange.End;
                        var pY = yPlaceholders.FirstOrDefault(p =>
                            p.HostingTableRangeStart == hostingTableRangeStart &&
                            p.HostingTableRangeEnd == hostingTableRangeEnd);
                        if (pY == null)
                        {
                            return;
                        }
                        else
                        {
                            cYIndex = pY.AdjustedColIndex;
                            // Scans the widened row of the parent control; each cell's column
                            // index goes through the Y table cache when present, and the first
                            // match is taken.
                            foreach (var rangeCell in parentCCRange.Cells)
                            {
                                int adjColIndex = rangeCell.ColumnIndex;
                                if (pY.TableCache != null)
                                {
                                    adjColIndex = pY.TableCache.GetAdjColIndex(rangeCell.RowIndex, adjColIndex);
                                }

                                if (adjColIndex == cYIndex)
                                {
                                    matchingCell = rangeCell;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a Y placeholder the first cell of the parent's row is read.
                        matchingCell = parentCCRange.Cells.FirstOrDefault();
                    }

                    if (matchingCell != null)
                    {
                        string value = WordHelper.GetCellValue(matchingCell);
                        value = ResetInvalidFactValue(value);
                        if (exportContext.KeepEmptyFact || !string.IsNullOrEmpty(value))
                        {
                            var isSuccess = true;
                            string valueFormated = null;
                            if (!string.IsNullOrEmpty(value))
                                isSuccess = ItemFormatHelper.TryFormatToRestore(value, concept, xbrlInstance.Taxonomy, decimals, itemUnit, out valueFormated);
                            var item = new Item(xbrlInstance, concept, context, valueFormated, unit,
                                decimals.ToString(), null, null, null);

                            facts.Add(item);
                            if (exportContext.FactToDocInfo != null)
                            {
                                WordHelper.ResetParentObject(matchingCell, exportContext.WordDoc);
                                exportContext.FactToDocInfo.Add(new FactDocMappingInfo()
                                {
                                    Fact = item,
                                    MappedCell = matchingCell,
                                });
                            }

                            if (!isSuccess && exportContext.InvalidFacts != null)
                            {
                                exportContext.InvalidFacts.Add(item);
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Converts one content control's text into an XBRL value string, choosing the method by
        /// control type. Returns true with a null value when the control shows placeholder text or
        /// holds nothing; false only when formatting or the boolean combo lookup fails. Plain text
        /// and other types are formatted; rich text is formatted for numeric, nonNegativeDecimal or
        /// boolean concepts and otherwise kept as options, HTML or cleaned text.
        /// </summary>
        public static bool TryGetCCValue(ContentControl contentControl, PRILATO.Common.XbrlMapping.Item itemMapping, XbrlTaxonomy taxonomy, Element concept, int? decimals, ItemUnit? itemUnit, out string value)
        {
            bool isSuccess = true;
            var wdType = contentControl.Type;
            value = null;
            if (contentControl.ShowingPlaceholderText)
            {
                return true;
            }

            bool isFormat = false;
            if (wdType == WdContentControlType.wdContentControlText)
            {
                isFormat = true;
            }
            else if (wdType == WdContentControlType.wdContentControlRichText)   // 针对文本编辑控件
            {
                // Numeric-like rich text is formatted like plain text, so only descriptive text
                // goes on to the option and HTML path.
                if (concept.IsNumeric() ||
                    concept.TypeName.Name == "nonNegativeDecimalItemType" || concept.TypeName.Name == "booleanItemType")
                {
                    isFormat = true;
                }
                else
                {
                    var contentControlValueRange = contentControl.Range;
                    var text = contentControlValueRange.Text;

                    text = ResetInvalidFactValue(text);
                    if (string.IsNullOrEmpty(text))
                    {
                        value = null;
                    }
                    else
                    {
                        // Option lists inside the rich text take precedence; otherwise the HTML of
                        // the range is used, and if that throws, the plain text with characters
                        // not allowed in XML replaced by spaces.
                        if (!TryGetOptionsInRichTextBox(contentControl, out value))
                        {
                            try
                            {
                                value = WordHelper.GetHtmlContent(contentControlValueRange);
                            }
                            catch
                            {
                                value = ReplaceLowOrderASCIICharacters(text);
                            }
                        }
                    }
                }
            }
            else if (wdType == WdContentControlType.wdContentControlDropdownList)
            {
                using (var contentControlValueRange = contentControl.Range)
                {
                    // The shown text is matched to an entry's display text ignoring case, and that
                    // entry's value is used; for a boolean concept a non-empty value is
                    // lowercased, so "True" becomes "true". With no matching entry the value stays
                    // null.
                    var contentControlValue = contentControl.Range.Text;
                    using (var listEntries = contentControl.DropdownListEntries)
                    {
                        foreach (ContentControlListEntry entry in listEntries)
                        {
                            if (string.Equals(entry.Text, contentControlValue, StringComparison.OrdinalIgnoreCase))
                            {
                                value = entry.Value;
                                if (!(concept.TypeName.Name == "booleanItemType" && !string.IsNullOrEmpty(value)))
                                {
                                    break;
                                }

                                value = value.ToLower();
                                break;
                            }
                        }
                    }
                }
            }
            else if (wdType == WdContentControlType.wdContentControlComboBox)
            {
                using (var contentControlValueRange = contentControl.Range)
                {
                    using (var listEntries = contentControl.DropdownListEntries)
                    {
                        var contentControlValue = contentControlValueRange.Text;
                        if (concept.TypeName.Name == "booleanItemType" && !string.IsNullOrEmpty(contentControlValue))
                        {
                            try
                            {
                                // Word list entries are 1-based: the first entry means true, the
                                // second false. Fewer than two entries throws, which is logged and
                                // reported as a failure. The values written are "true" or "false",
                                // lowercased as XML boolean requires.
                                if (contentControlValue.Trim() == listEntries[1].Text)
                                    value = true.ToString().ToLower();
                                else if (contentControlValue.Trim() == listEntries[2].Text)
                                    value = false.ToString().ToLower();
                                else
                                {
                                    value = null;
                                    isSuccess = false;
                                }
                            }
                            catch (Exception e)
                            {
                                value = null;
                                isSuccess = false;
                                Logger.LogHelper.LogErrMsg(e, "提取boolean控件值出错");
                            }
                        }
                        else if (!string.IsNullOrEmpty(contentControlValue))
                        {
                            // Non-boolean combo text goes through FormatToRestore, which reports
                            // no success flag, so isSuccess stays true here.
                            value = ItemFormatHelper.FormatToRestore(contentControlValue, concept, taxonomy, decimals);
                        }
                        else
                        {
                            value = null;
                        }
                    }
                }
            }
            else if (wdType == WdContentControlType.wdContentControlCheckBox)
            {
                // A non-null result formats as "True" or "False" and is lowercased for XML; null
                // leaves the value empty.
                var boolCCValue = WordHelper.GetCCValueBoolean(contentControl);
                if (boolCCValue != null)
                    value = boolCCValue.ToString().ToLower();
                else
                {
                    value = null;
                }
            }
            else
            {
                isFormat = true;
            }

            // Shared by plain text, numeric-like rich text and other control types: text is read
            // from the control range and cleaned by ResetInvalidFactValue, and empty text gives a
            // null value with success.
            if (isFormat)
            {
                string cellRawText = null;
                if (!contentControl.ShowingPlaceholderText)
                {
                    cellRawText = contentControl.Range.Text;
                }
                cellRawText = ResetInvalidFactValue(cellRawText);
                if (string.IsNullOrEmpty(cellRawText))
                {
                    value = null;
                }
                else
                {
                    // The control itself is passed to TryFormatToRestore; its false result becomes
                    // this method's result.
                    isSuccess = ItemFormatHelper.TryFormatToRestore(cellRawText, concept, taxonomy, decimals, itemUnit, out value, contentControl);
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// Collects the options ticked inside a rich text control. Each nested control tagged
        /// OptionsComboBox holds a checkbox as its first inner control and the option text as its
        /// second, and ticked ones are joined. Returns whether any such container exists, so a
        /// block with nothing ticked gives true and an empty string; any exception returns the flag
        /// found so far with value still null.
        /// </summary>
        private static bool TryGetOptionsInRichTextBox(ContentControl contentControl, out string value)
        {
            value = null;
            bool hasOptionsComboBox = false;
            try
            {
                using (var rangeControl = contentControl.Range)
                {
                    var selectedOptions = new List<string>();
                    foreach (ContentControl innercc in rangeControl.ContentControls)
                    {
                        if (innercc.Tag == Constants.OptionsComboBox)
                        {
                            hasOptionsComboBox = true;
                            using (var innerCcRange = innercc.Range.ContentControls)
                            {
                                // A container with no inner controls is skipped but still counts
                                // as found.
                                if (innerCcRange.Count == 0) continue;
                                var checkBoxCC = innerCcRange[1];
                                if (checkBoxCC.Type == WdContentControlType.wdContentControlCheckBox && (checkBoxCC.Checked && innerCcRange.Count > 1))
                                {
                                    selectedOptions.Add(innerCcRange[2].Range.Text);
                                }
                            }
                        }
                    }

                    var separator = ";";
                    // Example: ticked "A" and "B" give "A;B"; ticked "A;1" and "B" are joined with
                    // the full-width comma instead, so the separator does not clash with option
                    // text.
                    if (selectedOptions.Any(o => o.Contains(";")))
                    {
                        separator = "，"; // full-width comma
                    }
                    value = string.Join(separator, selectedOptions);
                    return hasOptionsComboBox;
                }
            }
            catch { return hasOptionsComboBox; }
        }

        /// <summary>
        /// 对值进行复杂校验，将无效的值重置为空。
        /// </summary>
        /// <param name="value"></param>
        private static string ResetInvalidFactValue(string value)
        {
            // Returns null or empty input unchanged. Text that trims to the default
            // content-control text, to whitespace or to only underscores, such as "  ___ ",
            // becomes empty; anything else is returned untrimmed.
            if (string.IsNullOrEmpty(value))
                return value;
            var valueTrim = value.Trim();
            if (valueTrim == Constants.DefaultCCContent || string.IsNullOrWhiteSpace(valueTrim))
                return string.Empty;

            // 是否全为下划线
            if (valueTrim.Trim('_').Length == 0)
                return string.Empty;

            return value;
        }

        /// <summary>
        /// Replaces each character outside the class with a space: control characters other than
        /// tab, LF and CR, the whole surrogate range, and U+FFFE and U+FFFF. Characters above
        /// U+FFFF arrive as surrogate pairs and are therefore replaced as well.
        /// </summary>
        public static string ReplaceLowOrderASCIICharacters(string tmp)
        {
            // As per http://www.w3.org/TR/REC-xml/#charsets
            const string regexFilter = "[^\x09\x0A\x0D\x20-\uD7FF\uE000-\uFFFD]";
            return Regex.Replace(tmp, regexFilter, " ");
        }


        /// <summary>
        /// Used when placeholder contexts are kept: each context with an entity identifier gets the
        /// document's security code, while ids and periods stay untouched.
        /// </summary>
        private static void SetContextIdentifier(XbrlInstance xbrlInstance, Document wordDoc)
        {
            var xbrlInfo = DocumentInfo.Get(wordDoc).XbrlInfo;

            foreach (var context in xbrlInstance.Contexts)
            {
                if (context.Entity != null && context.Entity.Identifier != null)
                {
                    context.Entity.Identifier.Value = xbrlInfo.ZhengQuanDaiMa;
                }
            }
        }

        /// <summary>
        /// Turns placeholder contexts into real ones: each context id is resolved through
        /// ContextHelper using a report year and the announcement date, which supplies a real id
        /// and period, and every context's identifier is set. Contexts that end up with the same id
        /// are reduced to the first.
        /// </summary>
        private static void ProcessContextAndRef(XbrlInstance xbrlInstance, Document wordDoc)
        {
            var docInfo = DocumentInfo.Get(wordDoc);
            var xbrlInfo = docInfo.XbrlInfo;
            var reportYear = xbrlInfo.ReportYear;
            // A year below 2000 counts as unset: the announcement date's year is used, or the
            // current year when there is none, minus one for GB0101. Example: announcement year Y
            // on a GB0101 report gives Y-1.
            if (reportYear < 2000)
            {
                reportYear = xbrlInfo.GongGaoRiQi != default(DateTime) ?
                    xbrlInfo.GongGaoRiQi.Year : DateTime.Now.Year;

                if (docInfo.Config.Code == Constants.DocCodes.GB0101)
                    reportYear--;
            }
            foreach (var context in xbrlInstance.Contexts)
            {
                var ctxId = context.Id;
                DateTime ctxStartDate, ctxEntDate;
                string realCtxId;
                if (ContextHelper.TryGetRealContextId(wordDoc, ctxId, reportYear, xbrlInfo.GongGaoRiQi, out ctxStartDate, out ctxEntDate, out realCtxId))
                {
                    context.Id = realCtxId;
                    // The period keeps its type and takes the resolved start and end dates.
                    context.Period = new Period(context.Period.Type, ctxStartDate, ctxEntDate);
                }
                // Every context reaching this line needs an Entity with an Identifier, otherwise
                // this throws.
                context.Entity.Identifier.Value = xbrlInfo.ZhengQuanDaiMa;
            }

            var toRemove = new List<Context>();
            // Example: two contexts whose ids both resolve to the same real id keep the first in
            // list order; later ones are removed from Contexts.
            foreach (var group in xbrlInstance.Contexts.GroupBy(ctx => ctx.Id))
            {
                if (group.Count() > 1)
                {
                    toRemove.AddRange(group.Skip(1));
                }
            }
            foreach (var context in toRemove)
            {
                xbrlInstance.Contexts.Remove(context);
            }
        }

        /// <summary>
        /// Adds ReportSN, DocumentDate and CompanyName facts at the top level when no top-level
        /// fact with that local name exists. Each element is looked up in the dei namespace
        /// constant and then in a fixed second dei namespace; a missing element or context means
        /// that fact is not added. XbrlInfo is built fresh from the document here.
        /// </summary>
        private static void AddReportSNAndDate(XbrlInstance xbrlInstance, Document wordDoc)
        {
            var xbrlInfo = new XbrlInfo(wordDoc);
            var dei_ReportSNFact = xbrlInstance.Facts.FirstOrDefault(f => f.QualifiedName.Name == "ReportSN");
            // Despite its name, this holds the DocumentDate fact.
            var dei_DocCodeFact = xbrlInstance.Facts.FirstOrDefault(f => f.QualifiedName.Name == "DocumentDate");
            var dei_CompNameFact = xbrlInstance.Facts.FirstOrDefault(f => f.QualifiedName.Name == "CompanyName");

            if (dei_ReportSNFact == null && !string.IsNullOrEmpty(xbrlInfo.GongGaoBianHao))
            {
                var dei_ReportSN = xbrlInstance.Taxonomy.GetElement(Constants.DeiNamespace, "ReportSN");
                if (dei_ReportSN == null)
                {
                    dei_ReportSN = xbrlInstance.Taxonomy.GetElement("http://www.xbrl.org/taxon/dei/2005-11-01", "ReportSN");
                }

                if (dei_ReportSN != null)
                {
                    Context lateInstantCtx;
                    // ReportSN takes the DocumentDate fact's context when that fact exists,
                    // otherwise the instant context with the latest date.
                    if (dei_DocCodeFact != null)
                        lateInstantCtx = (dei_DocCodeFact as Item).ContextRef;
                    else
                        lateInstantCtx = GetLatestInstantContext(xbrlInstance);

                    if (lateInstantCtx != null)
                    {
                        dei_ReportSNFact = new Item(xbrlInstance, dei_ReportSN, lateInstantCtx, xbrlInfo.GongGaoBianHao, null, null, null, null, null);
                        xbrlInstance.Facts.Add(dei_ReportSNFact);
                    }
                }
            }

            if (dei_DocCodeFact == null)
            {
                if (xbrlInfo.GongGaoRiQi != default(DateTime))
                {
                    var dei_DocDate = xbrlInstance.Taxonomy.GetElement(Constants.DeiNamespace, "DocumentDate");
                    if (dei_DocDate == null)
                    {
                        dei_DocDate = xbrlInstance.Taxonomy.GetElement("http://www.xbrl.org/taxon/dei/2005-11-01", "DocumentDate");
                    }

                    if (dei_DocDate != null)
                    {
                        Context latestDurationCtx = null;
                        // Prefers the ReportSN fact's context, which may have just been created
                        // above with the latest instant context, before falling back to the
                        // duration context with the latest end date.
                        if (dei_ReportSNFact != null)
                            latestDurationCtx = (dei_ReportSNFact as Item).ContextRef;
                        else
                            latestDurationCtx = GetLatestDurationContext(xbrlInstance);

                        if (latestDurationCtx != null)
                        {
                            // Written as yyyy-MM-dd, and only when an announcement date is set.
                            xbrlInstance.Facts.Add(new Item(xbrlInstance, dei_DocDate, latestDurationCtx, xbrlInfo.GongGaoRiQi.ToString("yyyy-MM-dd"), null, null, null, null, null));
                        }
                    }
                }
            }

            if (dei_CompNameFact == null)
            {
                var dei_CompName = xbrlInstance.Taxonomy.GetElement(Constants.DeiNamespace, "CompanyName");
                if (dei_CompName == null)
                {
                    dei_CompName = xbrlInstance.Taxonomy.GetElement("http://www.xbrl.org/taxon/dei/2005-11-01", "CompanyName");
                }
                if (dei_CompName != null)
                {
                    var factDate = xbrlInfo.GongGaoRiQi;
                    // CompanyName always uses the latest duration context and the company name as
                    // it stands.
                    var latestDurationCtx = GetLatestDurationContext(xbrlInstance);
                    if (latestDurationCtx != null)
                    {
                        if (factDate == default(DateTime))
                        {
                            factDate = latestDurationCtx.Period.EndDate;
                        }
                        
                        xbrlInstance.Facts.Add(new Item(xbrlInstance, dei_CompName, latestDurationCtx, xbrlInfo.CompanyName, null, null, null, null, null));
                    }
                }
            }
        }

        /// <summary>
        /// Sets the DocumentType fact from the config condition named FinacialStatement: the
        /// condition item whose Value equals the document's FinacialStatement setting supplies
        /// EleValue. Without a matching condition item nothing changes.
        /// </summary>
        private static void SetFinacialStatement(XbrlInstance xbrlInstance, Document wordDoc)
        {
            var docInfo = DocumentInfo.Get(wordDoc);
            var xbrlInfo = docInfo.XbrlInfo;
            if (docInfo.Config != null && docInfo.Config.Conditions != null)
            {
                var condition = docInfo.Config.Conditions.FirstOrDefault((c) => c.Name == "FinacialStatement");
                if (condition != null && condition.Items != null)
                {
                    var item = condition.Items.FirstOrDefault((c) => c.Value == docInfo.XbrlInfo.FinacialStatement);
                    if (item != null)
                    {
                        var cur_DocTypeFact = xbrlInstance.Facts.FirstOrDefault(e => e.QualifiedName.Name == "DocumentType") as Item;
                        var latestDurationCtx = GetLatestDurationContext(xbrlInstance);
                        if (cur_DocTypeFact == null)
                        {
                            var cur_DocType = xbrlInstance.Taxonomy.GetElement(Constants.DeiNamespace, "DocumentType");
                            if (cur_DocType == null)
                            {
                                cur_DocType = xbrlInstance.Taxonomy.GetElement("http://www.xbrl.org/taxon/dei/2005-11-01", "DocumentType");
                            }
                            if (cur_DocType != null)
                            {
                                // A new fact uses the latest duration context, which is null when
                                // the instance has no duration context.
                                cur_DocTypeFact = new Item(xbrlInstance, cur_DocType, latestDurationCtx, item.EleValue, null, null, null, null, null);
                                xbrlInstance.Facts.Add(cur_DocTypeFact);
                            }
                        }
                        else
                        {
                            // An existing fact is replaced rather than edited: its element and
                            // context are kept, the old fact is removed and the new one appended,
                            // so it moves to the end of the top-level list.
                            var elem = cur_DocTypeFact.SchemaElement;
                            latestDurationCtx = cur_DocTypeFact.ContextRef;
                            xbrlInstance.Facts.Remove(cur_DocTypeFact);
                            
                            cur_DocTypeFact = new Item(xbrlInstance, elem, latestDurationCtx, item.EleValue, null, null, null, null, null);

                            xbrlInstance.Facts.Add(cur_DocTypeFact);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the value of the first top-level BgReportingUnitSecurityCode item with the
        /// security code; nothing is added when that fact is missing.
        /// </summary>
        private static void SetBaoGaoYiWuRenDaiMa(XbrlInstance xbrlInstance, Document wordDoc)
        {
            var xbrlInfo = new XbrlInfo(wordDoc);
            var dei_TaskCodeFact = xbrlInstance.Facts.FirstOrDefault(f => f.QualifiedName.Name == "BgReportingUnitSecurityCode") as Item;

            if (dei_TaskCodeFact != null)
            {
                dei_TaskCodeFact.Value = xbrlInfo.ZhengQuanDaiMa;
            }
        }

        /// <summary>
        /// Returns the instant context with the latest date, or null if there is none; on a tie the
        /// earlier one in list order stays, because the comparison is strict.
        /// </summary>
        private static Context GetLatestInstantContext(XbrlInstance xbrlInstance)
        {
            Context latestInstantCtx = null;
            foreach (var ctx in xbrlInstance.Contexts)
            {
                if (ctx.Period.Type == XBRLKernel.Enums.ContextPeriodType.Instanct)
                {
                    if (latestInstantCtx == null)
                    {
                        latestInstantCtx = ctx;
                    }
                    else
                    {
                        if (latestInstantCtx.Period.InstantDate < ctx.Period.InstantDate)
                            latestInstantCtx = ctx;
                    }
                }
            }

            return latestInstantCtx;
        }

        /// <summary>
        /// The same search over duration contexts by end date, so a period ending in December beats
        /// one ending in June of that year; null when there is no duration context.
        /// </summary>
        private static Context GetLatestDurationContext(XbrlInstance xbrlInstance)
        {
            Context latestInstantCtx = null;
            foreach (var ctx in xbrlInstance.Contexts)
            {
                if (ctx.Period.Type == XBRLKernel.Enums.ContextPeriodType.Duration)
                {
                    if (latestInstantCtx == null)
                    {
                        latestInstantCtx = ctx;
                    }
                    else
                    {
                        if (latestInstantCtx.Period.EndDate < ctx.Period.EndDate)
                            latestInstantCtx = ctx;
                    }
                }
            }

            return latestInstantCtx;
        }

        /// <summary>
        /// Builds the three target paths in a subfolder next to the document and returns false if
        /// an existing target is open. Regular reports use a fixed period end in the XBRL name:
        /// GB0101 takes 31 December of the report year, or of the year before reportDate when the
        /// report year is 0; GB0301 takes 30 June of the report year or of reportDate's year. Other
        /// types use the announcement date when set.
        /// </summary>
        private static bool GetExportFileNames(NetOffice.WordApi.Document wordDoc, DateTime now,
            DateTime reportDate, out string targetWordFullPath, out string targetPdfFullPath, out string targetXbrlFullPath)
        {

            targetWordFullPath = null;
            targetPdfFullPath = null;
            targetXbrlFullPath = null;

            string fileNameSuffix = null;

            var xbrlInfo = DocumentInfo.Get(wordDoc).XbrlInfo;
            if (xbrlInfo.ReportType == ReportType.Regular)
            {
                if (xbrlInfo.ReportCode == Constants.DocCodes.GB0101)
                {
                    var reportYear = xbrlInfo.ReportYear;
                    if (reportYear == 0)
                    {
                        reportYear = reportDate.Year - 1;
                    }
                    reportDate = new DateTime(reportYear, 12, 31);
                }
                else if (xbrlInfo.ReportCode == Constants.DocCodes.GB0301)
                {
                    var reportYear = xbrlInfo.ReportYear;
                    if (reportYear == 0)
                    {
                        reportYear = reportDate.Year;
                    }
                    reportDate = new DateTime(reportYear, 6, 30);
                }
            }
            else
            {
                if (xbrlInfo.GongGaoRiQi != default(DateTime))
                {
                    reportDate = xbrlInfo.GongGaoRiQi;
                }
            }


            // Example: security code S, report code R and the chosen date give S_R followed by the
            // date as yyyy-MM-dd and DocFileExt, with no separator between R and the date.
            fileNameSuffix = string.Format("{0}_{1}{2:yyyy-MM-dd}{3}", xbrlInfo.ZhengQuanDaiMa, xbrlInfo.ReportCode, reportDate, Locale.DocFileExt);

            var dir = wordDoc.Path;
            if (!string.IsNullOrEmpty(dir))
            {
                dir = new DirectoryInfo(dir).FullName;
            }

            var wordName = wordDoc.Name;
            // The folder name is the document name without extension plus today's date from now,
            // so exports of the same document on one day go to the same folder.
            var reportDirName = string.Format("{0}_{1}", Path.GetFileNameWithoutExtension(wordName), now.ToString("yyyy-MM-dd"));
            targetXbrlFullPath = Path.Combine(dir, reportDirName, fileNameSuffix);

            // The PDF takes the document's base name with PdfFileExt; the Word copy keeps the full
            // document name.
            var pdfNameWithoutExt = Path.GetFileNameWithoutExtension(wordName) + Constants.PdfFileExt;
            targetWordFullPath = Path.Combine(dir, reportDirName, wordName);
            targetPdfFullPath = Path.Combine(dir, reportDirName, pdfNameWithoutExt);

            // Checking stops at the first open file, so at most one warning is shown.
            if (IsFileFree(targetXbrlFullPath) && IsFileFree(targetWordFullPath) && IsFileFree(targetPdfFullPath))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the file does not exist or is not held open; an open file shows a warning box
        /// and gives false.
        /// </summary>
        private static bool IsFileFree(string filePath)
        {
            if (File.Exists(filePath))
            {
                if (WinAPI.IsFileOpened(filePath))
                {
                    // 该文件已被打开，防止进程正在导出，文件无法保存
                    MessageBoxHelper.Show(string.Format("无法保存文件！被保存的文件{0} 可能已被使用并正在导出中。请先关闭该文件再试。", filePath), "请关闭被修改的文件", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Exports wordDoc to PDF with report metadata as custom values and reports success; any
        /// error is logged and shown to the user and gives false instead of throwing. Only report
        /// documents get more than the taxonomy type entry.
        /// </summary>
        internal static bool ExportPdf(NetOffice.WordApi.Document wordDoc, string targetPdfFilePath, string xbrlFilePath, string xbrlMd5)
        {
            using (new ProcessTimer(typeof(Logger.LogHelper), "导出PDF总体过程"))
            {
                var isSuccess = false;
                try
                {
                    var docInfo = DocumentInfo.Get(wordDoc);
                    var config = docInfo.Config;
                    var xbrlInfo = docInfo.XbrlInfo;

                    var pdfCustomValues = new Dictionary<string, string>();
                    pdfCustomValues[Constants.TaxonomyTypeKey] = Constants.TaxonomyTypeValue;

                    if (docInfo.IsReport)
                    {
                        if (!string.IsNullOrEmpty(xbrlMd5))
                            pdfCustomValues[Constants.XbrlMd5Key] = xbrlMd5;
                        pdfCustomValues[Constants.SubmitDateTimeKey] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        pdfCustomValues[Constants.ReportTypeKey] = config.Code;
                        var reportDate = string.Empty;
                        // The report date is filled only for years strictly between 1900 and 3000;
                        // otherwise an empty string is stored, which CovertWordDocToPDF skips.
                        if (xbrlInfo.ReportYear > 1900 && xbrlInfo.ReportYear < 3000)
                        {
                            DateTime reportDateTime = default(DateTime);
                            if (config.Code == Constants.DocCodes.GB0101)
                            {
                                reportDateTime = new DateTime(xbrlInfo.ReportYear, 12, 31);
                            }
                            else if (config.Code == Constants.DocCodes.GB0301)
                            {
                                reportDateTime = new DateTime(xbrlInfo.ReportYear, 6, 30);
                            }
                            else
                            {
                                // Other report codes use the announcement date; when that is
                                // unset, the default DateTime value is what gets formatted.
                                reportDateTime = xbrlInfo.GongGaoRiQi;
                            }
                            
                            reportDate = reportDateTime.ToString("yyyy-MM-dd");
                        }
                        pdfCustomValues[Constants.ReportDateKey] = reportDate;
                        pdfCustomValues[Constants.MainUnitNameKey] = xbrlInfo.ZhengQuanDaiMa;
                        // Written even when no announcement date is set.
                        pdfCustomValues["SettlementDate"] = xbrlInfo.GongGaoRiQi.ToString("yyyy-MM-dd");
                        if (!string.IsNullOrEmpty(xbrlFilePath))
                            pdfCustomValues[Constants.XbrlContentKey] = File.ReadAllText(xbrlFilePath, Encoding.UTF8);
                        pdfCustomValues[Constants.SupervisorKey] = config.Code;
                    }

                    CovertWordDocToPDF(wordDoc, targetPdfFilePath, pdfCustomValues);

                    isSuccess = true;
                }
                catch (Exception exception)
                {
                    Logger.LogHelper.LogErrMsg(exception);
                    isSuccess = false;
                    MessageBoxHelper.Show("导出PDF文件失败！");
                }
                return isSuccess;
            }
        }

        /// <summary>
        /// Exports the document to PDF. With custom values, Word writes a temporary PDF that
        /// PdfSharp opens, tags with entries prefixed "/TR_" and saves to exportFilePath; without
        /// them, Word writes the target directly. An open target throws before any export starts.
        /// </summary>
        private static void CovertWordDocToPDF(NetOffice.WordApi.Document wordDoc, string exportFilePath, IDictionary<string, string> customValues)
        {
            if (File.Exists(exportFilePath))
            {
                if (WinAPI.IsFileOpened(exportFilePath))
                {
                    // 该文件已被打开，防止进程正在导出，文件无法保存
                    throw new Exception(string.Format("无法保存文件！文件： {0} 可能已被使用无法写入。请先关闭该文件再试。", exportFilePath));
                }
            }

            using (new ProcessTimer(typeof(Logger.LogHelper), "导出PDF文件"))
            {
                if (customValues != null && customValues.Count > 0)
                {
                    var tmpFileName = Path.GetTempFileName();
                    // Screen updating is switched on before each export, also when called inside
                    // WordAppLockScreen.
                    wordDoc.Application.ScreenUpdating = true;
                    wordDoc.ExportAsFixedFormat(tmpFileName, WdExportFormat.wdExportFormatPDF);
                    using (var doc = PdfReader.Open(tmpFileName, PdfDocumentOpenMode.Modify))
                    {
                        foreach (var kv in customValues)
                        {
                            // Empty values are skipped. Keys in pdfKeys become string elements;
                            // the rest, the XBRL content key among them, are stored as byte custom
                            // values.
                            if (!string.IsNullOrEmpty(kv.Value))
                            {
                                if (pdfKeys.Contains(kv.Key))
                                {
                                    doc.CustomValues.Elements.SetString("/TR_" + kv.Key, kv.Value);
                                }
                                else
                                {
                                    doc.CustomValues["/TR_" + kv.Key]= new PdfCustomValue(Encoding.UTF8.GetBytes(kv.Value));
                                }
                            }
                        }

                        doc.Save(exportFilePath);
                    }
                }
                else
                {
                    wordDoc.Application.ScreenUpdating = true;
                    wordDoc.ExportAsFixedFormat(exportFilePath, WdExportFormat.wdExportFormatPDF);
                }
            }
        }

        /// <summary>
        /// Appends a Meta line holding the PDF MD5, prefixed "Xbrl-", as raw text at the end of the
        /// XBRL file, after everything XmlDocument.Save wrote. Returns false and logs on failure;
        /// the private Export does not check the result.
        /// </summary>
        internal static bool AppendPdfMd5ToXbrl(string xbrlPath, string pdfMd5)
        {
            try
            {
                File.AppendAllText(xbrlPath, string.Format("\n\t<Meta name=\"ExportedPDFMD5\" content=\"Xbrl-{0}\" />", pdfMd5), Encoding.UTF8);
                
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogHelper.LogErrMsg(ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes the file when the name is non-empty and the file exists; exceptions from
        /// File.Delete are not caught here.
        /// </summary>
        private static void TryDelFile(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }
    }
}
