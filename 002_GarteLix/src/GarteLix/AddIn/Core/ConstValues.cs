namespace GarteLix.Addin.Core
{
    internal static class ConstValues
    {
        /// <summary>
        /// Name of the undo record that groups the steps of one add-in edit into a single undo.
        /// </summary>
        public const string CustomRecordId = "董秘助手";
    }
}
