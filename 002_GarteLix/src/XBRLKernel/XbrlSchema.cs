/*
 * Wraps one parsed schema document of a taxonomy. The constructor reads the target namespace, its
 * prefix, the named top-level xs:element entries and every link:roleType once, and keeps the
 * XDocument. ImportedLocations, LinkbaseLocations and FindComplexType query that kept document
 * again on each use. They return the raw schemaLocation and href strings, not resolved paths.
 * DocumentLocation pairs the location as written with the local file it was read from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace XBRLKernel
{
    /// <summary>Where a taxonomy document comes from.</summary>
    public class DocumentLocation
    {
        public DocumentLocation(string location, string localPath)
        {
            Location = location;
            LocalPath = localPath;
        }

        /// <summary>The location as given (web address or path); what a schemaRef writes.</summary>
        public string Location { get; private set; }

        /// <summary>The file it was read from.</summary>
        public string LocalPath { get; private set; }

        public override string ToString()
        {
            return Location;
        }
    }

    /// <summary>A link:roleType declared in a schema.</summary>
    public class RoleType
    {
        public string Id { get; set; }

        public string RoleURI { get; set; }

        public string Definition { get; set; }
    }

    /// <summary>
    /// One schema of a taxonomy: its elements, role types and the linkbases it refers to.
    /// </summary>
    public class XbrlSchema
    {
        private static readonly XNamespace Xsd = XbrlUtilities.NamespaceXsd;
        private static readonly XNamespace Link = XbrlUtilities.NamespaceLinkbase;

        internal XbrlSchema(DocumentLocation location, XDocument document)
        {
            Location = location;
            Document = document;
            XElement root = document.Root;
            // A schema without targetNamespace gets an empty string, never null, and its Prefix is
            // then null without any lookup.
            TargetNamespace = (string)root.Attribute("targetNamespace") ?? string.Empty;
            // GetPrefixOfNamespace gives null when the namespace is bound only as the default
            // namespace, so Prefix can be null even with a target namespace.
            Prefix = TargetNamespace.Length == 0 ? null : root.GetPrefixOfNamespace(TargetNamespace);
            Elements = new List<Element>();
            // Only direct children of the root are taken, so elements declared inside complex
            // types are not listed.
            foreach (XElement element in root.Elements(Xsd + "element"))
            {
                // Declarations without a name, such as ref entries, are skipped.
                if (element.Attribute("name") != null)
                {
                    Elements.Add(new Element(this, element));
                }
            }
            // Descendants finds roleType at any depth, for example inside annotation/appinfo. A
            // missing definition becomes an empty string.
            RoleTypes = root.Descendants(Link + "roleType").Select(r => new RoleType
            {
                Id = (string)r.Attribute("id"),
                RoleURI = (string)r.Attribute("roleURI"),
                Definition = (string)r.Element(Link + "definition") ?? string.Empty,
            }).ToList();
        }

        public DocumentLocation Location { get; private set; }

        public string TargetNamespace { get; private set; }

        /// <summary>Prefix the schema declares for its own target namespace.</summary>
        public string Prefix { get; private set; }

        public List<Element> Elements { get; private set; }

        public List<RoleType> RoleTypes { get; private set; }

        internal XDocument Document { get; private set; }

        /// <summary>schemaLocation of xs:import and xs:include.</summary>
        internal IEnumerable<string> ImportedLocations
        {
            get
            {
                // The query is deferred and re-runs on every enumeration. Import or include
                // entries without a schemaLocation are dropped.
                return Document.Root.Elements().Where(e => e.Name == Xsd + "import" || e.Name == Xsd + "include")
                    .Select(e => (string)e.Attribute("schemaLocation")).Where(s => !string.IsNullOrEmpty(s));
            }
        }

        /// <summary>xlink:href of the link:linkbaseRef elements in the schema's appinfo.</summary>
        internal IEnumerable<string> LinkbaseLocations
        {
            get
            {
                // Missing or empty hrefs are dropped, so each string returned is non-empty.
                return Document.Root.Descendants(Link + "linkbaseRef")
                    .Select(e => XbrlUtilities.GetXlinkAttributeValue(e, XbrlUtilities.AttributeTypeHref)).Where(s => !string.IsNullOrEmpty(s));
            }
        }

        internal XElement FindComplexType(string name)
        {
            // Only top-level named complex types are searched. The first match is returned, or
            // null when none matches.
            return Document.Root.Elements(Xsd + "complexType").FirstOrDefault(c => (string)c.Attribute("name") == name);
        }

        public override string ToString()
        {
            return Location.ToString();
        }
    }
}
