/*
 * Loads an XBRL taxonomy from one or more root schema files and answers lookups of its concepts,
 * labels and namespace prefixes. GetXbrlTaxonomy keeps one instance per list of resolved root
 * paths. Load walks each root through LoadSchema, which reads the schema, indexes its elements by
 * qualified name and recurses into its imports, but only queues its linkbase references. Once
 * every schema is in, the queued linkbases are read: presentation links go to Linkbase, and label
 * links are joined arc by arc into a map from element to label resources. The lookup methods only
 * read the lists and maps that loading filled.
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
    /// A taxonomy (DTS): the schemas reached from the root schemas through imports, includes and
    /// linkbaseRefs, their concepts, labels and presentation links.
    /// </summary>
    public class XbrlTaxonomy
    {
        private static readonly XNamespace Xsd = XbrlUtilities.NamespaceXsd;
        private static readonly XNamespace Link = XbrlUtilities.NamespaceLinkbase;
        /// <summary>
        /// Shared by every caller and guarded by locking the dictionary itself; keyed by the joined
        /// local paths of the root schemas, and entries are never removed.
        /// </summary>
        private static readonly Dictionary<string, XbrlTaxonomy> cache = new Dictionary<string, XbrlTaxonomy>();

        /// <summary>
        /// Every schema in the order LoadSchema read it: a root, then its imports depth-first,
        /// before the next root; lookups that scan this list return the first match in that order.
        /// </summary>
        private readonly List<XbrlSchema> schemas = new List<XbrlSchema>();
        private readonly List<XbrlSchema> rootSchemas = new List<XbrlSchema>();
        /// <summary>
        /// Holds the first element seen for each qualified name; a later schema declaring the same
        /// name does not replace it.
        /// </summary>
        private readonly Dictionary<XmlQualifiedName, Element> elementsByQName = new Dictionary<XmlQualifiedName, Element>();
        /// <summary>
        /// Filled only by ReadLabelLink; an element with no label arc has no entry, which
        /// GetZhLabel answers with the element's name.
        /// </summary>
        private readonly Dictionary<Element, List<LabelResource>> labels = new Dictionary<Element, List<LabelResource>>();
        /// <summary>
        /// Local paths of schemas and linkbases alike, so LoadLinkbase skips any file already read
        /// in either role.
        /// </summary>
        private readonly HashSet<string> loadedFiles = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Pairs of linkbase location and the local path of the schema that refers to it, the
        /// second serving as the base for resolving the first; emptied by Load.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> pendingLinkbases = new List<KeyValuePair<string, string>>();

        private XbrlTaxonomy()
        {
            // Created before any loading because LoadLinkbase adds presentation links to it.
            Linkbase = new Linkbase();
        }

        /// <summary>
        /// The taxonomy whose root schemas are at these locations (web addresses mirrored under
        /// the taxonomy folder, or paths). The same set of files gives the same object.
        /// </summary>
        public static XbrlTaxonomy GetXbrlTaxonomy(string[] schemaPaths)
        {
            // The key keeps the given order, so the same files listed in another order build a
            // second taxonomy; a location that cannot be resolved, such as a web address while no
            // taxonomy folder is set, enters the key as written.
            string key = string.Join("|", schemaPaths.Select(p => XbrlUtilities.ResolveLocalPath(p, null) ?? p));
            // The lock is held through the whole load, so a second caller for any taxonomy waits
            // until it finishes.
            lock (cache)
            {
                XbrlTaxonomy taxonomy;
                if (!cache.TryGetValue(key, out taxonomy))
                {
                    taxonomy = new XbrlTaxonomy();
                    // If Load throws, the next line is never reached and nothing is cached, so a
                    // later call tries the load again.
                    taxonomy.Load(schemaPaths, null);
                    cache[key] = taxonomy;
                }
                return taxonomy;
            }
        }

        /// <summary>As GetXbrlTaxonomy, with relative locations taken against basePath.</summary>
        internal static XbrlTaxonomy GetXbrlTaxonomy(string[] schemaPaths, string basePath)
        {
            if (basePath == null)
            {
                return GetXbrlTaxonomy(schemaPaths);
            }
            // A relative location is taken against basePath first and, where nothing is there,
            // against the taxonomy folder.
            return GetXbrlTaxonomy(schemaPaths.Select(p =>
            {
                if (IsWebAddress(p))
                {
                    return p;
                }
                string local = XbrlUtilities.ResolveLocalPath(p, basePath);
                // Keeps the path resolved against basePath when a file exists there or when p was
                // already absolute; otherwise p goes on as written and the other overload resolves
                // it against the taxonomy folder. Example: "a.xsd" with basePath "/in/x.xml"
                // becomes "/in/a.xsd" if that file exists, else "<folder>/a.xsd".
                return File.Exists(local) || Path.IsPathRooted(p) ? local : p;
            }).ToArray());
        }

        private static bool IsWebAddress(string location)
        {
            return location.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || location.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Every schema of the taxonomy.</summary>
        public IEnumerable<XbrlSchema> Schemas
        {
            get { return schemas; }
        }

        /// <summary>The schemas the taxonomy was opened with.</summary>
        public IEnumerable<XbrlSchema> RootSchemas
        {
            get { return rootSchemas; }
        }

        public Linkbase Linkbase { get; private set; }

        /// <summary>
        /// Only roots are required: a root that cannot be read throws, while LoadSchema skips a
        /// missing import without error.
        /// </summary>
        private void Load(string[] locations, string basePath)
        {
            foreach (string location in locations)
            {
                XbrlSchema schema = LoadSchema(location, basePath);
                if (schema == null)
                {
                    throw new FileNotFoundException("Taxonomy schema not found: " + location, XbrlUtilities.ResolveLocalPath(location, basePath));
                }
                // A root listed twice, or already reached as an import of an earlier root, comes
                // back from LoadSchema as the existing object; this check keeps it once in
                // rootSchemas.
                if (!rootSchemas.Contains(schema))
                {
                    rootSchemas.Add(schema);
                }
            }
            // Linkbases are read once every schema is in, so that their locators can point at any
            // of them.
            foreach (KeyValuePair<string, string> linkbase in pendingLinkbases)
            {
                LoadLinkbase(linkbase.Key, linkbase.Value);
            }
            pendingLinkbases.Clear();
        }

        private XbrlSchema LoadSchema(string location, string basePath)
        {
            string localPath = XbrlUtilities.ResolveLocalPath(location, basePath);
            if (localPath == null)
            {
                return null;
            }
            // Returning the schema already read also ends circular imports, because a schema joins
            // the list before its imports are followed.
            XbrlSchema loaded = schemas.FirstOrDefault(s => s.Location.LocalPath == localPath);
            if (loaded != null)
            {
                return loaded;
            }
            if (!File.Exists(localPath))
            {
                // Schemas of the XBRL specification itself (xbrl-instance, xl, xlink) need not be
                // mirrored: their types are known by namespace.
                return null;
            }
            XDocument document = XDocument.Load(localPath);
            // A file whose root is not xs:schema is treated like a missing one and yields null.
            if (document.Root == null || document.Root.Name != Xsd + "schema")
            {
                return null;
            }
            // The location recorded is the text as given when it is a web address or a relative
            // location resolved against the taxonomy folder, otherwise the resolved local path;
            // the second argument is the local path, which every later match on Location.LocalPath
            // uses.
            XbrlSchema schema = new XbrlSchema(new DocumentLocation(IsWebAddress(location) || basePath == null && !Path.IsPathRooted(location) ? location : localPath, localPath), document);
            // Added before its imports are walked, which is what lets the check above stop
            // repeated or circular imports.
            schemas.Add(schema);
            loadedFiles.Add(localPath);
            foreach (Element element in schema.Elements)
            {
                element.Taxonomy = this;
                if (!elementsByQName.ContainsKey(element.QName))
                {
                    elementsByQName.Add(element.QName, element);
                }
            }
            foreach (string imported in schema.ImportedLocations)
            {
                // Imports are resolved against this schema's own file, so relative imports follow
                // the folder layout.
                LoadSchema(imported, localPath);
            }
            foreach (string linkbase in schema.LinkbaseLocations)
            {
                // Queued with this schema's path as the base, since a linkbase reference is
                // relative to the schema that makes it.
                pendingLinkbases.Add(new KeyValuePair<string, string>(linkbase, localPath));
            }
            return schema;
        }

        private void LoadLinkbase(string location, string basePath)
        {
            string localPath = XbrlUtilities.ResolveLocalPath(location, basePath);
            // An unresolvable location, a missing file or a file already read as schema or
            // linkbase is skipped without error.
            if (localPath == null || loadedFiles.Contains(localPath) || !File.Exists(localPath))
            {
                return;
            }
            loadedFiles.Add(localPath);
            XDocument document = XDocument.Load(localPath);
            // Only direct children of the root are read, and only presentation and label links;
            // other link kinds in the file are ignored.
            foreach (XElement link in document.Root.Elements(Link + "presentationLink"))
            {
                Linkbase.PrsentationLinks.Add(PresentationLink.Read(link, localPath));
            }
            foreach (XElement link in document.Root.Elements(Link + "labelLink"))
            {
                ReadLabelLink(link, localPath);
            }
        }

        private void ReadLabelLink(XElement link, string filePath)
        {
            // Maps each locator label to every element its locators with that label point at; a
            // locator with no label or pointing outside the taxonomy is dropped.
            Dictionary<string, List<Element>> locators = new Dictionary<string, List<Element>>();
            foreach (XElement loc in link.Elements(Link + "loc"))
            {
                string label = XbrlUtilities.GetXlinkAttributeValue(loc, "label");
                Element element = LocateElement(filePath, new Locator(label, XbrlUtilities.GetXlinkAttributeValue(loc, XbrlUtilities.AttributeTypeHref)));
                if (label != null && element != null)
                {
                    if (!locators.ContainsKey(label))
                    {
                        locators[label] = new List<Element>();
                    }
                    locators[label].Add(element);
                }
            }
            Dictionary<string, List<LabelResource>> resources = new Dictionary<string, List<LabelResource>>();
            foreach (XElement resource in link.Elements(Link + "label"))
            {
                string label = XbrlUtilities.GetXlinkAttributeValue(resource, "label");
                if (label == null)
                {
                    continue;
                }
                if (!resources.ContainsKey(label))
                {
                    resources[label] = new List<LabelResource>();
                }
                // Without xml:lang the language is stored as an empty string, so Lang is never
                // null when GetZhLabel tests it.
                XAttribute lang = resource.Attribute(XNamespace.Xml + "lang");
                // A label with no role is stored as a standard label.
                resources[label].Add(new LabelResource
                {
                    Role = XbrlUtilities.GetXlinkAttributeValue(resource, "role") ?? XbrlUtilities.RoleLabel,
                    Lang = lang == null ? string.Empty : lang.Value,
                    Text = resource.Value,
                });
            }
            foreach (XElement arc in link.Elements(Link + "labelArc"))
            {
                List<Element> from;
                List<LabelResource> to;
                // An arc joins every element under its from label with every resource under its to
                // label; an arc naming an unknown label on either side adds nothing, and two arcs
                // with the same pairing add the resources twice.
                if (locators.TryGetValue(XbrlUtilities.GetXlinkAttributeValue(arc, "from") ?? string.Empty, out from)
                    && resources.TryGetValue(XbrlUtilities.GetXlinkAttributeValue(arc, "to") ?? string.Empty, out to))
                {
                    foreach (Element element in from)
                    {
                        if (!labels.ContainsKey(element))
                        {
                            labels[element] = new List<LabelResource>();
                        }
                        labels[element].AddRange(to);
                    }
                }
            }
        }

        public Element GetElement(XmlQualifiedName name)
        {
            if (name == null)
            {
                return null;
            }
            Element element;
            elementsByQName.TryGetValue(name, out element);
            return element;
        }

        public Element GetElement(string ns, string name)
        {
            return GetElement(new XmlQualifiedName(name, ns ?? string.Empty));
        }

        /// <summary>
        /// A concept by "prefix:name" (prefixes as the taxonomy's schemas declare them), by plain
        /// name, or by id.
        /// </summary>
        public Element GetElement(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            int colon = name.IndexOf(':');
            // A colon at position 0 is not taken as a prefix, so ":x" is searched as a plain name.
            if (colon > 0)
            {
                string prefix = name.Substring(0, colon);
                string local = name.Substring(colon + 1);
                // The prefix is matched against the first schema declaring it, and with no such
                // schema the result is null without a plain-name search. Example: "p:Cash" with a
                // schema whose Prefix is "p" and target namespace "urn:p" looks up the qualified
                // name (Cash, urn:p).
                XbrlSchema schema = schemas.FirstOrDefault(s => s.Prefix == prefix);
                if (schema != null)
                {
                    return GetElement(new XmlQualifiedName(local, schema.TargetNamespace));
                }
                return null;
            }
            // Plain names are tried across all schemas before ids, so a name match in a later
            // schema wins over an id match in an earlier one.
            foreach (XbrlSchema schema in schemas)
            {
                Element element = schema.Elements.FirstOrDefault(e => e.Name == name);
                if (element != null)
                {
                    return element;
                }
            }
            foreach (XbrlSchema schema in schemas)
            {
                Element element = schema.Elements.FirstOrDefault(e => e.Id == name);
                if (element != null)
                {
                    return element;
                }
            }
            return null;
        }

        /// <summary>The Chinese standard label of a concept.</summary>
        public string GetZhLabel(Element element)
        {
            return GetZhLabel(element, null);
        }

        /// <summary>
        /// The Chinese label of a concept in the given label role (a presentation arc's
        /// preferredLabel); the standard label when the role is empty or has no Chinese label,
        /// then any Chinese label, then any label, then the concept's name. Empty for null.
        /// </summary>
        public string GetZhLabel(Element element, string role)
        {
            if (element == null)
            {
                return string.Empty;
            }
            List<LabelResource> list;
            if (!labels.TryGetValue(element, out list) || list.Count == 0)
            {
                return element.Name;
            }
            List<LabelResource> zh = list.Where(l => l.Lang.StartsWith("zh", StringComparison.OrdinalIgnoreCase)).ToList();
            LabelResource found = null;
            if (!string.IsNullOrEmpty(role))
            {
                found = zh.FirstOrDefault(l => l.Role == role);
            }
            // Example: labels [English standard "Cash", Chinese terse] with no role give the
            // Chinese terse text, since no Chinese standard label exists. The final First cannot
            // fail because an empty list returned above.
            found = found
                ?? zh.FirstOrDefault(l => l.Role == XbrlUtilities.RoleLabel)
                ?? zh.FirstOrDefault()
                ?? list.FirstOrDefault(l => l.Role == XbrlUtilities.RoleLabel)
                ?? list.First();
            return found.Text;
        }

        /// <summary>
        /// The concept a locator points at; its href is taken relative to filePath, the file
        /// holding the locator. Null when it points outside the taxonomy.
        /// </summary>
        public Element LocateElement(string filePath, Locator locator)
        {
            if (locator == null || string.IsNullOrEmpty(locator.Href))
            {
                return null;
            }
            string href = locator.Href;
            int hash = href.IndexOf('#');
            // Splits "a.xsd#x_Cash" into file "a.xsd" and fragment "x_Cash"; with no '#' the
            // fragment is null and the result is null.
            string file = hash < 0 ? href : href.Substring(0, hash);
            string fragment = hash < 0 ? null : href.Substring(hash + 1);
            XbrlSchema schema;
            // An empty file part, as in "#x_Cash", points into the file holding the locator
            // itself.
            if (file.Length == 0)
            {
                schema = schemas.FirstOrDefault(s => s.Location.LocalPath == filePath);
            }
            else
            {
                // The file part is resolved against the folder of filePath and matched to a loaded
                // schema by local path; a file never loaded as a schema gives null.
                string localPath = XbrlUtilities.ResolveLocalPath(file, filePath);
                schema = schemas.FirstOrDefault(s => s.Location.LocalPath == localPath);
            }
            if (schema == null || string.IsNullOrEmpty(fragment))
            {
                return null;
            }
            // The fragment is tried as an element id first, then as an element name.
            return schema.Elements.FirstOrDefault(e => e.Id == fragment)
                ?? schema.Elements.FirstOrDefault(e => e.Name == fragment);
        }

        /// <summary>Prefix the taxonomy declares for a namespace, or null.</summary>
        public string GetPrefix(string ns)
        {
            if (string.IsNullOrEmpty(ns))
            {
                return null;
            }
            // First schema in load order with this target namespace and a non-empty prefix.
            XbrlSchema schema = schemas.FirstOrDefault(s => s.TargetNamespace == ns && !string.IsNullOrEmpty(s.Prefix));
            return schema == null ? null : schema.Prefix;
        }

        /// <summary>
        /// A namespace manager with the prefixes of the taxonomy's namespaces and of the XBRL
        /// namespaces (xbrli, link, xlink, iso4217).
        /// </summary>
        public XmlNamespaceManager GenerateNamespaceManager()
        {
            XmlNamespaceManager manager = new XmlNamespaceManager(new NameTable());
            foreach (XbrlSchema schema in schemas)
            {
                // Schemas are taken in load order: the first to bind a prefix keeps it, and a
                // namespace keeps its first prefix, so a later schema that clashes on either is
                // left out.
                if (!string.IsNullOrEmpty(schema.Prefix) && manager.LookupNamespace(schema.Prefix) == null && manager.LookupPrefix(schema.TargetNamespace) == null)
                {
                    manager.AddNamespace(schema.Prefix, schema.TargetNamespace);
                }
            }
            // The XBRL prefixes come last, so a taxonomy schema already using one of these
            // prefixes or namespaces keeps its own binding.
            AddIfFree(manager, "xbrli", XbrlUtilities.NamespaceXbrl);
            AddIfFree(manager, "link", XbrlUtilities.NamespaceLinkbase);
            AddIfFree(manager, "xlink", XbrlUtilities.NamespaceXlink);
            AddIfFree(manager, "iso4217", XbrlUtilities.NamespaceIso4217);
            return manager;
        }

        private static void AddIfFree(XmlNamespaceManager manager, string prefix, string ns)
        {
            if (manager.LookupNamespace(prefix) == null && manager.LookupPrefix(ns) == null)
            {
                manager.AddNamespace(prefix, ns);
            }
        }

        internal XElement FindComplexType(XmlQualifiedName name)
        {
            // Several schemas can share a target namespace; they are searched in load order and
            // the first match is returned.
            foreach (XbrlSchema schema in schemas.Where(s => s.TargetNamespace == name.Namespace))
            {
                XElement type = schema.FindComplexType(name.Name);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }
    }
}
