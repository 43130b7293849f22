using System.IO;
using PRILATO.Common;
using PRILATO.Common.Utils;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// The template side of a report configuration: its Word template and the taxonomy entry
    /// point (SchemaRef) that XbrlUtils.GetXbrlTaxonomy loads.
    /// </summary>
    public class XbrlTemplate
    {
        public XbrlTemplate(ReportConfig config)
        {
            Config = config;
        }

        public ReportConfig Config { get; private set; }

        public string SchemaRef
        {
            get { return Config == null ? null : Config.SchemaRef; }
        }

        /// <summary>
        /// The Word template file in the Template folder beside the add-in.
        /// </summary>
        public string WordTemplatePath
        {
            get { return Config == null ? null : Path.Combine(DllPathHelper.GetDllLocation(), "Template", Config.WordTemplateFileName); }
        }
    }
}
