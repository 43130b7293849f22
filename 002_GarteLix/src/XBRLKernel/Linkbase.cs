using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace XBRLKernel
{
    /// <summary>
    /// The links of all linkbases of a taxonomy.
    /// </summary>
    public class Linkbase
    {
        public Linkbase()
        {
            PrsentationLinks = new List<PresentationLink>();
        }

        /// <summary>Every presentationLink of the taxonomy, in the order the files were read.</summary>
        public List<PresentationLink> PrsentationLinks { get; private set; }
    }

    /// <summary>An xlink locator: points at a concept with an href "schema.xsd#id".</summary>
    public class Locator
    {
        public Locator(string label, string href)
        {
            Label = label;
            Href = href;
        }

        /// <summary>xlink:label, the name arcs use for it.</summary>
        public string Label { get; private set; }

        public string Href { get; private set; }
    }

    /// <summary>An xlink arc: connects the resources labelled From and To.</summary>
    public class XlinkNode
    {
        /// <summary>xlink:from</summary>
        public string From { get; set; }

        /// <summary>xlink:to</summary>
        public string To { get; set; }
    }

    /// <summary>
    /// A presentationArc: To is shown under From, in Order, with PreferredLabel as its label role.
    /// </summary>
    public class PresentationArc : XlinkNode
    {
        public Locator FromLocator { get; set; }

        public Locator ToLocator { get; set; }

        /// <summary>order attribute; 1 when absent (XBRL 2.1 section 3.5.3.9.5).</summary>
        public decimal Order { get; set; }

        /// <summary>preferredLabel role, or null.</summary>
        public string PreferredLabel { get; set; }
    }

    /// <summary>
    /// A presentationLink (one extended link role) with its arcs.
    /// </summary>
    public class PresentationLink
    {
        public PresentationLink(string role, string filePath)
        {
            Role = role;
            FilePath = filePath;
            Locators = new List<Locator>();
            PresentationArcs = new List<PresentationArc>();
        }

        /// <summary>xlink:role of the link.</summary>
        public string Role { get; private set; }

        /// <summary>The linkbase file that holds the link; locator hrefs are relative to it.</summary>
        public string FilePath { get; private set; }

        public List<Locator> Locators { get; private set; }

        public List<PresentationArc> PresentationArcs { get; private set; }

        internal static PresentationLink Read(XElement link, string filePath)
        {
            XNamespace linkNs = XbrlUtilities.NamespaceLinkbase;
            PresentationLink result = new PresentationLink(XbrlUtilities.GetXlinkAttributeValue(link, "role"), filePath);
            foreach (XElement loc in link.Elements(linkNs + "loc"))
            {
                result.Locators.Add(new Locator(XbrlUtilities.GetXlinkAttributeValue(loc, "label"), XbrlUtilities.GetXlinkAttributeValue(loc, XbrlUtilities.AttributeTypeHref)));
            }
            foreach (XElement arc in link.Elements(linkNs + "presentationArc"))
            {
                string from = XbrlUtilities.GetXlinkAttributeValue(arc, "from");
                string to = XbrlUtilities.GetXlinkAttributeValue(arc, "to");
                decimal order;
                if (!decimal.TryParse((string)arc.Attribute("order"), NumberStyles.Float, CultureInfo.InvariantCulture, out order))
                {
                    order = 1m;
                }
                result.PresentationArcs.Add(new PresentationArc
                {
                    From = from,
                    To = to,
                    FromLocator = result.Locators.FirstOrDefault(l => l.Label == from),
                    ToLocator = result.Locators.FirstOrDefault(l => l.Label == to),
                    Order = order,
                    PreferredLabel = (string)arc.Attribute("preferredLabel"),
                });
            }
            return result;
        }
    }

    /// <summary>A label resource of a label linkbase.</summary>
    internal class LabelResource
    {
        public string Role;
        public string Lang;
        public string Text;
    }
}
