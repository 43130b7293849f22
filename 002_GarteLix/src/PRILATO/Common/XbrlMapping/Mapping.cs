/*
 * Loads an XBRL mapping configuration into an object model and writes it back out as XML. Parsing,
 * through TryParseFile or TryParse, runs a fixed sequence of readers over one root element. The
 * taxonomy references come first, because the mapping tree resolves each concept name through the
 * taxonomy's namespace manager. After them come the mapping tree, contexts, units, constants,
 * check rules, external parts and the extra mappings for external parts. The mapping tree is a
 * list of root nodes whose Children lists form a hierarchy, and the lookup methods walk it
 * recursively by id, concept, placeholder pair, link target or type. ToXmlDoc writes the sections
 * in the same order, and two namespace managers are shared throughout: one for the mapping file
 * itself and one for the taxonomy's concept names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml;
using System.IO;

using XBRLKernel;
using PRILATO.Common.Utils;
using System.Xml.XPath;

namespace PRILATO.Common.XbrlMapping
{
    /// <summary>
    /// XBRL映射配置文件
    /// </summary>
    partial class Mapping
    {
        /// <summary>
        /// 初始化XBRL映射配置文件对象
        /// </summary>
        public Mapping()
        {
            // Every list starts empty, so lookups and generation work on a freshly constructed
            // object. ReadMappings, ReadContexts, ReadUnits and ReadConstEles replace these lists
            // during parsing, while ReadExtPartMappings appends to ExtPartMappings.
            HierarchicalMappings = new List<MappingElementBase>();
            Contexts = new List<Context>();
            Units = new List<Unit>();
            ConstItems = new List<XElement>();
            ExtPartMappings = new List<Mapping>();
            // This default manager binds the "xmlns" prefix to the mapping namespace, which the
            // element writers look up to place their elements. Both parse methods overwrite it
            // with a manager built from the loaded document.
            NamespaceManager = new XbrlNamespaceManager(new NameTable());
            NamespaceManager.AddNamespace("xmlns", "urn:GarteTro.Report.Xbrl.Mappings");
        }

        /// <summary>
        /// 配置文件路径
        /// </summary>
        public string FilePath
        {
            // Set only by TryParseFile; TryParse and the nested mappings built for external parts
            // leave it null.
            get;
            private set;
        }

        /// <summary>
        /// 映射文件版本
        /// </summary>
        public string Version
        {
            // Read from, and written back to, the version attribute of the TaxonomyMapping
            // element.
            get;
            set;
        }

        /// <summary>
        /// 映射文件关键字
        /// </summary>
        public string Key
        {
            // Read from, and written back to, the key attribute of the same TaxonomyMapping
            // element as Version.
            get;
            set;
        }

        /// <summary>
        /// 命名空间管理器
        /// </summary>
        public XmlNamespaceManager NamespaceManager
        {
            // Resolves the prefixes in this class's XPath queries and in unit measure names, and
            // supplies every prefix declared on the generated root element.
            get;
            private set;
        }

        /// <summary>
        /// 分类账命名空间管理器
        /// </summary>
        public XmlNamespaceManager TaxonomyNamespaceManager
        {
            // Built from the taxonomy by ReadTaxonomy or ChangeTaxonomy, and used to turn concept
            // attributes into qualified names and back. It stays null when the file has no schema
            // reference and ChangeTaxonomy is never called.
            get;
            private set;
        }

        /// <summary>
        /// 映射目标分类账
        /// </summary>
        public XbrlTaxonomy Taxonomy
        {
            // Null until a schema reference is read or ChangeTaxonomy runs.
            // GenerateSchemaRefElement, and therefore ToXmlDoc, iterates its RootSchemas and needs
            // it set.
            get;
            private set;
        }

        /// <summary>
        /// 层级化映射关系
        /// </summary>
        public List<MappingElementBase> HierarchicalMappings
        {
            // Holds only the top-level nodes; nested nodes are reached through each node's
            // Children, and every recursive lookup below starts from this list.
            get;
            private set;
        }

        /// <summary>
        /// 上下文实例
        /// </summary>
        public List<Context> Contexts
        {
            get;
            private set;
        }

        /// <summary>
        /// 计量单位
        /// </summary>
        public List<Unit> Units
        {
            get;
            private set;
        }

        /// <summary>
        /// 常量配置
        /// </summary>
        public List<XElement> ConstItems
        {
            // Kept as raw elements and written back through their text form, so their content is
            // never interpreted by this class.
            get;
            private set;
        }

        /// <summary>
        /// XBRLCheck配置
        /// </summary>
        public XbrlCheck XbrlCheck
        {
            get;
            private set;
        }

        /// <summary>
        /// 外部报告部件配置
        /// </summary>
        public ExtDocParts ExtDocParts
        {
            // After a successful parse this is not null, because ReadExtDocParts creates an empty
            // instance when the section is absent.
            get;
            set;
        }
        /// <summary>
        /// 外部报告部件映射配置
        /// </summary>
        public List<Mapping> ExtPartMappings
        {
            // Each entry holds only a version, a key and its own node tree. Its namespace managers
            // stay at the constructor defaults until GenerateExtPartMappings assigns this object's
            // managers to it.
            get; set;
        }

        /// <summary>
        /// 从文件中读取配置信息
        /// </summary>
        /// <param name="filePath">配置文件路径</param>
        /// <param name="mapping">映射文件对象</param>
        /// <returns>如果成功，返回true；否则返回false</returns>
        public static bool TryParseFile(string filePath, out Mapping mapping)
        {
            // The out value is cleared here but reassigned to the new object before any reader
            // runs, so after a failure the caller receives the partly filled instance; the return
            // value is the only success signal.
            mapping = null;
            try
            {
                // The reader stays open while the root loads, so that its NameTable can seed the
                // namespace manager built from the root's declarations.
                using (XmlReader reader = XmlReader.Create(filePath))
                {
                    mapping = new Mapping();
                    mapping.FilePath = filePath;
                    XElement root = XElement.Load(reader);
                    // This must run before the readers, because every XPath query below and the
                    // linkbase and XBRL prefix lookups go through this manager.
                    mapping.NamespaceManager = XbrlUtilities.GetNamespaceManager(root, reader.NameTable);

                    // Order matters: ReadTaxonomy sets TaxonomyNamespaceManager, which
                    // ReadMappings passes to every concept attribute. Reading the mappings first
                    // would resolve concepts with no taxonomy manager in place.
                    mapping.ReadTaxonomy(root);
                    mapping.ReadMappings(root);
                    mapping.ReadContexts(root);
                    mapping.ReadUnits(root);
                    mapping.ReadConstEles(root);
                    mapping.ReadXbrlCheck(root);
                    mapping.ReadExtDocParts(root);
                    // This reader also parses nodes through this object's
                    // TaxonomyNamespaceManager, so it too depends on ReadTaxonomy having run.
                    mapping.ReadExtPartMappings(root);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from opening, loading or any reader ends here; it is logged and
                // turned into false.
                Utils.Logger.LogHelper.LogErrMsg(ex);
                return false;
            }
        }

        /// <summary>
        /// 读取映射配置文件
        /// </summary>
        /// <param name="xmlContent">映射文件对象</param>
        /// <param name="mapping">XBRL映射文件对象</param>
        /// <returns>如果成功，返回true；否则返回false</returns>
        public static bool TryParse(string xmlContent, out Mapping mapping)
        {
            mapping = null;
            try
            {
                // Runs the same reading sequence as TryParseFile, but from a string. It does not
                // set FilePath, and every exception is swallowed without logging.
                mapping = new Mapping();
                XElement root = XElement.Parse(xmlContent);

                // The string is loaded a second time into an XmlDocument only to get a NameTable
                // for the namespace manager. Setting XmlResolver to null keeps that load from
                // resolving external resources such as DTDs.
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(xmlContent);

                mapping.NamespaceManager = XbrlUtilities.GetNamespaceManager(root, xmlDocument.NameTable);

                mapping.ReadTaxonomy(root);
                mapping.ReadMappings(root);
                mapping.ReadContexts(root);
                mapping.ReadUnits(root);
                mapping.ReadConstEles(root);
                mapping.ReadXbrlCheck(root);
                mapping.ReadExtDocParts(root);
                mapping.ReadExtPartMappings(root);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 根据ID查找映射关系
        /// </summary>
        /// <param name="id">映射ID</param>
        /// <returns>如果找到，返回映射关系；否则返回null</returns>
        public MappingElementBase GetMappingById(string id)
        {
            // Null or empty ids return null at once, so nodes without an id cannot be found this
            // way.
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            return GetMappingById(this.HierarchicalMappings, id);
        }

        /// <summary>
        /// Searches level by level within each subtree: all siblings are checked first, then each
        /// sibling's children in order. Example: for roots [A with child X (id k), B (id k)], the
        /// result is B, because B's level is searched before A's children. The first match wins, so
        /// with duplicate ids the shallower or earlier node is returned. Children is iterated
        /// without a null check, so every node needs a non-null Children list, which
        /// ParseMappingElement also assumes when it adds children.
        /// </summary>
        private MappingElementBase GetMappingById(IEnumerable<MappingElementBase> mappings, string id)
        {
            MappingElementBase result = mappings.FirstOrDefault(delegate(MappingElementBase m)
            {
                return m.Id == id;
            });

            if (result != null)
            {
                return result;
            }

            foreach (MappingElementBase mapping in mappings)
            {
                result = GetMappingById(mapping.Children, id);

                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// 根据元素的名称查找映射关系
        /// </summary>
        /// <param name="concept">元素名称</param>
        /// <returns>匹配的映射关系</returns>
        public List<MappingElementBase> GetMappingsByConcept(XmlQualifiedName concept)
        {
            // The recursive overload fills this list; an unmatched concept gives an empty list,
            // never null.
            List<MappingElementBase> result = new List<MappingElementBase>();
            GetMappingsByConcept(this.HierarchicalMappings, concept, result);

            return result;
        }

        private void GetMappingsByConcept(IEnumerable<MappingElementBase> mappings, XmlQualifiedName concept, List<MappingElementBase> result)
        {
            // Only Item and Tuple nodes carry a concept, so Placeholder, Section and CustomContext
            // nodes never match. XmlQualifiedName equality compares both local name and namespace,
            // and a null concept matches nodes whose Concept is null.
            IEnumerable<MappingElementBase> matched = mappings.Where(delegate(MappingElementBase m)
            {
                Item item = m as Item;
                return (item != null && item.Concept == concept) || ((m is Tuple) && (m as Tuple).Concept == concept);
            });

            // Matches on the current level are added before the walk descends, so within a subtree
            // each level's matches come ahead of its descendants'. Example: roots [T1 with child
            // I1, I2], all three matching, give the order T1, I2, I1.
            result.AddRange(matched);

            foreach (MappingElementBase mapping in mappings)
            {
                GetMappingsByConcept(mapping.Children, concept, result);
            }
        }

        /// <summary>
        /// 根据placeholderX和placeholderY查找映射关系
        /// </summary>
        /// <param name="placeholderX">横向标尺</param>
        /// <param name="placeholderY">纵向标尺</param>
        /// <returns>匹配的映射关系</returns>
        public List<Item> GetMappingsByPlaceholder(string placeholderX, string placeholderY)
        {
            // Both values must match, with null and empty treated alike by StringEquals. Nodes are
            // visited depth-first in document order, and matching Items nested under non-Item
            // nodes are still found.
            List<Item> result = new List<Item>();
            GetMappingsByPlaceholder(this.HierarchicalMappings, placeholderX, placeholderY, result);

            return result;
        }

        private void GetMappingsByPlaceholder(IEnumerable<MappingElementBase> mappings, string placeholderX, string placeholderY, List<Item> rtn)
        {
            foreach (MappingElementBase mapping in mappings)
            {
                Item item = mapping as Item;

                if (item != null)
                {
                    if (StringEquals(item.PlaceholderX, placeholderX) && StringEquals(item.PlaceholderY, placeholderY))
                    {
                        rtn.Add(item);
                    }
                }

                GetMappingsByPlaceholder(mapping.Children, placeholderX, placeholderY, rtn);
            }
        }

        /// <summary>
        /// Treats null and empty as the same value, so an Item with no placeholderX attribute
        /// (null) matches a query of "". Otherwise ordinary ordinal string equality applies, so "A"
        /// and "a" differ.
        /// </summary>
        private static bool StringEquals(string value1, string value2)
        {
            if (value1 == value2)
            {
                //同一实例或者都为null
                return true;
            }

            if (string.IsNullOrEmpty(value1) && string.IsNullOrEmpty(value2))
            {
                //都是空值
                return true;
            }

            return false;
        }

        /// <summary>
        /// 遍历映射关系树，获取指定类型的映射关系集合
        /// </summary>
        /// <typeparam name="T">要获取的类型</typeparam>
        /// <returns>匹配的映射关系</returns>
        public List<T> GetMappingElements<T>() where T : MappingElementBase
        {
            // Collects every node whose type is T or derives from T, in pre-order: a parent comes
            // before its children, and siblings keep their list order.
            List<T> mappingElements = new List<T>();
            GetMappingElements(this.HierarchicalMappings, mappingElements);

            return mappingElements;
        }

        private void GetMappingElements<T>(IEnumerable<MappingElementBase> mappings, List<T> items) where T : MappingElementBase
        {
            // Unlike the other walks in this class, this one tolerates null lists and null
            // Children.
            if (mappings != null)
            {
                foreach (MappingElementBase mapping in mappings)
                {
                    if (mapping is T)
                    {
                        items.Add(mapping as T);
                    }

                    if (mapping.Children != null)
                    {
                        GetMappingElements(mapping.Children, items);
                    }
                }
            }
        }

        /// <summary>
        /// 获取指定关联关系到的所有项目
        /// </summary>
        /// <param name="linkTo">关联的分类账节点的ID</param>
        /// <returns>查询结果</returns>
        public List<Item> GetMappingsByLinkTo(string linkTo)
        {
            // Null or empty input returns null rather than an empty list, so callers must check
            // before iterating.
            if (string.IsNullOrEmpty(linkTo))
            {
                return null;
            }
            List<Item> items = new List<Item>();
            GetMappingsByLinkTo(this.HierarchicalMappings, linkTo, items);

            return items;
        }

        private void GetMappingsByLinkTo(IEnumerable<MappingElementBase> mappings, string linkTo, List<Item> matchedMappings)
        {
            if (mappings == null)
            {
                return;
            }

            IEnumerable<MappingElementBase> matched = mappings.Where(delegate(MappingElementBase m)
            {
                // LinkTo holds the semicolon-separated parts of the linkTo attribute, and Contains
                // compares whole entries, not substrings. Example: "a;bc" is stored as ["a","bc"];
                // a query for "b" finds nothing, while a query for "bc" matches.
                return (m is Item) && (m as Item).LinkTo != null && (m as Item).LinkTo.Contains(linkTo);
            });

            // Matching Items on this level are added first, then each sibling's subtree in turn,
            // the same order as GetMappingsByConcept.
            foreach (MappingElementBase mapping in matched)
            {
                matchedMappings.Add(mapping as Item);
            }

            foreach (MappingElementBase mapping in mappings)
            {
                GetMappingsByLinkTo(mapping.Children, linkTo, matchedMappings);
            }
        }

        /// <summary>
        /// 判断指定的元素是否已经被映射过
        /// </summary>
        /// <param name="concept">XBRL名称</param>
        /// <returns>已经被映射过，返回true；否则返回false</returns>
        public bool IsMapped(XmlQualifiedName concept)
        {
            return IsMapped(this.HierarchicalMappings, concept);
        }

        /// <summary>
        /// Walks depth-first and returns at the first Item or Tuple whose concept equals the given
        /// name (local name plus namespace), so the cost depends on where the first match sits.
        /// </summary>
        private bool IsMapped(IEnumerable<MappingElementBase> mappings, XmlQualifiedName concept)
        {
            foreach (MappingElementBase mapping in mappings)
            {
                if (mapping is Item)
                {
                    if ((mapping as Item).Concept == concept)
                    {
                        return true;
                    }
                }
                else if (mapping is Tuple)
                {
                    if ((mapping as Tuple).Concept == concept)
                    {
                        return true;
                    }
                }

                if (IsMapped(mapping.Children, concept))
                {
                    return true;
                }
            }

            return false;
        }

        #region Parse

        private void ReadTaxonomy(XElement rootElement)
        {
            // The prefix that the loaded file binds to the linkbase namespace is put into the path
            // format, so the query follows whichever prefix the document declared.
            string linkbasePrefix = NamespaceManager.LookupPrefix(XbrlUtilities.NamespaceLinkbase);
            IEnumerable<XElement> schemaRefs = rootElement.XPathSelectElements(string.Format(SchemaRefElementPathFormat, linkbasePrefix), NamespaceManager);

            // Without a schema reference, Taxonomy and TaxonomyNamespaceManager are left unset.
            if (schemaRefs.Count() > 0)
            {
                List<string> uris = new List<string>();
                foreach (XElement e in schemaRefs)
                {
                    string uri = XbrlUtilities.GetXlinkAttributeValue(e, XbrlUtilities.AttributeTypeHref);
                    // schemaRef elements whose href is missing or empty are skipped. The remaining
                    // locations are passed together, in document order, to build one taxonomy.
                    if (!string.IsNullOrEmpty(uri))
                    {
                        uris.Add(uri);
                    }
                }

                this.Taxonomy = XbrlTaxonomy.GetXbrlTaxonomy(uris.ToArray());
                // Concept names in the mapping tree are resolved with this manager, which is why
                // ReadTaxonomy runs before ReadMappings.
                this.TaxonomyNamespaceManager = this.Taxonomy.GenerateNamespaceManager();
            }
        }

        /// <summary>
        /// 修改分类账
        /// </summary>
        /// <param name="taxonomy">分类账实例</param>
        public void ChangeTaxonomy(XbrlTaxonomy taxonomy)
        {
            // Replaces the taxonomy and its manager, then merges the taxonomy's prefixes into the
            // mapping manager so generated concept names and root declarations can use them.
            // Concepts already parsed into nodes are not re-resolved.
            this.Taxonomy = taxonomy;
            this.TaxonomyNamespaceManager = this.Taxonomy.GenerateNamespaceManager();

            // 将分类账中的新的公共节点的命名空间前缀添加到映射配置文件的命名空间管理器中
            XmlNamespaceManager taxonomyNsMgr = this.TaxonomyNamespaceManager;

            var mapNsMgrUniquePrefix = new Dictionary<string, string>();
            {
                foreach (string prefix in this.NamespaceManager)
                {
                    string xmlns = this.NamespaceManager.LookupNamespace(prefix);
                    string userspacePrefix = taxonomyNsMgr.LookupPrefix(xmlns);
                    string prefix2 = this.TaxonomyNamespaceManager.LookupPrefix(xmlns);

                    if (!string.IsNullOrEmpty(userspacePrefix) && string.IsNullOrEmpty(prefix2))
                    {
                        mapNsMgrUniquePrefix[prefix] = xmlns;
                    }
                }

                // The removals are collected first and applied after the loop, so the manager is
                // not changed while the foreach is still enumerating it.
                foreach (KeyValuePair<string, string> kvp in mapNsMgrUniquePrefix)
                {
                    this.NamespaceManager.RemoveNamespace(kvp.Key, kvp.Value);
                }
            }

            // Adds each taxonomy prefix whose namespace has no prefix yet in the mapping manager;
            // a namespace that is already bound keeps the mapping file's prefix. Example: if the
            // mapping binds p to N and the taxonomy binds q to N and r to M, only r to M is added.
            foreach (string prefix in this.TaxonomyNamespaceManager)
            {
                string ns = taxonomyNsMgr.LookupNamespace(prefix);

                if (string.IsNullOrEmpty(this.NamespaceManager.LookupPrefix(ns)))
                {
                    this.NamespaceManager.AddNamespace(prefix, ns);
                }
            }
        }

        private void ReadMappings(XElement rootElement)
        {
            // Starts from a fresh list, so nodes from an earlier read into the same object are not
            // kept.
            this.HierarchicalMappings = new List<MappingElementBase>();

            // Only the first element that matches TaxonomyMappingPath is read, and version and key
            // come from that element.
            XElement taxonomyMapping = rootElement.XPathSelectElement(TaxonomyMappingPath, this.NamespaceManager);

            if (taxonomyMapping != null)
            {
                this.Version = XmlHelper.GetAttributeValue(taxonomyMapping, "version");
                this.Key = XmlHelper.GetAttributeValue(taxonomyMapping, "key");

                // Direct children become root nodes. An element whose name ParseMappingElement
                // does not recognize is dropped together with everything nested under it.
                foreach (XElement element in taxonomyMapping.XPathSelectElements(ChildElementsOf, this.NamespaceManager))
                {
                    MappingElementBase mapping = this.ParseMappingElement(element);
                    if (mapping != null)
                    {
                        this.HierarchicalMappings.Add(mapping);
                    }
                }
            }
        }

        /// <summary>
        /// 读取映射节点
        /// </summary>
        /// <param name="element">映射节点对应的元素</param>
        /// <returns>映射节点对象</returns>
        private MappingElementBase ParseMappingElement(XElement element)
        {
            // Only the local name picks the node type; the element's namespace is not checked. An
            // unrecognized name returns null.
            MappingElementBase mapping = null;

            switch (element.Name.LocalName)
            {
                case XahHelper.ItemElement:
                    // Concept is resolved with TaxonomyNamespaceManager, not the mapping file's
                    // own manager, so its prefix is read through the taxonomy's bindings. LinkTo
                    // starts as an empty list, so the lookups and the writer can use it even when
                    // the attribute is missing.
                    Item item = new Item()
                    {
                        Id = XmlHelper.GetAttributeValue(element, "id"),
                        ContextRef = XmlHelper.GetAttributeValue(element, "contextRef"),
                        Decimals = XmlHelper.GetAttributeInt(element, "decimals"),
                        Label = XmlHelper.GetAttributeValue(element, "label"),
                        UnitRef = XmlHelper.GetAttributeValue(element, "unitRef"),
                        Concept = XmlHelper.GetAttributeQName(element, "concept", TaxonomyNamespaceManager),
                        Role = XmlHelper.GetAttributeValue(element, "role"),
                        PlaceholderX = XmlHelper.GetAttributeValue(element, "placeholderX"),
                        PlaceholderY = XmlHelper.GetAttributeValue(element, "placeholderY"),
                        Format = XmlHelper.GetAttributeNullableEnum<ItemFormat>(element, "format"),
                        ItemUnit = XmlHelper.GetAttributeNullableEnum<ItemUnit>(element, "unit"),
                        LinkTo = new List<string>(),
                    };

                    string linkMapping = XmlHelper.GetAttributeValue(element, "linkTo");
                    if (!string.IsNullOrEmpty(linkMapping))
                    {
                        // Split keeps empty pieces: "a;;b" gives ["a","","b"], and a trailing
                        // semicolon adds a final "". GenerateMappingElement joins the list with
                        // ";" again, so the attribute text comes back the same.
                        item.LinkTo.AddRange(linkMapping.Split(new Char[] { ';' }));
                    }

                    mapping = item;
                    break;
                case XahHelper.TupleElement:
                    // deletable defaults to false when the attribute is absent, and
                    // GenerateMappingElement writes it only when it is true, matching that
                    // default.
                    mapping = new Tuple()
                    {
                        Id = XmlHelper.GetAttributeValue(element, "id"),
                        Label = XmlHelper.GetAttributeValue(element, "label"),
                        Type = XmlHelper.GetAttributeEnum<TupleType>(element, "type"),
                        Concept = XmlHelper.GetAttributeQName(element, "concept", TaxonomyNamespaceManager),
                        Deletable = XmlHelper.GetAttributeBoolean(element, "deletable", false),
                        Role = XmlHelper.GetAttributeValue(element, "role"),
                        SwitchGroup = XmlHelper.GetAttributeValue(element, "switchGroup"),
                        SwitchCase = XmlHelper.GetAttributeValue(element, "switchCase"),
                    };
                    break;
                case XahHelper.PlaceholderElement:
                    // lockContent defaults to true when the attribute is absent, and the writer
                    // always emits it.
                    mapping = new Placeholder()
                    {
                        Id = XmlHelper.GetAttributeValue(element, "id"),
                        Label = XmlHelper.GetAttributeValue(element, "label"),
                        Title = XmlHelper.GetAttributeValue(element, "title"),
                        LockContent = XmlHelper.GetAttributeBoolean(element, "lockContent", true),
                    };
                    break;
                case XahHelper.GroupElement:
                    // A Group element becomes a Section. Its deletable and flexible attributes
                    // default to false when absent and are always written back.
                    mapping = new Section()
                    {
                        Id = XmlHelper.GetAttributeValue(element, "id"),
                        Label = XmlHelper.GetAttributeValue(element, "label"),
                        Title = XmlHelper.GetAttributeValue(element, "title"),
                        Version = XmlHelper.GetAttributeValue(element, "version"),
                        Deletable = XmlHelper.GetAttributeBoolean(element, "deletable", false),
                        Flexible = XmlHelper.GetAttributeBoolean(element, "flexible", false),
                        SwitchGroup = XmlHelper.GetAttributeValue(element, "switchGroup"),
                        SwitchCase = XmlHelper.GetAttributeValue(element, "switchCase"),
                    };
                    break;
                case XahHelper.CustomContextElement:
                    mapping = new CustomContext()
                    {
                        Id = XmlHelper.GetAttributeValue(element, "id"),
                        ContextRef = XmlHelper.GetAttributeValue(element, "contextRef"),
                        Title = XmlHelper.GetAttributeValue(element, "title"),
                    };
                    break;
            }

            if (mapping != null)
            {
                // 当前节点具有子节点，递归遍历子节点
                if (element.HasElements)
                {
                    // Children are selected with the mapping file's namespace manager, while
                    // concept attributes use the taxonomy's. A child that parses to null is
                    // skipped along with its own subtree.
                    foreach (XElement subElement in element.XPathSelectElements(ChildElementsOf, NamespaceManager))
                    {
                        MappingElementBase child = ParseMappingElement(subElement);
                        if (child != null)
                        {
                            // Parent is set before the child is added, so every nested node can
                            // walk upward. Root nodes are not given a parent here.
                            child.Parent = mapping;
                            mapping.Children.Add(child);
                        }
                    }
                }
            }

            return mapping;
        }

        private void ReadContexts(XElement rootElement)
        {
            this.Contexts = new List<Context>();

            // The path uses the prefix that the loaded file binds to the XBRL instance namespace.
            // Each matched element is handed whole to Context's constructor together with this
            // manager.
            string xbrlPrefix = NamespaceManager.LookupPrefix(XbrlUtilities.NamespaceXbrl);
            foreach (XElement contextElement in rootElement.XPathSelectElements(String.Format(ContextsPathFormat, xbrlPrefix), NamespaceManager))
            {
                this.Contexts.Add(new Context(contextElement, NamespaceManager, null));
            }
        }

        private void ReadUnits(XElement rootElement)
        {
            this.Units = new List<Unit>();

            // Uses the same prefix lookup as ReadContexts; each matched unit element is built into
            // a Unit by its constructor with the mapping manager.
            string xbrlPrefix = NamespaceManager.LookupPrefix(XbrlUtilities.NamespaceXbrl);
            string unitsPath = String.Format(UnitsPathFormat, xbrlPrefix);
            IEnumerable<XElement> unitElements = rootElement.XPathSelectElements(unitsPath, NamespaceManager);

            foreach (XElement unitElement in unitElements)
            {
                this.Units.Add(new Unit(unitElement, NamespaceManager));
            }
        }

        private void ReadConstEles(XElement rootElement)
        {
            this.ConstItems = new List<XElement>();
            // Elements whose local name equals ConstElementsName are left out; every other matched
            // element is stored unchanged, with its attributes and descendants.
            IEnumerable<XElement> eles = rootElement.XPathSelectElements(ConstElementsOf, NamespaceManager);
            foreach (XElement cob in eles)
            {
                if (cob.Name.LocalName != ConstElementsName)
                {
                    this.ConstItems.Add(cob);
                }
            }
        }

        private void ReadXbrlCheck(XElement rootElement)
        {
            // A new XbrlCheck replaces any earlier one before the rule elements are read.
            XbrlCheck = new XbrlCheck();
            IEnumerable<XElement> eles = rootElement.XPathSelectElements(XbrlCheckElementsOf, NamespaceManager);
            foreach (XElement cob in eles)
            {
                // In an Existence rule the element attribute is required: its Value is read
                // without a null check, so a missing attribute throws and fails the whole parse.
                // The context and regex attributes are optional.
                if (cob.Name.LocalName == Existence.XElement)
                {
                    Existence obj = new Existence();
                    obj.Concept = cob.Attribute(Existence.ElementAtt).Value;
                    if (cob.Attribute(Existence.ContextAtt) != null)
                        obj.Context = cob.Attribute(Existence.ContextAtt).Value;
                    if (cob.Attribute(Existence.RegexAtt) != null)
                        obj.Regex = cob.Attribute(Existence.RegexAtt).Value;
                    // An optional Condition child needs both its element and value attributes,
                    // which are read the same unchecked way.
                    XElement ele = cob.Element(Condition.XElement);
                    if (ele != null)
                    {
                        Condition cond = new Condition("", "");
                        cond.Element = ele.Attribute(Condition.ElementAtt).Value;
                        cond.Value = ele.Attribute(Condition.ValueAtt).Value;
                        obj.Condition = cond;
                    }
                    XbrlCheck.Existences.Add(obj);
                }
                else if (cob.Name.LocalName == Expression.XElement)
                {
                    // An Expression rule takes the element's text content. Elements with any other
                    // local name are ignored.
                    Expression obj = new Expression("", "");
                    obj.Element = cob.Value;
                    if (!string.IsNullOrEmpty(obj.Element))
                    {
                        // Only carriage returns and line feeds are trimmed from the ends. Example:
                        // "\r\n  A>B\r\n" becomes "  A>B", keeping the inner spaces.
                        obj.Element = obj.Element.Trim(new char[] { '\r', '\n' });
                    }
                    // Precondition is optional and stays at the constructor's value when absent.
                    if (cob.Attribute("Precondition") != null)
                    {
                        obj.Precondition = cob.Attribute("Precondition").Value;
                    }
                    XbrlCheck.Expressions.Add(obj);
                }
            }
        }

        private void ReadExtDocParts(XElement rootElement)
        {
            // ExtDocParts is set either way: it is built from the section when present, otherwise
            // it is an empty instance, so the writers can use it after parsing.
            XElement ele = rootElement.XPathSelectElement(ExtDocPartsElement, NamespaceManager);
            if (ele != null)
            {
                ExtDocParts = new ExtDocParts(ele);
            }
            else
            {
                ExtDocParts = new ExtDocParts();
            }
        }

        private void ReadExtPartMappings(XElement rootElement)
        {
            // If the section is absent, ExtPartMappings is left as it is; otherwise new entries
            // are appended rather than replacing the list.
            XElement extMappings = rootElement.XPathSelectElement(ExtPartMappingsElement, NamespaceManager);
            if (extMappings == null)
            {
                return;
            }

            var eles = extMappings.XPathSelectElements(TaxonomyMappingPath, NamespaceManager);
            foreach (var ele in eles)
            {
                // Each nested TaxonomyMapping becomes a separate Mapping holding only a version, a
                // key and a node tree. Its nodes are parsed by this object, so their concepts
                // resolve through this object's TaxonomyNamespaceManager and their children are
                // selected with this object's NamespaceManager.
                var mapping = new Mapping();
                mapping.HierarchicalMappings = new List<MappingElementBase>();
                mapping.Version = XmlHelper.GetAttributeValue(ele, "version");
                mapping.Key = XmlHelper.GetAttributeValue(ele, "key");

                foreach (XElement element in ele.XPathSelectElements(ChildElementsOf, NamespaceManager))
                {
                    MappingElementBase mapElem = ParseMappingElement(element);
                    if (mapElem != null)
                    {
                        mapping.HierarchicalMappings.Add(mapElem);
                    }
                }
                // Added only after its whole tree has been parsed, in document order.
                ExtPartMappings.Add(mapping);
            }
        }

        #endregion

        #region Generate Xml String

        /// <summary>
        /// 生成XBRL映射配置文件的XML文本
        /// </summary>
        /// <returns>XBRL映射配置文件的XML文本</returns>
        public string ToXml()
        {
            // Builds the full document and formats it through XmlHelper.
            return XmlHelper.ToFormatedString(this.ToXmlDoc());
        }

        /// <summary>
        /// 生成XBRL映射配置文件的XML文本
        /// </summary>
        /// <returns>XBRL映射配置文件的XML文本</returns>
        public XmlDocument ToXmlDoc()
        {
            // Sections are written in the same order the parse methods read them: schema
            // references, mapping tree, contexts, units, constants, check rules and external
            // parts. External part mappings come last and only when any exist.
            XmlDocument doc = new XmlDocument();

            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);

            doc.AppendChild(xmldecl);

            XmlElement root = this.GenerateRootElement(doc);

            // Needs Taxonomy to be set, either by parsing a schema reference or by ChangeTaxonomy.
            this.GenerateSchemaRefElement(root);
            this.GenerateMappingElements(root);
            this.GenerateContextElements(root);
            this.GenerateUnitElements(root);
            this.GenerateConstElements(root);
            this.GenerateXbrlCheck(root);
            this.GenerateExtDocParts(root);
            this.GenerateExtPartMappings(root);

            return doc;
        }

        /// <summary>
        /// 获取映射配置文档中的物理单位定义部分
        /// </summary>
        /// <returns>物理单位定义部分</returns>
        public string GetUnitsXmlPart()
        {
            // The four Get…XmlPart methods build a throwaway document holding just the root and
            // one section. GenerateRootElement adds only attributes, so that section is the root's
            // first child, and it alone is formatted and returned, without the root or a
            // declaration.
            XmlDocument doc = new XmlDocument();
            XmlElement root = GenerateRootElement(doc);
            this.GenerateUnitElements(root);

            return XmlHelper.ToFormatedString(doc.DocumentElement.FirstChild);
        }

        /// <summary>
        /// 获取映射配置文档中的常量部分
        /// </summary>
        /// <returns>常量部分</returns>
        public string GetConstsXmlPart()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = GenerateRootElement(doc);
            this.GenerateConstElements(root);

            return XmlHelper.ToFormatedString(doc.DocumentElement.FirstChild);
        }

        /// <summary>
        /// 获取映射配置文档中的XBRLCheck部分
        /// </summary>
        /// <returns>XBRLCheck部分</returns>
        public string GetXbrlCheckXmlPart()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = GenerateRootElement(doc);
            this.GenerateXbrlCheck(root);

            return XmlHelper.ToFormatedString(doc.DocumentElement.FirstChild);
        }

        /// <summary>
        /// 获取映射配置文档中的外部部件部分
        /// </summary>
        /// <returns>外部部件部分</returns>
        public string GetExtDocPartXmlPart()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = GenerateRootElement(doc);
            this.GenerateExtDocParts(root);

            return XmlHelper.ToFormatedString(doc.DocumentElement.FirstChild);
        }

        private XmlElement GenerateRootElement(XmlDocument doc)
        {
            // The root is named TaxonomyMapping, in the namespace bound to "xmlns" in
            // NamespaceManager. Every other prefix in the manager is declared on it as an
            // xmlns:prefix attribute.
            XmlElement root = doc.CreateElement("xmlns", "TaxonomyMapping", NamespaceManager.LookupNamespace("xmlns"));

            foreach (string prefix in NamespaceManager)
            {
                if (!string.IsNullOrEmpty(prefix))
                {
                    // The "xmlns" prefix itself is skipped here, because it names the root's own
                    // namespace.
                    if (prefix != "xmlns")
                    {
                        root.SetAttribute(string.Format("xmlns:{0}", prefix), NamespaceManager.LookupNamespace(prefix));
                    }
                }
                else
                {
                    // An empty prefix in the manager, the default-namespace entry, makes the
                    // default namespace the XBRL instance namespace, whatever the manager binds as
                    // default. The context and unit elements created later without a prefix are in
                    // that namespace.
                    root.SetAttribute("xmlns", XbrlUtilities.NamespaceXbrl);
                }
            }

            doc.AppendChild(root);

            return root;
        }

        private void GenerateSchemaRefElement(XmlElement rootElement)
        {
            // Writes one schemaRef for each root schema of the taxonomy, using the prefix that the
            // mapping manager binds to the linkbase namespace.
            string prefix = NamespaceManager.LookupPrefix(XbrlUtilities.NamespaceLinkbase);
            foreach (XbrlSchema schema in this.Taxonomy.RootSchemas)
            {
                XmlElement schemaRef = rootElement.OwnerDocument.CreateElement(prefix, "schemaRef", XbrlUtilities.NamespaceLinkbase);
                string href = schema.Location.Location;
                // A location not already in network form is converted by PathHelper.GetNetPath
                // before it is stored as xlink:href; xlink:type is set to the simple-link value.
                if (!PathHelper.IsNetPath(href))
                {
                    href = PathHelper.GetNetPath(href);
                }

                schemaRef.SetAttribute(XbrlUtilities.AttributeTypeHref, XbrlUtilities.NamespaceXlink, href);
                schemaRef.SetAttribute(XbrlUtilities.AttributeTypeType, XbrlUtilities.NamespaceXlink, XbrlUtilities.AttributeTypeTypeSimple);

                rootElement.AppendChild(schemaRef);
            }
        }

        private void GenerateMappingElements(XmlElement rootElement)
        {
            // This wrapper element carries the version and key, and every root node is written
            // under it recursively.
            XmlElement taxonomyMapping = rootElement.OwnerDocument.CreateElement("xmlns", "TaxonomyMapping", NamespaceManager.LookupNamespace("xmlns"));
            taxonomyMapping.SetAttribute("version", this.Version);
            taxonomyMapping.SetAttribute("key", this.Key);
            rootElement.AppendChild(taxonomyMapping);

            foreach (MappingElementBase mapping in this.HierarchicalMappings)
            {
                this.GenerateMappingElement(taxonomyMapping, mapping);
            }
        }

        /// <summary>
        /// Each node type writes its own element. Optional string attributes appear only when
        /// non-empty, so null and empty values both serialize as an absent attribute.
        /// </summary>
        private void GenerateMappingElement(XmlElement parent, MappingElementBase mapping)
        {
            XmlElement mappingElement = null;

            Tuple tuple;
            Item item;
            Placeholder placeholder;
            Section section;
            CustomContext customContext;

            // The type tests run in this order, and the first one that matches decides which
            // element is written.
            if ((tuple = mapping as Tuple) != null)
            {
                mappingElement = parent.OwnerDocument.CreateElement("xmlns", XahHelper.TupleElement, NamespaceManager.LookupNamespace("xmlns"));

                if (!string.IsNullOrEmpty(tuple.Id))
                {
                    mappingElement.SetAttribute("id", tuple.Id);
                }

                if (!string.IsNullOrEmpty(tuple.Label))
                {
                    mappingElement.SetAttribute("label", tuple.Label);
                }

                // Written as prefix:localName through the taxonomy manager, mirroring the parse
                // side. A namespace with no prefix there falls back to the bare local name, as
                // shown in GetXmlQualifiedNameString.
                if (tuple.Concept != null)
                {
                    mappingElement.SetAttribute("concept", GetXmlQualifiedNameString(tuple.Concept, this.TaxonomyNamespaceManager));
                }

                // The type attribute is always written, as the enum member's name in lower case.
                mappingElement.SetAttribute("type", tuple.Type.ToString().ToLower());

                if (!string.IsNullOrEmpty(tuple.Role))
                {
                    mappingElement.SetAttribute("role", tuple.Role);
                }

                if (!string.IsNullOrEmpty(tuple.SwitchGroup))
                {
                    mappingElement.SetAttribute("switchGroup", tuple.SwitchGroup);
                }

                if (!string.IsNullOrEmpty(tuple.SwitchCase))
                {
                    mappingElement.SetAttribute("switchCase", tuple.SwitchCase);
                }

                // Written only when true, as "True"; false relies on the parse default of false.
                if (tuple.Deletable)
                {
                    mappingElement.SetAttribute("deletable", tuple.Deletable.ToString());
                }
            }
            else if ((item = mapping as Item) != null)
            {
                mappingElement = parent.OwnerDocument.CreateElement("xmlns", XahHelper.ItemElement, NamespaceManager.LookupNamespace("xmlns"));

                if (!string.IsNullOrEmpty(item.Id))
                {
                    mappingElement.SetAttribute("id", item.Id);
                }

                if (!string.IsNullOrEmpty(item.ContextRef))
                {
                    mappingElement.SetAttribute("contextRef", item.ContextRef);
                }

                if (!string.IsNullOrEmpty(item.Role))
                {
                    mappingElement.SetAttribute("role", item.Role);
                }

                if (item.Decimals.HasValue)
                {
                    // Written as integer text, e.g. -3 becomes "-3", and omitted when there is no
                    // value.
                    mappingElement.SetAttribute("decimals", item.Decimals.ToString());
                }

                if (!string.IsNullOrEmpty(item.Label))
                {
                    mappingElement.SetAttribute("label", item.Label);
                }

                if (!string.IsNullOrEmpty(item.UnitRef))
                {
                    mappingElement.SetAttribute("unitRef", item.UnitRef);
                }

                if (item.Concept != null)
                {
                    mappingElement.SetAttribute("concept", GetXmlQualifiedNameString(item.Concept, this.TaxonomyNamespaceManager));
                }

                if (!string.IsNullOrEmpty(item.PlaceholderX))
                {
                    mappingElement.SetAttribute("placeholderX", item.PlaceholderX);
                }

                if (!string.IsNullOrEmpty(item.PlaceholderY))
                {
                    mappingElement.SetAttribute("placeholderY", item.PlaceholderY);
                }

                if (item.LinkTo != null && item.LinkTo.Count > 0)
                {
                    // Joining with ";" is the inverse of the Split in ParseMappingElement, so
                    // ["a","","b"] is written as "a;;b".
                    mappingElement.SetAttribute("linkTo", string.Join(";", item.LinkTo));
                }

                if (item.Format.HasValue)
                {
                    // ToString on the nullable enum gives the member name, the same text the
                    // nullable-enum attribute read takes back.
                    mappingElement.SetAttribute("format", item.Format.ToString());
                }

                if (item.ItemUnit.HasValue)
                {
                    mappingElement.SetAttribute("unit", item.ItemUnit.ToString());
                }
            }
            else if ((placeholder = mapping as Placeholder) != null)
            {
                mappingElement = parent.OwnerDocument.CreateElement("xmlns", XahHelper.PlaceholderElement, NamespaceManager.LookupNamespace("xmlns"));

                if (!string.IsNullOrEmpty(placeholder.Id))
                {
                    mappingElement.SetAttribute("id", placeholder.Id);
                }

                if (!string.IsNullOrEmpty(placeholder.Label))
                {
                    mappingElement.SetAttribute("label", placeholder.Label);
                }

                if (!string.IsNullOrEmpty(placeholder.Title))
                {
                    mappingElement.SetAttribute("title", placeholder.Title);
                }
                // lockContent is always written, as "True" or "False" from bool.ToString.
                mappingElement.SetAttribute("lockContent", placeholder.LockContent.ToString());
            }
            else if ((section = mapping as Section) != null)
            {
                mappingElement = parent.OwnerDocument.CreateElement("xmlns", XahHelper.GroupElement, NamespaceManager.LookupNamespace("xmlns"));

                if (!string.IsNullOrEmpty(section.Id))
                {
                    mappingElement.SetAttribute("id", section.Id);
                }

                if (!string.IsNullOrEmpty(section.Label))
                {
                    mappingElement.SetAttribute("label", section.Label);
                }

                if (!string.IsNullOrEmpty(section.Title))
                {
                    mappingElement.SetAttribute("title", section.Title);
                }

                if (!string.IsNullOrEmpty(section.Version))
                {
                    mappingElement.SetAttribute("version", section.Version);
                }

                // A Section's deletable and flexible are always written, unlike a Tuple's
                // deletable.
                mappingElement.SetAttribute("deletable", section.Deletable.ToString());
                mappingElement.SetAttribute("flexible", section.Flexible.ToString());

                if (!string.IsNullOrEmpty(section.SwitchGroup))
                {
                    mappingElement.SetAttribute("switchGroup", section.SwitchGroup);
                }

                if (!string.IsNullOrEmpty(section.SwitchCase))
                {
                    mappingElement.SetAttribute("switchCase", section.SwitchCase);
                }
            }
            else if ((customContext = mapping as CustomContext) != null)
            {
                mappingElement = parent.OwnerDocument.CreateElement("xmlns", XahHelper.CustomContextElement, NamespaceManager.LookupNamespace("xmlns"));

                if (!string.IsNullOrEmpty(customContext.Id))
                {
                    mappingElement.SetAttribute("id", customContext.Id);
                }

                if (!string.IsNullOrEmpty(customContext.ContextRef))
                {
                    mappingElement.SetAttribute("contextRef", customContext.ContextRef);
                }

                if (!string.IsNullOrEmpty(customContext.Title))
                {
                    mappingElement.SetAttribute("title", customContext.Title);
                }
            }

            // Children are written as nested elements under this one, keeping their list order.
            parent.AppendChild(mappingElement);

            if (mapping.Children != null)
            {
                foreach (MappingElementBase childMapping in mapping.Children)
                {
                    this.GenerateMappingElement(mappingElement, childMapping);
                }
            }
        }

        private void GenerateContextElements(XmlElement rootElement)
        {
            // The contexts container goes in the mapping namespace, while each context and its
            // parts are created in the XBRL instance namespace without a prefix.
            XmlElement contexts = rootElement.OwnerDocument.CreateElement("xmlns", XahHelper.ContextsElement, NamespaceManager.LookupNamespace("xmlns"));
            rootElement.AppendChild(contexts);

            XmlDocument doc = rootElement.OwnerDocument;

            foreach (Context context in this.Contexts)
            {
                XmlElement contextElement = doc.CreateElement("context", XbrlUtilities.NamespaceXbrl);
                contextElement.SetAttribute(XbrlUtilities.AttributeTypeId, context.Id);

                contexts.AppendChild(contextElement);

                if (context.Entity != null)
                {
                    XmlElement entityElement = doc.CreateElement("entity", XbrlUtilities.NamespaceXbrl);
                    contextElement.AppendChild(entityElement);

                    // The identifier becomes an identifier element with a scheme attribute, and
                    // its value becomes the element's text.
                    if (context.Entity.Identifier != null && context.Entity.Identifier != null)
                    {
                        XmlElement identifierElement = doc.CreateElement("identifier", XbrlUtilities.NamespaceXbrl);
                        entityElement.AppendChild(identifierElement);

                        identifierElement.SetAttribute("scheme", context.Entity.Identifier.Scheme);
                        identifierElement.InnerText = context.Entity.Identifier.Value;
                    }

                    if (context.Entity.Segment != null)
                    {
                        // Segment XML text is appended through InnerXml, which reparses the
                        // entity's whole content; doing this after the identifier is added places
                        // the segment after it.
                        entityElement.InnerXml = entityElement.InnerXml + context.Entity.Segment.Xml;
                    }
                }

                if (context.Period != null)
                {
                    XmlElement periodElement = doc.CreateElement("period", XbrlUtilities.NamespaceXbrl);
                    contextElement.AppendChild(periodElement);

                    // Instant writes one instant element, Duration writes startDate and endDate,
                    // and Forever writes an empty forever element. Dates use a four-digit year,
                    // two-digit month and two-digit day, and any other period type leaves the
                    // period element empty.
                    if (context.Period.Type == Enums.ContextPeriodType.Instant)
                    {
                        XmlElement instantElement = doc.CreateElement("instant", XbrlUtilities.NamespaceXbrl);
                        instantElement.InnerText = context.Period.InstantDate.ToString("yyyy-MM-dd");
                        periodElement.AppendChild(instantElement);
                    }
                    else if (context.Period.Type == Enums.ContextPeriodType.Duration)
                    {
                        XmlElement startDateElement = doc.CreateElement("startDate", XbrlUtilities.NamespaceXbrl);
                        startDateElement.InnerText = context.Period.StartDate.ToString("yyyy-MM-dd");
                        periodElement.AppendChild(startDateElement);

                        XmlElement endDateElement = doc.CreateElement("endDate", XbrlUtilities.NamespaceXbrl);
                        endDateElement.InnerText = context.Period.EndDate.ToString("yyyy-MM-dd");
                        periodElement.AppendChild(endDateElement);
                    }
                    else if (context.Period.Type == Enums.ContextPeriodType.Forever)
                    {
                        XmlElement foreverElement = doc.CreateElement("forever", XbrlUtilities.NamespaceXbrl);
                        periodElement.AppendChild(foreverElement);
                    }
                }

                if (context.Scenario != null)
                {
                    // Scenario XML is appended last through InnerXml, after entity and period, so
                    // it follows them. The reparse replaces the context's child nodes, and none of
                    // the earlier element variables is used after this point.
                    contextElement.InnerXml = contextElement.InnerXml + context.Scenario.Xml;
                }
            }
        }

        private void GenerateUnitElements(XmlElement rootElement)
        {
            // The units container goes in the mapping namespace, and each Unit becomes one XBRL
            // unit element under it.
            XmlElement units = rootElement.OwnerDocument.CreateElement("xmlns", XahHelper.UnitsElement, NamespaceManager.LookupNamespace("xmlns"));
            rootElement.AppendChild(units);

            XmlDocument doc = rootElement.OwnerDocument;

            foreach (Unit unit in this.Units)
            {
                XmlElement unitElement = doc.CreateElement("unit", XbrlUtilities.NamespaceXbrl);
                unitElement.SetAttribute(XbrlUtilities.AttributeTypeId, unit.Id);
                units.AppendChild(unitElement);

                // A simple unit writes one measure, taking unit.Value as a Measure. Measure names
                // are written with the mapping manager, not the taxonomy manager.
                if (!unit.IsRatio)
                {
                    XmlElement measureElement = doc.CreateElement("measure", XbrlUtilities.NamespaceXbrl);
                    unitElement.AppendChild(measureElement);
                    measureElement.InnerText = this.GetXmlQualifiedNameString((unit.Value as Measure).Value, this.NamespaceManager);
                }
                else
                {
                    // A ratio unit writes a divide element whose numerator and denominator hold
                    // their measures in list order.
                    XmlElement divideElement = doc.CreateElement("divide", XbrlUtilities.NamespaceXbrl);
                    unitElement.AppendChild(divideElement);

                    XmlElement unitNumerator = doc.CreateElement("unitNumerator", XbrlUtilities.NamespaceXbrl);
                    divideElement.AppendChild(unitNumerator);

                    Ratio r = unit.Value as Ratio;

                    foreach (Measure m in r.UnitNumerator)
                    {
                        XmlElement measureElement = doc.CreateElement("measure", XbrlUtilities.NamespaceXbrl);
                        unitNumerator.AppendChild(measureElement);
                        measureElement.InnerText = this.GetXmlQualifiedNameString(m.Value, this.NamespaceManager);
                    }

                    XmlElement unitDenominator = doc.CreateElement("unitDenominator", XbrlUtilities.NamespaceXbrl);
                    divideElement.AppendChild(unitDenominator);

                    foreach (Measure m in r.UnitDenominator)
                    {
                        XmlElement measureElement = doc.CreateElement("measure", XbrlUtilities.NamespaceXbrl);
                        unitDenominator.AppendChild(measureElement);
                        measureElement.InnerText = this.GetXmlQualifiedNameString(m.Value, this.NamespaceManager);
                    }
                }
            }
        }

        /// <summary>
        /// Example: local name "shares" in a namespace bound to p gives "p:shares". If the manager
        /// has no prefix for that namespace, or the namespace is empty, only "shares" is written,
        /// and the namespace does not appear in the text.
        /// </summary>
        private string GetXmlQualifiedNameString(XmlQualifiedName name, XmlNamespaceManager nm)
        {
            if (!string.IsNullOrEmpty(name.Namespace))
            {
                string prefix = nm.LookupPrefix(name.Namespace);
                if (string.IsNullOrEmpty(prefix))
                {
                    return name.Name;
                }

                return string.Format("{0}:{1}", prefix, name.Name);
            }

            return name.Name;
        }


        private void GenerateConstElements(XmlElement rootElement)
        {
            // Each stored XElement is turned into text, and the joined text is assigned to
            // InnerXml, which parses it into this document. An empty list gives an empty
            // container.
            XmlElement consts = rootElement.OwnerDocument.CreateElement("xmlns", ConstElementsName, NamespaceManager.LookupNamespace("xmlns"));
            rootElement.AppendChild(consts);
            consts.InnerXml = string.Join("", ConstItems.Select(ci => ci.ToString()));
        }

        private void GenerateXbrlCheck(XmlElement rootElement)
        {
            // The check container is written even when XbrlCheck is null or holds no rules.
            XmlElement xbrlCheck = rootElement.OwnerDocument.CreateElement("xmlns", XbrlCheckName, NamespaceManager.LookupNamespace("xmlns"));
            rootElement.AppendChild(xbrlCheck);
            if (XbrlCheck == null)
                return;
            if (XbrlCheck.Existences != null)
            {
                foreach (Existence obj in XbrlCheck.Existences)
                {
                    var objNode = obj.ToXmlNode();
                    // ImportNode with deep set copies the node built by ToXmlNode into this
                    // document so AppendChild accepts it. All Existences are written before all
                    // Expressions, so a file with interleaved rules is written back grouped by
                    // kind.
                    xbrlCheck.AppendChild(rootElement.OwnerDocument.ImportNode(objNode, true));
                }
            }
            if (XbrlCheck.Expressions != null)
            {
                foreach (Expression obj in XbrlCheck.Expressions)
                {
                    var objNode = obj.ToXmlNode();
                    xbrlCheck.AppendChild(rootElement.OwnerDocument.ImportNode(objNode, true));
                }
            }
        }
        private void GenerateExtDocParts(XmlElement rootElement)
        {
            // The container is written even when ExtDocParts is null; otherwise each bookmark's
            // node is imported and appended in list order.
            XmlElement ele = rootElement.OwnerDocument.CreateElement("xmlns", ExtDocParts.EleName, NamespaceManager.LookupNamespace("xmlns"));
            rootElement.AppendChild(ele);
            if (ExtDocParts != null)
            {
                foreach (var ob in ExtDocParts.BookmarkList)
                {
                    var objNode = ob.ToXmlNode();
                    ele.AppendChild(rootElement.OwnerDocument.ImportNode(objNode, true));
                }
            }
        }

        private void GenerateExtPartMappings(XmlElement rootElement)
        {
            // The container appears only when at least one external part mapping exists.
            if (ExtPartMappings != null && ExtPartMappings.Count > 0)
            {
                XmlElement extMappings = rootElement.OwnerDocument.CreateElement("xmlns", "ExtDocPartMappings", NamespaceManager.LookupNamespace("xmlns"));
                rootElement.AppendChild(extMappings);
                foreach (var extMap in ExtPartMappings)
                {
                    // Each nested mapping is given this object's managers before writing,
                    // replacing its own. Its concepts and elements then use the same prefixes as
                    // the parent document, and the nested objects keep those managers afterwards.
                    extMap.NamespaceManager = NamespaceManager;
                    extMap.TaxonomyNamespaceManager = TaxonomyNamespaceManager;
                    // Each nested mapping writes its own TaxonomyMapping wrapper, with version and
                    // key, under the container, in the shape ReadExtPartMappings reads back.
                    extMap.GenerateMappingElements(extMappings);
                }
            }
        }
        #endregion
    }
}
