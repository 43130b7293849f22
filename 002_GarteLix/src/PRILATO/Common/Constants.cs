namespace PRILATO.Common
{
    /// <summary>Names and marks the add-in shares with its templates, mappings and exported files.</summary>
    public static class Constants
    {
        // A mapped content control's tag is the Id of its mapping element (see the report mappings, Ext\<code>\*.rptmap).

        /// <summary>Tag prefix of the mapped controls the document outline follows: sections (and the items in them).</summary>
        public const string MAPPING_SECTION_TAG_HEADER = "XBRL.";
        /// <summary>Tag prefix of the mapped tuple blocks the outline follows.</summary>
        public const string MAPPING_SECTION_TAG_HEADER_TXT = "Tuple.";
        /// <summary>Prefix of a section's mapping Id before its building-block path ("XBRL.a.b" is block "b").</summary>
        public const string SectionPrefix = "XBRL.";

        /// <summary>What an empty required fact is filled with.</summary>
        public const string REQUIRED = "REQUIRED";
        /// <summary>The fill-in line an empty required fact can be filled with instead.</summary>
        public const string FILLING_LINE = "__________";

        /// <summary>Word's own placeholder text of an untouched content control.</summary>
        public const string DefaultCCContent = "单击或点击此处输入文字。";
        /// <summary>Tag of the combo box that holds a list of options inside an options control.</summary>
        public const string OptionsComboBox = "OptionsComboBox";

        /// <summary>Namespace of the document and entity information (company name, report number, dates) in the shipped taxonomy.</summary>
        public const string DeiNamespace = "http://xbrl.demo.local/taxonomy/2024-01-01/demo";
        public const string ContextRefAttrName = "contextRef";
        public const string PdfFileExt = ".pdf";

        /// <summary>Custom values stored in the exported PDF.</summary>
        public const string TaxonomyTypeKey = "TaxonomyType";
        public const string TaxonomyTypeValue = "XBRL";
        public const string XbrlMd5Key = "XbrlMd5";
        public const string SubmitDateTimeKey = "SubmitDateTime";
        public const string ReportTypeKey = "ReportType";
        public const string ReportDateKey = "ReportDate";
        public const string MainUnitNameKey = "MainUnitName";
        public const string XbrlContentKey = "XbrlContent";
        public const string SupervisorKey = "Supervisor";

        /// <summary>Report codes with their own taxonomy version and report date.</summary>
        public static class DocCodes
        {
            /// <summary>Annual report (period ends 12-31).</summary>
            public const string GB0101 = "GB0101";
            /// <summary>Half-year report (period ends 06-30).</summary>
            public const string GB0301 = "GB0301";
        }

        /// <summary>Namespaces of the add-in's custom XML parts in a document.</summary>
        public static class CustomXmlKeys
        {
            public const string XbrlInfo = PRILATO.Common.XbrlInfo.NAMESPACE;
        }
    }
}
