/*
 * Builds a browsable model of a taxonomy's presentation links and caches it per taxonomy. For each
 * link, the constructor turns every arc into parent and child ElementModel nodes. It stores the
 * flat node list and the root nodes per link, and indexes each concept name to the links it
 * appears in. GetInstance is the only way to get a model, and GetElement and GetElements answer
 * lookups by going from the concept index to the per-link flat lists. All state is filled during
 * construction, and the lookup methods only read it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XBRLKernel;

namespace GarteLix.Addin
{
    /// <summary>
    /// 分类标准动态展示模型
    /// </summary>
    public class TaxonomyModel
    {
        #region Public Methods

        /// <summary>
        /// Entries are never removed, so each model stays cached for as long as the process holds
        /// this dictionary.
        /// </summary>
        private static ConcurrentDictionary<XbrlTaxonomy, TaxonomyModel> instanceDic = new ConcurrentDictionary<XbrlTaxonomy, TaxonomyModel>();
        public static TaxonomyModel GetInstance(XbrlTaxonomy taxonomy)
        {
            // When threads race for the same taxonomy, GetOrAdd may run the factory more than
            // once. Only one result is stored, and that one is returned to every caller.
            return instanceDic.GetOrAdd(taxonomy, t => new TaxonomyModel(t));
        }
        #endregion Public Methods
        #region Presentation

        /// <summary>
        /// Null when the taxonomy has no linkbase or no presentation links; otherwise it holds one
        /// model per link, in linkbase order.
        /// </summary>
        List<PresentationLinkModel> presentationLinks;
        /// <summary>
        /// 所有展示图
        /// </summary>
        public List<PresentationLinkModel> PresentationLinks
        {
            get { return presentationLinks; }
            private set { presentationLinks = value; }
        }

        /// <summary>
        /// 展示图模型到对应的层级元素列表
        /// </summary>
        Dictionary<PresentationLinkModel, List<ElementModel>> presentationLinkToHierarchicalElementsDic;
        /// <summary>
        /// A value is null when building that link's nodes threw.
        /// </summary>
        public Dictionary<PresentationLinkModel, List<ElementModel>> PresentationLinkToHierarchicalElementsDic
        {
            get { return presentationLinkToHierarchicalElementsDic; }
            private set { presentationLinkToHierarchicalElementsDic = value; }
        }

        /// <summary>
        /// 展示图模型到对应的元素列表
        /// </summary>
        Dictionary<PresentationLinkModel, List<ElementModel>> presentationLinkToElementsDic;
        public Dictionary<PresentationLinkModel, List<ElementModel>> PresentationLinkToElementsDic
        {
            get { return presentationLinkToElementsDic; }
            private set { presentationLinkToElementsDic = value; }
        }

        /// <summary>
        /// 概念名到在展示关系中出现位置的字典
        /// </summary>
        Dictionary<XmlQualifiedName, List<PresentationLinkModel>> conceptNameToPresentationDic;
        /// <summary>
        /// A link is added to a concept's list once for each node created for that concept, so the
        /// same link can appear more than once.
        /// </summary>
        public Dictionary<XmlQualifiedName, List<PresentationLinkModel>> ConceptNameToPresentationDic
        {
            get { return conceptNameToPresentationDic; }
            private set { conceptNameToPresentationDic = value; }
        }

        /// <summary>
        /// 获取在展示图中直到能唯一确定一个元素的路径
        /// </summary>
        /// <param name="conceptName">概念名</param>
        /// <param name="label">优先显示的标签</param>
        /// <returns>在展示图中的唯一确定该元素的路径</returns>
        public ElementModel GetElement(XmlQualifiedName conceptName, string label)
        {
            if (ConceptNameToPresentationDic == null) return null;
            List<PresentationLinkModel> pms;
            // A concept absent from the index yields null.
            if (ConceptNameToPresentationDic.TryGetValue(conceptName, out pms))
            {
                foreach (var p in pms)
                {
                    //只要找到任意一个该元素可以被唯一确定的便返回
                    if (PresentationLinkToElementsDic[p] == null) continue;
                    // Both QName and ZhLabel must match, so a concept shown under several labels
                    // is told apart by label; the first link in index order with such a node wins.
                    // A link's flat list can be null when its build threw after index entries were
                    // already added, which is why null lists are skipped.
                    var found = PresentationLinkToElementsDic[p].FirstOrDefault(em => em.Ele.QName == conceptName && em.ZhLabel == label);
                    if (found != null) return found;
                }
            }
            return null;
        }

        /// <summary>
        /// 获取在展示图中某一元素的全部路径
        /// </summary>
        /// <param name="conceptName">概念名</param>
        /// <returns>概念元素在所有展示关系中的出现位置</returns>
        public List<ElementModel> GetElements(XmlQualifiedName conceptName)
        {
            // Null is returned only here; an unknown concept yields an empty list.
            if (ConceptNameToPresentationDic == null) return null;
            List<ElementModel> list = new List<ElementModel>();
            List<PresentationLinkModel> pms;
            if (ConceptNameToPresentationDic.TryGetValue(conceptName, out pms))
            {
                foreach (var p in pms)
                {
                    if (PresentationLinkToElementsDic[p] == null) continue;
                    // If a link is listed more than once for the concept, its matching nodes are
                    // added once per listing.
                    list.AddRange(PresentationLinkToElementsDic[p].Where(em => em.Ele.QName == conceptName));
                }
            }
            return list;
        }

        #endregion Presentation

        #region Constructor

        private TaxonomyModel(XbrlTaxonomy taxonomy)
        {
            // The three dictionaries are created before the null checks, so they are never null,
            // even for an empty or null taxonomy.
            PresentationLinkToHierarchicalElementsDic = new Dictionary<PresentationLinkModel, List<ElementModel>>();
            PresentationLinkToElementsDic = new Dictionary<PresentationLinkModel, List<ElementModel>>();
            ConceptNameToPresentationDic = new Dictionary<XmlQualifiedName, List<PresentationLinkModel>>();
            if (taxonomy != null && taxonomy.Linkbase != null && taxonomy.Linkbase.PrsentationLinks != null)
            {
                List<PresentationLinkModel> pms = new List<PresentationLinkModel>();
                foreach (PresentationLink l in taxonomy.Linkbase.PrsentationLinks)
                {
                    PresentationLinkModel pm = new PresentationLinkModel(l, taxonomy);
                    // GenerateElements also fills ConceptNameToPresentationDic as a side effect,
                    // so that dictionary must exist before this call.
                    List<ElementModel> elems = GenerateElements(pm, taxonomy);

                    List<ElementModel> hierarchElems = null;
                    if (elems != null)
                    {
                        // Roots are nodes that never became an arc target. For example, arcs A→B
                        // and B→C give nodes A, B and C, but only A is a root.
                        hierarchElems = elems.Where(m => m.ParentEle == null).ToList();
                    }
                    PresentationLinkToHierarchicalElementsDic[pm] = hierarchElems;

                    PresentationLinkToElementsDic[pm] = elems;
                    pms.Add(pm);
                }
                PresentationLinks = pms;
            }
            else
            {
                PresentationLinks = null;
            }
        }

        /// <summary>
        /// 将展示关系图对应到每个元素模型（包括树状结构）
        /// </summary>
        /// <param name="linkModel">展示关系图模型</param>
        /// <param name="tax">分类标准，用于获取本地化标签</param>
        /// <returns>每个元素模型的列表</returns>
        private List<ElementModel> GenerateElements(PresentationLinkModel linkModel, XbrlTaxonomy tax)
        {
            // Any exception discards the whole node list for this link and returns null, but index
            // entries added before the failure are kept.
            try
            {
                PresentationLink l = linkModel.Link;
                List<ElementModel> ems = new List<ElementModel>();
                foreach (PresentationArc arc in l.PresentationArcs)
                {
                    // Locators are resolved relative to the link's own file. If either end cannot
                    // be located, it is logged and the arc is skipped.
                    var fromEle = tax.LocateElement(l.FilePath, arc.FromLocator);
                    var toEle = tax.LocateElement(l.FilePath, arc.ToLocator);
                    if (fromEle == null)
                    {
                        PRILATO.Common.Utils.Logger.LogHelper.LogDebugMsg("Element could not be located: {0} ({1})", new object[] { arc.From, arc.FromLocator.Href });
                    }
                    if (toEle == null)
                    {
                        PRILATO.Common.Utils.Logger.LogHelper.LogDebugMsg("Element could not be located: {0} ({1})", new object[] { arc.To, arc.ToLocator.Href });
                    }
                    if (fromEle != null && toEle != null)
                    {
                        // Source nodes are matched by Name alone. An existing node for the concept
                        // is therefore reused as a parent whatever its preferred label, including
                        // one first created as a target.
                        var fromEm = ems.FirstOrDefault(e => e.Ele.Name == fromEle.Name);
                        if (fromEm == null)
                        {
                            var fromLocalLabel = tax.GetZhLabel(fromEle);
                            // A model first created as a source keeps Order 0 and the standard
                            // label. The arc's order and preferred label belong to the target.
                            fromEm = new ElementModel
                                         {
                                             Ele = fromEle,
                                             ZhLabel = fromLocalLabel
                                         };
                            ems.Add(fromEm);
                            if (!ConceptNameToPresentationDic.ContainsKey(fromEle.QName)) ConceptNameToPresentationDic[fromEle.QName] = new List<PresentationLinkModel> { linkModel };
                            else ConceptNameToPresentationDic[fromEle.QName].Add(linkModel);
                        }

                        // Targets are matched by Name and PreferredLabel, so one concept under two
                        // label roles gets two nodes. A node first made as a source has a null
                        // PreferredLabel. It is reused here when the arc has no preferred label,
                        // and its Order stays 0.
                        var toEm = ems.FirstOrDefault(e => e.Ele.Name == toEle.Name && e.PreferredLabel == arc.PreferredLabel);
                        if (toEm == null)
                        {
                            var toLocalLabel = tax.GetZhLabel(toEle, arc.PreferredLabel);
                            toEm = new ElementModel
                                       {
                                           Ele = toEle,
                                           ZhLabel = toLocalLabel,
                                           Order = arc.Order,
                                           PreferredLabel = arc.PreferredLabel
                                       };
                            ems.Add(toEm);
                            if (!ConceptNameToPresentationDic.ContainsKey(toEle.QName)) ConceptNameToPresentationDic[toEle.QName] = new List<PresentationLinkModel>{linkModel};
                            else ConceptNameToPresentationDic[toEle.QName].Add(linkModel);
                        }

                        // A target node reached from a second parent has ParentEle overwritten
                        // with the latest source. It still stays in the earlier parent's child
                        // list.
                        toEm.ParentEle = fromEm;
                        fromEm.ChildElements.Add(toEm);
                        // Re-sorting after every add keeps each child list ordered by Order at all
                        // times. A child with Order 0, such as a node first created as a source,
                        // sorts ahead of children with positive Order.
                        fromEm.ChildElements.Sort();
                    }
                }
                return ems;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion Constructor
    }
}
