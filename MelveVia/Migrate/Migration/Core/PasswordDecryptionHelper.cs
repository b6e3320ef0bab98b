using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Encrypts the settings marked Encrypt while the configuration's EncryptPasswords is set. The
    /// key is made from the application name, which the settings file also carries in its root
    /// element, so both are known before any section is read back.
    /// </summary>
    public static class PasswordDecryptionHelper
    {
        /// <summary>
        /// AES with a new IV each time; the IV leads the Base64 text. Null and empty stay as they
        /// are.
        /// </summary>
        public static string Encrypt(Configuration configuration, string clearText)
        {
            if (!configuration.EncryptPasswords || string.IsNullOrEmpty(clearText))
            {
                return clearText;
            }

            using Aes aes = Aes.Create();
            aes.Key = GetKey(configuration);
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(clearText), aes.IV);
            return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
        }

        public static string Decrypt(Configuration configuration, string encryptedText)
        {
            if (!configuration.EncryptPasswords || string.IsNullOrEmpty(encryptedText))
            {
                return encryptedText;
            }

            byte[] data = Convert.FromBase64String(encryptedText);
            using Aes aes = Aes.Create();
            aes.Key = GetKey(configuration);
            int ivLength = aes.BlockSize / 8;
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(ivLength), data.AsSpan(0, ivLength)));
        }

        private static byte[] GetKey(Configuration configuration)
        {
            return SHA256.HashData(Encoding.UTF8.GetBytes(configuration.ApplicationName ?? string.Empty));
        }
    }
}
