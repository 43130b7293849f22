/*
 * Shows a modal notice, owned by Word's window, about recovering sections. ShowPrompt first makes
 * sure the document map pane is visible, then shows the notice. It shows nothing if the user
 * earlier ticked the checkbox and pressed OK, which stores "True" under the
 * RecoverSectionPromptDisabled key through KeyValueRepository. If reading or writing that flag
 * fails, the error is logged and the prompt is still shown, or the dialog still closes.
 */
using PRILATO.Common.DBRepositories;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using PRILATO.DocHandler;
using NetOffice.WordApi;
using System;
using System.Windows;
using System.Windows.Controls;
using GarteLix.Addin.RibbonHandlers;

namespace GarteLix.Addin
{
    /// <summary>
    /// Interaction logic for RecoverSectionPrompt.xaml
    /// </summary>
    public partial class RecoverSectionPrompt : System.Windows.Window
    {
        public RecoverSectionPrompt()
        {
            InitializeComponent();
            this.SetOwner(WordAddinBase.Instance.Application);
        }

        public static void ShowPrompt(Document wordDoc)
        {
            try
            {
                var repository = new KeyValueRepository();
                // The comparison ignores case. A missing key or any other value lets the prompt
                // show.
                if (string.Equals(repository.GetValue("RecoverSectionPromptDisabled"), "True", StringComparison.OrdinalIgnoreCase))
                    return;
            }
            catch(Exception ex)
            {
                LogHelper.LogErrMsg(ex);
            }

            // Show is called only when the pane is hidden.
            if(!ShowDocumentMap.GetPaneVisible(wordDoc))
            {
                ShowDocumentMap.Show(wordDoc);
            }

            var prompt = new RecoverSectionPrompt();
            // This blocks until BtnOk_Click closes the window.
            prompt.ShowDialog();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so both unchecked and indeterminate skip saving the
            // flag.
            if(Chbx.IsChecked == true)
            {
                try
                {
                    var repository = new KeyValueRepository();
                    repository.SetValue("RecoverSectionPromptDisabled", "True");
                }
                catch(Exception ex)
                {
                    LogHelper.LogErrMsg(ex);
                }
            }
            this.Close();
        }
    }
}
