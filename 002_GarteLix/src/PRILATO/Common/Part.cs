using System.Collections.Generic;
using System.Xml;

namespace PRILATO.Common
{
    /// <summary>
    /// One part of a combined report, from GarteLix.Addin.config:
    /// <c>&lt;Part Index="1"&gt;&lt;Link Role="…"/&gt;…&lt;/Part&gt;</c>; its links are the presentation
    /// roles that come from that part's XBRL instance.
    /// </summary>
    public class Part
    {
        public int Index { get; set; }

        public List<Link> Links { get; set; }

        public Part(XmlElement xe)
        {
            int index;
            int.TryParse(xe.GetAttribute("Index"), out index);
            Index = index;
            Links = new List<Link>();
            foreach (XmlElement link in xe.SelectNodes("Link"))
            {
                Links.Add(new Link() { Role = link.GetAttribute("Role") });
            }
        }

        public class Link
        {
            public string Role { get; set; }
        }
    }
}
