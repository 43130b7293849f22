/*
 * Stops content controls from being added to report documents in Word. RegisterEvent stores the
 * Word application, hooks the active document if it is a report, and hooks every document created
 * or opened afterwards. Each hooked document then deletes any content control added to it when
 * DocumentInfo marks it as a report, unless the add is part of an undo or redo or TurnOff is true.
 * TurnOffContentControlAddFobidden lets callers switch that deletion off for a using block.
 * UnregisterEvent relies on the wordApp that RegisterEvent stored, so RegisterEvent must run
 * first.
 */
using NetOffice.WordApi.Enums;
using System;
using System.Windows;
using PRILATO.Common;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using System.Windows.Controls;
using PRILATO.Dict.DataModel;
using PRILATO.DocHandler;
using PRILATO.DocHandler.Config.Scheme;
using PRILATO.Dict.Instance;
using PRILATO.Common.DBRepositories;
using PRILATO.DocHandler.Dictionary;
using PRILATO.Dict.Dictionary;
using PRILATO.Common.Utils;
using PRILATO.DocHandler.Decorator;
using NetOffice;
using HtmlAgilityPack;

namespace GarteLix.Addin
{
    class ContentControlAddHandler
    {
        /// <summary>
        /// While true, the after-add handler leaves new controls in place. RegisterEvent sets it to
        /// false, UnregisterEvent sets it to true, and TurnOffContentControlAddFobidden saves and
        /// restores it.
        /// </summary>
        public static bool TurnOff;

        private static NetOffice.WordApi.Application wordApp;

        public static void RegisterEvent()
        {
            LogHelper.LogDebugMsg("Register ContentControlAdd Event");
            wordApp = WordAddinBase.Instance.Application;
            // The active document is hooked here directly because the open and new document events
            // only fire for documents that appear later.
            var currentDoc = WordHelper.TryGetActiveWordDocument(wordApp);
            if (currentDoc != null)
            {
                var docInfo = DocumentInfo.Get(currentDoc);
                if (docInfo.IsReport)
                {
                    currentDoc.ContentControlAfterAddEvent += Doc_ContentControlAfterAddEvent;
                }
                currentDoc.Dispose(false);
            }

            wordApp.NewDocumentEvent += Application_NewDocumentEvent;
            wordApp.DocumentOpenEvent += Application_DocumentOpenEvent;
            TurnOff = false;
        }

        public static void UnregisterEvent()
        {
            LogHelper.LogDebugMsg("Unregister ContentControlAdd Event");
            // Only the application-level handlers are removed, so documents already hooked keep
            // their handler and setting TurnOff is what stops them acting.
            wordApp.DocumentOpenEvent -= Application_DocumentOpenEvent;
            wordApp.NewDocumentEvent -= Application_NewDocumentEvent;
            TurnOff = true;
        }

        static void Application_NewDocumentEvent(NetOffice.WordApi.Document doc)
        {
            AttachDocEvents(doc);
        }

        static void Application_DocumentOpenEvent(NetOffice.WordApi.Document doc)
        {
            AttachDocEvents(doc);
        }

        private static void AttachDocEvents(NetOffice.WordApi.Document doc)
        {
            LogHelper.LogDebugMsg("Attach Doc ContentControlAdd Event");
            doc.ContentControlAfterAddEvent += Doc_ContentControlAfterAddEvent;
            doc.Dispose(false);
        }

        static void Doc_ContentControlAfterAddEvent(NetOffice.WordApi.ContentControl newContentControl, bool inUndoRedo)
        {
            // Controls that come back through undo or redo are left alone.
            if (inUndoRedo || TurnOff)
                return;

            try
            {
                using (var range = newContentControl.Range)
                {
                    // The report check is made on the control's own document because
                    // AttachDocEvents hooks every new or opened document, whether or not it is a
                    // report.
                    var docInfo = DocumentInfo.Get(range.Document);
                    if (docInfo.IsReport)
                    {
                        newContentControl.Delete();
                    }
                }
            }
            catch
            { }
        }

    }

    /// <summary>
    /// Used as using (new TurnOffContentControlAddFobidden()) { ... } so controls can be added
    /// inside the block. Dispose restores the saved value rather than false, so nesting works: if
    /// the outer scope saves false and the inner saves true, the inner exit restores true and the
    /// outer exit restores false.
    /// </summary>
    class TurnOffContentControlAddFobidden:IDisposable
    {
        private bool oriStatus;
        public TurnOffContentControlAddFobidden()
        {
            oriStatus = ContentControlAddHandler.TurnOff;
            ContentControlAddHandler.TurnOff = true;
        }

        public void Dispose()
        {
            ContentControlAddHandler.TurnOff = oriStatus;
        }
    }
}
