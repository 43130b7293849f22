namespace PRILATO.Dict.Dictionary
{
    /// <summary>Names of the conditions a report declares in GarteLix.Addin.config.</summary>
    public static class ConditionConsts
    {
        /// <summary>The condition whose items are the financial statements a report can be built on (XbrlInfo.FinacialStatement).</summary>
        public const string 财务报告类型 = "FinacialStatement";
    }
}
