/*
 * Finds mapped items in a report document that share the same concept, context and unit, and keeps
 * them so an edit to one can be copied to the others. ReloadMultiMappingInfo groups the document's
 * Item mappings and stores the result per document through DocumentTags. Sync reads that stored
 * result, rebuilds the same concept-context-unit key for the edited item, and writes the value
 * into every other item in its group. Each target is found through a per-document MappingCache,
 * which keeps the last content control or table cell located for each item and searches again when
 * the cached one no longer answers. Reload must run before Sync, or Sync finds nothing and
 * returns.
 */
using PRILATO.Common;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using System;
using System.Collections.Generic;
using System.Linq;
using NetOffice.WordApi;

namespace GarteLix.Addin
{
    /// <summary>
    /// 报告一致性辅助
    /// </summary>
    class ConsistenceHelper
    {
        /// <summary>
        /// 重新装载一致性信息
        /// </summary>
        /// <param name="wordDoc"></param>
        public static void ReloadMultiMappingInfo(Document wordDoc)
        {
            // A non-report document yields null, and that null is passed to Set as well; Sync
            // returns at once whenever Get gives null.
            var multiMappingInfo = LoadMultiMappingInfo(wordDoc);

            DocumentTags<MultiMappingInfo>.Set(wordDoc, multiMappingInfo);
        }

        private static MultiMappingInfo LoadMultiMappingInfo(Document wordDoc)
        {
            //记录初始化信息

            //只记录多映射信息
            using (new ProcessTimer(typeof(LogHelper), "ConsistenceHelper::LoadMultiMappingInfo", 0))
            {
                var docInfo = DocumentInfo.Get(wordDoc);
                // Only report documents have mappings to group.
                if (!docInfo.IsReport)
                {
                    return null;
                }

                // Groups every Item mapping by concept, context and unit and keeps only groups
                // with two or more members; for example, three items bound to one concept in the
                // same context and unit form one group, while an item with a unique combination is
                // left out.
                var multiMappings =
                    from m in docInfo.Mapping.GetMappingElements<Item>()
                    group m by new { Concept = m.Concept, m.ContextRef, m.UnitRef } into g
                    where g.Count() > 1
                    select g;

                MultiMappingInfo multiMappingInfo = new MultiMappingInfo();
                foreach (var multiMapping in multiMappings)
                {
                    //组成key
                    //concept + contextRef + UnitRef
                    string key = string.Format("{0}-{1}-{2}", multiMapping.Key.Concept.ToString(), multiMapping.Key.ContextRef,
                                               multiMapping.Key.UnitRef);
                    // Copies the group into a list so it can be enumerated again in later Sync
                    // calls. The key format concept-context-unit must match the one Sync builds,
                    // or no lookup will succeed.
                    var items = new List<Item>(multiMapping);
                    // If two groups format to the same key string, the later one replaces the
                    // earlier.
                    multiMappingInfo.MappingInfoDic[key] = items;
                }

                return multiMappingInfo;
            }

        }

        /// <summary>
        /// 同步一致性修改后面可能会移动到其它地方，或事件中进行
        /// </summary>
        /// <param name="itemMapping"></param>
        /// <param name="value"></param>
        public static void Sync(Document wordDoc, Item itemMapping, string value)
        {
            //获取一致性信息
            var multiMappingInfo = DocumentTags<MultiMappingInfo>.Get(wordDoc);
            // Null when Reload has not run for this document or the document is not a report.
            if (multiMappingInfo == null) return;

            //构建key
            string key = string.Format("{0}-{1}-{2}", itemMapping.Concept.ToString(), itemMapping.ContextRef, itemMapping.UnitRef);
            List<Item> items;
            // An item with no entry has no siblings sharing its key, so there is nothing to copy.
            if (multiMappingInfo.MappingInfoDic.TryGetValue(key, out items))
            {
                using (new ProcessTimer(typeof(LogHelper), "ConsistenceHelper::Sync", 0))
                {
                    //可以获取多映射信息,对除0外的幅进行赋值
                    var mappingCache = MappingCache.Get(wordDoc);
                    // The group also contains the edited item itself, which is skipped because its
                    // value is already set.
                    foreach (var item in items)
                    {
                        //不处理自身，自身已经处理
                        if (item == itemMapping) continue;

                        // Errors on one target are swallowed so the remaining items still get the
                        // value.
                        try
                        {
                            // Direct-bound items keep their value in a content control; the rest
                            // are table cells located through the mapping.
                            if (item.IsDirectBinding)
                            {
                                var cc = mappingCache.TryGetMappingContentControl(item);
                                //单值绑定
                                if (cc != null)
                                {
                                    WordHelper.SetContentControlValue(cc, value);
                                }
                            }
                            else
                            {
                                var cell = mappingCache.TryGetMappingCell(item);
                                //范围绑定
                                if (cell != null)
                                {
                                    WordHelper.SetCellValue(cell, value, true, true);
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                }

            }
        }

        /// <summary>
        /// Maps each concept-context-unit key to the items that share it.
        /// </summary>
        internal class MultiMappingInfo
        {
            public Dictionary<string, List<Item>> MappingInfoDic;

            public MultiMappingInfo()
            {
                MappingInfoDic = new Dictionary<string, List<Item>>();
            }
        }


        /// <summary>
        /// Created on first use by Get and stored per document with DocumentTags, so located
        /// controls and cells persist across Sync calls until Dispose runs.
        /// </summary>
        internal class MappingCache
        {
            /// <summary>
            /// A separate proxy from DuplicateDocProxy, used for all searches and released in
            /// Dispose.
            /// </summary>
            private Document WordDoc;
            private Dictionary<Item, MappingInfo> cache;

            protected MappingCache(Document wordDoc)
            {
                cache = new Dictionary<Item, MappingInfo>();
                //注：该文档缓存最后要释放避免浪费系统资源
                WordDoc = wordDoc.DuplicateDocProxy();
            }

            /// <summary>
            /// The first call for a document creates and registers the cache; later calls return
            /// that same instance.
            /// </summary>
            public static MappingCache Get(Document wordDoc)
            {
                var mappingCache = DocumentTags<MappingCache>.Get(wordDoc);
                if (mappingCache == null)
                {
                    mappingCache = new MappingCache(wordDoc);
                    DocumentTags<MappingCache>.Set(wordDoc, mappingCache);
                }
                return mappingCache;
            }

            /// <summary>
            /// 尝试获取映射对应的范围
            /// </summary>
            /// <param name="itemMapping"></param>
            /// <returns></returns>
            public Cell TryGetMappingCell(Item itemMapping)
            {
                MappingInfo mapping;
                // A cached entry is reused only if reading its Range succeeds; if the Word object
                // is gone, or the entry holds a content control instead of a cell, the access
                // throws and the code falls through to a new search.
                if (cache.TryGetValue(itemMapping, out mapping))
                {
                    //验证缓存单元格是否仍然有效
                    try
                    {
                        //用于检查缓存的映射范围是否仍然有效
                        using (var range = mapping.MappedCell.Range)
                        { }
                        return mapping.MappedCell;
                    }
                    catch
                    {
                    }
                }

                //尝试更新缓存
                var mappedCells = MappingUtils.GetAllMappingCells(itemMapping, WordDoc);
                // Both a null result and an empty result remove any old entry and return null.
                if (mappedCells != null)
                {
                    //不大于一个范围，不存在多映射情况，直取返回
                    var mappedCell = mappedCells.FirstOrDefault();
                    // Only the first matching cell is cached and returned, even when several cells
                    // are mapped.
                    if (mappedCell != null)
                    {
                        // Overwrites any stale entry for this item.
                        cache[itemMapping] = new MappingInfo() { ItemMapping = itemMapping, MappedCell = mappedCell };
                        return mappedCell;
                    }
                    else
                    {
                        //如果不存在则，清除映射
                        if (cache.ContainsKey(itemMapping))
                            cache.Remove(itemMapping);

                        return null;
                    }
                }
                else
                {
                    //如果不存在则，清除映射
                    if (cache.ContainsKey(itemMapping))
                        cache.Remove(itemMapping);

                    return null;
                }
            }


            /// <summary>
            /// 尝试获取映射对应的内容控件
            /// </summary>
            /// <param name="itemMapping"></param>
            /// <returns></returns>
            public ContentControl TryGetMappingContentControl(Item itemMapping)
            {
                MappingInfo mapping;
                // Same validity probe as for cells, using the content control's Range.
                if (cache.TryGetValue(itemMapping, out mapping))
                {
                    //验证缓存单元格是否仍然有效
                    try
                    {
                        //用于检查缓存的映射范围是否仍然有效
                        using (var range = mapping.MappedCC.Range)
                        { }
                        return mapping.MappedCC;
                    }
                    catch
                    {
                    }
                }

                //尝试更新缓存
                using (var controls = WordDoc.SelectContentControlsByTag(itemMapping.Id))
                {
                    // Controls are matched by a tag equal to the item's Id; only the first match
                    // is used.
                    var mappedCC = controls.FirstOrDefault();
                    if (mappedCC != null)
                    {
                        //解决生成映射文件中可能出现的ParentObject错误的问题，实际用户文档问题在导入后再处理
                        WordHelper.ResetParentObject(mappedCC, WordDoc);

                        // The cached entry holds only MappedCC, so a later TryGetMappingCell for
                        // this item fails its probe and searches again.
                        cache[itemMapping] = new MappingInfo() { ItemMapping = itemMapping, MappedCC = mappedCC };
                        return mappedCC;
                    }
                    else
                    {
                        //如果不存在则，清除映射
                        if (cache.ContainsKey(itemMapping))
                            cache.Remove(itemMapping);

                        return null;
                    }
                }
            }


            /// <summary>
            /// 释放
            /// </summary>
            public void Dispose()
            {
                // Releases every cached Word object first, then the duplicated document proxy;
                // errors during release are ignored.
                foreach (var cached in cache.Values)
                {
                    cached.Dispose();
                }

                try
                {    
                    WordDoc.Dispose();
                }
                catch { }
            }

        }

        /// <summary>
        /// 内容控件和映射对
        /// </summary>
        internal class MappingInfo
        {
            /// <summary>
            /// 映射对应的映射项
            /// </summary>
            public Item ItemMapping;
            /// <summary>
            /// 范围绑定，使用Cell
            /// </summary>
            public Cell MappedCell;
            /// <summary>
            /// 单值绑定，使用ContentControl
            /// </summary>
            public ContentControl MappedCC;


            /// <summary>
            /// 释放
            /// </summary>
            public void Dispose()
            {
                // An entry normally holds only one of the two references, depending on the binding
                // kind; each is released in its own try so a failure on one does not skip the
                // other.
                if (MappedCC != null)
                {
                    try
                    {
                        MappedCC.Dispose();
                    }
                    catch
                    {
                    }
                }

                if (MappedCell != null)
                {
                    try
                    {
                        MappedCell.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
