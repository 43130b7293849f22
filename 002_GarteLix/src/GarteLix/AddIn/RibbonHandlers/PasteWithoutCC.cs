/*
 * Handles the ribbon button whose id is PasteWithoutCC: it supplies the button's icon and, when
 * the button is pressed, pastes into the active Word document. The three routes match PasteWithCC,
 * chosen first by DocumentInfo's report flag and then by DocumentContext's, but no route here
 * opens a TurnOffContentControlAddFobidden scope.
 */
using System.Windows;
using PRILATO.Common.WordAddin;
using GarteLix.Addin.Controls;
using System.Drawing;
using GarteLix.Addin;
using NetOffice.WordApi.Enums;
using NetOffice.OfficeApi.Enums;

namespace GarteLix.Addin.RibbonHandlers
{
    class PasteWithoutCC : RibbonHandlerBase
    {

        public override string[] RibbonIds
        {
            get
            {
                return new[] { "PasteWithoutCC" };
            }
        }

        public override Bitmap GetImage(NetOffice.OfficeApi.IRibbonControl control)
        {
            return global::PRILATO.Common.Utils.ResourceHelper.TryGetImage(Properties.Resources.塞入控件并保留格式);
        }

        /// <summary>
        /// Exceptions from OnPaste are caught and dropped, so a failure gives the user no feedback.
        /// </summary>
        public override void OnRibbonAction(NetOffice.OfficeApi.IRibbonControl control, bool? pressed = null)
        {
            try
            {
                OnPaste();
            }
            catch { }
        }

        public void OnPaste()
        {
            var app = WordAddinBase.Instance.Application;
            // A null document means nothing is pasted; the wrapper is disposed when the block
            // ends.
            using (var doc = WordHelper.TryGetActiveWordDocument(app))
            {
                if (doc == null)
                {
                    return;
                }
                if (GarteLix.Addin.DocumentInfo.Get(doc).IsReport)
                {
                    PasteTable.Paste();
                }
                else if(IxlaLix.ReportSystem.WordAddinCommon.DocumentContext.GetContext(doc).IsReport)
                {
                    IxlaLix.ReportSystem.WordAddinCommon.PasteTableFunc.PasteTable2(WordAddinBase.Instance);
                }
                else
                {
                    // Neither check found a report, so this is a plain paste into the current
                    // selection.
                    app.Selection.Paste();
                }
            }
        }



    }
}
