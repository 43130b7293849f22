// Stands in for NetOffice.OfficeApi's custom XML objects (CustomXMLParts/Part/Node/Nodes/PrefixMappings) over the document's customXml parts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using DocumentFormat.OpenXml.Packaging;
using Ds = DocumentFormat.OpenXml.CustomXmlDataProperties;
using NetOffice.WordApi.Model;

namespace NetOffice.OfficeApi.Model
{
    internal sealed class XmlPartModel
    {
        public CustomXmlPart Part;
        public XmlDocument Xml;
        public string Id;
        public bool Deleted;
        public bool Dirty;
        public readonly List<KeyValuePair<string, string>> Prefixes = new List<KeyValuePair<string, string>>();
        public CustomXMLPart_NodeAfterReplaceEventHandler NodeAfterReplace;

        public string NamespaceUri { get { return Xml.DocumentElement?.NamespaceURI ?? ""; } }

        public XmlNamespaceManager NsManager()
        {
            var m = new XmlNamespaceManager(Xml.NameTable);
            foreach (var kv in Prefixes) if (!string.IsNullOrEmpty(kv.Key) && kv.Key != "xmlns") { try { m.AddNamespace(kv.Key, kv.Value); } catch { } }
            return m;
        }

        /// <summary>Prefix mappings as written in a binding ("xmlns:ns0='uri' ...") plus the part's own.</summary>
        public XmlNamespaceManager NsManager(string prefixMappings)
        {
            var m = NsManager();
            if (!string.IsNullOrEmpty(prefixMappings))
            {
                foreach (System.Text.RegularExpressions.Match mt in System.Text.RegularExpressions.Regex.Matches(prefixMappings, @"xmlns:([\w\.\-]+)\s*=\s*['""]([^'""]*)['""]"))
                {
                    try { m.AddNamespace(mt.Groups[1].Value, mt.Groups[2].Value); } catch { }
                }
            }
            return m;
        }
    }

    /// <summary>The document's custom XML data store.</summary>
    internal sealed class CustomXmlStore
    {
        private readonly DocModel _doc;
        private List<XmlPartModel> _parts;

        public CustomXmlStore(DocModel doc) { _doc = doc; }

        public DocModel Doc { get { return _doc; } }

        public List<XmlPartModel> Parts
        {
            get
            {
                lock (_doc.Sync)
                {
                    if (_parts == null) Load();
                    return _parts.Where(p => !p.Deleted).ToList();
                }
            }
        }

        private void Load()
        {
            _parts = new List<XmlPartModel>();
            foreach (var part in _doc.Main.CustomXmlParts)
            {
                var m = new XmlPartModel { Part = part, Xml = new XmlDocument { PreserveWhitespace = true } };
                try
                {
                    using (var s = part.GetStream()) m.Xml.Load(s);
                }
                catch { continue; }
                m.Id = part.CustomXmlPropertiesPart?.DataStoreItem?.ItemId?.Value;
                if (string.IsNullOrEmpty(m.Id))
                {
                    m.Id = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
                    SetProps(m);
                }
                InitPrefixes(m);
                _parts.Add(m);
            }
        }

        private static void InitPrefixes(XmlPartModel m)
        {
            if (m.Xml.DocumentElement == null) return;
            foreach (XmlAttribute a in m.Xml.DocumentElement.Attributes)
            {
                if (a.Prefix == "xmlns") m.Prefixes.Add(new KeyValuePair<string, string>(a.LocalName, a.Value));
            }
        }

        private void SetProps(XmlPartModel m)
        {
            var props = m.Part.CustomXmlPropertiesPart ?? m.Part.AddNewPart<CustomXmlPropertiesPart>();
            var item = new Ds.DataStoreItem { ItemId = m.Id };
            var ns = m.NamespaceUri;
            item.AppendChild(new Ds.SchemaReferences(string.IsNullOrEmpty(ns) ? new Ds.SchemaReference[0] : new[] { new Ds.SchemaReference { Uri = ns } }));
            props.DataStoreItem = item;
            props.DataStoreItem.Save();
        }

        public XmlPartModel Add(string xml)
        {
            // Package writes take the document's lock, as the flat-OPC reads do: a background
            // read (WordOpenXML) must not meet a part half added. Word serializes such calls.
            lock (_doc.Sync) return AddCore(xml);
        }

        private XmlPartModel AddCore(string xml)
        {
            if (_parts == null) Load();
            var m = new XmlPartModel { Xml = new XmlDocument { PreserveWhitespace = true } };
            if (!string.IsNullOrEmpty(xml)) m.Xml.LoadXml(xml);
            m.Part = _doc.Main.AddCustomXmlPart(CustomXmlPartType.CustomXml);
            m.Id = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
            m.Dirty = true;
            WritePart(m);
            SetProps(m);
            InitPrefixes(m);
            _parts.Add(m);
            _doc.Saved = false;
            return m;
        }

        public void Delete(XmlPartModel m)
        {
            if (m.Deleted) return;
            m.Deleted = true;
            lock (_doc.Sync)
            {
                try { _doc.Main.DeletePart(m.Part); } catch { }
            }
            _doc.Saved = false;
        }

        public XmlPartModel FindById(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            return Parts.FirstOrDefault(p => string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        private static void WritePart(XmlPartModel m)
        {
            using (var ms = new MemoryStream())
            {
                var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), OmitXmlDeclaration = m.Xml.FirstChild is XmlDeclaration ? false : false };
                using (var w = XmlWriter.Create(ms, settings)) m.Xml.Save(w);
                ms.Position = 0;
                m.Part.FeedData(ms);
            }
            m.Dirty = false;
        }

        public void Flush()
        {
            if (_parts == null) return;
            lock (_doc.Sync)
            {
                foreach (var m in _parts) if (!m.Deleted && m.Dirty) WritePart(m);
            }
        }

        /// <summary>Called after a node changed: the part is written on save and mapped controls follow.</summary>
        public void NodeChanged(XmlPartModel m, XmlNode oldNode, XmlNode newNode, string xpathHint, bool raise)
        {
            m.Dirty = true;
            _doc.Saved = false;
            _doc.RefreshMappedControls(m);
            if (raise) RaiseNodeAfterReplace(m, oldNode, newNode, xpathHint);
        }

        public void RaiseNodeAfterReplace(XmlPartModel m, XmlNode oldNode, XmlNode newNode, string xpathHint)
        {
            if (m.NodeAfterReplace == null) return;
            var part = new CustomXMLPart(this, m);
            // inUndoRedo is always false in this stub. Office passes true when the replacement
            // comes from an undo or redo.
            Ev.Each(m.NodeAfterReplace, h => h(new CustomXMLNode(part, oldNode, xpathHint), new CustomXMLNode(part, newNode, xpathHint), false));
        }

        public static string CanonicalXPath(XmlPartModel m, XmlNode node)
        {
            var parts = new List<string>();
            for (var n = node; n != null && !(n is XmlDocument);)
            {
                if (n is XmlAttribute)
                {
                    var a = (XmlAttribute)n;
                    parts.Add("@" + QName(m, a.NamespaceURI, a.LocalName));
                    n = a.OwnerElement;
                    continue;
                }
                if (n is XmlText) { parts.Add("text()"); n = n.ParentNode; continue; }
                int idx = 1;
                for (var s = n.PreviousSibling; s != null; s = s.PreviousSibling) if (s.NodeType == n.NodeType && s.LocalName == n.LocalName && s.NamespaceURI == n.NamespaceURI) idx++;
                parts.Add(QName(m, n.NamespaceURI, n.LocalName) + "[" + idx + "]");
                n = n.ParentNode;
            }
            parts.Reverse();
            return "/" + string.Join("/", parts);
        }

        private static string QName(XmlPartModel m, string ns, string local)
        {
            if (string.IsNullOrEmpty(ns)) return local;
            var p = m.Prefixes.FirstOrDefault(k => k.Value == ns && !string.IsNullOrEmpty(k.Key));
            if (p.Key == null)
            {
                int i = 0; string name;
                do { name = "ns" + i++; } while (m.Prefixes.Any(k => k.Key == name));
                m.Prefixes.Add(new KeyValuePair<string, string>(name, ns));
                return name + ":" + local;
            }
            return p.Key + ":" + local;
        }
    }
}

namespace NetOffice.OfficeApi
{
    using NetOffice.OfficeApi.Model;
    using NetOffice.OfficeApi.Enums;

    public delegate void CustomXMLPart_NodeAfterReplaceEventHandler(CustomXMLNode oldNode, CustomXMLNode newNode, bool inUndoRedo);

    public class CustomXMLParts : COMObject, IEnumerable<CustomXMLPart>
    {
        internal readonly CustomXmlStore Store;
        private readonly List<XmlPartModel> _subset;

        internal CustomXMLParts(CustomXmlStore store, List<XmlPartModel> subset = null) { Store = store; _subset = subset; }

        private List<XmlPartModel> Items { get { return _subset != null ? _subset.Where(p => !p.Deleted).ToList() : Store.Parts; } }

        public int Count { get { return Items.Count; } }

        public CustomXMLPart this[object index]
        {
            get
            {
                var items = Items;
                if (index is string) { var m = items.FirstOrDefault(p => string.Equals(p.Id, (string)index, StringComparison.OrdinalIgnoreCase)); return m == null ? null : new CustomXMLPart(Store, m); }
                int i = Convert.ToInt32(index);
                if (i < 1 || i > items.Count) throw new ArgumentOutOfRangeException("index", "The requested member of the collection does not exist.");
                return new CustomXMLPart(Store, items[i - 1]);
            }
        }

        /// <summary>
        /// The schema collection argument is ignored here, so the new part is never validated. In
        /// Office the XML is validated against the schemas it names.
        /// </summary>
        public CustomXMLPart Add(string xml = null, object schemaCollection = null)
        {
            return new CustomXMLPart(Store, Store.Add(xml));
        }

        public CustomXMLParts SelectByNamespace(string namespaceURI)
        {
            return new CustomXMLParts(Store, Store.Parts.Where(p => p.NamespaceUri == (namespaceURI ?? "")).ToList());
        }

        public override object UnderlyingObject { get { return Store; } }

        public IEnumerator<CustomXMLPart> GetEnumerator() { return Items.Select(m => new CustomXMLPart(Store, m)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class CustomXMLPart : COMObject
    {
        internal readonly CustomXmlStore Store;
        internal readonly XmlPartModel Model;

        internal CustomXMLPart(CustomXmlStore store, XmlPartModel model) { Store = store; Model = model; }

        public string XML { get { return Model.Xml.OuterXml; } }
        public string NamespaceURI { get { return Model.NamespaceUri; } }
        /// <summary>
        /// Always false in this stub. In Office the parts collection also holds built-in parts,
        /// such as the document's core properties, and this is true for them.
        /// </summary>
        public bool BuiltIn { get { return false; } }
        public CustomXMLPrefixMappings NamespaceManager { get { return new CustomXMLPrefixMappings(Model); } }

        public CustomXMLNode SelectSingleNode(string xPath)
        {
            XmlNode n;
            try { n = Model.Xml.SelectSingleNode(xPath, Model.NsManager()); }
            catch (System.Xml.XPath.XPathException) { throw new System.Runtime.InteropServices.COMException("XPath is invalid: " + xPath); }
            return n == null ? null : new CustomXMLNode(this, n, xPath);
        }

        public CustomXMLNodes SelectNodes(string xPath)
        {
            XmlNodeList list;
            try { list = Model.Xml.SelectNodes(xPath, Model.NsManager()); }
            catch (System.Xml.XPath.XPathException) { throw new System.Runtime.InteropServices.COMException("XPath is invalid: " + xPath); }
            return new CustomXMLNodes(list.Cast<XmlNode>().Select(n => new CustomXMLNode(this, n, null)).ToList());
        }

        public void Delete() { Store.Delete(Model); }

        public event CustomXMLPart_NodeAfterReplaceEventHandler NodeAfterReplaceEvent
        {
            add { Model.NodeAfterReplace += value; }
            remove { Model.NodeAfterReplace -= value; }
        }

        public override object UnderlyingObject { get { return Model; } }
    }

    public class CustomXMLNodes : COMObject, IEnumerable<CustomXMLNode>
    {
        private readonly List<CustomXMLNode> _items;
        internal CustomXMLNodes(List<CustomXMLNode> items) { _items = items; }
        public IEnumerator<CustomXMLNode> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class CustomXMLNode : COMObject
    {
        internal readonly CustomXMLPart PartWrapper;
        internal readonly XmlNode Node;
        private readonly string _xpath;

        internal CustomXMLNode(CustomXMLPart part, XmlNode node, string xpath) { PartWrapper = part; Node = node; _xpath = xpath; }

        public string BaseName { get { return Node?.LocalName; } }

        /// <summary>The path this node was selected with, or its positional path.</summary>
        public string XPath { get { return _xpath ?? (Node == null ? "" : CustomXmlStore.CanonicalXPath(PartWrapper.Model, Node)); } }

        public string NodeValue
        {
            get
            {
                if (Node == null) return null;
                if (Node is XmlElement) return Node.InnerText;
                return Node.Value;
            }
            set
            {
                var old = Node.CloneNode(true);
                if (Node is XmlElement) Node.InnerText = value ?? ""; else Node.Value = value ?? "";
                PartWrapper.Store.NodeChanged(PartWrapper.Model, old, Node, _xpath, true);
            }
        }

        /// <summary>The Word document that owns the part.</summary>
        public object OwnerDocument { get { return new NetOffice.WordApi.Document(PartWrapper.Store.Doc); } }

        public void AppendChildSubtree(string xml)
        {
            var doc = PartWrapper.Model.Xml;
            var frag = doc.CreateDocumentFragment();
            frag.InnerXml = xml;
            var added = frag.ChildNodes.Cast<XmlNode>().ToList();
            Node.AppendChild(frag);
            // Appending a subtree here and deleting a node below raise no event in this stub.
            // Office raises the part's NodeAfterInsert and NodeAfterDelete events for these
            // changes.
            PartWrapper.Store.NodeChanged(PartWrapper.Model, null, added.FirstOrDefault(), null, false);
        }

        public void Delete()
        {
            if (Node is XmlAttribute) ((XmlAttribute)Node).OwnerElement?.Attributes.Remove((XmlAttribute)Node);
            else Node.ParentNode?.RemoveChild(Node);
            PartWrapper.Store.NodeChanged(PartWrapper.Model, Node, null, null, false);
        }

        public override object UnderlyingObject { get { return Node; } }
    }

    public class CustomXMLPrefixMappings : COMObject, IEnumerable<CustomXMLPrefixMapping>
    {
        private readonly XmlPartModel _m;
        internal CustomXMLPrefixMappings(XmlPartModel m) { _m = m; }

        public void AddNamespace(string prefix, string namespaceURI)
        {
            _m.Prefixes.RemoveAll(k => k.Key == prefix);
            _m.Prefixes.Add(new KeyValuePair<string, string>(prefix, namespaceURI));
        }

        public string LookupPrefix(string namespaceURI)
        {
            return _m.Prefixes.FirstOrDefault(k => k.Value == (namespaceURI ?? "")).Key ?? "";
        }

        public override object UnderlyingObject { get { return _m.Prefixes; } }
        public IEnumerator<CustomXMLPrefixMapping> GetEnumerator() { return _m.Prefixes.Select(k => new CustomXMLPrefixMapping(k.Key, k.Value)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class CustomXMLPrefixMapping : COMObject
    {
        internal CustomXMLPrefixMapping(string prefix, string ns) { Prefix = prefix; NamespaceURI = ns; }
        public string Prefix { get; }
        public string NamespaceURI { get; }
    }
}
