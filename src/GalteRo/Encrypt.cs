using System;
using System.Security.Cryptography;
using System.Text;

namespace GalteRo
{
    /// <summary>
    /// Symmetric encryption of the saved passwords. The AES key and IV are derived from the given
    /// key text, and the cipher text is kept as Base64.
    /// </summary>
    public static class Encrypt
    {
        private static readonly byte[] salt = Encoding.UTF8.GetBytes("GalteRo.Settings");

        public static string EncryptString(string text, string key)
        {
            using (Aes aes = createAes(key))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plainBytes = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length));
            }
        }

        /// <summary>
        /// Text that is not Base64, or was encrypted with another key, throws.
        /// </summary>
        public static string DecryptString(string text, string key)
        {
            using (Aes aes = createAes(key))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] cipherBytes = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length));
            }
        }

        private static Aes createAes(string key)
        {
            using (Rfc2898DeriveBytes keyBytes = new Rfc2898DeriveBytes(key, salt, 1000))
            {
                Aes aes = Aes.Create();
                aes.Key = keyBytes.GetBytes(32);
                aes.IV = keyBytes.GetBytes(16);
                return aes;
            }
        }
    }
}
