/*
 * Checks that VariableTransport keeps named values in the OfficeInterope database file. A missing
 * name reads null, and a later SetValue replaces the earlier value without touching other names.
 * Names are matched case-sensitively.
 */
using IxlaLix.ReportSystem.Common;
using OfficeInteropeLibrary;
using Xunit;

namespace Enterprise.Tests.Database
{
    [Collection("LocalDatabase")]
    public class VariableTransportTests
    {
        [Fact]
        public void SetValueIsReadBackAndKeepsOtherVariables()
        {
            TestDb.Delete(TestDb.PathBeside<OfficeInteropeRepository>("OfficeInterope"));

            Assert.Null(VariableTransport.GetValue("ReportCode"));
            Assert.True(VariableTransport.SetValue("ReportCode", "NDBG"));
            Assert.True(VariableTransport.SetValue("ReportYear", "2023"));
            Assert.True(VariableTransport.SetValue("ReportCode", "BNDBG"));

            Assert.Equal("BNDBG", VariableTransport.GetValue("ReportCode"));
            Assert.Equal("2023", VariableTransport.GetValue("ReportYear"));
            Assert.Null(VariableTransport.GetValue("reportcode"));
        }
    }
}
