namespace PRILATO.Common.Utils
{
    public static class LocalizationExtensions
    {
        /// <summary>The localized text whose resource name is this string (see <see cref="Res"/>); the name itself when there is none.</summary>
        public static string i18n(this string name)
        {
            return Res.Get(name);
        }
    }
}
