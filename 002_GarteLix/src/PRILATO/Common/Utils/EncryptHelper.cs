using System;
using System.Security.Cryptography;
using System.Text;

namespace PRILATO.Common.Utils
{
    /// <summary>Password handling for the web service: passwords travel as their MD5, AES-encrypted with a key made from the user name.</summary>
    public static class EncryptHelper
    {
        /// <summary>The MD5 of a password in the form the service stores it (hex text).</summary>
        public static string GetMD5Hash_bhService(string text)
        {
            return MD5Helper.GetStrMD5(text);
        }

        /// <summary>
        /// AES (CBC, PKCS7) of <paramref name="text"/> with a 128-bit key and IV taken from the MD5 of
        /// <paramref name="key"/>; the result is Base64.
        /// </summary>
        public static string AESEncrypt(string text, string key)
        {
            byte[] keyBytes;
            using (var md5 = MD5.Create())
            {
                keyBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(key ?? string.Empty));
            }
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = keyBytes;
                aes.IV = keyBytes;
                using (var encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
                    return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
                }
            }
        }
    }
}
