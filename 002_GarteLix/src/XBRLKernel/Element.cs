/*
 * Wraps one xs:element declaration of a taxonomy schema and answers what later code asks of a
 * concept: its qualified name and declared attributes, whether it is an item or a tuple, whether
 * its values are numeric and to how many decimals, and which child concepts a tuple holds.
 * Attribute values are fixed in the constructor; the base xbrli type and the child order depend on
 * the Taxonomy property and are worked out on first use and cached. Both follow types into the
 * taxonomy through FindComplexType, and prefixed names are resolved by ResolveQName against the
 * declarations in scope where they appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace XBRLKernel
{
    /// <summary>
    /// A concept: an xs:element of a taxonomy schema in the item or tuple substitution group.
    /// </summary>
    public class Element
    {
        private static readonly XNamespace Xsd = XbrlUtilities.NamespaceXsd;
        private static readonly XNamespace Xbrli = XbrlUtilities.NamespaceXbrl;

        /// <summary>xbrli item types whose values are numbers.</summary>
        private static readonly HashSet<string> NumericItemTypes = new HashSet<string>
        {
            "decimalItemType", "floatItemType", "doubleItemType", "monetaryItemType", "sharesItemType", "pureItemType",
            "fractionItemType", "integerItemType", "nonPositiveIntegerItemType", "negativeIntegerItemType", "longItemType",
            "intItemType", "shortItemType", "byteItemType", "nonNegativeIntegerItemType", "unsignedLongItemType",
            "unsignedIntItemType", "unsignedShortItemType", "unsignedByteItemType", "positiveIntegerItemType",
        };

        /// <summary>
        /// A subset of NumericItemTypes that GetDefaultDecimals checks before pureItemType, so
        /// shares and all integer types default to 0. Both sets hold local names only, matched
        /// after BaseItemType has already required the xbrli namespace.
        /// </summary>
        private static readonly HashSet<string> IntegerItemTypes = new HashSet<string>
        {
            "sharesItemType", "integerItemType", "nonPositiveIntegerItemType", "negativeIntegerItemType", "longItemType",
            "intItemType", "shortItemType", "byteItemType", "nonNegativeIntegerItemType", "unsignedLongItemType",
            "unsignedIntItemType", "unsignedShortItemType", "unsignedByteItemType", "positiveIntegerItemType",
        };

        /// <summary>
        /// Kept so ChildOrder can look for an inline complexType when first asked.
        /// </summary>
        private readonly XElement definition;
        /// <summary>
        /// Cache for BaseItemType: null means not yet looked up, XmlQualifiedName.Empty means
        /// looked up with no result.
        /// </summary>
        private XmlQualifiedName baseItemType;
        private List<XmlQualifiedName> childOrder;

        internal Element(XbrlSchema schema, XElement definition)
        {
            this.definition = definition;
            Schema = schema;
            Name = (string)definition.Attribute("name");
            Id = (string)definition.Attribute("id");
            // The namespace comes from the owning schema's targetNamespace, not from the
            // declaration.
            QName = new XmlQualifiedName(Name, schema.TargetNamespace);
            TypeName = ResolveQName(definition, (string)definition.Attribute("type"));
            SubstitutionGroup = ResolveQName(definition, (string)definition.Attribute("substitutionGroup"));
            PeriodType = (string)definition.Attribute(Xbrli + "periodType");
        }

        public XbrlSchema Schema { get; private set; }

        /// <summary>Local name.</summary>
        public string Name { get; private set; }

        public string Id { get; private set; }

        public XmlQualifiedName QName { get; private set; }

        /// <summary>The declared type, e.g. xbrli:monetaryItemType.</summary>
        public XmlQualifiedName TypeName { get; private set; }

        public XmlQualifiedName SubstitutionGroup { get; private set; }

        /// <summary>"instant" or "duration".</summary>
        public string PeriodType { get; private set; }

        internal XbrlTaxonomy Taxonomy { get; set; }

        public bool IsTuple
        {
            // Only a direct substitutionGroup of xbrli:tuple counts; a group that itself
            // substitutes for tuple is not followed.
            get { return SubstitutionGroup.Namespace == XbrlUtilities.NamespaceXbrl && SubstitutionGroup.Name == "tuple"; }
        }

        public bool IsItem
        {
            get { return SubstitutionGroup.Namespace == XbrlUtilities.NamespaceXbrl && SubstitutionGroup.Name == "item"; }
        }

        /// <summary>
        /// True when the type is, or is derived in the taxonomy from, a numeric xbrli item type.
        /// </summary>
        public bool IsNumeric()
        {
            XmlQualifiedName type = BaseItemType;
            return type != null && NumericItemTypes.Contains(type.Name);
        }

        /// <summary>
        /// Decimals a value of this concept is kept to when nothing else says: 2 for money and
        /// other decimals, 4 for pure numbers (ratios), 0 for integers and shares; null for
        /// non-numeric concepts.
        /// </summary>
        public int? GetDefaultDecimals()
        {
            // Example: a concept of type demo:AmountType restricting xbrli:monetaryItemType is
            // numeric, neither integer nor pure, so it gets 2; xbrli:sharesItemType gets 0 and
            // xbrli:pureItemType gets 4.
            if (!IsNumeric())
            {
                return null;
            }
            string type = BaseItemType.Name;
            if (IntegerItemTypes.Contains(type))
            {
                return 0;
            }
            if (type == "pureItemType")
            {
                return 4;
            }
            return 2;
        }

        /// <summary>
        /// The xbrli type the concept's type comes from, following restrictions and extensions of
        /// types declared in the taxonomy; null when the chain leaves the loaded schemas.
        /// </summary>
        internal XmlQualifiedName BaseItemType
        {
            get
            {
                // The search runs once; storing Empty for a failed search keeps a null answer from
                // being recomputed on every call.
                if (baseItemType == null)
                {
                    baseItemType = FindBaseItemType(TypeName, 0) ?? XmlQualifiedName.Empty;
                }
                return baseItemType.IsEmpty ? null : baseItemType;
            }
        }

        private XmlQualifiedName FindBaseItemType(XmlQualifiedName type, int depth)
        {
            // The depth limit stops after 21 levels, so types that restrict each other in a cycle
            // end with null instead of recursing without end.
            if (type == null || type.IsEmpty || depth > 20)
            {
                return null;
            }
            // Any type in the xbrli namespace ends the search, numeric or not; IsNumeric then
            // checks the name.
            if (type.Namespace == XbrlUtilities.NamespaceXbrl)
            {
                return type;
            }
            XElement complexType = Taxonomy == null ? null : Taxonomy.FindComplexType(type);
            if (complexType == null)
            {
                return null;
            }
            // Takes the first xs:restriction or xs:extension anywhere below the complexType in
            // document order and resolves its base against that node's own namespace declarations.
            XElement derivation = complexType.Descendants().FirstOrDefault(d => d.Name == Xsd + "restriction" || d.Name == Xsd + "extension");
            if (derivation == null)
            {
                return null;
            }
            return FindBaseItemType(ResolveQName(derivation, (string)derivation.Attribute("base")), depth + 1);
        }

        /// <summary>
        /// Concepts a tuple of this concept holds, in the order its content model gives.
        /// </summary>
        internal List<XmlQualifiedName> ChildOrder
        {
            get
            {
                if (childOrder == null)
                {
                    childOrder = new List<XmlQualifiedName>();
                    // An anonymous complexType inside the declaration wins; the named type is
                    // looked up in the taxonomy only when there is none.
                    XElement complexType = definition.Element(Xsd + "complexType");
                    if (complexType == null && Taxonomy != null && !TypeName.IsEmpty)
                    {
                        complexType = Taxonomy.FindComplexType(TypeName);
                    }
                    if (complexType != null)
                    {
                        // Every descendant xs:element with a ref is collected in document order,
                        // however deeply nested in sequences or choices; local declarations
                        // without ref are skipped.
                        foreach (XElement particle in complexType.Descendants(Xsd + "element"))
                        {
                            string reference = (string)particle.Attribute("ref");
                            if (!string.IsNullOrEmpty(reference))
                            {
                                childOrder.Add(ResolveQName(particle, reference));
                            }
                        }
                    }
                }
                return childOrder;
            }
        }

        internal static XmlQualifiedName ResolveQName(XElement scope, string text)
        {
            // An absent or empty attribute gives XmlQualifiedName.Empty.
            if (string.IsNullOrEmpty(text))
            {
                return XmlQualifiedName.Empty;
            }
            return XbrlUtilities.ParseQName(text, prefix =>
            {
                // An unprefixed name takes the default namespace in scope at scope; an undeclared
                // prefix maps to null, which is handed to ParseQName.
                XNamespace ns = prefix.Length == 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(prefix);
                return ns == null ? null : ns.NamespaceName;
            });
        }

        public override string ToString()
        {
            return QName.ToString();
        }
    }
}
