/*
 * Describes a mapping element of the custom-context kind, holding a context reference and a title
 * as plain settable strings. It derives from MappingElementBase and reports its kind through the
 * overridden ElementType, so code that holds only the base type can tell it apart from other
 * mapping elements.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using PRILATO.Common.Xbrl;
using NetOffice.OfficeApi.Enums;
using DocumentFormat.OpenXml.Spreadsheet;
using Task = System.Threading.Tasks.Task;
using PRILATO.Common.XbrlCommon;
using PRILATO.Common.Excel;
using PRILATO.Common.Prompt;
using PRILATO.Common.Web;
using NetOffice.ExcelApi.Tools;
using NetOffice.WordApi.Tools;
using PRILATO.Common.Office;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using System.Windows.Controls.Primitives;

namespace PRILATO.Common.XbrlMapping
{
    class CustomContext : MappingElementBase
    {
        private string _contextRef;
        public string ContextRef
        {
            get { return _contextRef; }
            set { _contextRef = value; }
        }

        /// <summary>
        /// Returns CustomContext whatever ContextRef or Title hold.
        /// </summary>
        public override MappingElementType ElementType
        {
            get { return MappingElementType.CustomContext; }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
    }
}
