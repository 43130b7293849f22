/*
 * Reacts to checkbox state changes in a mapped Word document by updating the sections that the
 * checkbox's mapped Item links to. Register attaches a static handler to
 * CheckBoxHandler.CheckBoxStatusChanged, and Unregister detaches it. The handler runs
 * OnSwitcherValueChanged for the changed control, then closes the floating menu on the active
 * document. OnSwitcherValueChanged resolves the control's Tag to an Item through the document's
 * Mapping. Inside a TurnoffTrackVersion scope, it either treats two linked sections as exclusive
 * cases or adjusts each linked Flexible or Deletable section separately.
 */
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Linq;
using Section = PRILATO.Common.XbrlMapping.Section;

namespace GarteLix.Addin
{
    static class LinkedSectionHandler
    {
        public static void Register()
        {
            // Adding the same handler twice makes it run twice per event, so each Register call
            // needs a matching Unregister.
            CheckBoxHandler.CheckBoxStatusChanged += OnCheckBoxStatusChanged;
        }

        public static void Unregister()
        {
            CheckBoxHandler.CheckBoxStatusChanged -= OnCheckBoxStatusChanged;
        }

        private static void OnCheckBoxStatusChanged(CheckBoxStatusChangedEventArgs args)
        {
            //1、处理当前开关
            OnSwitcherValueChanged(args.CCTrue, args.CheckStatus);

            //2、关闭可能打开的浮动菜单DropDownMenu
            using (Document doc = WordHelper.TryGetActiveWordDocument(WordAddinBase.Instance.Application))
            {
                if (doc != null)
                {
                    // The menu is closed only when an active document is found; the document
                    // wrapper is disposed when the using block ends.
                    WpfParts.Run(() => FloatingMenu.CloseMenu(doc));
                }
            }
        }

        /// <summary>
        /// Boolean值开关的值发生变化后触发
        /// </summary>
        /// <param name="switcherCC">开关对应的ContentControl</param>
        /// <param name="value">开关的值</param>
        public static void OnSwitcherValueChanged(this ContentControl switcherCC, bool? value)
        {
            // Extension method on ContentControl. It returns without changes when the document has
            // no Mapping, when the control has no Tag, or when the Tag does not resolve to an
            // Item.
            using (Range rng = switcherCC.Range)
            {
                Document doc = rng.Document;
                Mapping mapping = DocumentInfo.Get(doc).Mapping;
                if (mapping == null)
                    return;

                if (string.IsNullOrEmpty(switcherCC.Tag))
                    return;

                Item item = mapping.GetMappingById(switcherCC.Tag) as Item;
                if (item == null)
                    return;

                using (new TurnoffTrackVersion(doc))
                {
                    if (item.LinkTo != null && item.LinkTo.Count > 0)
                    {
                        List<ContentControl> linkedCCs = MappingUtils.TryGetLinkedCCs(switcherCC, mapping);

                        bool isCplxLinkSec = false;
                        // The pair counts as switch cases only with exactly two links where the
                        // first resolves to a Section with both SwitchGroup and SwitchCase set;
                        // the second link is not checked.
                        if (item.LinkTo.Count == 2)
                        {
                            Section linkedSec = mapping.GetMappingById(item.LinkTo.First()) as Section;
                            if (linkedSec != null && !string.IsNullOrEmpty(linkedSec.SwitchGroup) && !string.IsNullOrEmpty(linkedSec.SwitchCase))
                            {
                                isCplxLinkSec = true;
                            }
                        }

                        if (isCplxLinkSec)
                        {
                            string secId1 = item.LinkTo[0], secId2 = item.LinkTo[1];
                            ContentControl tgtSecSec1CC = linkedCCs.FirstOrDefault(c => c.Tag == secId1);
                            ContentControl tgtSecSec2CC = linkedCCs.FirstOrDefault(c => c.Tag == secId2);
                            // True keeps the first section: with both controls present the second
                            // is deleted, and if only the second is present it is switched to the
                            // first section's mapping. False mirrors this with the roles swapped.
                            // Example: LinkTo [A, B], checked, both present, so B is removed. A
                            // null value changes nothing in this branch.
                            if (value == true)
                            {
                                //将Sec2删掉
                                if (tgtSecSec1CC != null && tgtSecSec2CC != null)
                                {
                                    WordHelper.DeleteContentControl(tgtSecSec2CC);
                                }
                                else if (tgtSecSec1CC == null && tgtSecSec2CC != null)
                                {
                                    //同步Sec1为false状态
                                    SwitchableSectionHelper.Switch(tgtSecSec2CC, mapping.GetMappingById(secId1), false);
                                }
                            }
                            else if (value == false)
                            {
                                //将Sec1删掉
                                if (tgtSecSec1CC != null && tgtSecSec2CC != null)
                                {
                                    WordHelper.DeleteContentControl(tgtSecSec1CC);
                                }
                                else if (tgtSecSec1CC != null && tgtSecSec2CC == null)
                                {
                                    //同步Sec1为false状态
                                    SwitchableSectionHelper.Switch(tgtSecSec1CC, mapping.GetMappingById(secId2), false);
                                }
                            }
                        }
                        else
                        {
                            // Each linked control is handled through its own Section. A Flexible
                            // section that is the Item's parent goes to no-suit on false, and back
                            // to suit on true or null. A Deletable section is deleted only on
                            // false. Controls without a Tag, or whose Tag is not a Section, are
                            // skipped.
                            foreach (ContentControl tgtCC in linkedCCs)
                            {
                                if (tgtCC.Tag != null)
                                {
                                    Section tgtSec = mapping.GetMappingById(tgtCC.Tag) as Section;
                                    if (tgtSec != null)
                                    {
                                        //如果是FlexibleSection的开关，则可以弱处理
                                        if (tgtSec.Flexible && object.ReferenceEquals(item.Parent, tgtSec))
                                        {
                                            if (value == false)
                                            {
                                                //弱掉挤占的开关
                                                bool switched;
                                                FlexibleSectionHelper.SwitchToNoSuit(tgtCC, out switched, false, null);
                                            }
                                            else
                                            {
                                                //恢复被挤占的开关
                                                bool switched;
                                                FlexibleSectionHelper.SwitchToSuit(tgtCC, out switched, false);
                                            }
                                        }
                                        else if (tgtSec.Deletable)
                                        {
                                            //如果是DeletableSection的开关，并且关联的开关弱处理之后，需要删除关联的切片
                                            if (value == false)
                                            {
                                                DeletableSectionHelper.DeleteSection(tgtCC);
                                            }
                                        }
                                    }
                                }
                            }
                            // True and null both reach this step, so RecoverSection runs for this
                            // Item and control after the loop whenever the switch is not
                            // explicitly false.
                            if (value != false)
                            {
                                bool isRecovered = false;
                                //恢复被弱处理的CheckBox
                                DeletableSectionHelper.RecoverSection(item, switcherCC, out isRecovered);
                            }
                        }
                    }
                }
            }
        }
    }
}
