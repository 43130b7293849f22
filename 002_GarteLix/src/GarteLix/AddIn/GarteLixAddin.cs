/*
 * Hosts a Word COM add-in that wires document and ribbon behaviour into Word. The constructor sets
 * the DLL path and taxonomy directory and subscribes to connection and disconnection. On
 * connection it logs the version, loads configuration, registers the event handlers and processes
 * any active document; on disconnection it unregisters or disposes them. The ribbon callbacks hide
 * a debug element, mirror Word's Paste enablement, and take over Paste and Delete for report
 * documents while leaving other documents to Word's defaults.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using HtmlAgilityPack;
using NetOffice.Tools;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using NetOffice.WordApi.Tools;
using GarteLix;
using GarteLix.Addin.RibbonHandlers;
using GarteLix_AddIn;
using XBRLKernel;
using OfficeApi = NetOffice.OfficeApi;
using IRibbonControl = NetOffice.OfficeApi.IRibbonControl;
using System.Xml;

namespace GarteLix.Addin
{
    [COMAddin("PRILATO.GarteLixAddin", "董秘助手", 3)]
    [ProgId("PRILATO.GarteLixAddin")]
    [RegistryLocation(RegistrySaveLocation.InstallScopeCurrentUser)]
    [CustomUI("GarteLix.Addin.Ribbon.xml")]
    [Guid("62FE9A0F-3366-45E6-AAB9-A0F17E2FB229"), ComVisible(true)]
    public class GarteLixAddin : WordAddinBase
    {
        public override string ProgId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return "PRILATO.GarteLixAddin"; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GarteLixAddin()
            : base()
        {
            ApplicationHelper.SetDllPath();

            // The taxonomy folder is resolved next to the add-in's DLL location.
            var taxonomyPath = Path.Combine(DllPathHelper.GetDllLocation(), @"TigerXBRLTaxonomy");
            XbrlUtilities.SetTaxonomyDirectory(taxonomyPath);
            
            // Subscribed here so setup runs when Word connects the add-in rather than at
            // construction.
            this.OnConnection += GarteLixAddin_OnConnection;
            this.OnDisconnection += GarteLixAddin_OnDisconnection;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GarteLixAddin_OnDisconnection(NetOffice.Tools.ext_DisconnectMode removeMode, ref Array custom)
        {
            PRILATO.Common.WordAddin.CheckBoxHandler.UnregisterEvent();
            LinkedSectionHandler.Unregister();
            DocSavingHandler.Unregister();
            SelectionChangeHandler.UnregisterEvent();
            ContentControlExitHandler.UnregisterEvent();
            OpenOrNewDocumentHandler.Unregister();
            // Unsubscribes the handler added at connection so it no longer fires once the add-in
            // is disconnected.
            DocumentCloseListener.DocumentClosed -= DocumentCloseListener_DocumentClosed;

            ContentControlAddHandler.UnregisterEvent();
            XbrlValidation.Dispose();
            CheckAndRepair.Dispose();
            ShowPrompt.Dispose();
            ShowDocumentMap.Dispose();
            WpfParts.Run(() => FloatingMenu.DisposeAll());
            CheckUpgradeTimer.Unregister();
            IxlaLix.ReportSystem.WordAddinCommon.InputValidationAndOptionalParaUpdateFunc.Unregister();
            IxlaLix.ReportSystem.WordAddinCommon.ForbidContentControlAddFunc.Unregister();
            WpfParts.Run(() => GarteLix_AddIn.FloatingMenu.Unregister());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void DocumentCloseListener_DocumentClosed(Document obj)
        {
            // Makes Word re-query the ribbon callbacks, such as GetPasteEnabled, after a document
            // closes.
            RibbonUI.Invalidate();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GarteLixAddin_OnConnection(object application,
            NetOffice.Tools.ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            LogHelper.LogInfoMsg("GarteLix Ribbon程序已载入，版本 {0}", GetAppVersion());
            // A failure in AppConfig.Init is only logged, so the handler registrations below still
            // run.
            try
            {
                AppConfig.Init("董秘助手");
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
            }
            OpenOrNewDocumentHandler.Register();
            PRILATO.Common.WordAddin.CheckBoxHandler.RegisterEvent();
            LinkedSectionHandler.Register();
            DocSavingHandler.Register();
            SelectionChangeHandler.RegisterEvent();
            ContentControlExitHandler.RegisterEvent();
            DocumentCloseHandler.Register();
            DocumentCloseListener.DocumentClosed += DocumentCloseListener_DocumentClosed;
            ContentControlAddHandler.RegisterEvent();

            IxlaLix.ReportSystem.WordAddinCommon.InputValidationAndOptionalParaUpdateFunc.Register(this);
            IxlaLix.ReportSystem.WordAddinCommon.ForbidContentControlAddFunc.Register(this);
            WpfParts.Run(() => GarteLix_AddIn.FloatingMenu.Register());
            CheckUpgradeTimer.Register();

            // A document that is already active when the add-in connects is passed straight to
            // ProcessDocument; the using block releases the document wrapper afterwards.
            using (var doc = WordHelper.TryGetActiveWordDocument(Application))
            {
                if (doc != null)
                {
                    OpenOrNewDocumentHandler.ProcessDocument(doc, false);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetDebugTabVisible(IRibbonControl control)
        {
            // Returns false for every control, so any ribbon element bound to this callback stays
            // hidden.
            return false;
        }

        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetAppVersion()
        {
            // Reads config\setup.xml under the DLL location. The text of the root's appVersion
            // child is returned only when exactly one such child exists. Zero or two children, a
            // missing file or a load error all give "1.0.0".
            var versionFile = Path.Combine(DllPathHelper.GetDllLocation(), @"config\setup.xml");
            if (File.Exists(versionFile))
            {
                try
                {
                    var doc = new XmlDocument();
                    doc.Load(versionFile);
                    var nodes = doc.DocumentElement.SelectNodes("appVersion");
                    if (nodes.Count == 1)
                    {
                        return nodes[0].InnerText;
                    }
                }
                catch (Exception)
                {
                    return "1.0.0"; ;
                }
            }
            return "1.0.0";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetPasteEnabled(IRibbonControl control)
        {
            // Copies the enabled state of Word's built-in Paste command, so the overridden Paste
            // button is enabled exactly when Word's own would be.
            return Application.CommandBars.GetEnabledMso("Paste");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnPasteAction(IRibbonControl control, ref bool cancelDefault)
        {
            using (var doc = WordHelper.TryGetActiveWordDocument(Application))
            {
                if (doc == null)
                {
                    // With no active document, Word performs its normal paste.
                    cancelDefault = false;
                    return;
                }
                // DocumentInfo is checked first. The DocumentContext check runs only when
                // DocumentInfo does not mark the document as a report, so a document that is a
                // report under both takes the PasteTable.Paste path.
                var docInfo = DocumentInfo.Get(doc);
                if (docInfo.IsReport)
                {
                    GarteLix.Addin.RibbonHandlers.PasteTable.Paste();
                    // Setting cancelDefault to true stops Word's built-in paste after the custom
                    // paste.
                    cancelDefault = true;
                }
                else if (IxlaLix.ReportSystem.WordAddinCommon.DocumentContext.GetContext(doc).IsReport)
                {
                    IxlaLix.ReportSystem.WordAddinCommon.PasteTableFunc.PasteTable2(this);
                    // PasteTable2 has pasted already: Word's own paste would paste a second time.
                    cancelDefault = true;
                }
                else
                    cancelDefault = false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDeleteAction(IRibbonControl control, ref bool cancelDefault)
        {
            // Set to false first, so every early return leaves Word's normal delete in place.
            cancelDefault = false;
            // The document is taken from the ribbon control's host through GetHostingDoc, unlike
            // Paste, which uses the active document.
            using (var doc = WordHelper.GetHostingDoc(Application, control))
            {
                if (doc == null)
                {
                    return;
                }
                var docInfo = DocumentInfo.Get(doc);
                if (!docInfo.IsReport)
                {
                    return;
                }
                using (Selection selection = this.Application.Selection)
                {
                    // Only a selection for which IsLastParaInSectionCC is true is handled here.
                    // Any other selection, even in a report, falls through to Word's own delete.
                    if (DeleteRange.IsLastParaInSectionCC(selection))
                    {
                        Range range = selection.Range;
                        // The range is widened to its whole paragraph before DeleteRange.Delete
                        // runs. Word's delete is then cancelled, so the paragraph is not deleted
                        // twice.
                        range.Expand(WdUnits.wdParagraph);
                        DeleteRange.Delete(doc, range);
                        cancelDefault = true;
                    }
                }
            }
        }
    }
}
