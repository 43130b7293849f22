namespace PRILATO.Common.Utils
{
    /// <summary>UI text by resource name (see <see cref="Res"/>).</summary>
    public static class StringHelper
    {
        public static string Get(string name)
        {
            return Res.Get(name);
        }
    }
}
