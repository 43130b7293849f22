/*
 * A Windows Forms control, exposed to COM under a fixed GUID and marked as a custom pane with the
 * given title, that hosts a WPF DataVerificationResult element inside itself. The constructor
 * passes the control to WpfCtrlHostHelper.HostWpfElement and keeps the returned element in
 * WpfControl, so callers fill the pane through that element.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Interop;
using PRILATO.Common;
using PRILATO.Common.Model;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.Utils.Office;
using PRILATO.Common.Utils.WindowsAPI;
using PRILATO.Common.Utils.XbrlTaxonomy;
using PRILATO.Common.Utils.Xml;
using PRILATO.Common.WordAddin;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using NetOffice.ExcelApi;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using Application = NetOffice.WordApi.Application;
using PRILATO.Common.WordAddin.AddinPanes;
using NetOffice.WordApi.Enums;
using Xceed.Wpf.Toolkit;
using WdBuiltInStyle = NetOffice.WordApi.Enums.WdBuiltInStyle;
using Control = System.Windows.Forms.Control;
using Point = System.Drawing.Point;
using XbrlInstance = XBRLKernel.XbrlInstance;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    [Guid("B9E473DD-64CB-4AD7-94E5-9139A237AB72")]
    [ComVisible(true)]
    [CustomPane(Title = "校验结果")]
    public class DataValidationResultHolder : Control
    {
        /// <summary>
        /// Assigned once, in the constructor, from the hosting helper; the private setter lets
        /// callers read the hosted element but not replace it.
        /// </summary>
        public DataVerificationResult WpfControl { get; private set; }

        public DataValidationResultHolder()
        {
            WpfControl = WpfCtrlHostHelper.HostWpfElement<DataVerificationResult>(this); // requires a reference to WindowsFormsIntegration
 
        }

        

    }
}
