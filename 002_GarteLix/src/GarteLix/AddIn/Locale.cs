namespace GarteLix.Addin
{
    internal static class Locale
    {
        /// <summary>
        /// Extension of the exported XBRL instance file (the import dialog asks for *.xbrl).
        /// </summary>
        public const string DocFileExt = ".xbrl";
    }
}
