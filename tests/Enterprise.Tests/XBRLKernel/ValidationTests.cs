using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using GarteLix.Addin;
using PRILATO.Common.XbrlMapping;
using Xunit;
using XBRLKernel;
using XBRLKernel.Fundamental2008;
using KItem = XBRLKernel.Item;

namespace Enterprise.Tests.Kernel
{
    /// <summary>
    /// The report's own checks the export runs (GarteLix.Addin.ExtXbrlValidation) on an instance.
    /// </summary>
    public class ValidationTests
    {
        // The equation rules name a fact as its concept followed directly by its context id, and
        // the context ids they use have the form "-cs_" + 40 characters.
        private static readonly string Ctx = "-cs_" + new string('a', 40);

        private static XbrlInstance Instance(string revenue, string costs, string profit, string decimals = "2")
        {
            var taxonomy = TestTaxonomy.Load();
            var instance = XbrlInstance.CreateFromTaxonomy(new[] { TestTaxonomy.SchemaLocation });
            var context = new Context(Ctx, new Entity { Identifier = new Identifier("http://www.sse.com.cn", "600000") },
                new Period(Enums.ContextPeriodType.Duration, new DateTime(2024, 1, 1), new DateTime(2024, 12, 31)), null);
            var unit = new Unit("CNY", new Measure(new XmlQualifiedName("CNY", XbrlUtilities.NamespaceIso4217)));
            instance.Contexts.Add(context);
            instance.Units.Add(unit);
            foreach (var pair in new[] { new[] { "Revenue", revenue }, new[] { "OperatingCosts", costs }, new[] { "OperatingProfit", profit } })
            {
                instance.Facts.Add(new KItem(instance, taxonomy.GetElement(pair[0]), context, pair[1], unit, decimals, null, null, null));
            }
            return instance;
        }

        [Fact]
        public void ExistenceCheckFindsTheMissingFact()
        {
            var instance = Instance("1000", "600", "");
            var check = new XbrlCheck();
            check.Existences.Add(new Existence { Concept = "demo:Revenue" });
            check.Existences.Add(new Existence { Concept = "demo:CompanyName" });
            // An empty value counts as missing.
            check.Existences.Add(new Existence { Concept = "demo:OperatingProfit", Context = Ctx });

            var errors = instance.VerifyExistence(check);

            Assert.Equal(new[] { "demo:CompanyName", "demo:OperatingProfit" }, errors.Select(e => e.Existence.Concept));
        }

        [Fact]
        public void EquationCheckFindsTheWrongTotal()
        {
            var check = new XbrlCheck();
            check.Expressions.Add(new Expression("demo:Revenue" + Ctx + "-demo:OperatingCosts" + Ctx + "=demo:OperatingProfit" + Ctx));

            var errors = Instance("1000.00", "600.00", "500.00").VerifyEquations(check);

            var error = Assert.Single(errors);
            Assert.Equal(400d, error.LeftValue);
            Assert.Equal(500d, error.RightValue);
            Assert.Equal("demo:OperatingProfit", error.MainItem.Name);
            Assert.Contains("营业利润(500.00)", error.ErrorMessage);
            Assert.Empty(Instance("1000.00", "600.00", "400.00").VerifyEquations(check));
            // Facts in thousands (decimals -3) are checked too.
            Assert.Equal(500000d, Assert.Single(Instance("1000000.00", "600000.00", "500000.00", "-3").VerifyEquations(check)).RightValue);
            // A rule whose fact is missing is skipped, not reported.
            Assert.Empty(Instance("1000.00", "", "500.00").VerifyEquations(check));
        }

        [Fact]
        public void EquationValuesAreShownWithTheFactsDecimals()
        {
            var revenue = (KItem)Instance("1234.5", "600.00", "500.00").Facts[0];
            Assert.Equal("1,234.50", new GarteLix.Addin.Controls.DataVerificationResultViewModel.CountItemForVipModel("营业收入", Ctx, revenue.Value, null, revenue).Value);
            Assert.Equal("1,235", new GarteLix.Addin.Controls.DataVerificationResultViewModel.CountItemForVipModel("营业收入", Ctx, revenue.Value, null).Value);
        }

        [Fact]
        public void Fundamental2008EquationComparesBothSidesPerContext()
        {
            var equation = new Equation(Instance("1000.00", "600.00", "500.00"), "demo:Revenue - demo:OperatingCosts = demo:OperatingProfit");

            Assert.False(equation.IsEqual());
            Assert.True(equation.IsEffective);

            equation = new Equation(Instance("1000.00", "600.00", "400.00"), "demo:Revenue - demo:OperatingCosts = demo:OperatingProfit");
            Assert.True(equation.IsEqual());

            var missing = new Equation(Instance("1000.00", "", "400.00"), "demo:Revenue - demo:OperatingCosts = demo:OperatingProfit");
            Assert.True(missing.IsEqual());
            Assert.False(missing.IsEffective);
        }
    }
}
