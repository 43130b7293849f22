using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NetOffice.WordApi;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// The rules that drive the floating menu of a context report, kept as one custom XML part in
    /// SchemNamespace. Each rule names the content control it governs by id:
    /// &lt;Group CC="" Name="" Visible="1"/&gt; a repeatable paragraph group;
    /// &lt;Link FromCC="" ToCC=""/&gt; a paragraph (ToCC) that applies or not by a choice (FromCC);
    /// &lt;Option CC="" Visible="1"/&gt; an optional paragraph;
    /// &lt;Select CC="" SelectSerial="-1"&gt;&lt;Part CC="" Label=""/&gt;…&lt;/Select&gt; alternatives, one chosen;
    /// &lt;Suit CC="" Visible="1"/&gt; a section that applies or is marked 数据缺失.
    /// Visible is 1 when shown or applicable, 0 otherwise.
    /// </summary>
    public class XbrlRule
    {
        public const string SchemNamespace = @"http://wwww.quanevio.com/xbrl/Rule";
        public const string PREFIX = "xr";
        public const string ROOT = "Rules";

        public List<RulerGroup> RulerGroups { get; private set; }
        public List<RulerLink> RulerLinks { get; private set; }
        public List<RulerOption> RulerOptions { get; private set; }
        public List<RulerSelect> RulerSelects { get; private set; }
        public List<RulerSuit> RulerSuits { get; private set; }

        public XbrlRule(Document wordDoc)
        {
            RulerGroups = new List<RulerGroup>();
            RulerLinks = new List<RulerLink>();
            RulerOptions = new List<RulerOption>();
            RulerSelects = new List<RulerSelect>();
            RulerSuits = new List<RulerSuit>();
            using (var parts = wordDoc.CustomXMLParts)
            {
                var selected = parts.SelectByNamespace(SchemNamespace);
                if (selected == null || selected.Count == 0)
                {
                    return;
                }
                Load(XElement.Parse(selected[1].XML));
            }
        }

        private void Load(XElement root)
        {
            foreach (var e in root.Elements())
            {
                switch (e.Name.LocalName)
                {
                    case "Group":
                        RulerGroups.Add(new RulerGroup { CC = Attr(e, "CC"), Name = Attr(e, "Name"), Visible = Int(e, "Visible", 1) });
                        break;
                    case "Link":
                        RulerLinks.Add(new RulerLink { FromCC = Attr(e, "FromCC"), ToCC = Attr(e, "ToCC") });
                        break;
                    case "Option":
                        RulerOptions.Add(new RulerOption { CC = Attr(e, "CC"), Visible = Int(e, "Visible", 1) });
                        break;
                    case "Suit":
                        RulerSuits.Add(new RulerSuit { CC = Attr(e, "CC"), Visible = Int(e, "Visible", 1) });
                        break;
                    case "Select":
                        var select = new RulerSelect { CC = Attr(e, "CC"), SelectSerial = Int(e, "SelectSerial", -1) };
                        foreach (var p in e.Elements().Where(p => p.Name.LocalName == "Part"))
                        {
                            select.Parts.Add(new RulerPart { CC = Attr(p, "CC"), Label = Attr(p, "Label") });
                        }
                        RulerSelects.Add(select);
                        break;
                }
            }
        }

        private static string Attr(XElement e, string name)
        {
            return (string)e.Attribute(name);
        }

        private static int Int(XElement e, string name, int defaultValue)
        {
            int v;
            return int.TryParse((string)e.Attribute(name), out v) ? v : defaultValue;
        }

        /// <summary>
        /// Replaces the document's rule part with these rules.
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
            foreach (var g in RulerGroups)
                root.Add(new XElement("Group", new XAttribute("CC", g.CC ?? ""), new XAttribute("Name", g.Name ?? ""), new XAttribute("Visible", g.Visible)));
            foreach (var l in RulerLinks)
                root.Add(new XElement("Link", new XAttribute("FromCC", l.FromCC ?? ""), new XAttribute("ToCC", l.ToCC ?? "")));
            foreach (var o in RulerOptions)
                root.Add(new XElement("Option", new XAttribute("CC", o.CC ?? ""), new XAttribute("Visible", o.Visible)));
            foreach (var s in RulerSuits)
                root.Add(new XElement("Suit", new XAttribute("CC", s.CC ?? ""), new XAttribute("Visible", s.Visible)));
            foreach (var s in RulerSelects)
                root.Add(new XElement("Select", new XAttribute("CC", s.CC ?? ""), new XAttribute("SelectSerial", s.SelectSerial),
                    s.Parts.Select(p => new XElement("Part", new XAttribute("CC", p.CC ?? ""), new XAttribute("Label", p.Label ?? "")))));
            return root;
        }
    }

    /// <summary>
    /// A paragraph group that can be repeated; the copies share Name.
    /// </summary>
    public class RulerGroup
    {
        public string CC { get; set; }
        public string Name { get; set; }
        public int Visible { get; set; }
    }

    /// <summary>
    /// ToCC applies while it is in the document; FromCC is the choice (dropdown or check box) that
    /// says whether it applies.
    /// </summary>
    public class RulerLink
    {
        public string FromCC { get; set; }
        public string ToCC { get; set; }
    }

    public class RulerOption
    {
        public string CC { get; set; }
        public int Visible { get; set; }
    }

    public class RulerSuit
    {
        public string CC { get; set; }
        public int Visible { get; set; }
    }

    /// <summary>
    /// A choice among Parts; SelectSerial is the index of the chosen part, -1 while none is.
    /// </summary>
    public class RulerSelect
    {
        public RulerSelect()
        {
            Parts = new List<RulerPart>();
        }

        public string CC { get; set; }
        public int SelectSerial { get; set; }
        public List<RulerPart> Parts { get; private set; }
    }

    /// <summary>
    /// One alternative of a RulerSelect: the building block (and control) CC, shown as Label.
    /// </summary>
    public class RulerPart
    {
        public string CC { get; set; }
        public string Label { get; set; }
    }
}
