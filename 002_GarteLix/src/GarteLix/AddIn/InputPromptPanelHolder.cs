/*
 * Hosts the WPF InputPromptPanel inside a COM-visible Windows Forms control marked with the
 * CustomPane attribute. The constructor creates the hosted element and stores it in WpfControl.
 */
using System;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using NetOffice.WordApi;
using static GarteLix.Addin.RibbonHandlers.ExportReport;
using XBRLKernel;
using System.Windows.Controls.Primitives;

namespace GarteLix.Addin
{
    #region InputPromptPanelHolder

    [CustomPane(Title = "填写提示")]
    [Guid("5B32282A-9D02-4C33-A331-85E3802D6121")]
    [ComVisible(true)]
    public class InputPromptPanelHolder : Control
    {
        public InputPromptPanelHolder()
        {
            WpfControl = WpfCtrlHostHelper.HostWpfElement<InputPromptPanel>(this);
        }

        public InputPromptPanel WpfControl { get; private set; }
    }

    #endregion
}
