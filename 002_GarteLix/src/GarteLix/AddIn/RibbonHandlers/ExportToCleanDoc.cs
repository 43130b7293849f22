/*
 * Exports a report document as a copy stripped of content controls, data bindings, matching custom
 * XML parts and, on the fallback path, document variables. The ribbon handler sends report
 * documents to Export and all other documents to ExportWordFunc.Export. Export gets the document
 * saved, picks a target path, copies the file on disk, then edits that copy with the Open XML SDK
 * while the source stays open in Word. If that pass throws or leaves a content control in the
 * body, a header or a footer, a hidden second Word instance reopens the copy and removes the
 * controls through the object model. DocSavingHandler.IsSavingDoc stays true for the whole
 * operation.
 */
using Logger = PRILATO.Common.Utils.Logger;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.IO;
using PRILATO.Common.Utils.WPF;
using PRILATO.Common.WordAddin;
using PRILATO.Common.WordAddin.Settings;
using IxlaLix.ReportSystem.Common;
using IxlaLix.ReportSystem.Settings.Json;
using IxlaLix.ReportSystem.WordAddinCommon;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using Path = System.IO.Path;
using Document = NetOffice.WordApi.Document;
using Application = NetOffice.WordApi.Application;

namespace GarteLix.Addin.RibbonHandlers
{
    /// <summary>
    /// 将作为报表文档的Word导出为一份去除了内容控件、数据绑定、自定义XML和文档变量的简洁Word文档。
    /// </summary>
    internal class ExportToCleanDoc : RibbonHandlerBase
    {
        /// <summary>
        /// The single ribbon button id this handler answers for; the image, enabled state and
        /// action below all refer to this button.
        /// </summary>
        public override string[] RibbonIds
        {
            get { return new[] {"btnExportToWord"}; }
        }

        public override Bitmap GetImage(IRibbonControl control)
        {
            return ResourceHelper.TryGetImage("ExportToWord");
        }

        public override void OnRibbonAction(IRibbonControl control, bool? pressed = null)
        {
            // The hosting document is disposed when the using block ends, so it is only used
            // within the block.
            using (var doc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                if (doc == null) return;
                // Documents flagged as reports get the clean export below; every other document
                // goes to the general export path.
                if (DocumentInfo.Get(doc).IsReport)
                    Export(doc);
                else
                {
                    ExportWordFunc.Export(doc);
                }
            }
        }

        public override bool GetEnabled(IRibbonControl control)
        {
            using (var doc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                if (doc == null) return false;

                // The button is enabled if either the document info or the document context marks
                // the document as a report, so a document recognised by only one of them still
                // qualifies.
                if (DocumentInfo.Get(doc).IsReport)
                    return true;

                var ctx = DocumentContext.GetContext(doc);
                return ctx.IsReport;
            }
        }

        /// <summary>
        /// 需要删除的自定义XML所引用的命名空间
        /// </summary>
        private static List<string> namespaces = new List<string>()
        {
            "http://zenbelor.wps.cn",
            "http://report.example/ns",
        };

        /// <summary>
        /// 将指定的报表文档导出到指定路径的文件。
        /// 先复制文档，再去掉内容控件、数据绑定、自定义XML和文档变量
        /// </summary>
        /// <param name="document"></param>
        /// <param name="exportPath">导出路径。为null时使用一个供用户选取的对话框</param>
        /// <param name="showPrompt">导出成功后是否在资源管理器中选中导出的文件</param>
        public static void Export(Document document, string exportPath = null, bool showPrompt = true)
        {
            //保存文件
            if (string.IsNullOrEmpty(document.FullName) || !Path.IsPathRooted(document.FullName))
            {
                // A document with no rooted FullName has never been written to disk, and File.Copy
                // below needs a real file. Answering anything but Yes cancels the export.
                if (MessageBoxHelper.Show("文档尚未保存，是否保存？", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) !=
                    DialogResult.Yes)
                    return;
                else
                    document.Save();
            }
            else if (!document.Saved)
            {
                // The copy is taken from the file on disk, so unsaved edits would be missing from
                // the export unless the document is saved first.
                if (MessageBoxHelper.Show("文档内容已修改，是否保存并继续导出？", "", MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question) != DialogResult.Yes)
                    return;
                else
                    document.Save();
            }

            var fileName = document.FullName;

            // A caller-supplied path skips the dialog; an empty or null path falls back to asking
            // the user.
            var destFile = exportPath;
            if (String.IsNullOrEmpty(destFile))
                destFile = SelectExportWordFileName(document);
            // A null result means the user cancelled the dialog, which ends the export without a
            // message.
            if (string.IsNullOrEmpty(destFile))
                return;
            else if (destFile == fileName)
            {
                // Exporting onto the source file would overwrite it and then strip its controls.
                // The check is an exact string comparison, so a path that differs only in letter
                // case is not caught.
                MessageBoxHelper.Show("保存目标和文档目标一致");
                return;
            }


            // Set before any copying and reset in the finally block, so the flag is cleared even
            // when SaveCopy fails and the method returns early.
            DocSavingHandler.IsSavingDoc = true;
            // Stays false here and is passed unchanged to the Word API fallback.
            var showingHiddenPara = false;
            bool allCCDeleted;
            using (document.Application.System)
            {
                try
                {
                    using (new ProcessTimer(typeof(Logger.LogHelper), "导出Word", 0))
                    using (new WordAppLockScreen())
                    {
                        // On failure SaveCopy has already shown and logged the error, so the
                        // export simply stops.
                        if (!SaveCopy(document, destFile)) return;
                        using (var timer = new ProcessTimer(typeof(Logger.LogHelper), "清除内容控件", 0))
                        {
                            // Sets allCCDeleted to false if the Open XML pass throws or if any
                            // content control remains afterwards.
                            ClearCCsAndCustomXmls_OpenXml(destFile, out allCCDeleted);
                        }
                        // The Word API pass runs only as a repair step, because it starts a whole
                        // second Word instance.
                        if (!allCCDeleted)
                            using (var timer = new ProcessTimer(typeof(Logger.LogHelper), "清除内容控件(查找修复)", 0))
                            {
                                allCCDeleted = ClearCCsAndCustomXmls_WordAPI(destFile, showingHiddenPara);
                            }
                    }

                    // Explorer opens only if one of the two passes removed every content control;
                    // when the fallback fails its own message is the only feedback.
                    if (allCCDeleted && showPrompt)
                        ApplicationHelper.TryOpenExplorerAndSelectFile(destFile);
                }
                finally
                {
                    DocSavingHandler.IsSavingDoc = false;
                }
            }
        }

        /// <summary>
        /// 直接拷贝模板文件的副本到导出路径。拷贝模板文件可保证文档属性不会丢失
        /// </summary>
        private static bool SaveCopy(Document doc, string fileName)
        {
            try
            {
                // Copies the on-disk file as it is, overwriting any existing target, so document
                // properties carry over unchanged instead of being rebuilt by a Save As.
                File.Copy(doc.FullName, fileName, true);
                return true;
            }
            catch (Exception err)
            {
                MessageBoxHelper.Show(string.Format("导出过程中出现错误。{0}", err.Message), "提示", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                Logger.LogHelper.LogErrMsg(err);
                return false;
            }
        }


        /// <summary>
        /// 去除所有内容控件
        /// </summary>
        public static void ClearCCsAndCustomXmls_OpenXml(string file, out bool allCCDeleted)
        {
            // The stream opens for read and write and lets other processes only read, so no one
            // else can write the copy while it is being edited.
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
            {
                try
                {
                    using (WordprocessingDocument doc = WordprocessingDocument.Open(fs, true))
                    {
                        //DeleteBindings不是必须的，绑定到的自定义XML没了的话，后面的列表或节点重复时，重复的行数里面的信息就会丢失
                        DeleteBindings(doc);
                        // Bindings are removed before their custom XML parts are deleted, so no
                        // control is left pointing at a part that is gone.
                        DeleteCustomXmls(doc);

                        DeleteContentControls(doc, out allCCDeleted);

                        // Flushes the package and saves the main part before closing so the edits
                        // reach the file stream.
                        doc.Package.Flush();
                        doc.MainDocumentPart.Document.Save();

                        doc.Close();
                    }
                }
                catch (Exception err)
                {
                    // Any error, such as a damaged package or a control without properties, is
                    // logged only at debug level, because the caller then retries with the Word
                    // API.
                    allCCDeleted = false;
                    Logger.LogHelper.LogDebugMsg(err, "清除内容控件出错，将调用其他方式清理");
                }
            }
        }


        /// <summary>
        /// 删除正文部件中的所有数据绑定
        /// </summary>
        private static void DeleteBindings(WordprocessingDocument doc)
        {
            // Collected into a list first because removing elements while enumerating Descendants
            // would change the sequence being walked. Only the main document part is searched;
            // headers and footers are not.
            var bindingsQuery = doc.MainDocumentPart.RootElement.Descendants<DataBinding>().ToList();
            foreach (var b in bindingsQuery)
            {
                //2.4.4 ooxml-manual-6.pdf
                //2.1.2.9 CT_DataBinding
                b.Remove();
            }
        }

        /// <summary>
        /// 删除文档中的所有内容控件，支持 域，富文本内容控件
        /// </summary>
        private static void DeleteContentControls(WordprocessingDocument doc, out bool allCCDeleted)
        {
            // The body is cleaned and checked first; headers and footers are then cleaned and
            // saved part by part.
            DeleteContentControls(doc.MainDocumentPart.Document.Body); //正文
            var result = false;
            result = HasAnyContentControls(doc.MainDocumentPart.Document.Body);
            
            foreach (var header in doc.MainDocumentPart.HeaderParts) //页眉
            {
                DeleteContentControls(header.Header);
                header.Header.Save();
                // Once any part is found with leftover controls the result is already true, so the
                // later checks are skipped, but every header and footer is still cleaned.
                if(!result)
                    result |= HasAnyContentControls(header.Header);
            }

            foreach (var footer in doc.MainDocumentPart.FooterParts) //页脚
            {
                DeleteContentControls(footer.Footer);
                footer.Footer.Save();
                if(!result)
                    result |= HasAnyContentControls(footer.Footer);
            }
            allCCDeleted = !result;
        }

        /// <summary>
        /// 删除内容控件，支持 域，富文本内容控件
        /// </summary>
        private static void DeleteContentControls(OpenXmlElement openXmlEle)
        {
            // Unwrapping an outer control inserts clones of its content, and any nested controls
            // inside those clones are new elements missing from sdtList. The loop therefore scans
            // again until no content-bearing control is left.
            while (openXmlEle.Descendants<SdtContentRun>().Any() ||
                   openXmlEle.Descendants<SdtContentBlock>().Any() ||
                   openXmlEle.Descendants<SdtCell>().Any() ||
                   openXmlEle.Descendants<SdtRow>().Any())
            {
                // The list is a snapshot; a nested control in it may already sit inside a removed
                // parent, and editing that detached subtree does no harm.
                var sdtList = openXmlEle.Descendants<SdtElement>().ToList();

                foreach (var sdt in sdtList)
                {
                    //域占位符被修改后，可能同时存在<w:sdtPr>中含<w:vanish/>，因此这里必须【优先】检查隐藏属性
                    if (sdt.Elements<SdtProperties>().FirstOrDefault().Descendants<Vanish>()
                            .FirstOrDefault() !=
                        null)
                    {
                        sdt.Remove();
                        continue;
                    }
                    
                    else if (sdt is SdtRun)
                    {
                        var newChildren = ((SdtRun) sdt).Elements<SdtContentRun>().FirstOrDefault().Elements().ToList();
                        // Children are inserted right after the control in reverse order so they
                        // end in their first order. For children A, B, C: inserting C gives sdt C,
                        // then B gives sdt B C, then A gives sdt A B C; removing sdt leaves A B C.
                        for (int i = newChildren.Count - 1; i >= 0; i--)
                        {
                            var newChild = newChildren[i].CloneNode(true);

                            sdt.Parent.InsertAfter(newChild, sdt);
                        }

                        sdt.Remove();
                    }
                    else if (sdt is SdtBlock)
                    {
                        var newChildren = ((SdtBlock) sdt).Elements<SdtContentBlock>().FirstOrDefault().Elements()
                            .ToList();
                        for (int i = newChildren.Count - 1; i >= 0; i--)
                        {
                            var newChild = newChildren[i].CloneNode(true);

                            sdt.Parent.InsertAfter(newChild, sdt);
                        }

                        sdt.Remove();
                    }

                    else if (sdt is SdtCell)
                    {
                        var newChildren = ((SdtCell) sdt).Elements<SdtContentCell>().FirstOrDefault().Elements()
                            .ToList();
                        for (int i = newChildren.Count - 1; i >= 0; i--)
                        {
                            var newChild = newChildren[i].CloneNode(true);

                            sdt.Parent.InsertAfter(newChild, sdt);
                        }

                        sdt.Remove();
                    }
                    else if (sdt is SdtRow)
                    {
                        var newChildren = ((SdtRow) sdt).Elements<SdtContentRow>().FirstOrDefault().Elements()
                            .ToList();
                        for (int i = newChildren.Count - 1; i >= 0; i--)
                        {
                            var newChild = newChildren[i].CloneNode(true);

                            sdt.Parent.InsertAfter(newChild, sdt);
                        }

                        sdt.Remove();
                    }

                    else
                    {
                        // An SdtElement of another kind is only logged and stays in place, so
                        // HasAnyContentControls still reports it and the Word API fallback runs.
                        Logger.LogHelper.LogDebugMsg("未知的类型", sdt.GetType().FullName);
                    }
                }
            }
        }

        /// <summary>
        /// 判断是否仍存在内容控件
        /// </summary>
        private static bool HasAnyContentControls(OpenXmlElement openXmlEle)
        {
            // Any SdtElement counts, including kinds the unwrap loop leaves in place.
            return openXmlEle.Descendants<SdtElement>().Any();
        }

        #region 删除自定义XML

        private static void DeleteCustomXmls(WordprocessingDocument doc)
        {

            /*
4.1.1 schema-library-5th-edition.pdf 
                        <ds:schemaRefs>
                            <ds:schemaRef ds:uri="http://zenbelor.wps.cn"/>
                        </ds:schemaRefs>
             */

            var list = doc.MainDocumentPart.CustomXmlParts;
            // A snapshot list is used because DeletePart changes the collection being walked.
            foreach (var item in list.ToList())
            {
                bool exists = false;
                // A part is deleted when any schema reference has a uri attribute listed in
                // namespaces. The break leaves only the attribute loop, but exists stays true, so
                // the part is still deleted.
                foreach (var node in item.CustomXmlPropertiesPart.DataStoreItem.SchemaReferences)
                    if (node.HasAttributes)
                        foreach (var attr in node.GetAttributes())
                            if (attr.LocalName == "uri" && namespaces.Contains(attr.Value))
                            {
                                exists = true;
                                break;
                            }
                if (exists)
                    doc.MainDocumentPart.DeletePart(item);
            }
        }

        #endregion

        /// <summary>
        /// 去除所有内容控件
        /// </summary>
        private static bool ClearCCsAndCustomXmls_WordAPI(string file, bool showingHiddenPara)
        {
            Application app = null;
            //禁用当前的打包插件
            List<COMAddIn> disabledAddins = new List<COMAddIn>();
            try
            {
                // A separate, invisible Word instance opens the copy so the user's Word session
                // and its open source document stay untouched.
                app = new NetOffice.WordApi.Application();
                app.Visible = false;
                foreach (var addin in app.COMAddIns)
                {
                    // Only this add-in, matched by ProgId, is disconnected in the new instance so
                    // it does not react to the document being opened. Each one disconnected is
                    // recorded so the finally block can reconnect it.
                    if (addin.ProgId == WordAddinBase.Instance.ProgId)
                        try
                        {
                            if (addin.Connect)
                            {
                                addin.Connect = false;
                                disabledAddins.Add(addin);
                            }
                        }
                        catch
                        {
                        }
                }

                var wordDoc = app.Documents.Open(file);
                // Removes every content control the Word helper finds, then clears document
                // variables, which the Open XML pass leaves in place.
                WordHelper.DeleteContentControls(WordHelper.GetAllContentControls(wordDoc), wordDoc);
                ClearDocumentVariables(wordDoc);
                wordDoc.Save();

                wordDoc.Close(true);
                return true;
            }
            catch (Exception err)
            {
                Logger.LogHelper.LogErrMsg(err, "对word的操作失败");
                // A failure here is often caused by another Word process holding the file, which
                // is what the message asks the user to resolve.
                MessageBoxHelper.Show("导出失败,请关闭打开了该文档的其他WORD程序再重新尝试");
                return false;
            }
            finally
            {
                if (app != null)
                {
                    try
                    {
                        // Reconnecting comes before Quit, and each attempt and the shutdown
                        // swallow their errors so cleanup never replaces the original result or
                        // exception.
                        foreach (var addin in disabledAddins)
                        {
                            try
                            {
                                addin.Connect = true;
                            }
                            catch
                            {
                            }
                        }

                        app.Quit();
                        app.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// 删除文档变量，保留指定的两个变量
        /// </summary>
        private static void ClearDocumentVariables(Document document)
        {
            foreach (var v in document.Variables)
            {
                // Every variable is deleted except the two names listed here, which stay in the
                // exported document.
                if (v.Name != "COMPATIBILITY_LSDException" && v.Name != "MEN_LIST_ENCODINGS")
                    v.Delete();
            }
        }

        /// <summary>
        /// 选取要保存的文件名
        /// </summary>
        private static string SelectExportWordFileName(Document wordDoc)
        {
            var dlg = new SaveFileDialog();
            dlg.AddExtension = true;
            // The default extension and filter restrict the export to .htn files; for a source
            // named Report.docx the suggested name is Report.htn, in the source document's folder.
            dlg.DefaultExt = ".htn";
            dlg.OverwritePrompt = true;
            dlg.CheckFileExists = false;
            dlg.OverwritePrompt = true;
            dlg.InitialDirectory = wordDoc.Path;
            dlg.Title = "选择文件路径和名称";
            dlg.Filter = "自由软件国内通用电子报表|*.htn||";
            var fn = Path.GetFileNameWithoutExtension(wordDoc.Name);
            if (!string.IsNullOrEmpty(fn))
                dlg.FileName = string.Format("{0}.htn", fn);
            // The dialog reopens until the user cancels or picks a file that either does not exist
            // or is not open elsewhere, because the copy would fail on a locked target.
            while (dlg.ShowDialog() == DialogResult.OK)
            {
                var fileName = dlg.FileName;
                if (!File.Exists(fileName) || !WinAPI.IsFileOpened(fileName)) return fileName;
                MessageBoxHelper.Show("该文件已经被打开，请先关闭该文件", "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            // Reached only when the user cancels, which Export treats as ending the export.
            return null;
        }
    }
}
