/*
 * Declares the internal class Consts in the XbrlMapping namespace with no members, next to imports
 * of Office, Excel, Word, WPF, Windows Forms, JSON and HTML libraries.
 */
using PRILATO.Common.Excel;
using PRILATO.Common.Office;
using NetOffice.OfficeApi;
using nordalio;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using Task = System.Threading.Tasks.Task;
using PRILATO.Common.XbrlCommon;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using PRILATO.Common.Prompt;
using Newtonsoft.Json;
using HtmlAgilityPack;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using GarteLix.Addin.XbrlReport;
using GarteLix.Addin.DbHelper;

namespace PRILATO.Common.XbrlMapping
{
    /// <summary>
    /// With no access modifier the class is internal, so only its own assembly can see it.
    /// </summary>
    class Consts
    {
    }
}
