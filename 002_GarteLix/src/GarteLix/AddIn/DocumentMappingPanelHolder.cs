/*
 * Wraps a WPF DocumentMappingPanel in a COM-visible WinForms Control, which the CustomPane
 * attribute declares as a left-docked task pane. The constructor creates the hosted panel through
 * WpfCtrlHostHelper and keeps it in WpfControl.
 */
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using NetOffice.OfficeApi.Enums;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GarteLix.Addin
{
    [CustomPane(Title = "文档结构", DockPosition = MsoCTPDockPosition.msoCTPDockPositionLeft), ComVisible(true), Guid("49CCF642-4CAB-4D94-8139-83F804386F52")]
    public class DocumentMappingPanelHolder: Control
    {
        DocumentMappingPanel wpfControl;

        public DocumentMappingPanel WpfControl
        {
            get { return wpfControl; }
            private set { wpfControl = value; }
        }

        public DocumentMappingPanelHolder()
        {
            // WpfControl is filled once, here, and its setter is private, so it stays the same
            // instance for the life of the holder.
            this.WpfControl = WpfCtrlHostHelper.HostWpfElement<DocumentMappingPanel>(this);
        }
    }
}
