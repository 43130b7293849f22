using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace XBRLKernel
{
    /// <summary>
    /// A fact of an instance: an item or a tuple.
    /// </summary>
    public abstract class Fact
    {
        private readonly XmlQualifiedName qualifiedName;
        private readonly string prefix;

        protected Fact(XbrlInstance instance, Element element, XmlQualifiedName qualifiedName, string prefix, string id)
        {
            Instance = instance;
            SchemaElement = element;
            this.qualifiedName = element != null ? element.QName : (qualifiedName ?? XmlQualifiedName.Empty);
            string taxonomyPrefix = instance != null && instance.Taxonomy != null ? instance.Taxonomy.GetPrefix(this.qualifiedName.Namespace) : null;
            this.prefix = !string.IsNullOrEmpty(taxonomyPrefix) ? taxonomyPrefix : prefix;
            Id = id;
        }

        /// <summary>Instance the fact belongs to.</summary>
        public XbrlInstance Instance { get; private set; }

        /// <summary>Concept of the fact in the taxonomy; null when the taxonomy lacks it.</summary>
        public Element SchemaElement { get; private set; }

        public XmlQualifiedName QualifiedName
        {
            get { return qualifiedName; }
        }

        /// <summary>Namespace of the concept.</summary>
        public string Namespace
        {
            get { return qualifiedName.Namespace; }
        }

        /// <summary>Prefix of the concept's namespace as the taxonomy (or the file read) declares it.</summary>
        public string Prefix
        {
            get { return prefix; }
        }

        /// <summary>
        /// Concept name with its prefix, e.g. "demo:Revenue"; the plain local name when the
        /// namespace has no prefix.
        /// </summary>
        public string Name
        {
            get { return string.IsNullOrEmpty(prefix) ? qualifiedName.Name : prefix + ":" + qualifiedName.Name; }
        }

        public string Id { get; set; }

        internal abstract XElement ToXElement(Func<string, string> prefixOf);

        internal static XName XNameOf(XmlQualifiedName name)
        {
            return XName.Get(name.Name, name.Namespace ?? string.Empty);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// An item: a single value reported for a concept in a context (and, for numbers, a unit).
    /// </summary>
    public class Item : Fact
    {
        private Context context;
        private string contextRefName;
        private Unit unit;
        private string unitRefName;

        /// <summary>
        /// A new item. decimals and precision are the attribute texts ("2", "-3", "INF") or
        /// null/empty when absent; isNil marks an xsi:nil item.
        /// </summary>
        public Item(XbrlInstance instance, Element element, Context context, string value, Unit unit,
            string decimals, string precision, string id, bool? isNil)
            : base(instance, element, null, null, id)
        {
            this.context = context;
            this.unit = unit;
            Value = value;
            DecimalsText = string.IsNullOrEmpty(decimals) ? null : decimals;
            Precision = string.IsNullOrEmpty(precision) ? null : precision;
            IsNil = isNil ?? false;
        }

        /// <summary>
        /// An item read from its XML element; contextRef and unitRef are bound to the instance's
        /// contexts and units by id.
        /// </summary>
        public Item(XbrlInstance instance, XElement element)
            : base(instance,
                  instance != null && instance.Taxonomy != null ? instance.Taxonomy.GetElement(new XmlQualifiedName(element.Name.LocalName, element.Name.NamespaceName)) : null,
                  new XmlQualifiedName(element.Name.LocalName, element.Name.NamespaceName),
                  element.GetPrefixOfNamespace(element.Name.Namespace),
                  (string)element.Attribute("id"))
        {
            contextRefName = (string)element.Attribute("contextRef");
            unitRefName = (string)element.Attribute("unitRef");
            DecimalsText = (string)element.Attribute("decimals");
            Precision = (string)element.Attribute("precision");
            XAttribute nil = element.Attribute(XName.Get("nil", XbrlUtilities.NamespaceXsi));
            IsNil = nil != null && (nil.Value == "true" || nil.Value == "1");
            Value = IsNil ? null : element.Value;
            if (instance != null)
            {
                this.context = instance.Contexts.FirstOrDefault(c => c.Id == contextRefName);
                this.unit = unitRefName == null ? null : instance.Units.FirstOrDefault(u => u.Id == unitRefName);
            }
        }

        public string Value { get; set; }

        /// <summary>decimals attribute text, or null.</summary>
        public string DecimalsText { get; set; }

        /// <summary>precision attribute text, or null.</summary>
        public string Precision { get; set; }

        public bool IsNil { get; set; }

        /// <summary>
        /// The context the item refers to. An item read before its context was known is bound
        /// on first use.
        /// </summary>
        public Context ContextRef
        {
            get
            {
                if (context == null && contextRefName != null && Instance != null)
                {
                    context = Instance.Contexts.FirstOrDefault(c => c.Id == contextRefName);
                }
                return context;
            }
            set { context = value; }
        }

        public Unit UnitRef
        {
            get
            {
                if (unit == null && unitRefName != null && Instance != null)
                {
                    unit = Instance.Units.FirstOrDefault(u => u.Id == unitRefName);
                }
                return unit;
            }
            set { unit = value; }
        }

        /// <summary>Id of the context; it follows the context when that is renamed.</summary>
        public string ContextRefName
        {
            get { return ContextRef != null ? ContextRef.Id : contextRefName; }
        }

        public string UnitRefName
        {
            get { return UnitRef != null ? UnitRef.Id : unitRefName; }
        }

        /// <summary>
        /// The decimals the value is reported to: the decimals attribute, else the concept's
        /// default, else 0. For "INF" (the value is exact) it is the number of digits the value
        /// has after its decimal point.
        /// </summary>
        public int Decimals
        {
            get
            {
                int d;
                if (DecimalsText != null && int.TryParse(DecimalsText.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out d))
                {
                    return d;
                }
                if (DecimalsText != null && DecimalsText.Trim() == "INF")
                {
                    string text = (Value ?? string.Empty).Trim();
                    int point = text.IndexOf('.');
                    return point < 0 ? 0 : text.Length - point - 1;
                }
                if (DecimalsText == null && SchemaElement != null)
                {
                    int? def = SchemaElement.GetDefaultDecimals();
                    if (def.HasValue)
                    {
                        return def.Value;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// The numeric value rounded to Decimals (half away from zero, as XBRL 2.1 section 4.6.7
        /// intends); 0 when the value is not a number.
        /// </summary>
        public decimal RoundedValue
        {
            get
            {
                decimal value;
                if (!TryGetNumber(out value))
                {
                    return 0m;
                }
                if (DecimalsText != null && DecimalsText.Trim() == "INF")
                {
                    return value;
                }
                int decimals = Decimals;
                if (decimals >= 0)
                {
                    return Math.Round(value, Math.Min(decimals, 28), MidpointRounding.AwayFromZero);
                }
                decimal scale = 1m;
                for (int i = 0; i < -decimals && i < 28; i++)
                {
                    scale *= 10m;
                }
                return Math.Round(value / scale, 0, MidpointRounding.AwayFromZero) * scale;
            }
        }

        internal bool TryGetNumber(out decimal value)
        {
            value = 0m;
            if (string.IsNullOrEmpty(Value))
            {
                return false;
            }
            return decimal.TryParse(Value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>Chinese label of the concept; the name when there is none.</summary>
        public string GetZhLabel()
        {
            if (SchemaElement != null && Instance != null && Instance.Taxonomy != null)
            {
                return Instance.Taxonomy.GetZhLabel(SchemaElement);
            }
            return Name;
        }

        internal override XElement ToXElement(Func<string, string> prefixOf)
        {
            XElement element = new XElement(XNameOf(QualifiedName));
            if (!string.IsNullOrEmpty(Id))
            {
                element.SetAttributeValue("id", Id);
            }
            element.SetAttributeValue("contextRef", ContextRefName);
            if (UnitRefName != null)
            {
                element.SetAttributeValue("unitRef", UnitRefName);
            }
            bool numeric = UnitRefName != null || (SchemaElement != null && SchemaElement.IsNumeric());
            if (numeric && !IsNil)
            {
                if (Precision != null && DecimalsText == null)
                {
                    element.SetAttributeValue("precision", Precision);
                }
                else
                {
                    element.SetAttributeValue("decimals", DecimalsText ?? (SchemaElement != null && SchemaElement.GetDefaultDecimals().HasValue ? SchemaElement.GetDefaultDecimals().Value.ToString(CultureInfo.InvariantCulture) : "INF"));
                }
            }
            if (IsNil)
            {
                element.SetAttributeValue(XName.Get("nil", XbrlUtilities.NamespaceXsi), "true");
            }
            else if (!string.IsNullOrEmpty(Value))
            {
                element.Value = Value;
            }
            return element;
        }
    }

    /// <summary>
    /// A tuple: a group of facts reported together.
    /// </summary>
    public class Tuple : Fact
    {
        public Tuple(XbrlInstance instance, Element element, List<Fact> facts, string id)
            : base(instance, element, null, null, id)
        {
            Facts = facts ?? new List<Fact>();
        }

        private Tuple(XbrlInstance instance, Element element, XmlQualifiedName name, string prefix, List<Fact> facts, string id)
            : base(instance, element, name, prefix, id)
        {
            Facts = facts ?? new List<Fact>();
        }

        /// <summary>The tuple's own facts, in order.</summary>
        public List<Fact> Facts { get; private set; }

        internal Tuple CloneWith(List<Fact> facts)
        {
            return new Tuple(Instance, SchemaElement, QualifiedName, Prefix, facts, Id);
        }

        internal static Tuple Read(XbrlInstance instance, Element element, XElement xml, List<Fact> facts)
        {
            return new Tuple(instance, element, new XmlQualifiedName(xml.Name.LocalName, xml.Name.NamespaceName),
                xml.GetPrefixOfNamespace(xml.Name.Namespace), facts, (string)xml.Attribute("id"));
        }

        internal override XElement ToXElement(Func<string, string> prefixOf)
        {
            XElement element = new XElement(XNameOf(QualifiedName));
            if (!string.IsNullOrEmpty(Id))
            {
                element.SetAttributeValue("id", Id);
            }
            foreach (Fact fact in Facts)
            {
                element.Add(fact.ToXElement(prefixOf));
            }
            return element;
        }
    }
}
