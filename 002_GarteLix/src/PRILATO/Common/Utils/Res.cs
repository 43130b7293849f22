using System.Reflection;

namespace PRILATO.Common.Utils
{
    /// <summary>
    /// The add-in's text resources (Chinese UI), by name. <c>"Name".i18n()</c> and
    /// <see cref="StringHelper.Get"/> look them up by their name.
    /// </summary>
    public static class Res
    {
        /// <summary>Address of the web service; {0} is a server address such as 127.0.0.1:8731.</summary>
        public const string ServiceBaseUrl = "http://{0}/";
        public const string NetConnectionError = "网络连接失败，请检查网络后重试。";
        public const string DataError = "服务器返回的数据有误，请稍后重试。";

        public const string _GetCellMappings = "获取单元格映射";
        /// <summary>Tag prefix of the content control that wraps the rows of a line-items tuple in a table.</summary>
        public const string Prefix_LineItemsCol = "Tuple";

        public const string CheckboxMissingFromOpen = "检测到文档中的复选框已丢失，是否修复？修复后将另存为新文件。";
        public const string CheckboxMissingTips = "复选框丢失";
        public const string CheckboxRepairFailInOpen = "复选框修复失败。";
        public const string CheckboxMissingProcess = "检查复选框是否丢失";
        /// <summary>Text of a two-option checkbox group: mark 1, label 1, mark 2, label 2 (a lost mark leaves its group empty).</summary>
        public const string CheckboxRegex = @"^\s*([☑☐□Yy]?)\s*(\S+?)\s+([☑☐□Yy]?)\s*(\S+?)\s*$";
        public const string CheckboxRepairIncomplete = "有{0}个复选框未能修复，已在文档中以批注标出，请手工处理。";
        public const string CheckboxRetainFailComment = "此复选框未能修复，请手工处理。";
        /// <summary>Name of the repaired copy: {0} file name, {1} number, {2} extension (with its dot).</summary>
        public const string CheckboxRepairFileName = "{0}(修复{1}){2}";

        /// <summary>The resource of that name, or the name itself when there is none.</summary>
        internal static string Get(string name)
        {
            FieldInfo field = typeof(Res).GetField(name, BindingFlags.Public | BindingFlags.Static);
            return field == null ? name : (string)field.GetValue(null);
        }
    }
}
