using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace XBRLKernel
{
    /// <summary>
    /// XBRL constants, path resolution of taxonomy files, and helpers over fact lists.
    /// </summary>
    public static class XbrlUtilities
    {
        public const string NamespaceXbrl = "http://www.xbrl.org/2003/instance";
        public const string NamespaceLinkbase = "http://www.xbrl.org/2003/linkbase";
        public const string NamespaceXlink = "http://www.w3.org/1999/xlink";
        public const string NamespaceXsd = "http://www.w3.org/2001/XMLSchema";
        public const string NamespaceXsi = "http://www.w3.org/2001/XMLSchema-instance";
        public const string NamespaceIso4217 = "http://www.xbrl.org/2003/iso4217";

        public const string AttributeTypeHref = "href";
        public const string AttributeTypeType = "type";
        public const string AttributeTypeTypeSimple = "simple";
        public const string AttributeTypeId = "id";

        public const string RoleLabel = "http://www.xbrl.org/2003/role/label";

        /// <summary>
        /// Prefix a mapping file's own namespace is bound to in XPath.
        /// </summary>
        public const string DefaultNamespacePrefix = "xmlns";

        private static string taxonomyDirectory;

        /// <summary>
        /// Local folder that mirrors the taxonomy web locations: "http://host/path/a.xsd" is read
        /// from "&lt;folder&gt;/host/path/a.xsd", and a relative location with no base from
        /// "&lt;folder&gt;/location".
        /// </summary>
        public static void SetTaxonomyDirectory(string directory)
        {
            taxonomyDirectory = directory;
        }

        /// <summary>
        /// Turns a location (web address, file URI, absolute or relative path) into a local file
        /// path. A relative location is taken against the folder of basePath when given, else
        /// against the taxonomy folder.
        /// </summary>
        public static string ResolveLocalPath(string location, string basePath)
        {
            if (string.IsNullOrEmpty(location))
            {
                return null;
            }
            Uri uri;
            if (Uri.TryCreate(location, UriKind.Absolute, out uri) && !IsDrivePath(location))
            {
                if (uri.IsFile)
                {
                    return Path.GetFullPath(uri.LocalPath);
                }
                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                {
                    if (string.IsNullOrEmpty(taxonomyDirectory))
                    {
                        return null;
                    }
                    string relative = (uri.Host + Uri.UnescapeDataString(uri.AbsolutePath)).Replace('/', Path.DirectorySeparatorChar);
                    return Path.GetFullPath(Path.Combine(taxonomyDirectory, relative));
                }
            }
            string path = location.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            if (Path.IsPathRooted(path))
            {
                return Path.GetFullPath(path);
            }
            string baseDir = !string.IsNullOrEmpty(basePath) ? Path.GetDirectoryName(basePath) : taxonomyDirectory;
            if (string.IsNullOrEmpty(baseDir))
            {
                return Path.GetFullPath(path);
            }
            return Path.GetFullPath(Path.Combine(baseDir, path));
        }

        private static bool IsDrivePath(string location)
        {
            return location.Length > 2 && char.IsLetter(location[0]) && location[1] == ':' && (location[2] == '\\' || location[2] == '/');
        }

        /// <summary>
        /// Value of an xlink attribute (href, type, label, from, to, role ...), or null.
        /// </summary>
        public static string GetXlinkAttributeValue(XElement element, string attributeName)
        {
            XAttribute attribute = element.Attribute(XName.Get(attributeName, NamespaceXlink));
            return attribute == null ? null : attribute.Value;
        }

        /// <summary>
        /// A namespace manager for XPath over a mapping or instance file: the prefixes declared on
        /// root and (where still free) on its descendants; the prefix "xmlns" for the root
        /// element's own namespace; and, for a namespace declared only as the default one, a
        /// prefix of its own ("xbrli" for the XBRL instance namespace, else "ns0", "ns1" ...),
        /// since XPath has no default namespace.
        /// </summary>
        public static XmlNamespaceManager GetNamespaceManager(XElement root, XmlNameTable nameTable)
        {
            XbrlNamespaceManager manager = new XbrlNamespaceManager(nameTable ?? new NameTable());
            manager.AddNamespace(DefaultNamespacePrefix, root.Name.NamespaceName);
            List<string> defaults = new List<string>();
            foreach (XElement element in new[] { root }.Concat(root.Descendants()))
            {
                foreach (XAttribute attribute in element.Attributes().Where(a => a.IsNamespaceDeclaration))
                {
                    if (attribute.Name.Namespace == XNamespace.None)
                    {
                        defaults.Add(attribute.Value);
                    }
                    else if (attribute.Name.LocalName != DefaultNamespacePrefix && manager.LookupNamespace(attribute.Name.LocalName) == null)
                    {
                        manager.AddNamespace(attribute.Name.LocalName, attribute.Value);
                    }
                }
            }
            foreach (string ns in defaults.Distinct())
            {
                if (ns.Length == 0 || ns == root.Name.NamespaceName || !string.IsNullOrEmpty(manager.LookupPrefix(ns)))
                {
                    continue;
                }
                string prefix = ns == NamespaceXbrl ? "xbrli" : null;
                for (int n = 0; prefix == null || manager.LookupNamespace(prefix) != null; n++)
                {
                    prefix = "ns" + n;
                }
                manager.AddNamespace(prefix, ns);
            }
            return manager;
        }

        /// <summary>
        /// A copy of the list in which every tuple is copied too, so that removing facts from the
        /// copy at any depth leaves the original untouched. Items are shared.
        /// </summary>
        public static List<Fact> CloneFactList(List<Fact> facts)
        {
            List<Fact> result = new List<Fact>();
            if (facts == null)
            {
                return result;
            }
            foreach (Fact fact in facts)
            {
                Tuple tuple = fact as Tuple;
                if (tuple != null)
                {
                    result.Add(tuple.CloneWith(CloneFactList(tuple.Facts)));
                }
                else
                {
                    result.Add(fact);
                }
            }
            return result;
        }

        /// <summary>
        /// Removes items whose value is empty, at every depth. Tuples left empty are removed as
        /// well.
        /// </summary>
        public static void RemoveEmptyItems(List<Fact> facts)
        {
            if (facts == null)
            {
                return;
            }
            facts.RemoveAll(f => f is Item && string.IsNullOrEmpty(((Item)f).Value));
            foreach (Tuple tuple in facts.OfType<Tuple>())
            {
                RemoveEmptyItems(tuple.Facts);
            }
            facts.RemoveAll(f => f is Tuple && ((Tuple)f).Facts.Count == 0);
        }

        /// <summary>
        /// Within each list (each tuple separately), items with the same concept, context and unit
        /// are reduced to the first one.
        /// </summary>
        public static void RemoveRepeatItems(List<Fact> facts)
        {
            if (facts == null)
            {
                return;
            }
            HashSet<string> seen = new HashSet<string>();
            List<Fact> repeated = new List<Fact>();
            foreach (Fact fact in facts)
            {
                Item item = fact as Item;
                if (item != null)
                {
                    string key = item.QualifiedName + "|" + item.ContextRefName + "|" + item.UnitRefName;
                    if (!seen.Add(key))
                    {
                        repeated.Add(item);
                    }
                }
                else if (fact is Tuple)
                {
                    RemoveRepeatItems(((Tuple)fact).Facts);
                }
            }
            foreach (Fact fact in repeated)
            {
                facts.Remove(fact);
            }
        }

        /// <summary>
        /// Every item of the list, those inside tuples included, in document order.
        /// </summary>
        public static List<Item> FetchAllItems(List<Fact> facts)
        {
            List<Item> items = new List<Item>();
            if (facts != null)
            {
                foreach (Fact fact in facts)
                {
                    if (fact is Item)
                    {
                        items.Add((Item)fact);
                    }
                    else if (fact is Tuple)
                    {
                        items.AddRange(FetchAllItems(((Tuple)fact).Facts));
                    }
                }
            }
            return items;
        }

        internal static XmlQualifiedName ParseQName(string text, Func<string, string> lookupNamespace)
        {
            if (string.IsNullOrEmpty(text))
            {
                return XmlQualifiedName.Empty;
            }
            text = text.Trim();
            int colon = text.IndexOf(':');
            string prefix = colon < 0 ? string.Empty : text.Substring(0, colon);
            string local = colon < 0 ? text : text.Substring(colon + 1);
            string ns = lookupNamespace(prefix);
            return new XmlQualifiedName(local, ns ?? string.Empty);
        }
    }

    /// <summary>
    /// A namespace manager that also accepts the prefix "xmlns", which the mapping code uses for
    /// the mapping file's own namespace (the plain manager refuses that prefix).
    /// </summary>
    public class XbrlNamespaceManager : XmlNamespaceManager
    {
        private string defaultNamespace;

        public XbrlNamespaceManager(XmlNameTable nameTable)
            : base(nameTable)
        {
        }

        public override void AddNamespace(string prefix, string uri)
        {
            if (prefix == XbrlUtilities.DefaultNamespacePrefix)
            {
                defaultNamespace = uri;
                return;
            }
            base.AddNamespace(prefix, uri);
        }

        public override void RemoveNamespace(string prefix, string uri)
        {
            if (prefix == XbrlUtilities.DefaultNamespacePrefix)
            {
                if (defaultNamespace == uri)
                {
                    defaultNamespace = null;
                }
                return;
            }
            base.RemoveNamespace(prefix, uri);
        }

        public override string LookupNamespace(string prefix)
        {
            if (prefix == XbrlUtilities.DefaultNamespacePrefix && defaultNamespace != null)
            {
                return NameTable.Add(defaultNamespace);
            }
            return base.LookupNamespace(prefix);
        }

        public override string LookupPrefix(string uri)
        {
            string prefix = base.LookupPrefix(uri);
            if (string.IsNullOrEmpty(prefix) && defaultNamespace != null && uri == defaultNamespace)
            {
                return XbrlUtilities.DefaultNamespacePrefix;
            }
            return prefix;
        }

        public override bool HasNamespace(string prefix)
        {
            if (prefix == XbrlUtilities.DefaultNamespacePrefix && defaultNamespace != null)
            {
                return true;
            }
            return base.HasNamespace(prefix);
        }
    }
}
