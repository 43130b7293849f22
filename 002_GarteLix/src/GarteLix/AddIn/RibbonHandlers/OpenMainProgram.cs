/*
 * Launches XBRLc.exe from the add-in DLL's folder when its ribbon button is pressed. The button is
 * always enabled.
 */
using System.Drawing;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using NetOffice.OfficeApi;

namespace GarteLix.Addin.RibbonHandlers
{
    class OpenMainProgram : RibbonHandlerBase
    {
        public override string[] RibbonIds
        {
            get { return new[] { "homeOpenMainProgram" }; }
        }

        public override Bitmap GetImage(IRibbonControl control)
        {
            return ResourceHelper.TryGetImage("open");
        }

        public override void OnRibbonAction(IRibbonControl control, bool? pressed = null)
        {
            const string progFile = "XBRLc.exe";
            string fullPath = System.IO.Path.Combine(DllPathHelper.GetDllLocation(), progFile);

            try
            {
                // Any failure to start the program, such as a missing file, is swallowed, so the
                // click then does nothing visible.
                System.Diagnostics.Process.Start(fullPath);
            }
            catch
            {
            }
        }

        public override bool GetEnabled(IRibbonControl control)
        {
            return true;
        }
    }
}
