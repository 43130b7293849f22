/*
 * Detects report documents whose checkboxes were lost when they were opened, and rebuilds them in
 * a numbered copy beside the original. TryCheckAndFix runs a series of cheap checks, then the live
 * scan in HasMissingCheckBoxs, and asks the user before calling Repair. Repair edits a temporary
 * copy of the saved file with the Open XML SDK: it restores the checkbox properties and collects
 * the groups that need rebuilding or cannot be fixed. If there is Word-side work, it reopens the
 * copy and hands those collections to Repair2, which rebuilds the groups through the Word object
 * model and comments on the failures.
 */
using Logger = PRILATO.Common.Utils.Logger;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Office2010.Word;
using Document = NetOffice.WordApi.Document;
using Office2010 = DocumentFormat.OpenXml.Office2010;

namespace GarteLix.Addin
{
    /// <summary>
    /// 修复复选框丢失问题。
    /// </summary>
    class CheckBoxFix
    {
        /// <summary>
        /// 修复情况：兼容模式打开 、 复选框丢失
        /// </summary>
        /// <param name="wordDoc"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)
        ]
        public static void TryCheckAndFix(Document wordDoc)
        {
            // Checks run from cheapest to most expensive, and any failed check returns quietly.
            // Any exception is only logged, so a failure here never blocks the user from opening
            // the document.
            try
            {
                //必须是报表
                if ( !DocumentInfo.Get(wordDoc).IsReport )
                    return;

                //如果本来就是2007及以下版本，不处理
                var ver = PRILATO.Common.WordAddin.WordHelper.GetVersionInt(wordDoc.Application);
                // A null version is not treated as old, so the check continues when the version
                // cannot be read.
                if ( ver != null && ver <= 12 )
                    return;

                //如果模板文件中不含复选框，则跳过
                if ( !HasCheckboxInTemplate(wordDoc) )
                    return;

                //如果打开后，没有发现复选框丢失，则跳过
                if ( !HasMissingCheckBoxs(wordDoc) )
                    return;

                //复选框丢失，询问是否要修复
                if ( MessageBoxHelper.Show(StringHelper.Get("CheckboxMissingFromOpen"), StringHelper.Get("CheckboxMissingTips")
                    , System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes )
                {
                    // A failed repair is logged and also reported to the user, because the user
                    // has already agreed to the repair at this point.
                    try
                    {
                        Repair(wordDoc);
                    }
                    catch ( Exception ex_repair )
                    {
                        Logger.LogHelper.LogErrMsg(ex_repair);
                        MessageBoxHelper.Show(StringHelper.Get("CheckboxRepairFailInOpen"));
                    }
                }
            }
            catch ( Exception ex )
            {
                Logger.LogHelper.LogErrMsg(ex);
            }
        }

        /// <summary>
        /// 看模板文件是否有复选框
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)
        ]
        private static bool HasCheckboxInTemplate(Document wordDoc)
        {
            // The template is found under the add-in's own folder, in a FormTemplate subfolder, by
            // the file name from the document's config; if that file is missing the method returns
            // false.
            string path = Path.Combine(DllPathHelper.GetDllLocation(), "FormTemplate", DocumentInfo.Get(wordDoc).Config.WordTemplateFileName);
            if ( File.Exists(path) )
            {
                // FileShare.ReadWrite lets the template be read even while another process has it
                // open for writing.
                using ( FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite) )
                {
                    // The package is opened read-only, and the check only looks for a Word 2010
                    // checkbox element in the main document part.
                    var doc = WordprocessingDocument.Open(fs, false);
                    //查找文档中是否有 SdtContentCheckBox 这个元素
                    var ccs = doc.MainDocumentPart.Document.Descendants<Office2010.Word.SdtContentCheckBox>();
                    if ( ccs.Any() )
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 判断是否有丢复选框
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)
        ]
        private static bool HasMissingCheckBoxs(Document wordDoc)
        {
            // The scan runs inside a ProcessTimer with a progress text, and works on a duplicate
            // proxy of the document, disposed at the end, rather than on wordDoc itself.
            using ( new ProcessTimer(typeof(Logger.LogHelper), StringHelper.Get("CheckboxMissingProcess"), 0) )
            {
                var dup_wordDoc = PRILATO.Common.WordAddin.WordHelper.DuplicateDocProxy(wordDoc);
                using ( dup_wordDoc )
                {
                    // The method returns true at the first checkbox or checkbox-group control
                    // whose range holds no control of type checkbox. It returns false only when
                    // every such control still has one, or when no such controls exist.
                    foreach ( ContentControl cc in PRILATO.Common.WordAddin.WordHelper.GetAllContentControls(dup_wordDoc) )
                    {
                        string tagValue = cc.Tag;

                        if ( !string.IsNullOrEmpty(tagValue) )
                        {
                            // Both the group prefix and the single-checkbox prefix are accepted,
                            // so a lone checkbox and a group are checked the same way.
                            if ( tagValue.StartsWith(PRILATO.Addin.Word.CheckBoxHandler.CheckBoxGroupTagFlag) || tagValue.StartsWith(PRILATO.Addin.Word.CheckBoxHandler.CheckBoxTagFlag) )
                            {
                                using ( Range r = cc.Range )
                                {
                                    //如果复选框内部一个 contentcontrol 都没有，则代表丢失
                                    if ( r.ContentControls.OfType<ContentControl>().Any(c => c.Type == WdContentControlType.wdContentControlCheckBox) )
                                    {
                                        // A healthy control only moves the scan on to the next
                                        // control; the result is decided only by a broken one or
                                        // by reaching the end.
                                        continue;
                                    }
                                    else
                                        return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 修复
        /// </summary>
        /// <param name="wordDoc"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)
        ]
        public static void Repair(Document wordDoc)
        {
            // The pattern from resources must yield four groups: groups 1 and 3 are the two state
            // values, and groups 2 and 4 are the two labels read further below.
            string pattern = StringHelper.Get("CheckboxRegex");
            //复制文档
            string tempPath = Path.GetTempFileName();
            // The compatibility mode is read from the open document before any change, and it
            // decides later whether the repaired copy is converted.
            bool needConver = wordDoc.CompatibilityMode == 12;
            // File.Copy copies the file on disk, so edits not yet saved in the open window are not
            // part of the repaired copy.
            File.Copy(wordDoc.FullName, tempPath, true);

            using ( new PRILATO.Common.WordAddin.HideReversions(wordDoc) )
            {
                // chbxIds maps a control ID to the data needed to rebuild that group in Repair2,
                // and ccidsCannotFix collects the IDs that will only get a comment. Both are
                // filled during the XML pass.
                Dictionary<string, CheckBoxInfo> chbxIds = new Dictionary<string, CheckBoxInfo>();
                List<string> ccidsCannotFix = new List<string>();

                // Live controls are looked up by ID so the text Word shows for a group can be
                // matched against the pattern.
                var ccs = PRILATO.Common.WordAddin.WordHelper.GetAllContentControlsDic(wordDoc);

                //替换标签.openxml
                using ( FileStream fs = new FileStream(tempPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None) )
                {
                    // The temp file is opened for writing with FileShare.None, so no other process
                    // can change it while the XML is edited.
                    var doc = WordprocessingDocument.Open(fs, true);
                    foreach ( var tag in doc.MainDocumentPart.Document.Descendants<DocumentFormat.OpenXml.Wordprocessing.Tag>() )
                    {
                        if ( tag.Val.HasValue )
                        {
                            // Only group tags, matched by prefix, and single checkboxes whose tag
                            // equals the checked or unchecked value are handled.
                            if ( tag.Val.Value.StartsWith(PRILATO.Addin.Word.CheckBoxHandler.CheckBoxGroupTagFlag)
                                    || tag.Val.Value == PRILATO.Addin.Word.CheckBoxHandler.CheckBoxTagChecked
                                    || tag.Val.Value == PRILATO.Addin.Word.CheckBoxHandler.CheckBoxTagUnChecked )
                            {
                                SdtElement checkboxOrCheckboxGroup = null;
                                try
                                {
                                    // A tag sits in the properties of an SDT, so its grandparent
                                    // is the control; the empty catch lets a detached tag be
                                    // skipped.
                                    checkboxOrCheckboxGroup = tag.Parent.Parent as SdtElement;
                                }
                                catch
                                {
                                }
                                if ( checkboxOrCheckboxGroup != null )
                                {
                                    //查找checkbox
                                    if ( tag.Val.Value.StartsWith(PRILATO.Addin.Word.CheckBoxHandler.CheckBoxGroupTagFlag) )
                                    {
                                        // The first SdtId under the group is turned into the live
                                        // control ID; if no live control has that ID, the group is
                                        // not analysed, but its check characters are still handled
                                        // below.
                                        var sdtid = checkboxOrCheckboxGroup.Descendants<SdtId>().FirstOrDefault();
                                        if ( sdtid != null )
                                        {
                                            string ccid = PRILATO.Common.WordAddin.SdtIdHelper.ConvertSdtIdValToCCId(sdtid.Val);

                                            ContentControl cc;
                                            // The using statement is the body of the if, so the
                                            // range is only taken and disposed when the control
                                            // exists.
                                            if ( ccs.TryGetValue(ccid, out cc) )
                                            using ( var r = cc.Range )
                                            {
                                                //解析复选框标签
                                                var m = System.Text.RegularExpressions.Regex.Match(r.Text, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                                // A group whose text does not match the pattern is
                                                // marked as unfixable, and continue moves to the
                                                // next tag, which also skips the check-character
                                                // pass for this element.
                                                if ( !m.Success )
                                                {
                                                    ccidsCannotFix.Add(cc.ID);
                                                    continue;
                                                }

                                                //复选框内容丢失的。rxsdt组内检查
                                                if ( checkboxOrCheckboxGroup.Descendants<SdtElement>().Count() != 4 )
                                                {
                                                    var ccInner = r.ContentControls.OfType<ContentControl>().FirstOrDefault();
                                                    // A group is only rebuilt if its first inner control
                                                    // carries the checkbox tag prefix. That tag is kept
                                                    // so the rebuilt group can be given it again; any
                                                    // other case is marked as unfixable.
                                                    if ( ccInner != null && ccInner.Tag != null && ccInner.Tag.StartsWith(PRILATO.Addin.Word.CheckBoxHandler.CheckBoxTagFlag) )
                                                    {
                                                        string tag2 = ccInner.Tag;
                                                        wordDoc.Range(r.Start, r.Start);

                                                        string val1 = m.Groups[1].Value;
                                                        string val2 = m.Groups[3].Value;
                                                        bool? isChecked = null;
                                                        // The state comes from the two value groups: for
                                                        // example, first value "y" gives true, first "N"
                                                        // with second "Y" gives false, and neither marked
                                                        // leaves null.
                                                        if ( string.Equals(val1, "Y", StringComparison.OrdinalIgnoreCase) || val1 == PRILATO.Addin.Word.CheckBoxHandler.CheckBoxTagChecked )
                                                            isChecked = true;
                                                        else if ( string.Equals(val2, "Y", StringComparison.OrdinalIgnoreCase) || val2 == PRILATO.Addin.Word.CheckBoxHandler.CheckBoxTagChecked )
                                                            isChecked = false;

                                                        CheckBoxInfo chbxInfo = new CheckBoxInfo()
                                                        {
                                                            ChbxId = ccid,
                                                            CheckStatus = isChecked,
                                                            Label1 = m.Groups[2].Value,
                                                            Label2 = m.Groups[4].Value,
                                                            Tag = tag2
                                                        };
                                                        // The indexer overwrites, so if the same control ID
                                                        // is found twice the last data found is kept.
                                                        chbxIds[ccid] = chbxInfo;
                                                    }
                                                    else
                                                    {
                                                        ccidsCannotFix.Add(cc.ID);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    //处理checkbox里的对号字符。  sdt 里的 t (字符)
                                    foreach ( var t in checkboxOrCheckboxGroup.Descendants<DocumentFormat.OpenXml.Wordprocessing.Text>() )
                                    {
                                        string txt = t.Text;
                                        if ( string.Equals(txt, "Y", StringComparison.OrdinalIgnoreCase)
                                            || string.Equals(txt, PRILATO.Addin.Word.CheckBoxHandler.CheckboxChar, StringComparison.OrdinalIgnoreCase)
                                            || txt == PRILATO.Addin.Word.CheckBoxHandler.CheckBoxTagChecked
                                            || txt == PRILATO.Addin.Word.CheckBoxHandler.CheckBoxTagUnChecked )
                                        {
                                            SdtElement checkbox = null;
                                            try
                                            {
                                                // The text node's parent is a run. A run inside a
                                                // tracked insertion sits one level deeper, so the
                                                // SDT is found four levels up instead of three; the
                                                // empty catch skips nodes whose chain ends early.
                                                if ( t.Parent.Parent is InsertedRun )
                                                    checkbox = t.Parent.Parent.Parent.Parent as SdtElement;
                                                else
                                                    checkbox = t.Parent.Parent.Parent as SdtElement;
                                            }
                                            catch
                                            {
                                            }

                                            if ( checkbox != null )
                                            {
                                                //恢复checkbox控件特有元素
                                                var prop = checkbox.Descendants<SdtProperties>().FirstOrDefault();
                                                // Checkbox properties are only added when the SDT
                                                // has properties and no checkbox element yet, so a
                                                // checkbox that still has them is never changed.
                                                if ( prop != null && !prop.Elements<SdtContentCheckBox>().Any() )
                                                {
                                                    SdtContentCheckBox chkbox = new SdtContentCheckBox();

                                                    Office2010.Word.Checked chk = null;
                                                    // Only "Y", in any case, or the checked value count
                                                    // as checked. The checkbox character and the
                                                    // unchecked value both give an unchecked box, and
                                                    // the text is rewritten to the matching tag value so
                                                    // it agrees with the new state.
                                                    if ( string.Equals(txt, "Y", StringComparison.OrdinalIgnoreCase) || txt == PRILATO.Addin.Word.CheckBoxHandler.CheckBoxTagChecked )
                                                    {
                                                        chk = new Office2010.Word.Checked() { Val = Office2010.Word.OnOffValues.One };
                                                        t.Text = PRILATO.Addin.Word.CheckBoxHandler.CheckBoxTagChecked;
                                                    }
                                                    else
                                                    {
                                                        chk = new Office2010.Word.Checked() { Val = Office2010.Word.OnOffValues.Zero };
                                                        t.Text = PRILATO.Addin.Word.CheckBoxHandler.CheckBoxTagUnChecked;
                                                    }

                                                    // The checked and unchecked glyphs are stored as hex
                                                    // code points with a symbol font, which is how the
                                                    // Word 2010 checkbox properties record them.
                                                    Office2010.Word.CheckedState chkState = new Office2010.Word.CheckedState()
                                                    {
                                                        Font = "Segoe UI Symbol",
                                                        Val = "2611"
                                                    };

                                                    Office2010.Word.UncheckedState unchkState = new Office2010.Word.UncheckedState()
                                                    {
                                                        Font = "Segoe UI Symbol",
                                                        Val = "2610"
                                                    };

                                                    // The state, then the checked glyph, then the
                                                    // unchecked glyph are added in that order before the
                                                    // block joins the SDT properties.
                                                    chkbox.Append(chk);
                                                    chkbox.Append(chkState);
                                                    chkbox.Append(unchkState);

                                                    prop.Append(chkbox);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The application version in the extended properties is set to the running
                    // Word's version; the copy is skipped if that property is absent.
                    var ext_version = doc.ExtendedFilePropertiesPart.Properties.Descendants<DocumentFormat.OpenXml.ExtendedProperties.ApplicationVersion>().FirstOrDefault();
                    if ( ext_version != null )
                    {
                        ext_version.Text = wordDoc.Application.Version;
                    }

                    //保存
                    doc.Package.Flush();
                    // The changed main part and extended properties are saved explicitly, and
                    // Close releases the package before the temp file is copied.
                    doc.MainDocumentPart.Document.Save();
                    doc.ExtendedFilePropertiesPart.Properties.Save();
                    doc.Close();
                }

                // The new name is checked to be free, so the copy below does not hit an existing
                // file.
                var newFile = GetNewFileName(wordDoc);
                File.Copy(tempPath, newFile);
                // A failure to delete the temp file is ignored, because the repaired copy already
                // exists.
                try
                {
                    //删除临时文件
                    File.Delete(tempPath);
                }
                catch
                {
                }

                // Word only has to open the copy when it must be converted, groups must be
                // rebuilt, or failures must be commented. Otherwise the copy is just launched
                // below.
                if ( needConver || chbxIds.Count > 0 || ccidsCannotFix.Count > 0 )
                {
                    try
                    {
                        // This flag is set for the duration of the open and cleared in finally,
                        // even when an exception or return leaves the block.
                        OpenOrNewDocumentHandler.SkipProcess = true;

                        using ( new PRILATO.Common.WordAddin.WordAppLockScreen() )
                        {
                            using ( Document dup_wordDoc = wordDoc.Application.Documents.Open(newFile) )
                            {
                                if ( needConver )
                                {
                                    try
                                    {
                                        // A failed conversion is ignored, so the checkbox repair
                                        // and the save still run.
                                        dup_wordDoc.Convert();
                                    }
                                    catch
                                    {
                                    }
                                }
                                if ( chbxIds.Count > 0 || ccidsCannotFix.Count > 0 )
                                {
                                    // Repair2 may add more IDs to ccidsCannotFix, so the count
                                    // reported below includes groups whose rebuild failed.
                                    Repair2(dup_wordDoc, chbxIds, ccidsCannotFix);
                                }

                                //保存
                                dup_wordDoc.Save();

                                if ( ccidsCannotFix.Count > 0 )
                                {
                                    // The copy is activated first so the message about unfixable
                                    // checkboxes appears over the document it refers to.
                                    dup_wordDoc.Activate();
                                    MessageBoxHelper.Show(string.Format(StringHelper.Get("CheckboxRepairIncomplete"), ccidsCannotFix.Count));
                                }

                                // Checkbox event handling is attached to the copy because it was
                                // opened while the open handler was being skipped.
                                PRILATO.Common.WordAddin.CheckBoxHandler.AttachDocEvents(dup_wordDoc);
                            }
                        }
                        // Both success and a logged failure return here, so the copy is never also
                        // launched by the shell.
                        return;
                    }
                    catch ( Exception ex_repair2 )
                    {
                        Logger.LogHelper.LogErrMsg(ex_repair2);
                        return;
                    }
                    finally
                    {
                        OpenOrNewDocumentHandler.SkipProcess = false;
                    }
                }
                // The copy is opened through the shell's file association, not through this Word
                // instance.
                System.Diagnostics.Process.Start(newFile);
            }
        }

        /// <summary>
        /// 修复.insert contentcontrol
        /// </summary>
        /// <param name="wordDoc"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)
        ]
        private static void Repair2(Document wordDoc, Dictionary<string, CheckBoxInfo> chbxIds, IList<string> ccidsCannotFix)
        {
            // The undisposed wrappers hide revisions and pause change tracking while groups are
            // deleted and inserted, and they are undone in reverse order on exit.
            using ( new PRILATO.Common.WordAddin.HideReversions(wordDoc) )
            {
                using ( new PRILATO.Common.WordAddin.TurnoffTrackVersion(wordDoc) )
                {
                    using ( new TurnOffContentControlAddFobidden() )
                    {
                        // IDs are looked up again in this document; IDs that are no longer present
                        // are skipped without a comment.
                        var ccs = PRILATO.Common.WordAddin.WordHelper.GetAllContentControlsDic(wordDoc);

                        //恢复checkbox
                        foreach ( var ccInfo in chbxIds )
                        {
                            var ccid = ccInfo.Key;

                            ContentControl cc;
                            if ( ccs.TryGetValue(ccid, out cc) )
                            {
                                using ( Range r = cc.Range )
                                {
                                    try
                                    {
                                        // The broken control is deleted first, and a fresh group
                                        // is then inserted into its range with the saved labels,
                                        // state and inner tag.
                                        PRILATO.Common.WordAddin.WordHelper.DeleteContentControl(cc);
                                        string tag;
                                        PRILATO.Common.WordAddin.CheckBoxHandler.InsertCheckboxGroup(r, ccInfo.Value.Label1, ccInfo.Value.Label2, ccInfo.Value.CheckStatus, out tag, ccInfo.Value.Tag);
                                    }
                                    catch ( Exception ex )
                                    {
                                        Logger.LogHelper.LogErrMsg(ex);
                                        // A failed rebuild moves the ID into the unfixable list,
                                        // so the loop below still leaves a comment on it.
                                        ccidsCannotFix.Add(ccid);
                                    }
                                }
                            }
                        }

                        //无法恢复的，加评论
                        foreach ( var ccidCannotFix in ccidsCannotFix )
                        {
                            ContentControl cc;
                            if ( ccs.TryGetValue(ccidCannotFix, out cc) )
                            {
                                using ( Range r = cc.Range )
                                {
                                    try
                                    {
                                        // The comment is anchored to an empty range at the
                                        // control's start so it marks the position and covers no
                                        // text.
                                        Range r2 = wordDoc.Range(r.Start, r.Start);
                                        wordDoc.Comments.Add(r2, StringHelper.Get("CheckboxRetainFailComment"));
                                    }
                                    catch ( Exception ex )
                                    {
                                        Logger.LogHelper.LogErrMsg(ex);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取新文件名
        /// </summary>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)
        ]
        private static string GetNewFileName(Document wordDoc)
        {
            // The name is built from the document's folder, base name and extension, with a
            // counter from a resource format string.
            string fullName = wordDoc.FullName;
            string path = Path.GetDirectoryName(fullName);
            string fileName = Path.GetFileNameWithoutExtension(fullName);
            string extName = Path.GetExtension(fullName);
            // The counter starts at 1 and goes up until no file with that name exists in the
            // folder; for example, with names for 1 and 2 already present, 3 is returned.
            int i = 1;
            string newName = Path.Combine(path, string.Format(StringHelper.Get("CheckboxRepairFileName"), fileName, i, extName));
            while ( System.IO.File.Exists(newName) )
            {
                i += 1;
                newName = Path.Combine(path, string.Format(StringHelper.Get("CheckboxRepairFileName"), fileName, i, extName));
            }
            return newName;
        }

        /// <summary>
        /// Holds one group's rebuild data, gathered by Repair from the Open XML pass and consumed
        /// by Repair2.
        /// </summary>
        class CheckBoxInfo
        {
            public string ChbxId;
            /// <summary>
            /// True means the first option was marked and false the second; null means neither was.
            /// </summary>
            public bool? CheckStatus;
            public string Label1;
            public string Label2;
            /// <summary>
            /// Tag holds the inner checkbox control's tag, which is passed on when the group is
            /// reinserted.
            /// </summary>
            public string Tag;
        }
    }
}
