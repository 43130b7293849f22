using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using NetOffice.OfficeApi.Enums;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GarteLix.Addin
{
    /// <summary>
    /// Task pane host of the 检查和修复 result panel (CheckAndRepair). ComVisible and the fixed Guid
    /// give Office a stable COM identity to create it by.
    /// </summary>
    [CustomPane(Title = "检查结果", DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight), ComVisible(true), Guid("0C383B25-2856-4E9A-B55F-0B4340CE5224")]
    public class CheckResultPanelHolder : Control
    {
        public CheckResultPanel WpfControl { get; private set; }

        public CheckResultPanelHolder()
        {
            // The pane itself has to be a WinForms control, so the WPF panel is hosted inside it.
            this.WpfControl = WpfCtrlHostHelper.HostWpfElement<CheckResultPanel>(this);
        }
    }
}
