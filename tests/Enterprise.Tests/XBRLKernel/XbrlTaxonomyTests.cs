using System.Linq;
using Xunit;
using XBRLKernel;

namespace Enterprise.Tests.Kernel
{
    public class XbrlTaxonomyTests
    {
        private const string NegatedLabel = "http://www.xbrl.org/2003/role/negatedLabel";

        [Fact]
        public void ZhLabelsFollowThePreferredRoleAndFallBackToTheStandardLabel()
        {
            var taxonomy = TestTaxonomy.Load();
            // GetElement accepts a prefixed name here and an unprefixed one further down.
            var costs = taxonomy.GetElement("demo:OperatingCosts");

            Assert.Equal("营业成本", taxonomy.GetZhLabel(costs));
            Assert.Equal("减：营业成本", taxonomy.GetZhLabel(costs, NegatedLabel));
            // A role that matches no label role falls back to the standard label.
            Assert.Equal("营业成本", taxonomy.GetZhLabel(costs, "中文"));
            // Chinese is taken over the English label of the same role.
            Assert.Equal("公司名称", taxonomy.GetZhLabel(taxonomy.GetElement("CompanyName"), ""));
            // A null element gives an empty string rather than an exception.
            Assert.Equal(string.Empty, taxonomy.GetZhLabel(null));
        }

        [Fact]
        public void PresentationLinkGivesTheTreeInArcOrder()
        {
            var taxonomy = TestTaxonomy.Load();
            var link = taxonomy.Linkbase.PrsentationLinks.Single();

            Assert.Equal("年度报告", taxonomy.Schemas.SelectMany(s => s.RoleTypes).Single(r => r.RoleURI == link.Role).Definition);
            var children = link.PresentationArcs
                .Where(a => taxonomy.LocateElement(link.FilePath, a.FromLocator).Name == "AnnualReportAbstract")
                .OrderBy(a => a.Order)
                .Select(a => taxonomy.LocateElement(link.FilePath, a.ToLocator).Name);
            Assert.Equal(new[] { "CompanyName", "ReportDate", "Revenue", "OperatingCosts", "OperatingProfit", "NumberOfEmployees", "MajorShareholder" }, children);
            var costsArc = link.PresentationArcs.Single(a => ((XlinkNode)a).To == "OperatingCosts");
            Assert.Equal(NegatedLabel, costsArc.PreferredLabel);
            Assert.Equal("AnnualReportAbstract", costsArc.From);
        }
    }
}
