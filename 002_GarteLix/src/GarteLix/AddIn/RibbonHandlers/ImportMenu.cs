/*
 * Supplies the ribbon callbacks for the control with id btn_ImportMenu. The icon is loaded from
 * resources, and the control is always reported as enabled.
 */
using AircraftInsight.Report.Data;
using PRILATO.Common.Utils;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System.Drawing;
using System.Windows.Forms;
using WordApi = NetOffice.WordApi;

namespace GarteLix.Addin.RibbonHandlers
{
    class ImportMenu : PRILATO.Common.WordAddin.RibbonHandlerBase
    {
        /// <summary>
        /// Each read of this property builds a new one-element array.
        /// </summary>
        public override string[] RibbonIds => new string[] { "btn_ImportMenu" };
        public override Bitmap GetImage(NetOffice.OfficeApi.IRibbonControl control)
        {            
            // The image is looked up by the resource name Addin_btnImport.
            return ResourceHelper.TryGetImage("Addin_btnImport");
        }

        public override bool GetEnabled(NetOffice.OfficeApi.IRibbonControl control)
        {
            // Returns true whatever the control or the open document.
            return true;
        }

        public override void OnRibbonAction(NetOffice.OfficeApi.IRibbonControl control, bool? pressed = null)
        {
            
        }
    }
}
