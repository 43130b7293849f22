namespace GarteLix.Addin
{
    /// <summary>
    /// Concept names and cell values ParseCleanDoc recognises when it copies a plain document into
    /// a report.
    /// </summary>
    internal static class XbrlConsts
    {
        // Concept local names; the first two are the element names XbrlInfo stores them under.
        public const string 证券代码 = "SecuritiesCode";
        public const string 证券简称 = "SecuritiesAbbreviation";
        public const string 注册会计师 = "CertifiedPublicAccountant";

        // Check-box cell values.
        public const string Y = "Y";
        public const string N = "N";
        public const string 是 = "是";
    }
}
