using System;
using System.Security.Cryptography;
using System.Text;

namespace GalteRo
{
    /// <summary>
    /// Encryption of the saved passwords with the Windows data protection of the current user, the
    /// given key text added as entropy, so the key in the program alone can't decrypt them. The
    /// cipher text is kept as Base64. Passwords saved before in the AES form, whose key and IV are
    /// derived from the key text alone, are still read.
    /// </summary>
    public static class Encrypt
    {
        private static readonly byte[] salt = Encoding.UTF8.GetBytes("GalteRo.Settings");

        public static string EncryptString(string text, string key)
        {
            byte[] plainBytes = Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(ProtectedData.Protect(plainBytes, Encoding.UTF8.GetBytes(key), DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// Text that is not Base64, or was encrypted with another key, throws.
        /// </summary>
        public static string DecryptString(string text, string key)
        {
            byte[] cipherBytes = Convert.FromBase64String(text);
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(cipherBytes, Encoding.UTF8.GetBytes(key), DataProtectionScope.CurrentUser));
            }
            catch (CryptographicException)
            {
                // saved in the earlier AES form
            }

            using (Aes aes = createAes(key))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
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
