/*
 * Handles the ribbon button whose id is PasteWithCC: it supplies the button's icon from the add-in
 * resources and, when the button is pressed, pastes into the active Word document by one of three
 * routes. OnRibbonAction runs OnPaste inside a TurnOffContentControlAddFobidden scope and discards
 * any exception. OnPaste chooses the route from the document's report flags, checking DocumentInfo
 * before DocumentContext.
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
    class PasteWithCC : RibbonHandlerBase
    {

        public override string[] RibbonIds
        {
            get
            {
                return new[] { "PasteWithCC" };
            }
        }

        public override Bitmap GetImage(NetOffice.OfficeApi.IRibbonControl control)
        {
             return global::PRILATO.Common.Utils.ResourceHelper.TryGetImage(Properties.Resources.塞入控件并清除格式);
        }

        /// <summary>
        /// Any exception from the paste is swallowed, so a failed paste ends silently and the user
        /// sees no message.
        /// </summary>
        public override void OnRibbonAction(NetOffice.OfficeApi.IRibbonControl control, bool? pressed = null)
        {
            try
            {
                using (var cc = new TurnOffContentControlAddFobidden())
                {
                    OnPaste();
                }
            }
            catch { }
        }

        public void OnPaste()
        {
            var app = WordAddinBase.Instance.Application;
            // The document wrapper is disposed when the block ends; a null result, when no
            // document is active, ends the paste with nothing done.
            using (var doc = WordHelper.TryGetActiveWordDocument(app))
            {
                if (doc == null)
                {
                    return;
                }
                if (GarteLix.Addin.DocumentInfo.Get(doc).IsReport)
                {
                    using (var cc = new TurnOffContentControlAddFobidden())
                    {
                        PasteTable.Paste();
                    }
                }
                else if(IxlaLix.ReportSystem.WordAddinCommon.DocumentContext.GetContext(doc).IsReport)
                {
                    // This runs only when DocumentInfo does not mark the document as a report; it
                    // opens no inner scope, so when reached from OnRibbonAction only the outer
                    // TurnOffContentControlAddFobidden scope is active.
                    IxlaLix.ReportSystem.WordAddinCommon.PasteTableFunc.PasteTable2(WordAddinBase.Instance);
                }
                else
                {
                    using (var cc = new TurnOffContentControlAddFobidden())
                    {
                        app.Selection.Paste();
                    }
                }
            }
        }



    }
}
