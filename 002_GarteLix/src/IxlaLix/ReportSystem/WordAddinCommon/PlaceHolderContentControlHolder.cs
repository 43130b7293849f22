/*
 * Wraps a WPF PlaceHolderContentControl in a COM-visible WinForms control so that it can be shown
 * as a custom pane with the title from its attribute.
 */
using PRILATO.Common.WordAddin;
using System;
using System.Windows;
using System.Windows.Forms;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    [System.Runtime.InteropServices.ComVisible(true),
    System.Runtime.InteropServices.Guid("E52F7FF5-4F95-4B8C-8237-3A300FC4EF79")]
    [CustomPane(Title = "填写提示")]
    public class PlaceHolderContentControlHolder : Control
    {
        public PlaceHolderContentControl WpfControl { get; private set; }
        public PlaceHolderContentControlHolder()
        {
            // The WPF control is created once, here, and kept in WpfControl so callers can reach
            // it.
            this.WpfControl = PRILATO.Common.Utils.WpfCtrlHostHelper.HostWpfElement<PlaceHolderContentControl>(this);
        }
    }
}
