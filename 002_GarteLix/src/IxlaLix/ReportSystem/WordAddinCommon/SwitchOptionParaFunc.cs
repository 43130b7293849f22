using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GarteLix.Addin;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using PRILATO.Common.WordAddin;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Shows, hides and switches the rule-driven paragraphs of a context report (XbrlRule):
    /// optional paragraphs and paragraph groups are hidden as hidden text and marked Visible 0;
    /// a linked paragraph that does not apply is removed, its text kept in DeteleViewInfo and its
    /// place marked by the bookmark "t_" + its id, and it is restored from the Word template's
    /// building block of that id; a selector shows the building block of the chosen part.
    /// </summary>
    public static class SwitchOptionParaFunc
    {
        public const string BookmarkPrefix = "t_";

        public static void SetOptionParaVisibility(ContentControl contentControl, bool isVisible)
        {
            var doc = contentControl.Range.Document;
            var xbrlRule = new XbrlRule(doc);
            var option = xbrlRule.RulerOptions.FirstOrDefault(o => o.CC == contentControl.ID);
            if (option == null)
            {
                return;
            }
            SetHidden(contentControl, !isVisible);
            option.Visible = isVisible ? 1 : 0;
            xbrlRule.SaveToWord(doc);
        }

        /// <summary>
        /// Hides or shows every group of the control's group name, as the last group of a name
        /// stands for all of them.
        /// </summary>
        public static void SetGroupParaVisibility(ContentControl contentControl, bool isVisible)
        {
            var doc = contentControl.Range.Document;
            var xbrlRule = new XbrlRule(doc);
            var group = xbrlRule.RulerGroups.FirstOrDefault(g => g.CC == contentControl.ID);
            if (group == null)
            {
                return;
            }
            SetHidden(contentControl, !isVisible);
            group.Visible = isVisible ? 1 : 0;
            xbrlRule.SaveToWord(doc);
        }

        public static void SetOptionParaSuitable(ContentControl contentControl)
        {
            SetOptionParaVisibility(contentControl, true);
        }

        public static void SetOptionParaNotSuitable(ContentControl contentControl)
        {
            SetOptionParaVisibility(contentControl, false);
        }

        public static void SetGroupParaSuitable(ContentControl contentControl)
        {
            SetGroupParaVisibility(contentControl, true);
        }

        public static void SetGroupParaNotSuitable(ContentControl contentControl)
        {
            SetGroupParaVisibility(contentControl, false);
        }

        private static void SetHidden(ContentControl contentControl, bool hidden)
        {
            var range = contentControl.Range;
            WordHelper.UnlockRangeControl(range);
            bool locked = contentControl.LockContents;
            contentControl.LockContents = false;
            range.Font.Hidden = hidden ? 1 : 0;
            contentControl.LockContents = locked;
            range.RestoreRangeControlLock();
        }

        /// <summary>
        /// A linked paragraph applies while its control is in the document.
        /// </summary>
        public static bool IsRuleLinkSuitable(RulerLink rulerLink, Dictionary<string, ContentControl> allContentControls)
        {
            return allContentControls.ContainsKey(rulerLink.ToCC);
        }

        /// <summary>
        /// Makes the linked paragraph apply (restored from the template) or not (removed), and
        /// sets the choice that governs it to match: the first dropdown entry or a ticked box
        /// means it applies, the second entry or the paired box that it does not.
        /// </summary>
        public static void UpdateLinkPara(RulerLink rulerLink, Document wordDoc, bool suitable)
        {
            UpdateLinkPara(rulerLink, wordDoc, suitable, true);
            DelesFunc.UpdateView(wordDoc);
        }

        /// <summary>
        /// After the user changed a choice (dropdown, combo box or check box), applies or removes
        /// every paragraph linked to it. With alertBeforeHide the user confirms before filled-in
        /// content is removed; updateView refreshes the deleted-content pane afterwards.
        /// </summary>
        public static void UpdateLinkPara(ContentControl fromContentControl, bool alertBeforeHide, bool updateView, Dictionary<string, ContentControl> allContentControls)
        {
            var doc = fromContentControl.Range.Document;
            var xbrlRule = new XbrlRule(doc);
            var links = xbrlRule.RulerLinks.Where(l => l.FromCC == fromContentControl.ID).ToList();
            if (links.Count == 0)
            {
                return;
            }
            bool suitable = IsChoiceSuitable(fromContentControl);
            if (allContentControls == null)
            {
                allContentControls = WordHelper.GetAllContentControlsDic(doc);
            }
            foreach (var link in links)
            {
                if (IsRuleLinkSuitable(link, allContentControls) == suitable)
                {
                    continue;
                }
                ContentControl toCC;
                if (!suitable && alertBeforeHide && allContentControls.TryGetValue(link.ToCC, out toCC)
                    && toCC.Range.ContentControls.Any(c => !c.ShowingPlaceholderText))
                {
                    if (MessageBoxHelper.Show("您忽略了部分已填写的信息。如果继续操作，下表内容将被取消！", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
                    {
                        continue;
                    }
                }
                UpdateLinkPara(link, doc, suitable, false);
            }
            if (updateView)
            {
                DelesFunc.UpdateView(doc);
            }
        }

        /// <summary>
        /// A check box applies when ticked; a dropdown or combo box when its first entry, or
        /// nothing, is chosen.
        /// </summary>
        internal static bool IsChoiceSuitable(ContentControl choice)
        {
            if (choice.Type == WdContentControlType.wdContentControlCheckBox)
            {
                return choice.Checked;
            }
            if (choice.ShowingPlaceholderText || choice.DropdownListEntries.Count == 0)
            {
                return true;
            }
            return choice.Range.Text == choice.DropdownListEntries[1].Text;
        }

        private static void UpdateLinkPara(RulerLink rulerLink, Document wordDoc, bool suitable, bool setChoice)
        {
            var allContentControls = WordHelper.GetAllContentControlsDic(wordDoc);
            using (new TurnOffContentControlAddFobidden())
            {
                if (suitable)
                {
                    RestoreLinkedPara(rulerLink, wordDoc);
                }
                else
                {
                    ContentControl toCC;
                    if (allContentControls.TryGetValue(rulerLink.ToCC, out toCC))
                    {
                        RemoveLinkedPara(toCC, wordDoc);
                    }
                }
                ContentControl fromCC;
                if (setChoice && allContentControls.TryGetValue(rulerLink.FromCC, out fromCC))
                {
                    SetChoice(fromCC, suitable);
                }
            }
        }

        private static void RestoreLinkedPara(RulerLink rulerLink, Document wordDoc)
        {
            Bookmark mark = null;
            foreach (Bookmark b in wordDoc.Bookmarks)
            {
                if (b.Name == BookmarkPrefix + rulerLink.ToCC)
                {
                    mark = b;
                }
            }
            if (mark == null)
            {
                throw new InvalidOperationException("没有找到被删除段落的位置");
            }
            var block = WordHelper.GetBuildingBlock(wordDoc, rulerLink.ToCC, TemplatePath(wordDoc));
            if (block == null)
            {
                throw new InvalidOperationException(" Word模板被卸载，超级填报无法正常使用");
            }
            var at = mark.Range;
            block.Insert(wordDoc.Range(at.End, at.End), true);
            var viewInfo = DeteleViewInfo.GetCommentInfo(wordDoc);
            if (viewInfo != null)
            {
                viewInfo.DeteleViews.RemoveAll(v => v.Id == rulerLink.ToCC);
                DeteleViewInfo.SaveToDoc(wordDoc, viewInfo);
            }
            wordDoc.MergeMissingMappingFromTemplate();
        }

        /// <summary>
        /// Keeps the paragraph's text in DeteleViewInfo, marks its place with the "t_" bookmark
        /// and deletes the control with its start and end marks.
        /// </summary>
        private static void RemoveLinkedPara(ContentControl toCC, Document wordDoc)
        {
            var viewInfo = DeteleViewInfo.GetCommentInfo(wordDoc) ?? new DeteleViewInfo();
            viewInfo.DeteleViews.Add(new DeteleViewInfo.DeteleView
            {
                Id = toCC.ID,
                Content = toCC.Range.Text,
                DateStr = DateTime.Now.ToString("yyyy-MM-dd")
            });
            DeteleViewInfo.SaveToDoc(wordDoc, viewInfo);
            var range = toCC.Range;
            int start = range.Start - 1;
            int end = range.End + 1;
            wordDoc.Range(start, start).Bookmarks.Add(BookmarkPrefix + toCC.ID);
            var whole = wordDoc.Range(start, end);
            WordHelper.UnlockRangeControl(whole);
            whole.Delete();
        }

        private static void SetChoice(ContentControl choice, bool suitable)
        {
            if (choice.Type == WdContentControlType.wdContentControlCheckBox)
            {
                choice.Checked = suitable;
                var paired = CheckBoxHandler.GetPairedCheckbox(choice);
                if (paired != null)
                {
                    paired.Checked = !suitable;
                }
            }
            else if (choice.DropdownListEntries.Count > 1)
            {
                choice.DropdownListEntries[suitable ? 1 : 2].Select();
            }
        }

        /// <summary>
        /// Shows the chosen part of a selector: the selector's contents become the template's
        /// building block named by the part, and SelectSerial records the choice.
        /// </summary>
        public static void SwitchRulerPart(this ContentControl contentControl, RulerPart part)
        {
            var doc = contentControl.Range.Document;
            var xbrlRule = new XbrlRule(doc);
            var select = xbrlRule.RulerSelects.FirstOrDefault(s => s.CC == contentControl.ID)
                ?? xbrlRule.RulerSelects.FirstOrDefault(s => s.Parts.Any(p => p.CC == part.CC));
            if (select == null)
            {
                throw new InvalidOperationException("没有找到选择规则");
            }
            var block = WordHelper.GetBuildingBlock(doc, part.CC, TemplatePath(doc));
            if (block == null)
            {
                throw new InvalidOperationException(" Word模板被卸载，超级填报无法正常使用");
            }
            ContentControl selector = contentControl;
            if (contentControl.ID != select.CC && !WordHelper.GetAllContentControlsDic(doc).TryGetValue(select.CC, out selector))
            {
                throw new InvalidOperationException("没有找到选择规则");
            }
            using (new TurnOffContentControlAddFobidden())
            {
                WordHelper.UnlockRangeControl(selector.Range);
                selector.LockContents = false;
                selector.Range.Delete();
                block.Insert(selector.Range, true);
            }
            select.SelectSerial = select.Parts.FindIndex(p => p.CC == part.CC);
            xbrlRule.SaveToWord(doc);
            doc.MergeMissingMappingFromTemplate();
            selector.Range.RestoreRangeControlLock();
        }

        private static string TemplatePath(Document wordDoc)
        {
            var context = DocumentContext.GetContext(wordDoc);
            return context == null || context.ReportConfig == null ? null : new XbrlTemplate(context.ReportConfig).WordTemplatePath;
        }
    }
}
