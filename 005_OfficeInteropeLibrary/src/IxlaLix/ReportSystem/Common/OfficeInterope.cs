namespace IxlaLix.ReportSystem.Common
{
    /// <summary>
    /// A variable passed between the Word and Excel add-ins.
    /// </summary>
    public class OfficeInterope
    {
        public string VariableName { get; set; }
        public string VariableValue { get; set; }
    }
}
