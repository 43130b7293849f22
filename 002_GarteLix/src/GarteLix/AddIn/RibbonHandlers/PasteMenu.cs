/*
 * Binds the ribbon id btnPasteMenu to this handler and gives it the image stored under one
 * resource key; the action override has an empty body, so a click runs no code here.
 */
using PRILATO.Common;
using PRILATO.Common.Request;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using System.Drawing;

namespace GarteLix.Addin.RibbonHandlers
{
    /// <summary>
    /// 粘贴菜单
    /// </summary>
    class PasteMenu : RibbonHandlerBase
    {
        public override string[] RibbonIds
        {
            get
            {
                return new[] { "btnPasteMenu" };
            }
        }

        public override Bitmap GetImage(IRibbonControl control)
        {
            return ResourceHelper.TryGetImage("SYS1");
        }

        public override void OnRibbonAction(IRibbonControl control, bool? pressed = null)
        {
        }
    }
}
