/*
 * Watches Word content controls so that changing a dropdown or combo box that is mapped to an item
 * with links notifies `LinkedSectionHandler`. `RegisterEvent` attaches enter/exit handlers to the
 * active document and to every later opened or new document. On enter, a mapped checkbox, combo
 * box or dropdown whose item has a non-empty `LinkTo` gets its ID and text recorded per document
 * through `DocumentTags`. On exit that record is consumed and compared with the control's current
 * text. Only a changed dropdown or combo box then works out whether it is back at its default,
 * reports the switch and closes the floating menu. The static `turnOn` flag gates both handlers.
 */
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using NetOffice.WordApi.GlobalHelperModules;
using System;
using System.Runtime.CompilerServices;

namespace GarteLix.Addin
{
    class ContentControlExitHandler
    {
        /// <summary>
        /// Kept so `UnregisterEvent` detaches from the same application object; `RegisterEvent`
        /// must run first or `app` is null there.
        /// </summary>
        static Application app;
        /// <summary>
        /// `UnregisterEvent` removes only the application-level handlers, and per-document handlers
        /// stay attached, so this flag is what silences them.
        /// </summary>
        static bool turnOn = false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterEvent()
        {
            LogHelper.LogDebugMsg("ContentControlExitHandler.RegisterEvent()");

            // The already active document gets its handlers here, because the open and
            // new-document events fire only for documents that appear later.
            Document activeDoc = WordHelper.TryGetActiveWordDocument(WordAddinBase.Instance.Application);
            if (activeDoc != null)
            {
                AttachDocEvents(activeDoc);
            }

            app = GlobalModule.Application;
            app.DocumentOpenEvent += new Application_DocumentOpenEventHandler(Application_DocumentOpenEvent);
            app.NewDocumentEvent += new Application_NewDocumentEventHandler(Application_NewDocumentEvent);
            turnOn = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Application_NewDocumentEvent(Document doc)
        {
            AttachDocEvents(doc);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Application_DocumentOpenEvent(Document doc)
        {
            AttachDocEvents(doc);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UnregisterEvent()
        {
            LogHelper.LogDebugMsg("ContentControlExitHandler.UnregisterEvent()");

            // Removal works with fresh delegate instances because delegate equality compares the
            // target and the method.
            app.DocumentOpenEvent -= new Application_DocumentOpenEventHandler(Application_DocumentOpenEvent);
            app.NewDocumentEvent -= new Application_NewDocumentEventHandler(Application_NewDocumentEvent);
            turnOn = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AttachDocEvents(Document doc)
        {
            LogHelper.LogDebugMsg("ContentControlExitHandler.AttachDocEvents()");
            doc.ContentControlOnEnterEvent += new Document_ContentControlOnEnterEventHandler(WordDoc_ContentControlOnEnterEvent);
            doc.ContentControlOnExitEvent += new Document_ContentControlOnExitEventHandler(WordDoc_ContentControlOnExitEvent);

            // Releases the NetOffice proxy for the document once its handlers are attached.
            doc.Dispose(false);
        }

        /// <summary>
        /// Snapshot of a linked control taken on enter and checked again on exit.
        /// </summary>
        private class ContentControlInfo
        {
            public string CCId;
            public string Text;
            public PRILATO.Common.XbrlMapping.Item ItemMapping;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void WordDoc_ContentControlOnExitEvent(ContentControl contentControl, ref bool cancel)
        {
            using (new ProxyCountLogger("WordDoc_ContentControlOnExitEvent", ProxyCountLogger.Option.WhenCountIncreased))
            {
                // Disposing the content-control proxy on every return path, including the early
                // returns below.
                using (contentControl)
                {
                    if (!turnOn) return;
                    // Both handlers do nothing while Word's screen updating is off.
                    if (!WordAddinBase.Instance.Application.ScreenUpdating) return;
                    Range rg = contentControl.Range;
                    Document doc = rg.Document;

                    ContentControlInfo info = DocumentTags<ContentControlInfo>.Get(doc);
                    if (info == null) return;

                    // The snapshot is cleared before the ID check, so a snapshot left by a
                    // different control is discarded rather than matched at a later exit.
                    DocumentTags<ContentControlInfo>.Set(doc, null);
                    if (info.CCId != contentControl.ID) return;

                    string text = rg.Text;
                    if (text == info.Text)
                        return; //没修改则直接退出，避免大量递归计算

                    PRILATO.Common.XbrlMapping.Mapping mapping = DocumentInfo.Get(doc).Mapping;
                    if (contentControl.Type == WdContentControlType.wdContentControlDropdownList ||
                       contentControl.Type == WdContentControlType.wdContentControlComboBox)
                    {
                        string strToJugeDefaultValue = text;

                        bool isByDefault = false;
                        // The value counts as default when it is empty, whitespace, either
                        // placeholder, or the first list entry (Word collections start at 1). With
                        // entries `--choose--`, `Yes`, `No`, choosing `Yes` gives `false`.
                        if (string.IsNullOrEmpty(strToJugeDefaultValue) || string.IsNullOrEmpty(strToJugeDefaultValue.Trim())
                          || strToJugeDefaultValue == "--请选择--" || strToJugeDefaultValue == "--choose--" || strToJugeDefaultValue == contentControl.DropdownListEntries[1].Text)
                        {
                            isByDefault = true;
                        }

                        LinkedSectionHandler.OnSwitcherValueChanged(contentControl, isByDefault);

                        // Closes any floating menu shown for this document, run through
                        // `WpfParts`.
                        WpfParts.Run(() => FloatingMenu.CloseMenu(doc));
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void WordDoc_ContentControlOnEnterEvent(ContentControl contentControl)
        {
            using (contentControl)
            {
                using (new ProxyCountLogger("WordDoc_ContentControlOnEnterEvent", ProxyCountLogger.Option.WhenCountIncreased))
                {
                    if (!turnOn) return;

                    if (!WordAddinBase.Instance.Application.ScreenUpdating) return;

                    PRILATO.Common.XbrlMapping.Item itemMapping = null;
                    // Only checkbox, combo box and dropdown controls are looked up; other types
                    // leave `itemMapping` null and clear the snapshot.
                    switch (contentControl.Type)
                    {
                        case WdContentControlType.wdContentControlCheckBox:
                        case WdContentControlType.wdContentControlComboBox:
                        case WdContentControlType.wdContentControlDropdownList:
                            string tag = contentControl.Tag;
                            if (!string.IsNullOrEmpty(tag))
                            {
                                PRILATO.Common.XbrlMapping.Mapping mapping = DocumentInfo.Get(contentControl.Range.Document).Mapping;
                                // The tag is used as a mapping ID, and `as` yields null when the
                                // entry is not an `Item`.
                                itemMapping = mapping.GetMappingById(tag) as PRILATO.Common.XbrlMapping.Item;
                            }
                            break;
                    }//switch

                    if (itemMapping != null && itemMapping.LinkTo!=null && itemMapping.LinkTo.Count>0)
                    {
                        ContentControlInfo info = new ContentControlInfo()
                        {
                            CCId = contentControl.ID,
                            Text = contentControl.Range.Text,
                            ItemMapping = itemMapping
                        };
                        DocumentTags<ContentControlInfo>.Set(contentControl.Range.Document, info);
                    }
                    else
                    {
                        // Entering an unlinked control clears any earlier snapshot, so the next
                        // exit finds nothing to compare.
                        DocumentTags<ContentControlInfo>.Set(contentControl.Range.Document, null);
                    }
                }//using
            }//using
        }
    }
}
