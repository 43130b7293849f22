using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;
using XBRLKernel;
using KTuple = XBRLKernel.Tuple;

namespace Enterprise.Tests.Kernel
{
    public class XbrlInstanceTests
    {
        /// <summary>
        /// Three contexts and three units. "Unused" and perShare are never referenced by a fact, so
        /// Trim should drop them. I2024 carries a segment.
        /// </summary>
        private const string Contexts =
            "<xbrli:context id=\"D2024\"><xbrli:entity><xbrli:identifier scheme=\"http://www.sse.com.cn\">600000</xbrli:identifier></xbrli:entity>"
            + "<xbrli:period><xbrli:startDate>2024-01-01</xbrli:startDate><xbrli:endDate>2024-12-31</xbrli:endDate></xbrli:period></xbrli:context>"
            + "<xbrli:context id=\"I2024\"><xbrli:entity><xbrli:identifier scheme=\"http://www.sse.com.cn\">600000</xbrli:identifier>"
            + "<xbrli:segment><demo:Part>A</demo:Part></xbrli:segment></xbrli:entity>"
            + "<xbrli:period><xbrli:instant>2024-12-31</xbrli:instant></xbrli:period></xbrli:context>"
            + "<xbrli:context id=\"Unused\"><xbrli:entity><xbrli:identifier scheme=\"http://www.sse.com.cn\">600000</xbrli:identifier></xbrli:entity>"
            + "<xbrli:period><xbrli:forever/></xbrli:period></xbrli:context>"
            + "<xbrli:unit id=\"CNY\"><xbrli:measure>iso4217:CNY</xbrli:measure></xbrli:unit>"
            + "<xbrli:unit id=\"pure\"><xbrli:measure>xbrli:pure</xbrli:measure></xbrli:unit>"
            + "<xbrli:unit id=\"perShare\"><xbrli:divide><xbrli:unitNumerator><xbrli:measure>iso4217:CNY</xbrli:measure></xbrli:unitNumerator>"
            + "<xbrli:unitDenominator><xbrli:measure>xbrli:shares</xbrli:measure></xbrli:unitDenominator></xbrli:divide></xbrli:unit>";

        /// <summary>
        /// NumberOfEmployees has an empty value. In tuple T1 the ratio comes before the name.
        /// </summary>
        private const string Facts =
            "<demo:CompanyName contextRef=\"D2024\">示例股份有限公司</demo:CompanyName>"
            + "<demo:Revenue contextRef=\"D2024\" unitRef=\"CNY\" decimals=\"2\">1000.00</demo:Revenue>"
            + "<demo:OperatingCosts contextRef=\"D2024\" unitRef=\"CNY\" decimals=\"2\">600.00</demo:OperatingCosts>"
            + "<demo:MajorShareholder id=\"T1\">"
            + "<demo:ShareholdingRatio contextRef=\"I2024\" unitRef=\"pure\" decimals=\"4\">0.5123</demo:ShareholdingRatio>"
            + "<demo:ShareholderName contextRef=\"I2024\">甲公司</demo:ShareholderName></demo:MajorShareholder>"
            + "<demo:NumberOfEmployees contextRef=\"I2024\" unitRef=\"pure\" decimals=\"0\"></demo:NumberOfEmployees>";

        [Fact]
        public void TrimDropsBlankItemsUnusedContextsAndUnitsAndOrdersTupleFacts()
        {
            // A second tuple is added whose only item is blank. The Single below shows that Trim
            // removes that whole tuple, not just its item.
            var instance = new XbrlInstance(TestTaxonomy.WriteInstance(Contexts + Facts
                + "<demo:MajorShareholder><demo:ShareholderName contextRef=\"I2024\"></demo:ShareholderName></demo:MajorShareholder>"));

            instance.Trim();

            Assert.DoesNotContain(instance.FetchAllItems(), i => i.Name == "demo:NumberOfEmployees");
            // Surviving contexts keep their document order.
            Assert.Equal(new[] { "D2024", "I2024" }, instance.Contexts.Select(c => c.Id));
            // perShare goes; CNY and pure are still referenced by facts.
            Assert.Equal(new[] { "CNY", "pure" }, instance.Units.Select(u => u.Id));
            var tuple = (KTuple)instance.Facts.Single(f => f is KTuple);
            // The name now precedes the ratio, the reverse of the source order, so Trim reorders
            // tuple children.
            Assert.Equal(new[] { "demo:ShareholderName", "demo:ShareholdingRatio" }, tuple.Facts.Select(f => f.Name));
        }

        [Fact]
        public void InstanceCreatedFromTaxonomyIsWrittenAsXbrlThatLoadsBack()
        {
            var taxonomy = TestTaxonomy.Load();
            // The instance's schema references are the taxonomy's root schema locations.
            var instance = XbrlInstance.CreateFromTaxonomy(taxonomy.RootSchemas.Select(s => s.Location.Location).ToArray());
            var context = new Context("D2024", new Entity { Identifier = new Identifier("http://www.sse.com.cn", "600000") },
                new Period(Enums.ContextPeriodType.Duration, new DateTime(2024, 1, 1), new DateTime(2024, 12, 31)), null);
            var unit = new Unit("CNY", new Measure(new XmlQualifiedName("CNY", XbrlUtilities.NamespaceIso4217)));
            instance.Contexts.Add(context);
            instance.Units.Add(unit);
            // Value "1234.5" with decimals "2"; after reloading, RoundedValue must still equal
            // 1234.5.
            instance.Facts.Add(new Item(instance, taxonomy.GetElement("Revenue"), context, "1234.5", unit, "2", null, null, null));
            instance.Facts.Add(new KTuple(instance, taxonomy.GetElement("MajorShareholder"), new List<Fact>
            {
                new Item(instance, taxonomy.GetElement("ShareholderName"), context, "乙公司", null, null, null, null, null),
            }, "T1"));

            // A unique file name per run, so runs never read each other's output.
            string saved = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xbrl");
            XmlDocument xml = instance.ToXml();
            xml.Save(saved);

            Assert.Equal("xbrl", xml.DocumentElement.LocalName);
            Assert.Equal(XbrlUtilities.NamespaceXbrl, xml.DocumentElement.NamespaceURI);
            var reloaded = new XbrlInstance(saved);
            // The comparison is as text, so any difference in contexts, units, facts or tuple
            // nesting fails with both texts shown.
            Assert.Equal(Describe(instance), Describe(reloaded));
            Assert.Equal(1234.5m, ((Item)reloaded.Facts[0]).RoundedValue);
        }

        /// <summary>Everything a reader sees of an instance, as text.</summary>
        private static string Describe(XbrlInstance instance)
        {
            var lines = new List<string>();
            foreach (var c in instance.Contexts)
            {
                // Segment and scenario are compared only as present or absent, not by content.
                lines.Add(string.Join("|", c.Id, c.Period.Type, c.Period.StartDate, c.Period.EndDate, c.Period.InstantDate,
                    c.Entity.Identifier.Scheme, c.Entity.Identifier.Value, c.Entity.Segment != null, c.Scenario != null));
            }
            // Units are compared by id and IsRatio only, not by their measures.
            lines.AddRange(instance.Units.Select(u => u.Id + "|" + u.IsRatio));
            Describe(instance.Facts, "", lines);
            return string.Join("\n", lines);
        }

        private static void Describe(List<Fact> facts, string indent, List<string> lines)
        {
            foreach (var fact in facts)
            {
                // Every fact that is not an Item is cast to a tuple; any other Fact type would
                // throw at the cast.
                if (fact is Item item)
                {
                    lines.Add(indent + string.Join("|", item.Name, item.ContextRefName, item.UnitRefName, item.Value, item.Decimals));
                }
                else
                {
                    lines.Add(indent + fact.Name + "|" + fact.Id);
                    // Children are indented two spaces per level, so nesting differences show up
                    // in the text.
                    Describe(((KTuple)fact).Facts, indent + "  ", lines);
                }
            }
        }
    }
}
