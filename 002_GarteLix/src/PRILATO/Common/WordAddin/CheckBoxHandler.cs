/*
 * Inserts checkbox and radio-button content controls into Word documents, binds each checkbox's
 * Checked state to a record in the add-in's custom XML part, and keeps at most one box per group
 * checked. The insert methods build a locked rich-text wrapper around checkboxes and their labels,
 * add one CheckBoxStatus record per checkbox with the wrapper's ID as group name, save the status,
 * then map each box to its record. Document events attached through RegisterEvent and
 * AttachDocEvents repair or remove records as controls are added, entered or deleted. When Word
 * writes a new Checked value into the part, Part_NodeAfterReplaceEvent unchecks the group's other
 * checked boxes and raises CheckBoxStatusChanged. The static flags TurnOn, SkipEventHandle and
 * selfUpdating decide whether these handlers act.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using PRILATO.Common.Handler;

using PRILATO.Common.Utils.Logger;
using NetOffice.WordApi.Enums;
using System.Text.RegularExpressions;
using PRILATO.Common.Utils;
using PRILATO.Common.DAL.BLModel;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// 处理文档中该插件生成的checkbox和radiobutton（含排他/互斥设定）：插入、映射到自定义xml以及勾选状态同步。
    /// </summary>
    static class CheckBoxHandler
    {
        /// <summary>
        /// Tag of the rich-text control that wraps a dynamic checkbox and its option label.
        /// </summary>
        internal const string CC_SDTPR_WRAPPING_ATTRIBUTE_VALUE = "CheckBoxWrapper";

        /// <summary>
        /// Raised from Part_NodeAfterReplaceEvent after a box was checked and another in its group
        /// was unchecked; the args hold the two controls ordered by document position, earlier one
        /// first.
        /// </summary>
        internal static CheckBoxStatusChangedEvent CheckBoxStatusChanged;

        /// <summary>
        /// Set true at the end of RegisterEvent and false at the start of UnregisterEvent; the
        /// delete and enter handlers return at once while it is false, but the XML replace handler
        /// does not check it.
        /// </summary>
        public static bool TurnOn = false;
        /// <summary>
        /// While true, Part_NodeAfterReplaceEvent returns without acting, so bound values can
        /// change without group exclusion being applied.
        /// </summary>
        public static bool SkipEventHandle = false;

        private static string Pattern_XPath = @"/CheckboxStatus/Checkbox\[@ID=""(.*)""\]/@Checked";

        /// <summary>
        /// Hooks the document that is active now, then the open and new-document events so
        /// documents that appear later get the same handlers; TurnOn is set last, after all hooks
        /// are in place.
        /// </summary>
        public static void RegisterEvent()
        {
            LogHelper.LogDebugMsg("开始线程");
            NetOffice.WordApi.Application existingApplication = NetOffice.WordApi.GlobalHelperModules.GlobalModule.Application;

            Document doc = WordHelper.TryGetActiveWordDocument(existingApplication);

            // With no active document only the application-level events are attached here.
            if (doc != null)
            {
                AttachDocEvents(doc);
            }

            existingApplication.DocumentOpenEvent += Application_DocumentOpenEvent;
            existingApplication.NewDocumentEvent += Application_NewDocumentEvent;

            TurnOn = true;
        }

        /// <summary>
        /// Clearing TurnOn first makes handlers already attached to open documents stop acting;
        /// only the application-level subscriptions are removed, and the application proxy is
        /// disposed by the using block.
        /// </summary>
        public static void UnregisterEvent()
        {
            TurnOn = false;
            using (NetOffice.WordApi.Application existingApplication = NetOffice.WordApi.GlobalHelperModules.GlobalModule.Application)
            {
                existingApplication.DocumentOpenEvent -= Application_DocumentOpenEvent;
                existingApplication.NewDocumentEvent -= Application_NewDocumentEvent;
            }
        }

        
        private static void Application_NewDocumentEvent(NetOffice.WordApi.Document doc)
        {
            AttachDocEvents(doc);
        }

       
        private static void Application_DocumentOpenEvent(Document doc)
        {
            AttachDocEvents(doc);
        }

        
        /// <summary>
        /// Safe to call repeatedly for the same document; the insert methods call it after every
        /// successful insert as well as on open and new-document events.
        /// </summary>
        public static void AttachDocEvents(Document doc)
        {
            // Works on a duplicate proxy so the finally block can release it without disposing the
            // caller's document object.
            doc = WordHelper.DuplicateDocProxy(doc);

            try
            {
                // Each handler is removed before it is added so repeated calls leave exactly one
                // subscription instead of stacking duplicates.
                doc.ContentControlOnEnterEvent -= Doc_ContentControlOnEnterEvent;
                doc.ContentControlOnEnterEvent += Doc_ContentControlOnEnterEvent;

                doc.ContentControlBeforeDeleteEvent -= Doc_ContentControlBeforeDeleteEvent;
                doc.ContentControlBeforeDeleteEvent += Doc_ContentControlBeforeDeleteEvent;

                doc.ContentControlAfterAddEvent -= Doc_ContentControlAfterAddEvent;
                doc.ContentControlAfterAddEvent += Doc_ContentControlAfterAddEvent;

                // Only the first part in the add-in namespace gets the replace handler; if none
                // exists yet nothing is hooked, which is why the insert methods call this again
                // after saving status.
                CustomXMLPart part =
                    doc.CustomXMLParts.SelectByNamespace(Common.NamespaceURI_HRReportAddin).FirstOrDefault();

                if (part != null)
                {
                    part.NodeAfterReplaceEvent -= Part_NodeAfterReplaceEvent;
                    part.NodeAfterReplaceEvent += Part_NodeAfterReplaceEvent;
                }

                LogHelper.LogDebugMsg("完成附加事件");
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
            }
            finally
            {
                // False is passed so the event subscriptions made above are kept when the
                // duplicate proxy is released.
                doc.Dispose(false);
            }
        }

        /// <summary>
        /// Handles a checkbox added inside another control, such as a copied one, whose mapping
        /// points into the add-in part at an XPath that does not contain its own ID; that mapping
        /// belongs to another box's record, so it is deleted to stop the new box mirroring it.
        /// Errors are swallowed.
        /// </summary>
        private static void Doc_ContentControlAfterAddEvent(ContentControl newContentControl, bool inUndoRedo)
        {
            LogHelper.LogDebugMsg("Doc_ContentControlAfterAddEvent");
            try
            {
                // The event argument proxy is disposed when the handler finishes.
                using (newContentControl)
                {
                    if (newContentControl.Type == WdContentControlType.wdContentControlCheckBox)
                    {
                        using (new ProcessTimer(typeof(LogHelper), "Doc_ContentControlAfterAddEvent"))
                        {
                            // Free-standing checkboxes are ignored; only boxes inside a wrapper
                            // are handled here.
                            ContentControl parentCC = newContentControl.ParentContentControl;

                            if (parentCC == null) return;

                            if (newContentControl.XMLMapping.IsMapped)
                            {
                                if (newContentControl.XMLMapping.CustomXMLPart != null
                                    && (newContentControl.XMLMapping.CustomXMLPart.NamespaceURI
                                            == Common.NamespaceURI_HRReportAddin))
                                {
                                    if (!string.IsNullOrEmpty(newContentControl.XMLMapping.XPath))
                                    {
                                        if (!newContentControl.XMLMapping.XPath.Contains(newContentControl.ID))
                                        {
                                            newContentControl.XMLMapping.Delete();

                                            // The tag is cleared only outside undo and redo, so
                                            // undoing or redoing does not lose a tag.
                                            if (!inUndoRedo)
                                            {
                                                newContentControl.Tag = string.Empty;
                                            }

                                            LogHelper.LogDebugMsg("deleting mapping,cc id={0}", newContentControl.ID);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Removes the deleted checkbox's Checkbox element from the add-in part so status stops
        /// holding a record for it; nothing happens without a part or a matching element, and
        /// errors are swallowed.
        /// </summary>
        private static void Doc_ContentControlBeforeDeleteEvent(ContentControl oldContentControl, bool inUndoRedo)
        {
            try
            {
                if (TurnOn == false) return;

                if (oldContentControl.Type == WdContentControlType.wdContentControlCheckBox)
                {
                    using (Range oldRange = oldContentControl.Range)
                    {
                        CustomXMLPart part =
                        oldRange.Document.CustomXMLParts.SelectByNamespace(Common.NamespaceURI_HRReportAddin)
                            .FirstOrDefault();

                        if (part == null) return;

                        // Same element path as the mapping XPath, without the trailing /@Checked,
                        // so the whole element is selected.
                        string xpath = string.Format(@"/CheckboxStatus/Checkbox[@ID=""{0}""]", oldContentControl.ID);

                        CustomXMLNode node = part.SelectSingleNode(xpath);

                        if (node != null)
                        {
                            node.Delete();
                        }
                    }

                }
            }
            catch{ }
        }

        
        /// <summary>
        /// Lazily repairs a wrapped checkbox when the user enters it: if it is not already mapped
        /// to its own record, a record and mapping are created for it and for each paired checkbox,
        /// so boxes whose binding was lost or never made regain group exclusion.
        /// </summary>
        private static void Doc_ContentControlOnEnterEvent(ContentControl contentControl)
        {
            try
            {
                using (new ProxyCountLogger("Doc_ContentControlOnEnterEvent", ProxyCountLogger.Option.WhenCountIncreased))
                {
                    using (contentControl)
                    {
                        if (TurnOn == false) return;

                        // Returns while Application.ScreenUpdating is false.
                        if (!WordAddinBase.Instance.Application.ScreenUpdating) return;

                        if (contentControl.Type == WdContentControlType.wdContentControlCheckBox)
                        {
                            using (new ProcessTimer(typeof(LogHelper), "Doc_ContentControlOnEnterEvent"))
                            {
                                ContentControl parentCC = contentControl.ParentContentControl;

                                if (parentCC == null) return;

                                // A box already mapped into the add-in part at an XPath containing
                                // its ID is treated as set up and left alone.
                                if (contentControl.XMLMapping.IsMapped)
                                {
                                    if (contentControl.XMLMapping.CustomXMLPart != null
                                        && (contentControl.XMLMapping.CustomXMLPart.NamespaceURI
                                                == Common.NamespaceURI_HRReportAddin))
                                    {
                                        if (!string.IsNullOrEmpty(contentControl.XMLMapping.XPath))
                                        {
                                            if (contentControl.XMLMapping.XPath.Contains(contentControl.ID))
                                            {
                                                return;
                                            }
                                        }
                                    }
                                }

                                Document doc = contentControl.Range.Document;

                                // The in-memory list is updated alongside the XML so later lookups
                                // in this call, such as those for paired boxes, see new records;
                                // the status object itself is not saved here.
                                CheckBoxStatus status = CheckBoxStatus.GetFromDoc(doc, true);

                                CheckBoxStatus.CheckBoxInfo existing = status.CheckBoxs.FirstOrDefault(c => c.CCId == contentControl.ID);

                                CustomXMLPart part = doc.CustomXMLParts.SelectByNamespace(Common.NamespaceURI_HRReportAddin).FirstOrDefault();

                                // New records are appended straight under the /CheckboxStatus root
                                // of the part.
                                CustomXMLNode node = part.SelectSingleNode("/CheckboxStatus");

                                if (existing == null)
                                {
                                    status.CheckBoxs.Add(new CheckBoxStatus.CheckBoxInfo()
                                    {
                                        CCId = contentControl.ID,
                                        GroupName = parentCC.ID,
                                        IsChecked = contentControl.Checked
                                    });

                                    // Checked is formatted through bool.ToString as True or False,
                                    // which bool.TryParse in the replace handler accepts.
                                    node.AppendChildSubtree(string.Format(
                                        @"<Checkbox ID=""{0}"" GroupName=""{1}"" Checked=""{2}""/>",
                                        contentControl.ID,
                                        parentCC.ID,
                                        contentControl.Checked));
                                }

                                string xpath = string.Format(@"/CheckboxStatus/Checkbox[@ID=""{0}""]/@Checked",
                                    contentControl.ID);

                                string prefixMapping = string.Format(@"xmlns:ns0='{0}'", Common.NamespaceURI_HRReportAddin);

                                using (XMLMapping mapping = contentControl.XMLMapping)
                                {
                                    // Remaps only when unmapped or bound to another XPath, so
                                    // entering a correctly bound box does not rewrite its mapping.
                                    if (mapping.IsMapped == false || mapping.XPath != xpath)
                                    {
                                        mapping.SetMapping(xpath, prefixMapping, part);

                                        LogHelper.LogDebugMsg("Mapping generated,ccid={0}", contentControl.ID);
                                    }
                                }

                                // Records created for paired boxes take the entered box's parent
                                // ID as group name, the same as the entered box.
                                List<ContentControl> pairedCkbxs = GetPairedCheckboxs(contentControl);

                                foreach (var pairedChbx in pairedCkbxs)
                                {
                                    existing = status.CheckBoxs.FirstOrDefault(c => c.CCId == pairedChbx.ID);

                                    if (existing == null)
                                    {
                                        status.CheckBoxs.Add(new CheckBoxStatus.CheckBoxInfo()
                                        {
                                            CCId = pairedChbx.ID,
                                            GroupName = parentCC.ID,
                                            IsChecked = pairedChbx.Checked
                                        });

                                        node.AppendChildSubtree(string.Format(
                                        @"<Checkbox ID=""{0}"" GroupName=""{1}"" Checked=""{2}""/>",
                                        pairedChbx.ID,
                                        parentCC.ID,
                                        pairedChbx.Checked));
                                    }

                                    xpath = string.Format(@"/CheckboxStatus/Checkbox[@ID=""{0}""]/@Checked", pairedChbx.ID);

                                    using (XMLMapping mapping = pairedChbx.XMLMapping)
                                    {
                                        if (mapping.IsMapped == false || mapping.XPath != xpath)
                                        {
                                            mapping.SetMapping(xpath, prefixMapping, part);

                                            LogHelper.LogDebugMsg("Mapping generated,ccid={0}", pairedChbx.ID);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        
        /// <summary>
        /// Ensures each wrapped checkbox in the range has a status record and rebinds boxes whose
        /// mapping points at a different XPath; unlike the enter handler, an unmapped box stays
        /// unmapped, and only one partner per box is looked up, through GetPairedCheckbox.
        /// </summary>
        public static void AddMap(Range range)
        {
            Document doc = range.Document;

            List<ContentControl> ccs = new List<ContentControl>();

            foreach (ContentControl cc in range.ContentControls)
            {
                if (cc.Type == WdContentControlType.wdContentControlCheckBox)
                {
                    ccs.Add(cc);
                }
            }

            // Returns before touching the document's status or part when the range holds no
            // checkbox.
            if (ccs.Count == 0) return;

            // Status is read with false here, whereas the enter handler and insert methods pass
            // true.
            CheckBoxStatus status = CheckBoxStatus.GetFromDoc(doc, false);

            CustomXMLPart part = doc.CustomXMLParts.SelectByNamespace(Common.NamespaceURI_HRReportAddin).FirstOrDefault();

            CustomXMLNode node = part.SelectSingleNode("/CheckboxStatus");

            foreach (ContentControl contentControl in ccs)
            {
                CheckBoxStatus.CheckBoxInfo existing = status.CheckBoxs.FirstOrDefault(c => c.CCId == contentControl.ID);

                ContentControl parentCC = contentControl.ParentContentControl;

                // Checkboxes outside any wrapper have no group and are skipped.
                if (parentCC == null)
                {
                    continue;
                }

                if (existing == null)
                {
                    status.CheckBoxs.Add(new CheckBoxStatus.CheckBoxInfo()
                    {
                        CCId = contentControl.ID,
                        GroupName = parentCC.ID,
                        IsChecked = contentControl.Checked
                    });

                    node.AppendChildSubtree(string.Format(
                        @"<Checkbox ID=""{0}"" GroupName=""{1}"" Checked=""{2}""/>",
                        contentControl.ID,
                        parentCC.ID,
                        contentControl.Checked));
                }

                // 采用MSDN http://msdn.microsoft.com/en-us/library/ms414567.aspx 上面建议的做法，
                // 附件自定义xml和checkbox某个属性
                string xpath = string.Format(@"/CheckboxStatus/Checkbox[@ID=""{0}""]/@Checked", contentControl.ID);

                string prefixMapping = string.Format(@"xmlns:ns0='{0}'", Common.NamespaceURI_HRReportAddin);

                using (XMLMapping mapping = contentControl.XMLMapping)
                {
                    // Both conditions are needed: the mapping is rewritten only for an
                    // already-mapped box whose XPath differs.
                    if (mapping.IsMapped && mapping.XPath != xpath)
                    {
                        mapping.SetMapping(xpath, prefixMapping, part);
                    }
                }

                // GetPairedCheckbox finds a partner only in a two-way group wrapper; radio-button
                // siblings are not found here.
                ContentControl pairedChbx = GetPairedCheckbox(contentControl);

                if (pairedChbx != null)
                {
                    existing = status.CheckBoxs.FirstOrDefault(c => c.CCId == pairedChbx.ID);

                    if (existing == null)
                    {
                        status.CheckBoxs.Add(new CheckBoxStatus.CheckBoxInfo()
                        {
                            CCId = pairedChbx.ID,
                            GroupName = parentCC.ID,
                            IsChecked = pairedChbx.Checked
                        });

                        node.AppendChildSubtree(string.Format(
                            @"<Checkbox ID=""{0}"" GroupName=""{1}"" Checked=""{2}""/>",
                            pairedChbx.ID,
                            parentCC.ID,
                            pairedChbx.Checked));
                    }

                    xpath = string.Format(@"/CheckboxStatus/Checkbox[@ID=""{0}""]/@Checked", pairedChbx.ID);

                    using (XMLMapping mapping = pairedChbx.XMLMapping)
                    {
                        if (mapping.IsMapped && mapping.XPath != xpath)
                        {
                            mapping.SetMapping(xpath, prefixMapping, part);
                        }
                    }
                 }
            }
        }

        /// <summary>
        /// Set while Part_NodeAfterReplaceEvent runs; unchecking other boxes makes Word write their
        /// bound values back into the part, and the flag makes those nested replace events return
        /// at once. It is one static flag shared by all documents.
        /// </summary>
        private static bool selfUpdating = false;

        /// <summary>
        /// 注意1：CustomXML文档特别强调“勾选状态只受Word的
        /// 数据绑定机制影响，而且影响是立竿见影的”，但是api里面的
        /// ContentControl.Checked.Set第二参数的时候，只管更新控件自身，不会修改绑定并且触
        /// 发“NodeAfterReplaceEvent ”事件，所以必须主动更新XML。因为根据细化的需求，
        /// 不需要在那里直接Checked控件状态，所以去掉那些代码。。
        /// 注意2：ContentControl.XMLMapping.CheckChildNodes 这个API每次调用会触发Customer Part.NodeAfterReplaceEvent
        /// 事件，所以必须做检查，这样更安全。
        /// </summary>
        /// <param name="OldNode"></param>
        /// <param name="NewNode"></param>
        /// <param name="InUndoRedo"></param>
        private static void Part_NodeAfterReplaceEvent(CustomXMLNode OldNode, CustomXMLNode NewNode,
            bool InUndoRedo)
        {

            using (new ProxyCountLogger("Part_NodeAfterReplaceEvent", ProxyCountLogger.Option.WhenCountIncreased))
            {
                using (OldNode)
                {
                    using (NewNode)
                    {
                        // Checked before the try block, so a nested event leaves selfUpdating
                        // untouched and the outer call's finally clears it.
                        if (selfUpdating || SkipEventHandle)
                        {
                            return;
                        }

                        var doc = OldNode.OwnerDocument as Document;

                        try
                        {
                            selfUpdating = true;

                            string xpath = NewNode.XPath;

                            string newValue = NewNode.NodeValue;

                            // A node whose path does not fit the pattern, or whose value is not a
                            // boolean, is ignored.
                            var match = Regex.Match(xpath, Pattern_XPath);

                            bool newStatus;


                            if (match.Success && bool.TryParse(newValue, out newStatus))
                            {
                                // Only a change to True acts; a change to False is neither saved
                                // to the status record nor passed on to other boxes.
                                if (newStatus == true)
                                {
                                    string ccid = match.Groups[1].Value;

                                    CheckBoxStatus statuses = CheckBoxStatus.GetFromDoc(doc, false);

                                    var existing = statuses.CheckBoxs.FirstOrDefault(c => c.CCId == ccid);

                                    // A box with no status record is not part of any group, so
                                    // nothing else is touched.
                                    if (existing != null)
                                    {
                                        // Lookup of the document's content controls by ID, used
                                        // both to uncheck group members and to find the current
                                        // box.
                                        Dictionary<string, ContentControl> dic = WordHelper.GetAllContentControlsDic(doc);

                                        // The record is saved back to the document, so the group
                                        // still excludes after the report is saved and reopened.
                                        existing.IsChecked = newStatus;
                                        statuses.SaveToWord(doc);

                                        // Group members come from the status records, not from the
                                        // document layout: every other record with the same group
                                        // name.
                                        var groupCCs = statuses.CheckBoxs.Where(c => c.GroupName == existing.GroupName && c.CCId != existing.CCId);

                                        ContentControl contentControlToUnchecked = null;

                                        foreach (CheckBoxStatus.CheckBoxInfo info in groupCCs)
                                        {
                                            // Only members that still exist in the document and
                                            // are recorded as checked are unchecked; e.g. in a
                                            // group with A recorded checked and B, checking B
                                            // saves B as True and sets A.Checked to false.
                                            if (dic.TryGetValue(info.CCId, out contentControlToUnchecked) && info.IsChecked == true)
                                            {
                                                contentControlToUnchecked.Checked = false;
                                            }
                                        }

                                        // After the loop the variable holds whatever the last
                                        // TryGetValue returned, so the event fires whenever the
                                        // last group member was found in the document.
                                        if (contentControlToUnchecked != null)
                                        {
                                            ContentControl curContentControl = dic[ccid];

                                            // Orders the pair by position: with the current box
                                            // starting at 100 and the other at 40, the args are
                                            // (other, current).
                                            if (curContentControl.Range.Start < contentControlToUnchecked.Range.Start)
                                            {
                                                OnCheckBoxStatusChanged(new CheckBoxStatusChangedEventArgs(curContentControl, contentControlToUnchecked));
                                            }
                                            else
                                            {
                                                OnCheckBoxStatusChanged(new CheckBoxStatusChangedEventArgs(contentControlToUnchecked, curContentControl));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogErrMsg(ex);
                        }
                        finally
                        {
                            selfUpdating = false;
                        }
                    }
                }
            }


        }

        /// <summary>
        /// Invokes the delegate only when something is subscribed.
        /// </summary>
        private static void OnCheckBoxStatusChanged(CheckBoxStatusChangedEventArgs args)
        {
            if (CheckBoxStatusChanged != null)
            {
                CheckBoxStatusChanged(args);
            }
        }

        /// <summary>
        /// 对映法在文档头部插入checkbox group
        /// </summary>
        /// <param name="range"></param>
        /// <param name="labelForCheck"></param>
        /// <param name="labelForUncheck"></param>
        /// <param name="checkStatus"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static bool InsertCheckboxGroup(Range range, string labelForCheck, string labelForUncheck, bool? checkStatus, out string errMsg, string chbxTag = null)
        {
            // The whole insert runs inside WordAppLockScreen and TurnoffTrackVersion scopes, and
            // the edits inside a CustomRecord scope.
            using (new WordAppLockScreen())
            {
                Document doc = range.Document;

                using (new TurnoffTrackVersion(doc))
                {

                    ContentControl cc1 = null, cc2 = null, group = null;

                    List<ContentControl> checkboxs = new List<ContentControl>();

                    bool hasException = false;

                    // Read before any edit so the new records can be added to it once the controls
                    // exist.
                    CheckBoxStatus status = CheckBoxStatus.GetFromDoc(doc, true);

                    using (new CustomRecord("CheckBoxHandler-InsertCheckboxGroup"))
                    {
                        try
                        {
                            // r refers to the caller's range object, so moving r also moves range.
                            Range r = range;

                            // The wrapper's ID becomes the group name of both boxes, and its tag
                            // is what marks it as a two-way group.
                            group = r.ContentControls.Add(WdContentControlType.wdContentControlRichText, r);

                            r.SetRange(group.Range.Start + 1, group.Range.Start + 1);
                            // A null checkStatus leaves both boxes unchecked; true checks the
                            // first and false checks the second.
                            cc1 = AddCheckbox(ref r, labelForCheck, checkStatus == true ? true : false);

                            if (!string.IsNullOrEmpty(chbxTag))
                            {
                                cc1.Tag = chbxTag;
                            }

                            // A space separates the first label from the second checkbox; r is
                            // then collapsed to its end.
                            r.InsertAfter(" ");
                            r.SetRange(r.End, r.End);

                            cc2 = AddCheckbox(ref r, labelForUncheck, checkStatus == false ? true : false);

                            // The tag begins with the prefix that GetPairedCheckbox and
                            // GetPairedCheckboxs test with StartsWith, followed by the two labels
                            // in quotes.
                            group.Tag = string.Format(@"同时选中时即视为选择""{0}""和""{1}""两者", labelForCheck, labelForUncheck);
                            // Locking the wrapper stops it from being deleted as a unit, which
                            // would break the group.
                            group.LockContentControl = true;

                            errMsg = null;
                        }
                        catch (Exception ex)
                        {
                            hasException = true;
                            errMsg = ex.Message;
                            LogHelper.LogErrMsg(ex);
                        }
                    }

                    // On failure Undo is called and nothing is recorded, saved or mapped.
                    if (hasException)
                    {
                        range.Document.Undo();
                    }
                    else
                    {
                        checkboxs.Add(cc1);
                        checkboxs.Add(cc2);

                        // Records are created only after both boxes exist, so IDs and initial
                        // Checked values come from the real controls.
                        CheckBoxStatus.CheckBoxInfo info = new CheckBoxStatus.CheckBoxInfo() { CCId = cc1.ID, IsChecked = cc1.Checked, GroupName = group.ID };
                        status.CheckBoxs.Add(info);

                        info = new CheckBoxStatus.CheckBoxInfo() { CCId = cc2.ID, IsChecked = cc2.Checked, GroupName = group.ID };
                        status.CheckBoxs.Add(info);

                        // Status is saved before mapping so the Checkbox elements exist when
                        // SetMapping binds to them.
                        status.SaveToWord(doc);

                        AddMapToCC(checkboxs, doc);
                        // Reattaching hooks the replace handler on the part present after the
                        // save.
                        AttachDocEvents(doc);
                    }

                    return !hasException;
                }
            }
        }

        /// <summary>
        /// 对checkbox添加属性映射，以联系到自定义xml(CCC相关)
        /// </summary>
        /// <param name="ccs"></param>
        /// <param name="wordDoc"></param>
        private static void AddMapToCC(List<ContentControl> ccs, Document wordDoc)
        {
            // Binds every given control to its record, regardless of any existing mapping.
            using (new CustomRecord("CheckBoxHandler-AddMapToCC"))
            {
                CustomXMLPart part =
                    wordDoc.CustomXMLParts.SelectByNamespace(Common.NamespaceURI_HRReportAddin).
                        FirstOrDefault();

                // With no add-in part, nothing is mapped and no error is raised.
                if (part != null)
                {
                    foreach (ContentControl cc in ccs)
                    {
                        string xpath = string.Format(@"/CheckboxStatus/Checkbox[@ID=""{0}""]/@Checked", cc.ID);

                        string prefixMapping = string.Format(@"xmlns:ns0='{0}'", Common.NamespaceURI_HRReportAddin);

                        // Once bound, Word keeps the box's Checked state and the Checked attribute
                        // of its record in sync both ways.
                        cc.XMLMapping.SetMapping(xpath, prefixMapping, part);
                    }
                }
            }
        }



        /// <summary>
        /// 插入checkbox即其提示文字
        /// </summary>
        /// <param name="range"></param>
        /// <param name="label"></param>
        /// <returns></returns>
        private static ContentControl AddCheckbox(ref Range range, string label, bool isChecked)
        {
            ContentControl cc;
            // The checkbox is created at range; range is passed by ref so the caller's range ends
            // up after the label.
            cc = range.ContentControls.Add(WdContentControlType.wdContentControlCheckBox, range);

            // The checked and unchecked glyphs come from the Segoe UI Symbol font.
            cc.SetCheckedSymbol(0x221A, "Segoe UI Symbol");
            cc.SetUncheckedSymbol(0x25A1, "Segoe UI Symbol");

            // Hidden appearance removes the control's border and title in the document.
            cc.Appearance = WdContentControlAppearance.wdContentControlHidden;

            cc.Checked = isChecked;

            // A separate copy is moved one position past the checkbox so the label is inserted
            // after it without moving range yet.
            Range rangeNext = range.Duplicate;
            rangeNext.SetRange(cc.Range.End + 1, cc.Range.End + 1);

            // The label sits in its own plain-text control, locked against deletion and editing,
            // so users cannot change the option text.
            ContentControl cc2 = rangeNext.ContentControls.Add(WdContentControlType.wdContentControlText, rangeNext);
            cc2.Range.Text = label;

            cc2.LockContentControl = true;
            cc2.LockContents = true;
            cc2.Appearance = WdContentControlAppearance.wdContentControlHidden;
            // Collapses the caller's range to one position past the label, where the next content
            // goes.
            range.SetRange(cc2.Range.End + 1, cc2.Range.End + 1);

            return cc;
        }

        /// <summary>
        /// 获取与输入的checkbox属于替代关系的对方
        /// </summary>
        /// <param name="checkbox"></param>
        /// <returns></returns>
        public static ContentControl GetPairedCheckbox(ContentControl checkbox)
        {
            try
            {
                // The parent proxy is disposed when the lookup ends.
                using (ContentControl parent = checkbox.ParentContentControl)
                {
                    if (parent != null)
                    {
                        // Only wrappers tagged by InsertCheckboxGroup qualify; any other parent
                        // yields null.
                        if (string.IsNullOrEmpty(parent.Tag) == false && parent.Tag.StartsWith("同时选中时即视为选择"))
                        {
                            foreach (ContentControl cc in parent.Range.ContentControls)
                            {
                                if (cc.ID == checkbox.ID) continue;

                                if (cc.Type == WdContentControlType.wdContentControlCheckBox)
                                {
                                    // Returns the first other checkbox in the wrapper; a two-way
                                    // group holds exactly two boxes, so that is the partner.
                                    WordHelper.ResetParentObject(cc, checkbox);

                                    return cc;
                                }
                            }
                        }
                    }

                    // Reached when there is no parent, the tag does not match, or the wrapper
                    // holds no other checkbox; errors also give null.
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Extension method covering two layouts: a two-way group, whose siblings are found in the
        /// parent wrapper, and a radio-button option, whose siblings are found in the outer group
        /// above its option wrapper. Any error returns whatever was gathered so far.
        /// </summary>
        public static List<ContentControl> GetPairedCheckboxs(this ContentControl checkbox)
        {
            List<ContentControl> ccs = new List<ContentControl>();

            try
            {
                using (ContentControl parent = checkbox.ParentContentControl)
                {
                    if (parent != null)
                    {
                        if (string.IsNullOrEmpty(parent.Tag) == false)
                        {
                            if (parent.Tag.StartsWith("同时选中时即视为选择"))
                            {
                                // Every other checkbox in the two-way wrapper is collected, not
                                // just the first.
                                foreach (ContentControl cc in parent.Range.ContentControls)
                                {
                                    if (cc.ID == checkbox.ID) continue;

                                    if (cc.Type == WdContentControlType.wdContentControlCheckBox)
                                    {
                                        WordHelper.ResetParentObject(cc, checkbox);
                                        ccs.Add(cc);
                                    }
                                }
                            }
                            else if (parent.Tag.StartsWith("替代选择"))
                            {
                                // An option wrapper from InsertCheckbox is checked for an outer
                                // group whose tag equals the literal InsertRadioButtons assigns.
                                ContentControl pp = parent.ParentContentControl;

                                // Searching the outer group's range gathers the checkboxes of all
                                // the other options.
                                if (pp != null && pp.Tag == "\u4E0D\u80FD\u540C\u65F6\u9009\u62E9")
                                {
                                    foreach (ContentControl pc in pp.Range.ContentControls)
                                    {
                                        if (pc.ID == checkbox.ID) continue;

                                        if (pc.Type == WdContentControlType.wdContentControlCheckBox)
                                        {
                                            WordHelper.ResetParentObject(pc, checkbox);
                                            ccs.Add(pc);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return ccs;
        }

        /// <summary>
        /// Builds one option: a rich-text wrapper holding a checked box and its label, plus an
        /// editable text control when hasOtherInput is true; on error the exception is only logged,
        /// with no undo, and the wrapper as far as built is returned.
        /// </summary>
        public static ContentControl InsertCheckbox(Range range, string label, bool hasOtherInput)
        {
            using (new WordAppLockScreen())
            {
                using (new TurnoffTrackVersion(range.Document))
                {
                    ContentControl cc = null;

                    using (new CustomRecord("CheckBoxHandler-InsertCheckboxGroup"))
                    {
                        try
                        {
                            Range r = range;
                            cc = r.ContentControls.Add(WdContentControlType.wdContentControlRichText, r);
                            r.SetRange(cc.Range.Start + 1, cc.Range.Start + 1);

                            // The box always starts checked here; InsertRadioButtons sets its real
                            // value afterwards.
                            AddCheckbox(ref r, label,true);

                            // The extra control is locked against deletion but its contents stay
                            // editable, so the user can type free text after the label.
                            if (hasOtherInput)
                            {
                                ContentControl ccO = r.ContentControls.Add(WdContentControlType.wdContentControlText);
                                ccO.LockContentControl = true;
                                ccO.LockContents =false;
                                ccO.Tag = "ccTagAsOtherInput";
                            }

                            // This tag lets GetPairedCheckboxs recognise the wrapper as a radio
                            // option and look one level up for siblings.
                            cc.Tag = "替代选择";
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogErrMsg(ex);
                        }
                    }

                    // Returns the wrapper, not the checkbox; callers search its range for the box.
                    return cc;
                }
            }
        }

        /// <summary>
        /// 插入一组radio button。
        /// </summary>
        /// <param name="range"></param>
        /// <param name="labelCheckStatusDic"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static bool InsertRadioButtons(Range range, Dictionary<string, bool> labelCheckStatusDic, out string errMsg)
        {
            using (new WordAppLockScreen())
            {
                Document doc = range.Document;

                using (new TurnoffTrackVersion(doc))
                {
                    ContentControl group = null;
                    List<ContentControl> checkboxs = new List<ContentControl>();

                    bool hasException = false;

                    // Read before any edit so records can be added once all options exist.
                    CheckBoxStatus status = CheckBoxStatus.GetFromDoc(doc, true);


                    using (new CustomRecord("CheckBoxHandler-InsertRadioButtons"))
                    {
                        try
                        {
                            Range r = range;

                            // The outer wrapper's ID becomes the group name shared by every
                            // option.
                            group = r.ContentControls.Add(WdContentControlType.wdContentControlRichText, r);

                            r.SetRange(group.Range.Start + 1, group.Range.Start + 1);

                            int index = 0;

                            // Options are inserted in the dictionary's enumeration order, and its
                            // values become the initial Checked states.
                            foreach (KeyValuePair<string, bool> kv in labelCheckStatusDic)
                            {
                                ContentControl newlyInserted = InsertCheckbox(r, kv.Key, false);

                                // Only the first checkbox in each new wrapper is taken, since
                                // InsertCheckbox adds exactly one.
                                foreach (ContentControl cc in newlyInserted.Range.ContentControls)
                                {
                                    if (cc.Type == WdContentControlType.wdContentControlCheckBox)
                                    {
                                        cc.Checked = kv.Value;

                                        checkboxs.Add(cc);

                                        break;
                                    }
                                }

                                // Moves past the option wrapper so the next option follows it.
                                r.SetRange(newlyInserted.Range.End + 1, newlyInserted.Range.End + 1);

                                index++;

                                // Separators go only between options, e.g. three options get two
                                // spaces and none after the last.
                                if (index != labelCheckStatusDic.Count)
                                {
                                    r.InsertAfter(" ");
                                    r.SetRange(r.End, r.End);
                                }
                            }

                            // Tags the outer wrapper so GetPairedCheckboxs can find sibling
                            // options through each option's parent.
                            group.Tag = "\u4E0D\u80FD\u540C\u65F6\u9009\u62E9";

                            errMsg = null;
                        }
                        catch (Exception ex)
                        {
                            hasException = true;
                            errMsg = ex.Message;
                            LogHelper.LogErrMsg(ex);
                        }
                    }

                    if (hasException)
                    {
                        range.Document.Undo();
                    }
                    else
                    {
                        foreach (ContentControl cc in checkboxs)
                        {
                            // Every option shares the outer group's ID, so the replace handler
                            // treats all options as one group in which only one stays checked.
                            CheckBoxStatus.CheckBoxInfo info = new CheckBoxStatus.CheckBoxInfo() { CCId = cc.ID, IsChecked = cc.Checked, GroupName = group.ID };

                            status.CheckBoxs.Add(info);
                        }

                        status.SaveToWord(doc);
                        
                        // A mapping failure only sets errMsg; the method still returns true
                        // because the controls and records exist.
                        try
                        {
                            AddMapToCC(checkboxs, doc);
                        }
                        catch (Exception ex)
                        {
                            errMsg = ex.Message;
                        }

                        // Reattaching hooks the replace handler on the part present after the
                        // save.
                        AttachDocEvents(doc);
                    }

                    return !hasException;
                }
            }
        }
    }
}
