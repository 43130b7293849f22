/*
 * Raises DocumentClosed only once a document's native window has really been destroyed, instead of
 * at DocumentBeforeClose, which can still be cancelled. The static constructor hooks BeforeClose
 * the first time the class is touched. That handler adds a one-shot WindowDeactivate handler. For
 * a saved document, that handler finds the window handle from its caption and attaches a
 * NativeWindowWrapper. When the wrapper's WindowDestroy fires, it calls the subscribers with a
 * duplicated document proxy.
 */
using PRILATO.Common.Utils.Logger;
using NetOffice.WordApi;
using NetOffice.WordApi.GlobalHelperModules;
using System;

namespace PRILATO.Common.WordAddin
{
    class DocumentCloseListener
    {
        private static Application wordApp = GlobalModule.Application;
        static DocumentCloseListener()
        {
            wordApp.DocumentBeforeCloseEvent += Application_DocumentBeforeCloseEvent;
        }

        private static void Application_DocumentBeforeCloseEvent(Document wordDoc, ref bool cancel)
        {
            // This releases only the COM proxy handed to this event. It does not close the
            // document.
            wordDoc.Dispose();
            wordApp.WindowDeactivateEvent += new Application_WindowDeactivateEventHandler(Application_WindowDeactivateEvent);
        }

        private static void Application_WindowDeactivateEvent(Document wordDoc, Window window)
        {
            using (wordDoc)
            {
                try
                {
                    // An unsaved document gets no wrapper, so this path raises no DocumentClosed
                    // for it.
                    if (wordDoc.Saved)
                    {
                        IntPtr activehwnd = WordHelper.GetActiveWordHwnd(wordApp.Application);
                        IntPtr docHwnd = WordHelper.GetDocHwnd(activehwnd, window.Caption);
                        if (docHwnd != IntPtr.Zero)
                        {
                            var wrapper = new NativeWindowWrapper();
                            wrapper.AssignHandle(docHwnd);
                            // A duplicate is stored because the using block disposes wordDoc when
                            // this handler returns.
                            wrapper.WordDoc = WordHelper.DuplicateDocProxy(wordDoc);
                            wrapper.WindowDestroy += Wrapper_WindowDestroy;
                        }
                    }
                }
                catch (Exception exception)
                {
                    LogHelper.LogErrMsg(exception, "{error}");
                }
                // Removing the handler makes it run once per BeforeClose. A new delegate for the
                // same static method compares equal, so the removal works.
                wordApp.WindowDeactivateEvent -= new Application_WindowDeactivateEventHandler(Application_WindowDeactivateEvent);
            }
            window.Dispose();
        }

        private static void Wrapper_WindowDestroy(NativeWindowWrapper sender, IntPtr hwnd)
        {
            if (DocumentClosed != null)
            {
                try
                {
                    // Subscriber exceptions are swallowed so they do not escape into the native
                    // window callback.
                    DocumentClosed(sender.WordDoc);
                }
                catch
                {
                    ;
                }
            }
        }

        internal static event Action<Document> DocumentClosed;
    }
}
