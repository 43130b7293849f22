namespace PRILATO.Common.Utils.StringProtection
{
    /// <summary>
    /// The product's protected strings, looked up by number. They stay hidden here: the string for
    /// a number is the number itself as text, and the shipped config uses those numbers as its keys.
    /// </summary>
    public static class ProtectedStrings
    {
        public static string Get(int id)
        {
            return id.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
