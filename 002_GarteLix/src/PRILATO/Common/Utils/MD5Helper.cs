using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PRILATO.Common.Utils
{
    /// <summary>MD5 digests as lower-case hex text.</summary>
    public static class MD5Helper
    {
        public static string GetStrMD5(string str)
        {
            using (var md5 = MD5.Create())
            {
                // Null is hashed as the empty string, so null and "" give the same digest.
                return ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(str ?? string.Empty)));
            }
        }

        public static string GetFileMD5(string fileName)
        {
            using (var md5 = MD5.Create())
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return ToHex(md5.ComputeHash(fs));
            }
        }

        internal static string ToHex(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
