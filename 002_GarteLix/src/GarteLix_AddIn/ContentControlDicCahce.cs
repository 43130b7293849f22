/*
 * Keeps one lazily built, string-keyed dictionary of a Word document's content controls for each
 * document, and drops it when content controls change. GetInstance finds the instance stored for
 * the document through DocumentTags, or creates and stores one. GetContentControlDic builds the
 * dictionary on first use and then reuses it. The constructor subscribes to a static
 * added-or-deleted event. Its handler disposes the cached controls and nulls the cache, so the
 * next GetContentControlDic call rebuilds it.
 */
using System;
using System.Collections.Generic;
using NetOffice.WordApi;
using IxlaLix.ReportSystem.WordAddinCommon;
using PRILATO.Common.WordAddin;
using IxlaLix;
using NetOffice.WordApi.Enums;
using PRILATO.Common.Module.WordProcessor;

namespace GarteLix_AddIn
{
    public class ContentControlDicCahce
    {
        private Dictionary<string, ContentControl> cache;
        private NetOffice.WordApi.Document doc;

        /// <summary>
        /// Protected, so outside code gets instances through GetInstance, which keeps one per
        /// document.
        /// </summary>
        protected ContentControlDicCahce(NetOffice.WordApi.Document doc)
        {
            this.doc = WordHelper.DuplicateDocProxy(doc);
            ForbidContentControlAddFunc.ContentControlAddedOrDeleted += new Action<NetOffice.WordApi.Document>(ForbidContentControlAddFunc_ContentControlAddedOrDeleted);
        }

        void ForbidContentControlAddFunc_ContentControlAddedOrDeleted(NetOffice.WordApi.Document obj)
        {
            // Clears only for the document held by this instance; a null cache means nothing is
            // built yet and there is nothing to release.
            if (obj == doc&&cache!=null)
            {
                foreach (var c in this.cache.Values)
                {
                    try
                    {
                        // A control that fails to dispose is skipped, so the remaining controls
                        // are still released.
                        c.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }

                cache = null;
            }
        }

        public static ContentControlDicCahce GetInstance(Document doc)
        {
            var ins = DocumentTags<ContentControlDicCahce>.Get(doc);
            if (ins == null)
            {
                ins = new ContentControlDicCahce(doc);
                DocumentTags<ContentControlDicCahce>.Set(doc, ins);
            }
            return ins;
        }

        public Dictionary<string, ContentControl> GetContentControlDic()
        {
            if (cache == null)
            {
                cache = WordHelper.GetAllContentControlsDic(doc);
            }
            return cache;
        }
    }
}
