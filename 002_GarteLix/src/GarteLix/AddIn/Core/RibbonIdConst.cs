namespace GarteLix.Addin.Core
{
    /// <summary>
    /// Ribbon control ids of the handlers in RibbonHandlers/PaneAndRangeHandlers.cs. The same ids
    /// stand in Ribbon.xml.
    /// </summary>
    internal static class RibbonIdConst
    {
        /// <summary>文档结构 (toggle)</summary>
        public const string ShowDocumentMap = "btnShowDocumentMap";

        /// <summary>填写提示 for DocumentInfo reports (toggle)</summary>
        public const string ShowPrompt = "btnShowPrompt";

        /// <summary>填写提示 for context reports (toggle)</summary>
        public const string ShowPlaceholderPrompt = "btnShowPlaceholderPrompt";

        /// <summary>删除区域</summary>
        public const string DeleteRange = "btnDeleteRange";

        /// <summary>检查和修复</summary>
        public const string CheckAndRepair = "btnCheckAndRepair";
    }
}
