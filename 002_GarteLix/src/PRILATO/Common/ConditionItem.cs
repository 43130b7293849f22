using System.Xml;

namespace PRILATO.Common
{
    /// <summary>
    /// One value of a <see cref="Condition"/>: <c>&lt;Item Value="…" EleValue="…"/&gt;</c>. Value is what the
    /// user picks; EleValue is what the report's XBRL instance states for that choice (the DocumentType fact).
    /// </summary>
    public class ConditionItem
    {
        public string Value { get; set; }

        public string EleValue { get; set; }

        public ConditionItem(XmlElement xe)
        {
            Value = xe.GetAttribute("Value");
            EleValue = xe.GetAttribute("EleValue");
        }
    }
}
