/*
 * Ribbon handler that imports data into the Word document hosting the clicked control.
 * OnRibbonAction and GetEnabled both resolve that document and branch on two report checks in the
 * same order, DocumentInfo first and then DocumentContext. For the first kind, the user picks a
 * file in a dialog and ImportXbrl receives its path; for the second, ImportXbrlFunc runs without a
 * path. GetEnabled follows the same branching so the button is disabled when neither check passes.
 */
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using System.Drawing;
using System.Linq;
using IxlaLix.ReportSystem.WordAddinCommon;

namespace GarteLix.Addin.RibbonHandlers
{
    partial class ImportFormerXbrl : RibbonHandlerBase
    {
        public override string[] RibbonIds => new string[] { ADDIN_ARM_RIBBON_ID };
        public override Bitmap GetImage(NetOffice.OfficeApi.IRibbonControl control)
        {
            return ResourceHelper.TryGetImage(IMPORT_XBRL_IMAGE);
        }

        public override void OnRibbonAction(IRibbonControl control, bool? pressed = null)
        {
            // The hosting document sits in a using block, so it is disposed when the action ends,
            // including on each early return.
            using (var document = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                if (document == null)
                {
                    return;
                }


                // DocumentInfo is checked first, so a document that passes both checks takes the
                // file-dialog path.
                if (DocumentInfo.Get(document).IsReport)
                {
                    var path = SelectXbrlInstanceFileToImport();
                    // Cancelling the dialog yields null, which ends the action without importing.
                    if (string.IsNullOrEmpty(path))
                    {
                        return;
                    }
                    ImportXbrl.ImportToCurrentDoc(document, path, true, true);
                }
                else if (DocumentContext.GetContext(document).IsReport)
                {
                    ImportXbrlFunc.ImportToCurrentDoc(document, true);
                }

            }
        }

        public override bool GetEnabled(IRibbonControl control)
        {
            using (var document = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                if (document == null)
                {
                    return false;
                }
                // Unlike OnRibbonAction, this branch also needs at least one content control; a
                // DocumentInfo report with none falls through to the DocumentContext check.
                if (DocumentInfo.Get(document).IsReport && document.ContentControls.Any())
                {
                    return true;
                }
                else if (DocumentContext.GetContext(document).IsReport)
                {
                    return true;
                }
                return false;
            }
        }


        /// <summary>
        /// Returns the chosen full path, or null when the dialog is not confirmed with OK.
        /// </summary>
        private static string SelectXbrlInstanceFileToImport()
        {
            var openFileDialog = new System.Windows.Forms.OpenFileDialog();
            // A single filter entry covers .xls, .xlsm, .xlsx and .xml files.
            openFileDialog.Filter = "exce文件|*.xls;*.xlsm;*.xlsx;*.xml";
            openFileDialog.Multiselect = false;
            openFileDialog.CheckFileExists = true;

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return openFileDialog.FileName;
            }
            return null;
        }
    }
}
