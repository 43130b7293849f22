/*
 * Builds the view-model tree behind the document structure view. Each HeaderModel wraps one
 * HeaderBase taken from a HierarchicalHeaderInfo and builds its children recursively, linking each
 * child back through Parent. Button and context-menu visibilities are computed on each read from
 * the SectionType flags and the header's Deleted state. A list of switch alternatives is collected
 * from the Mapping elements that share the section's or tuple's SwitchGroup. The derived getters
 * raise no notifications of their own, so Refresh must be called after the underlying header
 * changes.
 */
using PRILATO.Common.WordAddin;
using static PRILATO.Common.WordAddin.DocumentMap;
using PRILATO.Common.XbrlMapping;
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace GarteLix.Addin
{
    public class HeaderModel : ObservableObject
    {
        #region 构造函数

        /// <summary>
        /// Each model starts expanded. Children are built depth-first with the same mapping before
        /// this node's own suitability and switch data are computed.
        /// </summary>
        internal HeaderModel(HierarchicalHeaderInfo headerInfo, Mapping mapping)
        {
            this.isExpanded = true;

            // Header must be set before the checks below, because FlexibleOperationVisible and
            // SectionType both read it.
            this.Header = headerInfo.Header;

            this.subHeaders = new ObservableCollection<HeaderModel>();
            if (headerInfo.SubHeaders != null)
            {
                foreach (HierarchicalHeaderInfo item in headerInfo.SubHeaders)
                {
                    // Parent is set through the backing field in the initializer, so no
                    // PropertyChanged is raised for it during construction.
                    this.subHeaders.Add(new HeaderModel(item, mapping) { parent = this});
                }
            }

            // FlexibleOperationVisible is only Visible when SectionType is non-null, and
            // SectionType is only non-null for a SectionInfo header, so the SectionInfo cast here
            // cannot yield null.
            if (this.FlexibleOperationVisible == System.Windows.Visibility.Visible && !headerInfo.Header.Deleted)
            {
                this.IsSuitable = FlexibleSectionHelper.GetCurrentStatus((headerInfo.Header as SectionInfo).ContentControl);
            }
           
            // Switch alternatives are gathered only for a SectionInfo whose mapping is a Section
            // or a Tuple and has both SwitchGroup and SwitchCase set. For example, if three
            // Sections share group G and this is the second, the list holds three entries in
            // mapping order, and only the second is checked.
            SectionInfo sectionInfo = this.Header as SectionInfo;
            if (sectionInfo != null)
            {
                var section = sectionInfo.Mapping as PRILATO.Common.XbrlMapping.Section;
                if (section != null)
                {
                    if (!string.IsNullOrEmpty(section.SwitchGroup) && !string.IsNullOrEmpty(section.SwitchCase))
                    {
                        var secsGroup = mapping.GetMappingElements<PRILATO.Common.XbrlMapping.Section>().Where(t => t.SwitchGroup == section.SwitchGroup);
                        // A group with a single member produces no list, so SwitchableSections
                        // stays null rather than empty.
                        if (secsGroup.Count() > 1)
                        {
                            List<SwitchCase> switchCases = new List<SwitchCase>();
                            foreach (var item in secsGroup)
                            {
                                var sCase = new SwitchCase() { Label = item.SwitchCase,MappingEle=item };
                                // The match is by Id, so exactly one entry is checked when the Ids
                                // in the group are distinct.
                                if(item.Id == section.Id)
                                {
                                    sCase.IsChecked = true;
                                }
                                switchCases.Add(sCase);
                            }
                            this.SwitchableSections = switchCases;
                        }
                    }
                }
                else
                {
                    // The Tuple branch is reached only when the mapping is not a Section, and it
                    // builds the list the same way as the Section branch.
                    var tuple = sectionInfo.Mapping as PRILATO.Common.XbrlMapping.Tuple;
                    if(tuple != null && !string.IsNullOrEmpty(tuple.SwitchGroup) && !string.IsNullOrEmpty(tuple.SwitchCase))
                    {
                        var tupleGroup = mapping.GetMappingElements<PRILATO.Common.XbrlMapping.Tuple>().Where(t => t.SwitchGroup == tuple.SwitchGroup);
                        if (tupleGroup.Count() > 1)
                        {
                            List<SwitchCase> switchCases = new List<SwitchCase>();
                            foreach (var item in tupleGroup)
                            {
                                var sCase = new SwitchCase() { Label = item.SwitchCase, MappingEle = item };
                                if (item.Id == tuple.Id)
                                {
                                    sCase.IsChecked = true;
                                }
                                switchCases.Add(sCase);
                            }
                            this.SwitchableSections = switchCases;
                        }
                    }
                    
                }
            }
        }
      
     
        #endregion

        #region 属性

        /// <summary>
        /// 刷新UI
        /// </summary>
        public void Refresh()
        {
            // These properties are computed from Header and have no setters, so this is the only
            // place change notifications for them are raised. DeletableOperationvisible and the
            // numbered label and checked properties are not raised here.
            this.RaisePropertyChanged(() => this.Text);
            this.RaisePropertyChanged(() => this.CanDelSection);
            this.RaisePropertyChanged(() => this.CanRecoverSection);
            this.RaisePropertyChanged(() => this.IsDeleted);
            this.RaisePropertyChanged(() => this.FlexibleOperationVisible);
            this.RaisePropertyChanged(() => this.CanDelTuple);
            this.RaisePropertyChanged(() => this.CanInsertTuple);
            this.RaisePropertyChanged(() => this.ContextMenuVisibility);
            this.RaisePropertyChanged(() => this.SwitchableSection1Visibility);
            this.RaisePropertyChanged(() => this.SwitchableSection2Visibility);
            this.RaisePropertyChanged(() => this.SwitchableSection3Visibility);
            this.RaisePropertyChanged(() => this.SwitchableSection4Visibility);
        }


        HeaderBase header;
        /// <summary>
        /// This is assigned only in the constructor, and every derived getter below reads it.
        /// </summary>
        internal HeaderBase Header
        {
            get { return this.header; }
            private set { this.header = value; }
        }


        HeaderModel parent;
        public HeaderModel Parent
        {
            get { return this.parent; }
            set
            {
                // The equality check stops a redundant PropertyChanged when the same parent is
                // assigned again.
                if(this.parent == value)
                {
                    return;
                }
                this.parent = value;
                this.RaisePropertyChanged(() => this.Parent);
            }
        }

        ObservableCollection<HeaderModel> subHeaders;
        public ObservableCollection<HeaderModel> SubHeaders
        {
            get { return this.subHeaders; }
            set
            {
                if(this.subHeaders == value)
                {
                    return;
                }
                this.subHeaders = value;
                this.RaisePropertyChanged(() => this.SubHeaders);
            }
        }

        bool isSelected;
        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.RaisePropertyChanged(() => this.IsSelected);
                }
            }
        }

        bool isExpanded;
        public bool IsExpanded
        {
            get { return this.isExpanded; }
            set
            {
                if (this.isExpanded != value)
                {
                    this.isExpanded = value;
                    this.RaisePropertyChanged(() => this.IsExpanded);
                }
            }
        }

        public string Text
        {
            get
            {
                // HeaderInfo is checked before SectionInfo. Any other header type yields null
                // text.
                HeaderInfo headerInfo = this.Header as HeaderInfo;
                if (headerInfo != null)
                {
                    return headerInfo.FormatedText;
                }

                SectionInfo sectionInfo = this.Header as SectionInfo;
                if (sectionInfo != null)
                {
                    return sectionInfo.FormatedTitle;
                }

                return null;
            }
        }

        /// <summary>
        /// 原始节类型
        /// </summary>
        public SectionType? PrimarySectionType
        {
            get
            {
                // A non-null type whose text contains "Flexible" is reduced for exactly two
                // combinations: Flexible|Deletable becomes Flexible and Flexible|Tuple becomes
                // Tuple. Any other value, including null, is returned unchanged.
                if (this.SectionType != null && this.SectionType.ToString().Contains("Flexible"))
                {
                    if(this.SectionType== (PRILATO.Common.WordAddin.SectionType.Flexible | PRILATO.Common.WordAddin.SectionType.Deletable))
                    {
                        return PRILATO.Common.WordAddin.SectionType.Flexible;
                    }
                    if (this.SectionType == (PRILATO.Common.WordAddin.SectionType.Flexible | PRILATO.Common.WordAddin.SectionType.Tuple))
                    {
                        return PRILATO.Common.WordAddin.SectionType.Tuple;
                    }
                }
                return this.SectionType;
            }
        }

        /// <summary>
        /// 节类型
        /// </summary>
        public SectionType? SectionType
        {
            get
            {
                // This is null for any header that is not a SectionInfo, which is why each flag
                // test below checks for null before casting.
                SectionInfo sectionInfo = this.Header as SectionInfo;
                if (sectionInfo != null)
                {
                    return sectionInfo.Type;
                }
                return null;
            }
        }

        Visibility visibility;
        public Visibility Visibility
        {
            get { return this.visibility; }
            set
            {
                if (this.visibility == value)
                {
                    return;
                }
                this.visibility = value;
                this.RaisePropertyChanged(() => this.Visibility);
            }
        }

        bool isSuitable;
        public bool IsSuitable
        {
            get { return this.isSuitable; }
            set
            {
                // IsNotSuitable is derived from the same field, so its notification is raised here
                // alongside IsSuitable.
                if (this.isSuitable == value) return;

                this.isSuitable = value;
                this.RaisePropertyChanged(() => this.IsSuitable);
                this.RaisePropertyChanged(() => this.IsNotSuitable);
            }
        }

        public bool IsDeleted
        {
            get
            {
                 // This is read on every call with no cached copy. Bindings see a change only
                 // after Refresh.
                 return this.Header.Deleted;
            }
        }

        public bool IsNotSuitable
        {
            get
            {
                return !this.isSuitable;
            }
        }

        /// <summary>
        /// 可删除
        /// </summary>
        public Visibility CanDelSection
        {
            get
            {
                // The Tuple or Normal bit hides the button whatever the other flags are; tuples
                // use CanDelTuple instead. For example, Flexible|Deletable that is not deleted
                // gives Visible, while Tuple|Deletable gives Collapsed.
                if(this.SectionType!=null && 
                    (((SectionType)this.SectionType & PRILATO.Common.WordAddin.SectionType.Tuple) != 0 || 
                    ((SectionType)this.SectionType & PRILATO.Common.WordAddin.SectionType.Normal) != 0)
                        )
                {
                    return Visibility.Collapsed; 
                }

                bool isDelete = this.Header.Deleted;
                if (isDelete) return Visibility.Collapsed;

                if (this.SectionType != null && ((SectionType)this.SectionType & PRILATO.Common.WordAddin.SectionType.Deletable) != 0)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 可恢复节
        /// </summary>
        public Visibility CanRecoverSection
        {
            get
            {
                // This depends only on Deleted, so it applies to every header type, including
                // non-section headers.
                return this.Header.Deleted ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 灵活数据操作Button
        /// </summary>
        public Visibility FlexibleOperationVisible
        {
            get
            {
                // The Deleted check runs before the flag test, so a deleted flexible section shows
                // no flexible operations.
                if (this.IsDeleted)
                {
                    return Visibility.Collapsed;
                }
                if (this.SectionType != null && ((SectionType)this.SectionType & PRILATO.Common.WordAddin.SectionType.Flexible) != 0)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 可删除节button
        /// </summary>
        public Visibility DeletableOperationvisible
        {
            get
            {
                // Unlike the other operation flags, this one ignores the Deleted state and only
                // tests the Deletable bit.
                if (this.SectionType != null && ((SectionType)this.SectionType & PRILATO.Common.WordAddin.SectionType.Deletable) != 0)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 可删除tuple
        /// </summary>
        public Visibility CanDelTuple
        {
            get
            {
                // A deleted header never offers tuple deletion.
                if (this.Header.Deleted)
                {
                    return Visibility.Collapsed;
                }
                // A Tuple with the Deletable bit is always deletable. Otherwise, the tuple is
                // protected when TupleHelper reports it as the last one. The SectionInfo cast is
                // non-null because SectionType was non-null. For example, a plain Tuple that is
                // the last of its kind gives Collapsed.
                if (this.SectionType != null && ((SectionType)this.SectionType & PRILATO.Common.WordAddin.SectionType.Tuple) != 0)
                {
                    //最后一个tuple不可删除
                    if(((SectionType)this.SectionType & PRILATO.Common.WordAddin.SectionType.Deletable) != 0)
                    {
                        return Visibility.Visible;
                    }
                    else if (TupleHelper.IsLastTuple((this.Header as SectionInfo).ContentControl))
                    {
                        return Visibility.Collapsed;
                    }
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 可复制插入tuple
        /// </summary>
        public Visibility CanInsertTuple
        {
            get
            {
                //tuple隐藏 复制插入隐藏
                if (this.IsDeleted)
                {
                    return Visibility.Collapsed;
                }
                // Any non-deleted header with the Tuple bit can be copied and inserted, whether or
                // not it is the last tuple.
                if (this.SectionType != null && ((SectionType)this.SectionType & PRILATO.Common.WordAddin.SectionType.Tuple) != 0)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        
        /// <summary>
        /// 右键菜单是否可见
        /// </summary>
        public Visibility ContextMenuVisibility
        {
            get
            {
                // Any non-null type other than exactly Normal shows the menu. A Normal or typeless
                // header shows it only when it has switch entries or can be recovered. Otherwise
                // the result is Hidden, not Collapsed, so it still keeps its layout space. For
                // example, a Normal header that is not deleted and has no switch group gives
                // Hidden.
                if(this.SectionType!=null && this.SectionType != PRILATO.Common.WordAddin.SectionType.Normal)
                {
                    return Visibility.Visible;
                }
                return (this.SwitchableSections == null || this.SwitchableSections.Count == 0) ? (this.CanRecoverSection == Visibility.Visible ? Visibility.Visible : Visibility.Hidden) : Visibility.Visible;
            }
        }


        /// <summary>
        /// The constructor leaves this null or sets it to two or more entries. The setter raises no
        /// notification.
        /// </summary>
        List<SwitchCase> switchableSections;
        /// <summary>
        /// 可切换的节
        /// </summary>
        public List<SwitchCase> SwitchableSections
        {
            get { return switchableSections; }
            set { switchableSections = value; }
        }

        /// <summary>
        /// 切换第一个节可见性
        /// </summary>
        public Visibility SwitchableSection1Visibility 
        { 
            get
            {
                // Slot n is Visible only when the header is not deleted and the list has at least
                // n entries. For example, three entries show slots 1 to 3 and collapse slot 4.
                // Only four slots exist, so any entries after the fourth have no numbered
                // property.
                if (IsDeleted) return Visibility.Collapsed;
                if (this.SwitchableSections == null) return Visibility.Collapsed;
                return this.SwitchableSections.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// 切换第2个节可见性
        /// </summary>
        public Visibility SwitchableSection2Visibility
        {
            get
            {
                if (IsDeleted) return Visibility.Collapsed;
                if (this.SwitchableSections == null) return Visibility.Collapsed;
                return this.SwitchableSections.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// 切换第3个节可见性
        /// </summary>
        public Visibility SwitchableSection3Visibility
        {
            get
            {
                if (IsDeleted) return Visibility.Collapsed;
                if (this.SwitchableSections == null) return Visibility.Collapsed;
                return this.SwitchableSections.Count > 2 ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// 切换第4个节可见性
        /// </summary>
        public Visibility SwitchableSection4Visibility
        {
            get
            {
                if (IsDeleted) return Visibility.Collapsed;
                if (this.SwitchableSections == null) return Visibility.Collapsed;
                return this.SwitchableSections.Count > 3 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 切换第一个节文本
        /// </summary>
        public string SwitchableSection1Label
        {
            get
            {
                // The labels ignore the Deleted state and return null when there is no entry for
                // that slot.
                if (SwitchableSections == null) return null;
                return this.SwitchableSections.Count > 0 ? this.SwitchableSections[0].Label : null;
            }
        }
        /// <summary>
        /// 切换第二个节文本
        /// </summary>
        public string SwitchableSection2Label
        {
            get
            {
                if (SwitchableSections == null) return null;
                return this.SwitchableSections.Count > 1 ? this.SwitchableSections[1].Label : null;
            }
        }
        /// <summary>
        /// 切换第三个节文本
        /// </summary>
        public string SwitchableSection3Label
        {
            get
            {
                if (SwitchableSections == null) return null;
                return this.SwitchableSections.Count > 2 ? this.SwitchableSections[2].Label : null;
            }
        }
        public string SwitchableSection4Label
        {
            get
            {
                if (SwitchableSections == null) return null;
                return this.SwitchableSections.Count > 3 ? this.SwitchableSections[3].Label : null;
            }
        }
        /// <summary>
        /// 切换第一个节是否选中
        /// </summary>
        public bool SwitchableSection1Checked 
        {
            get
            {
                // This reads the entry's IsChecked at call time. A change to SwitchCase.IsChecked
                // does not raise PropertyChanged for these numbered properties.
                if (SwitchableSections == null) return false;
                return this.SwitchableSections.Count > 0 ? this.SwitchableSections[0].IsChecked : false;
            }
        }
        /// <summary>
        /// 切换第二个节是否选中
        /// </summary>
        public bool SwitchableSection2Checked
        {
            get
            {
                if (SwitchableSections == null) return false;
                return this.SwitchableSections.Count > 1 ? this.SwitchableSections[1].IsChecked : false;
            }
        }
        /// <summary>
        /// 切换第三个节是否选中
        /// </summary>
        public bool SwitchableSection3Checked
        {
            get
            {
                if (SwitchableSections == null) return false;
                return this.SwitchableSections.Count > 2 ? this.SwitchableSections[2].IsChecked : false;
            }
        }
        /// <summary>
        /// 切换第四个节是否选中
        /// </summary>
        public bool SwitchableSection4Checked
        {
            get
            {
                if (SwitchableSections == null) return false;
                return this.SwitchableSections.Count > 3 ? this.SwitchableSections[3].IsChecked : false;
            }
        }


        #endregion

        #region 切换菜单项

        /// <summary>
        /// One entry in the switch menu. Label holds the element's SwitchCase text, MappingEle
        /// holds the alternative mapping element, and IsChecked marks the entry for the element the
        /// header is currently mapped to.
        /// </summary>
        public class SwitchCase:ObservableObject
        {
            /// <summary>
            /// Writing this public field directly skips the PropertyChanged that the IsChecked
            /// setter raises.
            /// </summary>
            public bool isChecked;
            public bool IsChecked
            {
                get { return isChecked; }
                set {
                    // The early return keeps a repeated assignment of the same value from
                    // notifying bindings.
                    if (isChecked == value) return;
                    isChecked = value;
                    RaisePropertyChanged(()=>IsChecked);
                } 
            }
            string label;
            public string Label
            {
                get { return label; }
                set { label = value; }
            }

            MappingElementBase mappingEle;
            /// <summary>
            /// The constructor sets this to the group member the entry represents, so a handler can
            /// find the element to switch to.
            /// </summary>
            internal MappingElementBase MappingEle
            {
                get { return mappingEle; }
                set { mappingEle=value; }
            }            
        }

        #endregion
    }
}
