using System;

namespace PRILATO.Common.WordAddin
{
    public enum ContentControlSubType
    {
        /// <summary>
        /// RichTextParagraphs is pinned to zero, so the rest number upward from it; reordering
        /// changes stored values.
        /// </summary>
        RichTextParagraphs = 0,
        RichTextTableCell,
        RichTextTableRow,
        Other
    }

    /// <summary>
    /// 特殊的内容控件类型
    /// </summary>
    [Flags]
    public enum SectionType
    {
        /// <summary>
        /// 必须显示的模块
        /// </summary>
        Normal = 1,
        /// <summary>
        /// 是否显示可以选择的模块
        /// </summary>
        Flexible = 2,
        /// <summary>
        /// 是否删除的模块
        /// </summary>
        Deletable = 4,
        /// <summary>
        /// 数值型内容控件构成的元组
        /// </summary>
        Tuple = 8,
        /// <summary>
        /// 可删除的元组
        /// </summary>
        DeletableTuple = Deletable | Tuple
    }



}
