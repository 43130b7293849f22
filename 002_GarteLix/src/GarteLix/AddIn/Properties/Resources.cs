namespace GarteLix.Addin.Properties
{
    /// <summary>
    /// String resources of the add-in: the manifest resource names of the paste-button icons,
    /// which PasteWithCC and PasteWithoutCC hand to ResourceHelper.TryGetImage.
    /// </summary>
    internal static class Resources
    {
        internal static string 塞入控件并清除格式
        {
            get { return "塞入控件并清除格式.png"; }
        }

        internal static string 塞入控件并保留格式
        {
            get { return "塞入控件并保留格式.png"; }
        }
    }
}
