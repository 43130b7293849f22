using System;
using GarteLix.Addin;
using NetOffice.WordApi;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// The add-control ban for context reports (DocumentInfo reports have ContentControlAddHandler):
    /// a control the user adds is deleted again, except during undo or redo and inside
    /// TurnOffContentControlAddFobidden. Every add and delete in a document is announced through
    /// ContentControlAddedOrDeleted.
    /// </summary>
    public static class ForbidContentControlAddFunc
    {
        public static event Action<Document> ContentControlAddedOrDeleted;

        private static Application wordApp;

        private static bool turnedOff;

        public static void Register(GarteLixAddin addin)
        {
            wordApp = addin.Application;
            turnedOff = false;
            var doc = WordHelper.TryGetActiveWordDocument(wordApp);
            if (doc != null)
            {
                AttachDocEvents(doc);
                // False keeps the event binding after the wrapper is released.
                doc.Dispose(false);
            }
            wordApp.NewDocumentEvent += AttachDocEvents;
            wordApp.DocumentOpenEvent += AttachDocEvents;
        }

        public static void Unregister()
        {
            if (wordApp != null)
            {
                wordApp.NewDocumentEvent -= AttachDocEvents;
                wordApp.DocumentOpenEvent -= AttachDocEvents;
            }
            // Handlers already attached to documents stay; they do nothing from now on.
            turnedOff = true;
        }

        private static void AttachDocEvents(Document doc)
        {
            doc.ContentControlAfterAddEvent += Doc_ContentControlAfterAddEvent;
            doc.ContentControlBeforeDeleteEvent += Doc_ContentControlBeforeDeleteEvent;
        }

        internal static void Doc_ContentControlAfterAddEvent(ContentControl newContentControl, bool inUndoRedo)
        {
            if (turnedOff)
            {
                return;
            }
            Document doc = null;
            try
            {
                doc = newContentControl.Range.Document;
                if (!inUndoRedo && !ContentControlAddHandler.TurnOff
                    && !DocumentInfo.Get(doc).IsReport && DocumentContext.GetContext(doc).IsReport)
                {
                    newContentControl.Delete();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex, "删除新增的内容控件出错");
            }
            Raise(doc);
        }

        private static void Doc_ContentControlBeforeDeleteEvent(ContentControl oldContentControl, bool inUndoRedo)
        {
            if (turnedOff)
            {
                return;
            }
            Document doc = null;
            try
            {
                doc = oldContentControl.Range.Document;
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
            }
            Raise(doc);
        }

        private static void Raise(Document doc)
        {
            var handler = ContentControlAddedOrDeleted;
            if (doc != null && handler != null)
            {
                handler(doc);
            }
        }
    }
}
