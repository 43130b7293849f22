/*
 * Window whose public properties expose the report configuration and financial statement value
 * currently selected in its view model.
 */
using PRILATO.Common.WordAddin;
using System.Windows;

namespace GarteLix.Addin
{
    /// <summary>
    /// ParseCleanDocWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ParseCleanDocWindow : Window
    {
        private ParseCleanDocViewModel viewModel;
        public ParseCleanDocWindow()
        {
            InitializeComponent();
            viewModel = new ParseCleanDocViewModel(this);
            this.DataContext = viewModel;
            try
            {
                // Setting the Word application as owner can fail; the error is ignored so the
                // window still opens.
                this.SetOwner(WordAddinBase.Instance.Application);
            }
            catch { }
        }

        public PRILATO.Common.ReportConfig SelectedConfig => viewModel.SelectedReport;

        public string SelectedFinacialStatement => viewModel.SelectedFinacialStatement?.Value;
    }
}
