/*
 * Declares the three kinds of mapping entry. Mapping is 0, so it is the enum's default value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// 报表配置文件中Item mapping类型，分为章节、科目和元组，如果为priod的情况，Item用Mapping进行表示，如：BSFS_Statement
    /// </summary>
    public enum MappingType
    {
        Mapping,
        Item,
        Tuple
    }
}
