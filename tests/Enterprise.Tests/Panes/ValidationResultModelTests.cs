/*
 * A small XBRL instance is written from a fragment through TestTaxonomy.WriteInstance and loaded.
 * The nested row models are then built directly over it. The tests check the labels, period text,
 * weighted sums and messages the models derive from it.
 */
using System;
using System.Linq;
using Enterprise.Tests.Kernel;
using GarteLix.Addin;
using PRILATO.Common.XbrlMapping;
using XBRLKernel;
using Xunit;
using Item = XBRLKernel.Item;
using Vm = GarteLix.Addin.Controls.DataVerificationResultViewModel;

namespace Enterprise.Tests.Panes
{
    /// <summary>
    /// The rows of the 校验结果 pane. DataVerificationResultViewModel itself does not load under
    /// Mono (its field 'view' is the WPF ValidationResultPanel, from PresentationFramework), so its
    /// grouping (ShowValidationResult) and the .txt export cannot run here; the row models it
    /// groups and exports (its nested classes) load, and their rules are tested here.
    /// </summary>
    public class ValidationResultModelTests
    {
        /// <summary>
        /// One duration context covering 2024, one CNY unit, and three facts with two decimals;
        /// 500.00 is deliberately not Revenue minus OperatingCosts.
        /// </summary>
        private const string Instance =
            "<xbrli:context id=\"c_D_当年\"><xbrli:entity><xbrli:identifier scheme=\"http://www.sse.com.cn\">600000</xbrli:identifier></xbrli:entity>"
            + "<xbrli:period><xbrli:startDate>2024-01-01</xbrli:startDate><xbrli:endDate>2024-12-31</xbrli:endDate></xbrli:period></xbrli:context>"
            + "<xbrli:unit id=\"CNY\"><xbrli:measure>iso4217:CNY</xbrli:measure></xbrli:unit>"
            + "<demo:Revenue contextRef=\"c_D_当年\" unitRef=\"CNY\" decimals=\"2\">1234.56</demo:Revenue>"
            + "<demo:OperatingCosts contextRef=\"c_D_当年\" unitRef=\"CNY\" decimals=\"2\">600.00</demo:OperatingCosts>"
            + "<demo:OperatingProfit contextRef=\"c_D_当年\" unitRef=\"CNY\" decimals=\"2\">500.00</demo:OperatingProfit>";

        [Fact]
        public void SummationRow_NamesTheYear_AndComputesTheWeightedSumAtTheTotalsDecimals()
        {
            var instance = new XbrlInstance(TestTaxonomy.WriteInstance(Instance));
            // Looks a fact up by local name under the demo prefix; Single throws if the name is
            // absent or repeated.
            Item Fact(string name) => instance.FetchAllItems().Single(i => i.Name == "demo:" + name);
            var error = new SummationError { SumConcept = Fact("OperatingProfit").SchemaElement, ContextRefName = "c_D_当年", SumItem = Fact("OperatingProfit") };
            error.ContItems.Add(new ContItem { Concept = Fact("Revenue").SchemaElement, Weight = 1, ContextRefName = "c_D_当年", Item = Fact("Revenue") });
            error.ContItems.Add(new ContItem { Concept = Fact("OperatingCosts").SchemaElement, Weight = -1, ContextRefName = "c_D_当年", Item = Fact("OperatingCosts") });

            // The year and the period's end date let the row name the context by its year.
            var row = new Vm.SummationErrorModel(instance, error, 2024, null, new DateTime(2024, 12, 31));

            // ZhLabel comes from the taxonomy's label for the sum concept, not from its element
            // name.
            Assert.Equal("营业利润", row.ZhLabel);
            Assert.Equal("2024", row.Context);
            Assert.Equal(new[] { "+", "-" }, row.CountItems.Select(c => c.WeightStr));
            // Values are shown with a thousands separator at the fact's two decimals.
            Assert.Equal("1,234.56", row.CountItems[0].Value);
            // Computed value: 1234.56 × (+1) + 600.00 × (−1) = 634.56, which is compared against
            // the reported 500.00.
            Assert.Equal("错误数值： 报告值(500.00) -  计算值(634.56)", row.ErrorMsg);
            // Without a date the period words become relative tokens.
            Assert.Equal("D0", new Vm.SummationErrorModel(instance, error, 2024, null).Context);
        }

        [Fact]
        public void ExistenceAndAssertionRows_SayWhatIsWrong()
        {
            var instance = new XbrlInstance(TestTaxonomy.WriteInstance(Instance));
            string Message(string regex, Condition condition) => new Vm.ExistenceErrorModel(
                new ExistenceError { Existence = new Existence { Concept = "demo:Revenue", Regex = regex, Condition = condition } }, instance, null).Message;

            // With neither a regex nor a condition, the fact is just required.
            Assert.Equal("需提供此数据", Message(null, null));
            // A regex makes the message about invalid data rather than missing data.
            Assert.Equal("提供的数据非法", Message("^\\d+$", null));
            // A condition on a known concept is phrased with that concept's label and the expected
            // value.
            Assert.Equal("营业成本=='0'时需提供此数据", Message(null, new Condition("demo:OperatingCosts", "0")));
            // An unknown concept in the condition stays as written, and a regex turns the
            // requirement into one for correct data.
            Assert.Equal("NoSuch=='是'时需提供正确数据", Message("x", new Condition("NoSuch", "是")));
            // With no label found, ZhLabel falls back to the prefixed concept name.
            Assert.Equal("demo:NoSuch", new Vm.ExistenceErrorModel(new ExistenceError { Existence = new Existence { Concept = "demo:NoSuch" } }, instance, null).ZhLabel);

            string ToolTip(string id, bool satisfied) => new Vm.AssertionResultModel(instance,
                new AssertionResult { Assertion = new Assertion { Id = id }, Satisfied = satisfied }, null).ToolTip;
            // The tooltip depends on Satisfied and on the assertion's rule level, looked up by its
            // id.
            Assert.Equal("满足断言规则", ToolTip("1", true));
            Assert.Equal("不满足错误类型断言规则", ToolTip("1", false));
            // Ids listed as warnings (RuleLevelHelper) are warnings.
            Assert.Equal("不满足警告类型断言规则", ToolTip("1889", false));
        }
    }
}
