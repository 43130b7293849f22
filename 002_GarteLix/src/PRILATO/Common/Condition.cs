using System.Collections.Generic;
using System.Xml;

namespace PRILATO.Common
{
    /// <summary>
    /// A choice a report offers when it is set up, from GarteLix.Addin.config:
    /// <c>&lt;Condition Name="…"&gt;&lt;Item Value="…" EleValue="…"/&gt;…&lt;/Condition&gt;</c>.
    /// </summary>
    public class Condition
    {
        public string Name { get; set; }

        public List<ConditionItem> Items { get; set; }

        public Condition(XmlElement xe)
        {
            Name = xe.GetAttribute("Name");
            Items = new List<ConditionItem>();
            foreach (XmlElement item in xe.SelectNodes("Item"))
            {
                Items.Add(new ConditionItem(item));
            }
        }
    }
}
