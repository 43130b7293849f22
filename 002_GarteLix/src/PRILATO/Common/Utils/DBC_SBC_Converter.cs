namespace PRILATO.Common.Utils
{
    /// <summary>Full-width (SBC) and half-width (DBC) characters.</summary>
    public static class DBC_SBC_Converter
    {
        /// <summary>Full-width letters, digits, punctuation and the ideographic space become their half-width forms.</summary>
        public static string ToDBC(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;
            char[] c = input.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                if (c[i] == '\u3000')
                    c[i] = ' ';
                else if (c[i] >= '\uFF01' && c[i] <= '\uFF5E')
                    c[i] = (char)(c[i] - 0xFEE0);
            }
            return new string(c);
        }
    }
}
