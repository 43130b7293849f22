using System.Windows.Controls;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// DataVerificationResult.xaml: the 校验结果 view hosted by DataValidationResultHolder. It lists
    /// whatever collection of messages is set as its DataContext.
    /// </summary>
    public partial class DataVerificationResult : UserControl
    {
        public DataVerificationResult()
        {
            InitializeComponent();
        }
    }
}
