/*
 * Ribbon handler for the "cmToolboxMenu" control that supplies its icon and is always enabled. Its
 * OnRibbonAction body is empty, so this class performs no action when the control is used.
 */
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using IxlaLix.ReportSystem.WordAddinCommon;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System.Drawing;

namespace GarteLix.Addin.RibbonHandlers
{
    class ToolboxMenu : RibbonHandlerBase
    {
        public override string[] RibbonIds
        {
            get
            {
                return _tabIds;
            }
        }

        string[] _tabIds = new string[] { "cmToolboxMenu" };

   

        public override Bitmap GetImage(IRibbonControl control)
        {
            return ResourceHelper.TryGetImage("IxlaLix.ReportSystem.WordAddin.Wizard.Resources.check_1.png");
        }


        /// <summary>
        /// Enabled unconditionally; unlike the other handlers, it never looks up a hosting
        /// document, so it stays enabled even with none open.
        /// </summary>
        public override bool GetEnabled(IRibbonControl control)
        {
            return true;

          
        }

        public override void OnRibbonAction(IRibbonControl control, bool? pressed = null)
        {
           
        }//method
    }//class
}//ns
