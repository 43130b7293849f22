/*
 * Dialog whose button opens a fixed web page in the default handler.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace GarteLix.Addin
{
    /// <summary>
    /// PdfHotfixPrompt.xaml 的交互逻辑
    /// </summary>
    public partial class PdfHotfixPrompt : Window
    {
        public PdfHotfixPrompt()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            const string hotfixUrl = @"https://blogs.msdn.microsoft.com/word_tips_and_tricks/2016/09/20/microsoft-office-end-user-vulnerability-allows-net-framework-code-execution-via-equation-editor/";
            try
            {
                // Failures to launch are swallowed; the dialog stays as it was.
                Process.Start(hotfixUrl);
            }
            catch
            {

            }

        }
    }
}
