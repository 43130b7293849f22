/*
 * Reads xbrli:unit elements into a Unit whose Value is either one Measure or a Ratio holding
 * numerator and denominator measure lists, compares units by what they measure, and writes them
 * back to XML. Measure text is a qualified name resolved by ReadMeasure, which asks the measure
 * element's in-scope declarations before the namespace manager it is given. StructureEquals
 * compares qualified names and never ids. ToXElement takes a function from the caller that turns
 * each qualified name into prefixed text, so the caller decides the prefixes and must declare
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace XBRLKernel
{
    /// <summary>
    /// An xbrli:unit. Value is a Measure, or a Ratio for a divide.
    /// </summary>
    public class Unit
    {
        private static readonly XNamespace Xbrli = XbrlUtilities.NamespaceXbrl;

        public Unit(string id, object value)
        {
            Id = id;
            Value = value;
        }

        /// <summary>
        /// Reads an xbrli:unit element. Measure prefixes are resolved by the element's own
        /// declarations first, then by namespaceManager.
        /// </summary>
        public Unit(XElement element, XmlNamespaceManager namespaceManager)
        {
            // A missing id attribute gives a null Id, because the explicit string conversion of a
            // null XAttribute yields null.
            Id = (string)element.Attribute("id");
            // A divide child selects the Ratio form; otherwise the direct measure child is read.
            XElement divide = element.Element(Xbrli + "divide");
            if (divide != null)
            {
                Ratio ratio = new Ratio();
                XElement numerator = divide.Element(Xbrli + "unitNumerator");
                XElement denominator = divide.Element(Xbrli + "unitDenominator");
                // A missing unitNumerator or unitDenominator leaves that list empty instead of
                // failing.
                if (numerator != null)
                {
                    ratio.UnitNumerator.AddRange(numerator.Elements(Xbrli + "measure").Select(m => ReadMeasure(m, namespaceManager)));
                }
                if (denominator != null)
                {
                    ratio.UnitDenominator.AddRange(denominator.Elements(Xbrli + "measure").Select(m => ReadMeasure(m, namespaceManager)));
                }
                Value = ratio;
            }
            else
            {
                XElement measure = element.Element(Xbrli + "measure");
                // With no measure child, Value stays null, so IsRatio is false and ToXElement
                // writes a unit with only its id.
                Value = measure == null ? null : ReadMeasure(measure, namespaceManager);
            }
        }

        private static Measure ReadMeasure(XElement measure, XmlNamespaceManager namespaceManager)
        {
            return new Measure(XbrlUtilities.ParseQName(measure.Value, prefix =>
            {
                // The element's own scope is searched first, ancestors' declarations included, so
                // a prefix declared on the unit or the measure wins over the instance-wide
                // manager.
                XNamespace ns = measure.GetNamespaceOfPrefix(prefix);
                // When the prefix is empty and nothing matched, the default namespace is used;
                // having no default namespace (XNamespace.None) counts as unresolved.
                if (ns == null && prefix.Length == 0)
                {
                    ns = measure.GetDefaultNamespace();
                    if (ns == XNamespace.None)
                    {
                        ns = null;
                    }
                }
                if (ns != null)
                {
                    return ns.NamespaceName;
                }
                // The manager is the last resort, and without one the resolver returns null.
                return namespaceManager == null ? null : namespaceManager.LookupNamespace(prefix);
            }));
        }

        public string Id { get; set; }

        /// <summary>A Measure, or a Ratio.</summary>
        public object Value { get; set; }

        /// <summary>
        /// Only the runtime type is checked, so a null Value counts as a non-ratio unit.
        /// </summary>
        public bool IsRatio
        {
            get { return Value is Ratio; }
        }

        /// <summary>
        /// True when both units measure the same thing (ids are not compared): the same measure,
        /// or ratios with the same numerator and denominator measures in any order.
        /// </summary>
        public static bool StructureEquals(Unit unit1, Unit unit2)
        {
            // Two null units compare equal; exactly one null compares unequal.
            if (unit1 == null || unit2 == null)
            {
                return unit1 == unit2;
            }
            // A ratio never equals a single measure, even when its numerator alone would match.
            if (unit1.IsRatio != unit2.IsRatio)
            {
                return false;
            }
            if (unit1.IsRatio)
            {
                Ratio r1 = (Ratio)unit1.Value;
                Ratio r2 = (Ratio)unit2.Value;
                return SameMeasures(r1.UnitNumerator, r2.UnitNumerator) && SameMeasures(r1.UnitDenominator, r2.UnitDenominator);
            }
            Measure m1 = unit1.Value as Measure;
            Measure m2 = unit2.Value as Measure;
            if (m1 == null || m2 == null)
            {
                // Both Values being non-Measures, null included, compare equal here.
                return m1 == m2;
            }
            // XmlQualifiedName's == compares namespace and local name, so units whose measures use
            // different prefixes for the same namespace are equal.
            return m1.Value == m2.Value;
        }

        private static bool SameMeasures(List<Measure> a, List<Measure> b)
        {
            // Both lists are sorted ordinally by the string form of their names, which includes
            // the namespace, and then compared item by item. Order is ignored but counts are not:
            // [USD, shares] equals [shares, USD], while [a, a, b] differs from [a, b, b].
            return a.Select(m => m.Value.ToString()).OrderBy(s => s, StringComparer.Ordinal)
                .SequenceEqual(b.Select(m => m.Value.ToString()).OrderBy(s => s, StringComparer.Ordinal));
        }

        internal XElement ToXElement(Func<XmlQualifiedName, string> qnameText)
        {
            // A null Id is written as an empty id attribute.
            XElement unit = new XElement(Xbrli + "unit", new XAttribute("id", Id ?? string.Empty));
            if (IsRatio)
            {
                Ratio ratio = (Ratio)Value;
                unit.Add(new XElement(Xbrli + "divide",
                    new XElement(Xbrli + "unitNumerator", ratio.UnitNumerator.Select(m => new XElement(Xbrli + "measure", qnameText(m.Value)))),
                    new XElement(Xbrli + "unitDenominator", ratio.UnitDenominator.Select(m => new XElement(Xbrli + "measure", qnameText(m.Value))))));
            }
            else if (Value is Measure)
            {
                unit.Add(new XElement(Xbrli + "measure", qnameText(((Measure)Value).Value)));
            }
            return unit;
        }
    }

    /// <summary>A measure of a unit, e.g. iso4217:CNY or xbrli:shares.</summary>
    public class Measure
    {
        public Measure(XmlQualifiedName value)
        {
            Value = value;
        }

        public XmlQualifiedName Value { get; set; }
    }

    /// <summary>A divide unit: numerator measures over denominator measures.</summary>
    public class Ratio
    {
        /// <summary>
        /// Both lists start empty and cannot be replaced, so readers fill them with Add or
        /// AddRange.
        /// </summary>
        public Ratio()
        {
            UnitNumerator = new List<Measure>();
            UnitDenominator = new List<Measure>();
        }

        public List<Measure> UnitNumerator { get; private set; }

        public List<Measure> UnitDenominator { get; private set; }
    }
}
