namespace GarteLix.Addin.RibbonHandlers
{
    /// <summary>
    /// Ids of the report-editing controls.
    /// </summary>
    internal static class EditReport
    {
        internal static class RibbonIds
        {
            /// <summary>
            /// 转换为智能报告 (ParseCleanDoc). Also the manifest resource name of its icon.
            /// </summary>
            public const string ContextMenu7 = "EditReport.ContextMenu7";
        }
    }
}
