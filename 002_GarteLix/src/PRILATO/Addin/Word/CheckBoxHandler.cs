namespace PRILATO.Addin.Word
{
    /// <summary>
    /// Tags and marks of the checkboxes in the report templates: a group (tag starting with
    /// <see cref="CheckBoxGroupTagFlag"/>) holds two checkboxes, each followed by its label.
    /// </summary>
    public static class CheckBoxHandler
    {
        /// <summary>Start of a checkbox group's tag (the group tag PRILATO.Common.WordAddin.CheckBoxHandler writes).</summary>
        public const string CheckBoxGroupTagFlag = "同时选中时即视为选择";
        /// <summary>Start of a single checkbox's tag.</summary>
        public const string CheckBoxTagFlag = "CheckBox";
        /// <summary>Mark of a ticked box (Segoe UI Symbol U+2611).</summary>
        public const string CheckBoxTagChecked = "\u2611";
        /// <summary>Mark of an empty box (Segoe UI Symbol U+2610).</summary>
        public const string CheckBoxTagUnChecked = "\u2610";
        /// <summary>The plain box character older templates show for an empty box.</summary>
        public const string CheckboxChar = "\u25A1";
    }
}
