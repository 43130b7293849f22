using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NetOffice.WordApi;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// The mapping store of a context report: which content control (by id) shows which taxonomy
    /// element. It lives in the document as one custom XML part in SchemNamespace, whose root holds
    /// one unqualified child per mapping, named after Mapping.Type() (Mapping, Item or Tuple), as
    /// TupleMapping.ToString writes it, e.g.
    /// &lt;Item ID="3" CCid="1200" EleName="Cash" TupleId="" ContextId="..." Decimals="2"/&gt;.
    /// Each instance is a snapshot; changes reach the document only through SaveToWord.
    /// </summary>
    public class XbrlMapping
    {
        public const string SchemNamespace = @"http://wwww.quanevio.com/xbrl/Mapping";
        public const string PREFIX = "xm";
        public const string ROOT = "Mappings";

        public const string ID_Attribute = "ID";
        public const string CCid_Attribute = "CCid";
        public const string EleName_Attribute = "EleName";
        public const string TupleId_Attribute = "TupleId";
        public const string ContextId_Attribute = "ContextId";
        public const string Decimals_Attribute = "Decimals";
        public const string Format_Attribute = "Format";
        public const string Unit_Attribute = "Unit";

        private readonly List<Mapping> mappings = new List<Mapping>();

        public XbrlMapping(Document wordDoc)
        {
            using (var parts = wordDoc.CustomXMLParts)
            {
                var selected = parts.SelectByNamespace(SchemNamespace);
                // The first part in the namespace is the store; SaveToWord keeps exactly one.
                if (selected == null || selected.Count == 0)
                {
                    return;
                }
                Load(XElement.Parse(selected[1].XML));
            }
        }

        /// <summary>
        /// Reads the mappings from the root element of a mapping part.
        /// </summary>
        internal XbrlMapping(XElement root)
        {
            Load(root);
        }

        private void Load(XElement root)
        {
            foreach (var e in root.Elements())
            {
                string id = (string)e.Attribute(ID_Attribute) ?? "";
                string ccid = (string)e.Attribute(CCid_Attribute) ?? "";
                string eleName = (string)e.Attribute(EleName_Attribute) ?? "";
                string tupleId = (string)e.Attribute(TupleId_Attribute) ?? "";
                Mapping m;
                if (e.Name.LocalName == MappingType.Tuple.ToString())
                {
                    m = new TupleMapping(id, ccid, eleName, tupleId);
                }
                else if (e.Name.LocalName == MappingType.Item.ToString())
                {
                    var item = new ItemMapping(id, ccid, eleName, tupleId);
                    item.ContextId = (string)e.Attribute(ContextId_Attribute);
                    item.Unit = (string)e.Attribute(Unit_Attribute);
                    item.Format = (string)e.Attribute(Format_Attribute);
                    int decimals;
                    if (int.TryParse((string)e.Attribute(Decimals_Attribute), out decimals))
                    {
                        item.Decimals = decimals;
                    }
                    m = item;
                }
                else
                {
                    m = new Mapping(id, ccid, eleName, tupleId);
                }
                mappings.Add(m);
            }
        }

        /// <summary>
        /// All mappings in document order.
        /// </summary>
        internal List<Mapping> Mappings
        {
            get { return mappings; }
        }

        public IEnumerable<ItemMapping> ItemMappings
        {
            get { return mappings.OfType<ItemMapping>(); }
        }

        public Mapping FindMappingByCC(string ccId)
        {
            return mappings.FirstOrDefault(m => m.CCid == ccId);
        }

        public Mapping FindMappingByID(string id)
        {
            return mappings.FirstOrDefault(m => m.Id == id);
        }

        /// <summary>
        /// Every mapping of the element: one element can be shown by several controls, e.g. the
        /// same figure for different periods.
        /// </summary>
        public List<Mapping> FindMappingByEleName(string eleName)
        {
            return mappings.FindAll(m => m.EleName == eleName);
        }

        /// <summary>
        /// The instances of one tuple: tuple mappings of the element that sit in the same parent
        /// tuple (an empty tupleId for top-level tuples).
        /// </summary>
        public List<TupleMapping> FindTupleMappingsByEleName(string eleName, string tupleId)
        {
            return mappings.OfType<TupleMapping>()
                .Where(m => m.EleName == eleName && (m.TupleId ?? "") == (tupleId ?? ""))
                .ToList();
        }

        /// <summary>
        /// The element name mapped to the control, or null when the control has no mapping.
        /// </summary>
        public string GetEleNameFromCCid(string ccId)
        {
            var m = FindMappingByCC(ccId);
            return m == null ? null : m.EleName;
        }

        /// <summary>
        /// Adds a mapping with the next free numeric id (ids are compared as numbers, see
        /// Mapping.CompareTo).
        /// </summary>
        internal T Add<T>(T mapping) where T : Mapping
        {
            int max = 0;
            foreach (var m in mappings)
            {
                int n;
                if (int.TryParse(m.Id, out n) && n > max)
                {
                    max = n;
                }
            }
            mapping.Id = (max + 1).ToString();
            mappings.Add(mapping);
            return mapping;
        }

        internal void Remove(Mapping mapping)
        {
            mappings.Remove(mapping);
        }

        /// <summary>
        /// Replaces the document's mapping part with this store.
        /// </summary>
        public void SaveToWord(Document wordDoc)
        {
            using (var parts = wordDoc.CustomXMLParts)
            {
                foreach (var item in parts.SelectByNamespace(SchemNamespace))
                {
                    item.Delete();
                }
                parts.Add(ToXElement().ToString());
            }
        }

        internal XElement ToXElement()
        {
            XNamespace ns = SchemNamespace;
            var root = new XElement(ns + ROOT, new XAttribute(XNamespace.Xmlns + PREFIX, ns.NamespaceName));
            foreach (var m in mappings)
            {
                if (m is TupleMapping || m is ItemMapping)
                {
                    root.Add(XElement.Parse(m.ToString()));
                }
                else
                {
                    var e = new XElement(m.Type().ToString());
                    e.SetAttributeValue(ID_Attribute, m.Id);
                    e.SetAttributeValue(CCid_Attribute, m.CCid);
                    e.SetAttributeValue(EleName_Attribute, m.EleName);
                    if (!string.IsNullOrEmpty(m.TupleId)) e.SetAttributeValue(TupleId_Attribute, m.TupleId);
                    root.Add(e);
                }
            }
            return root;
        }
    }

    /// <summary>
    /// A control that shows one fact: element, context, unit and how the number is shown.
    /// </summary>
    public class ItemMapping : Mapping
    {
        public ItemMapping(string id = "", string ccid = "", string eleName = "", string tupleId = "")
            : base(id, ccid, eleName, tupleId)
        {
        }

        public string ContextId { get; set; }

        public string Unit { get; set; }

        /// <summary>
        /// Null shows the value with thousands separators; "千分位,四舍五入" also rounds it to
        /// Decimals.
        /// </summary>
        public string Format { get; set; }

        public int? Decimals { get; set; }

        public override MappingType Type()
        {
            return MappingType.Item;
        }

        public override string ToString()
        {
            var e = new XElement(Type().ToString());
            e.SetAttributeValue(XbrlMapping.ID_Attribute, thisID);
            e.SetAttributeValue(XbrlMapping.CCid_Attribute, thisCCid);
            e.SetAttributeValue(XbrlMapping.EleName_Attribute, thisEleName);
            if (!string.IsNullOrEmpty(thisTupleId)) e.SetAttributeValue(XbrlMapping.TupleId_Attribute, thisTupleId);
            e.SetAttributeValue(XbrlMapping.ContextId_Attribute, ContextId);
            e.SetAttributeValue(XbrlMapping.Unit_Attribute, Unit);
            e.SetAttributeValue(XbrlMapping.Format_Attribute, Format);
            if (Decimals.HasValue) e.SetAttributeValue(XbrlMapping.Decimals_Attribute, Decimals.Value);
            return e.ToString();
        }
    }
}
