/*
 * Loads an XBRL instance file into lists of contexts, units and facts bound to a taxonomy, offers
 * clean-up passes, and turns the model back into an XmlDocument. The file constructor parses with
 * DTDs prohibited and no resolver, loads the taxonomy from the schemaRefs, and reads contexts,
 * then units, then every root child outside the xbrli and link namespaces as a fact through the
 * recursive ReadFact. Trim removes blank facts before it drops unused contexts and units, because
 * which of these are used depends on which items remain. It then sorts tuple contents. ToXml
 * writes the document and collects namespace prefixes while writing, then declares them all on the
 * root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace XBRLKernel
{
    /// <summary>
    /// An XBRL 2.1 instance document: the taxonomy it refers to, its contexts, units and facts.
    /// </summary>
    public class XbrlInstance
    {
        private static readonly XNamespace Xbrli = XbrlUtilities.NamespaceXbrl;
        private static readonly XNamespace Link = XbrlUtilities.NamespaceLinkbase;
        private static readonly XNamespace Xlink = XbrlUtilities.NamespaceXlink;

        /// <summary>
        /// Sets only the taxonomy and empty lists. CreateFromTaxonomy uses it for a new instance;
        /// the file constructor passes null and sets Taxonomy once the schemaRefs are read.
        /// </summary>
        private XbrlInstance(XbrlTaxonomy taxonomy)
        {
            Taxonomy = taxonomy;
            Facts = new List<Fact>();
            Contexts = new List<Context>();
            Units = new List<Unit>();
        }

        /// <summary>
        /// Reads an instance file. Its schemaRefs are taken relative to the file, web addresses
        /// from the taxonomy folder.
        /// </summary>
        public XbrlInstance(string filePath)
            : this((XbrlTaxonomy)null)
        {
            FilePath = Path.GetFullPath(filePath);
            XDocument document;
            // DtdProcessing.Prohibit makes any DOCTYPE throw an XmlException, and a null
            // XmlResolver keeps the parser from fetching external resources.
            using (XmlReader reader = XmlReader.Create(FilePath, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                document = XDocument.Load(reader);
            }
            XElement root = document.Root;
            // Only a root named xbrl in the xbrli namespace is accepted; an empty document or any
            // other root raises InvalidDataException.
            if (root == null || root.Name != Xbrli + "xbrl")
            {
                throw new InvalidDataException("Not an XBRL instance: " + filePath);
            }
            // Empty or missing hrefs are dropped before the check, so schemaRefs whose hrefs are
            // all blank count as none. The full file path is passed along as the base for the
            // remaining hrefs.
            string[] schemaRefs = root.Elements(Link + "schemaRef")
                .Select(e => XbrlUtilities.GetXlinkAttributeValue(e, XbrlUtilities.AttributeTypeHref))
                .Where(h => !string.IsNullOrEmpty(h)).ToArray();
            if (schemaRefs.Length == 0)
            {
                throw new InvalidDataException("The instance has no schemaRef: " + filePath);
            }
            Taxonomy = XbrlTaxonomy.GetXbrlTaxonomy(schemaRefs, FilePath);

            // Prefixes declared on the root feed this manager. Units use it for measure prefixes
            // that their own elements do not declare.
            XmlNamespaceManager namespaceManager = XbrlUtilities.GetNamespaceManager(root, new NameTable());
            foreach (XElement context in root.Elements(Xbrli + "context"))
            {
                Contexts.Add(new Context(context, namespaceManager, this));
            }
            foreach (XElement unit in root.Elements(Xbrli + "unit"))
            {
                Units.Add(new Unit(unit, namespaceManager));
            }
            // Every root child outside the xbrli and link namespaces is a fact. This skips
            // contexts, units, schemaRefs and any other link-namespace element.
            foreach (XElement fact in root.Elements())
            {
                if (fact.Name.Namespace != Xbrli && fact.Name.Namespace != Link)
                {
                    Facts.Add(ReadFact(fact));
                }
            }
        }

        /// <summary>
        /// A new, empty instance on the taxonomy whose root schemas are at these locations.
        /// </summary>
        public static XbrlInstance CreateFromTaxonomy(string[] schemaPaths)
        {
            return new XbrlInstance(XbrlTaxonomy.GetXbrlTaxonomy(schemaPaths));
        }

        /// <summary>The file the instance was read from; null for a created one.</summary>
        public string FilePath { get; private set; }

        public XbrlTaxonomy Taxonomy { get; private set; }

        /// <summary>Top-level facts, in document order.</summary>
        public List<Fact> Facts { get; private set; }

        public List<Context> Contexts { get; private set; }

        public List<Unit> Units { get; private set; }

        private Fact ReadFact(XElement xml)
        {
            // The concept is looked up by the element's namespace and local name; the prefix plays
            // no part.
            Element element = Taxonomy.GetElement(new XmlQualifiedName(xml.Name.LocalName, xml.Name.NamespaceName));
            // A known concept decides from the schema whether it is a tuple. An unknown one is
            // treated as a tuple only when it has child elements, and those children are read
            // recursively.
            bool isTuple = element != null ? element.IsTuple : xml.HasElements;
            if (isTuple)
            {
                return Tuple.Read(this, element, xml, xml.Elements().Select(ReadFact).ToList());
            }
            return new Item(this, xml);
        }

        /// <summary>Every item, those inside tuples included.</summary>
        public List<Item> FetchAllItems()
        {
            return XbrlUtilities.FetchAllItems(Facts);
        }

        /// <summary>
        /// Removes, at every depth, items with no value (nil items stay), then tuples left with no
        /// facts.
        /// </summary>
        public static void RemoveBlankItems(List<Fact> facts)
        {
            if (facts == null)
            {
                return;
            }
            // Blank items go first. The recursion then clears each tuple bottom-up, and the last
            // step drops tuples left empty. Example: tuple T holds a blank item and tuple U, and U
            // holds only a blank item. The recursion into U removes U's item, the pass over T
            // removes the now-empty U, and the top level removes T.
            facts.RemoveAll(f => f is Item && !((Item)f).IsNil && string.IsNullOrEmpty(((Item)f).Value));
            foreach (Tuple tuple in facts.OfType<Tuple>())
            {
                RemoveBlankItems(tuple.Facts);
            }
            facts.RemoveAll(f => f is Tuple && ((Tuple)f).Facts.Count == 0);
        }

        /// <summary>
        /// Drops blank items and empty tuples, the contexts and units no item uses, and puts the
        /// facts of each tuple in schema order.
        /// </summary>
        public void Trim()
        {
            // Blank removal must run first so that contexts and units referenced only by removed
            // items count as unused.
            RemoveBlankItems(Facts);
            RemoveUnusedContext();
            RemoveUnusedUnit();
            OrderTupleFacts();
        }

        public void RemoveUnusedContext()
        {
            List<Item> items = FetchAllItems();
            // A context stays if any item refers to it either by object or by id name. This keeps
            // contexts that an item names but whose ContextRef is null.
            HashSet<Context> used = new HashSet<Context>(items.Select(i => i.ContextRef).Where(c => c != null));
            HashSet<string> usedIds = new HashSet<string>(items.Select(i => i.ContextRefName).Where(n => n != null));
            Contexts.RemoveAll(c => !used.Contains(c) && !usedIds.Contains(c.Id));
        }

        public void RemoveUnusedUnit()
        {
            List<Item> items = FetchAllItems();
            HashSet<Unit> used = new HashSet<Unit>(items.Select(i => i.UnitRef).Where(u => u != null));
            HashSet<string> usedIds = new HashSet<string>(items.Select(i => i.UnitRefName).Where(n => n != null));
            // Units follow the same rule: they are kept when referenced by object or by
            // UnitRefName.
            Units.RemoveAll(u => !used.Contains(u) && !usedIds.Contains(u.Id));
        }

        /// <summary>
        /// Puts the facts of every tuple in the order of the tuple's content model, as XBRL
        /// validation requires. Facts the content model does not name keep their order at the end.
        /// </summary>
        public void OrderTupleFacts()
        {
            OrderTupleFacts(Facts);
        }

        private static void OrderTupleFacts(List<Fact> facts)
        {
            foreach (Tuple tuple in facts.OfType<Tuple>())
            {
                if (tuple.SchemaElement != null)
                {
                    List<XmlQualifiedName> order = tuple.SchemaElement.ChildOrder;
                    if (order.Count > 0)
                    {
                        // OrderBy is stable, so facts with the same position and facts missing
                        // from the content model (int.MaxValue) keep their relative order.
                        // Example: with order [a, b], the facts [x, b, a, b] become [a, b, b, x].
                        List<Fact> sorted = tuple.Facts.OrderBy(f =>
                        {
                            int index = order.IndexOf(f.QualifiedName);
                            return index < 0 ? int.MaxValue : index;
                        }).ToList();
                        // The list is refilled in place rather than replaced, so other holders of
                        // tuple.Facts see the new order.
                        tuple.Facts.Clear();
                        tuple.Facts.AddRange(sorted);
                    }
                }
                // The recursion runs even for tuples without a schema element, so the tuples
                // nested in them are still sorted.
                OrderTupleFacts(tuple.Facts);
            }
        }

        /// <summary>
        /// The instance as an XML document: xbrli:xbrl with the schemaRefs, contexts, units and
        /// facts.
        /// </summary>
        public XmlDocument ToXml()
        {
            // Maps namespace URI to prefix. The three fixed namespaces are reserved first, so no
            // taxonomy prefix can take their prefixes.
            Dictionary<string, string> prefixes = new Dictionary<string, string>();
            prefixes[XbrlUtilities.NamespaceXbrl] = "xbrli";
            prefixes[XbrlUtilities.NamespaceLinkbase] = "link";
            prefixes[XbrlUtilities.NamespaceXlink] = "xlink";
            // The taxonomy's prefix is used, except that iso4217 is forced for the currency
            // namespace. An empty prefix, or one already taken by another namespace, becomes the
            // first free nsN. Example: if the taxonomy offers "link" for some other namespace,
            // that namespace gets ns0, and the next clash gets ns1.
            Func<string, string> prefixOf = ns =>
            {
                string prefix;
                if (!prefixes.TryGetValue(ns, out prefix))
                {
                    prefix = Taxonomy.GetPrefix(ns);
                    if (ns == XbrlUtilities.NamespaceIso4217)
                    {
                        prefix = "iso4217";
                    }
                    if (string.IsNullOrEmpty(prefix) || prefixes.ContainsValue(prefix))
                    {
                        int n = 0;
                        while (prefixes.ContainsValue("ns" + n))
                        {
                            n++;
                        }
                        prefix = "ns" + n;
                    }
                    prefixes[ns] = prefix;
                }
                return prefix;
            };

            XElement root = new XElement(Xbrli + "xbrl");
            foreach (XbrlSchema schema in Taxonomy.RootSchemas)
            {
                // Writes one simple-type schemaRef per root schema, its href being the schema's
                // location.
                root.Add(new XElement(Link + "schemaRef",
                    new XAttribute(Xlink + XbrlUtilities.AttributeTypeType, XbrlUtilities.AttributeTypeTypeSimple),
                    new XAttribute(Xlink + XbrlUtilities.AttributeTypeHref, schema.Location.Location)));
            }
            foreach (Context context in Contexts)
            {
                root.Add(context.ToXElement());
            }
            foreach (Unit unit in Units)
            {
                // Measures with no namespace are written bare. Others become prefix:name, and
                // prefixOf registers their namespace.
                root.Add(unit.ToXElement(q => string.IsNullOrEmpty(q.Namespace) ? q.Name : prefixOf(q.Namespace) + ":" + q.Name));
            }
            foreach (Fact fact in Facts)
            {
                root.Add(fact.ToXElement(prefixOf));
            }
            // This walk over the finished tree registers every namespace used by an element or
            // attribute, including those written without prefixOf, so each one gets a declaration.
            // Namespace declarations and the always-bound xml namespace are skipped.
            foreach (XElement element in root.DescendantsAndSelf())
            {
                if (element.Name.Namespace != XNamespace.None)
                {
                    prefixOf(element.Name.NamespaceName);
                }
                foreach (XAttribute attribute in element.Attributes())
                {
                    if (!attribute.IsNamespaceDeclaration && attribute.Name.Namespace != XNamespace.None && attribute.Name.Namespace != XNamespace.Xml)
                    {
                        // xsi gets its usual prefix before prefixOf runs, so the taxonomy is not
                        // asked for a prefix for it.
                        if (attribute.Name.NamespaceName == XbrlUtilities.NamespaceXsi && !prefixes.ContainsKey(XbrlUtilities.NamespaceXsi))
                        {
                            prefixes[XbrlUtilities.NamespaceXsi] = "xsi";
                        }
                        prefixOf(attribute.Name.NamespaceName);
                    }
                }
            }
            // Declaring all prefixes on the root makes LINQ to XML use them on every element and
            // attribute below it.
            foreach (KeyValuePair<string, string> pair in prefixes)
            {
                root.Add(new XAttribute(XNamespace.Xmlns + pair.Value, pair.Key));
            }

            XmlDocument document = new XmlDocument();
            document.AppendChild(document.CreateXmlDeclaration("1.0", "utf-8", null));
            // The finished tree is copied into an XmlDocument by reading it back. ReadNode brings
            // in the root element after the declaration.
            using (XmlReader reader = new XDocument(root).CreateReader())
            {
                document.AppendChild(document.ReadNode(reader));
            }
            return document;
        }
    }
}
