/*
 * A COM-visible WinForms control, registered as a custom task pane for validation results, that on
 * construction hosts a WPF ValidationResultPanel through WpfCtrlHostHelper and exposes it as
 * WpfControl.
 */
using PRILATO.Common.Utils;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GarteLix.Addin.Controls
{
    /// <summary>
    /// 承载校验结果面板的任务窗格控件
    /// </summary>
    [PRILATO.Common.WordAddin.CustomPane(Title = "校验结果")]
    [ComVisible(true)]
    [Guid("34FABDC7-5318-41F9-B924-957F1076B554")]
    public class ValidationResultHolder : Control
    {
        public ValidationResultPanel WpfControl { get; private set; }

        public ValidationResultHolder()
        {
            this.WpfControl = WpfCtrlHostHelper.HostWpfElement<ValidationResultPanel>(this);
        }
    }
}
