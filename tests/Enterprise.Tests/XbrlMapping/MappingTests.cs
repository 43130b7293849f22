using System.IO;
using System.Xml;
using PRILATO.Common.XbrlMapping;
using Xunit;

namespace Enterprise.Tests.MappingModel
{
    /// <summary>
    /// A report mapping file (which content control holds which concept) read, searched and
    /// written back by PRILATO.Common.XbrlMapping.Mapping.
    /// </summary>
    public class MappingTests
    {
        /// <summary>
        /// It must match xmlns:demo in the mapping text, since concepts are resolved to qualified
        /// names in this namespace.
        /// </summary>
        private const string Demo = "http://xbrl.demo.local/taxonomy/2024-01-01/demo";

        /// <summary>
        /// Every part of a mapping appears at least once: groups with extra attributes,
        /// placeholders, a tuple, contexts, units, consts, checks and document parts. A round trip
        /// therefore passes through each reader and writer.
        /// </summary>
        private const string MappingXml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<TaxonomyMapping xmlns=""urn:GarteTro.Report.Xbrl.Mappings"" xmlns:link=""http://www.xbrl.org/2003/linkbase"" xmlns:xlink=""http://www.w3.org/1999/xlink""
    xmlns:xbrli=""http://www.xbrl.org/2003/instance"" xmlns:iso4217=""http://www.xbrl.org/2003/iso4217"" xmlns:demo=""" + Demo + @""">
  <link:schemaRef xlink:type=""simple"" xlink:href=""http://xbrl.demo.local/taxonomy/2024-01-01/demo.xsd"" />
  <TaxonomyMapping version=""1.0"" key=""DEMO"">
    <Group id=""S_Basic"" label=""基本信息"" title=""基本信息"" version=""2"">
      <Item id=""CompanyName"" concept=""demo:CompanyName"" contextRef=""CUR_D"" label=""公司名称"" />
      <CustomContext id=""CC_Year"" contextRef=""CUR_D"" title=""报告年度"" />
    </Group>
    <Group id=""S_Fin"" label=""财务"" deletable=""True"" switchGroup=""G1"" switchCase=""A"">
      <Placeholder id=""X_Revenue"" label=""营业收入"" lockContent=""False"" />
      <Placeholder id=""Y_Cur"" label=""本期"" />
      <Item id=""Revenue"" concept=""demo:Revenue"" contextRef=""CUR_D"" unitRef=""CNY"" decimals=""2"" placeholderX=""X_Revenue"" placeholderY=""Y_Cur"" format=""小数"" unit=""万元"" linkTo=""A;B"" />
    </Group>
    <Tuple id=""Tuple_Shareholder"" concept=""demo:MajorShareholder"" type=""row"" deletable=""True"" label=""主要股东"">
      <Item id=""ShareholderName"" concept=""demo:ShareholderName"" contextRef=""CUR_I"" />
      <Item id=""ShareholdingRatio"" concept=""demo:ShareholdingRatio"" contextRef=""CUR_I"" unitRef=""pure"" />
    </Tuple>
  </TaxonomyMapping>
  <Contexts>
    <xbrli:context id=""CUR_D""><xbrli:entity><xbrli:identifier scheme=""http://www.sse.com.cn"">000000</xbrli:identifier></xbrli:entity>
      <xbrli:period><xbrli:startDate>2024-01-01</xbrli:startDate><xbrli:endDate>2024-12-31</xbrli:endDate></xbrli:period></xbrli:context>
    <xbrli:context id=""CUR_I""><xbrli:entity><xbrli:identifier scheme=""http://www.sse.com.cn"">000000</xbrli:identifier></xbrli:entity>
      <xbrli:period><xbrli:instant>2024-12-31</xbrli:instant></xbrli:period></xbrli:context>
  </Contexts>
  <Units>
    <xbrli:unit id=""CNY""><xbrli:measure>iso4217:CNY</xbrli:measure></xbrli:unit>
    <xbrli:unit id=""pure""><xbrli:measure>xbrli:pure</xbrli:measure></xbrli:unit>
  </Units>
  <Consts>
    <demo:ReportDate contextRef=""CUR_I"">2024-12-31</demo:ReportDate>
  </Consts>
  <XbrlCheck>
    <Existence Element=""demo:CompanyName"" />
    <Expression>demo:Revenue=demo:Revenue</Expression>
  </XbrlCheck>
  <ExtDocParts>
    <Bookmark Name=""BM_Notes""><Case Type=""A"">NotesA</Case></Bookmark>
  </ExtDocParts>
</TaxonomyMapping>";

        private static Mapping Load()
        {
            // The process-wide taxonomy directory is set before every parse, so the result does
            // not depend on what an earlier test set.
            global::XBRLKernel.XbrlUtilities.SetTaxonomyDirectory(Enterprise.Tests.Kernel.TestTaxonomy.Directory);
            // A unique file per call, so tests never share or overwrite a mapping file.
            string path = Path.Combine(Path.GetTempPath(), "mapping-" + System.Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, MappingXml);
            Mapping mapping;
            // TryParseFile reports failure by returning false, so a bad parse fails here directly.
            Assert.True(Mapping.TryParseFile(path, out mapping));
            return mapping;
        }

        [Fact]
        public void SavedMappingLoadsBackTheSameAndSavesToTheSameText()
        {
            var mapping = Load();

            // The first save is the reference, not MappingXml, because the writer's layout need
            // not match the hand-written source.
            string saved = mapping.ToXml();
            Mapping reloaded;
            Assert.True(Mapping.TryParse(saved, out reloaded));

            // Whatever a read lost would be missing from the second save.
            Assert.Equal(saved, reloaded.ToXml());
            Assert.Equal(mapping.GetMappingElements<MappingElementBase>().Count, reloaded.GetMappingElements<MappingElementBase>().Count);
            // Concept is a qualified name carrying the namespace, not the "demo:" prefix string.
            Assert.Equal(new XmlQualifiedName("Revenue", Demo), ((Item)reloaded.GetMappingById("Revenue")).Concept);
            // Expected counts: 2 contexts, 2 units, 1 const, 1 existence, 1 expression, 1
            // bookmark.
            Assert.Equal(new[] { 2, 2, 1, 1, 1, 1 }, new[] { reloaded.Contexts.Count, reloaded.Units.Count, reloaded.ConstItems.Count,
                reloaded.XbrlCheck.Existences.Count, reloaded.XbrlCheck.Expressions.Count, reloaded.ExtDocParts.BookmarkList.Count });
        }
    }
}
