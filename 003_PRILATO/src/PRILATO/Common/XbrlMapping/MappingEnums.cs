/*
 * Holds the enums that describe mapping element kinds, item formats and units, rule severities,
 * mapping error kinds and tuple layouts.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace PRILATO.Common.XbrlMapping
{
    public enum ItemFormat
    {
        百分比,
        小数
    }

    public enum ItemUnit
    {
        元,
        万元
    }

    public enum MappingElementType
    {
        Section,
        Item,
        Tuple,
        Placeholder,
        CustomContext,
        Counter
    }

    /// <summary>
    /// Error is 0, so an unset RuleLevel defaults to Error rather than Warn.
    /// </summary>
    internal enum RuleLevel
    {
        Error,
        Warn
    }
    internal enum MappingErrorType
    {
        /// <summary>
        /// Each member's Display Description holds its message text, which can be read back through
        /// reflection on the field's DisplayAttribute.
        /// </summary>
        [Display(Description = "无法找到对应的内容控件或单元格")]
        CannotFindMappingCCOrCell,
        [Display(Description = "无法找到LinkTo指向的Section")]
        MissingLinkTo,
        [Display(Description = "有LinkTo指向了该Section，但是Deletable属性及Flexible皆未设置为true")]
        SectionTypeIncompatible,
        [Display(Description = "在分类标准中无法找到科目的定义")]
        InvalidConcept,
        [Display(Description = "未指定Context")]
        MissingContext,
        [Display(Description = "指定的Context的类型与分类标准中定义的类型不一致")]
        ContextPeriodTypeIncompatible,
        [Display(Description = "Mapping中缺少相应的Context定义")]
        ContextUndefined,
        [Display(Description = "未指定Unit")]
        MissingUnit,
        [Display(Description = "Mapping中缺少相应的Unit定义")]
        UnitUndefined
    }
    /// <summary>
    /// The members have no explicit values, so Row is 0 and TableRow is 6, and reordering the
    /// members changes their numeric values.
    /// </summary>
    internal enum TupleType
    {
        Row,
        Section,
        Flexible,
        List,
        Repeate,
        Table,
        TableRow
    }
}
