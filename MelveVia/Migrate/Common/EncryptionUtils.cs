using System;
using System.Security.Cryptography;
using System.Text;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Protects stored secrets (tokens, passwords) with a caller's key: AES-256-CBC under a key
    /// derived from the key string by PBKDF2 (SHA-256) with a random salt. En/De work on bytes
    /// (salt, IV and cipher text one after another); EncStr/DeStr on text, written as
    /// StringUtil.StrEncryptDefaultVersion followed by the Base64 of those bytes.
    /// </summary>
    public static class EncryptionUtils
    {
        private const int SaltSize = 16;
        private const int IvSize = 16;
        private const int KeySize = 32;
        private const int Iterations = 10000;

        public static byte[] En(byte[] ba, string keyStr)
        {
            ThrowIf.Argument.IsNull(ba, nameof(ba));
            byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
            using Aes aes = CreateAes(keyStr, salt);
            aes.GenerateIV();
            byte[] cipher = aes.EncryptCbc(ba, aes.IV);

            byte[] result = new byte[SaltSize + IvSize + cipher.Length];
            salt.CopyTo(result, 0);
            aes.IV.CopyTo(result, SaltSize);
            cipher.CopyTo(result, SaltSize + IvSize);
            return result;
        }

        public static byte[] De(byte[] ba, string keyStr)
        {
            ThrowIf.Argument.IsNull(ba, nameof(ba));
            if (ba.Length < SaltSize + IvSize)
            {
                throw new CryptographicException("The protected data is too short.");
            }

            using Aes aes = CreateAes(keyStr, ba.AsSpan(0, SaltSize).ToArray());
            return aes.DecryptCbc(ba.AsSpan(SaltSize + IvSize), ba.AsSpan(SaltSize, IvSize));
        }

        public static string EncStr(string inputText, string keyStr)
        {
            if (inputText == null)
            {
                return null;
            }

            return StringUtil.StrEncryptDefaultVersion + Convert.ToBase64String(En(Encoding.UTF8.GetBytes(inputText), keyStr));
        }

        /// <summary>
        /// Text without the version prefix is taken as Base64 of the protected bytes as well.
        /// </summary>
        public static string DeStr(string inputText, string keyStr)
        {
            if (string.IsNullOrEmpty(inputText))
            {
                return inputText;
            }

            string data = inputText.StartsWith(StringUtil.StrEncryptDefaultVersion, StringComparison.Ordinal)
                ? inputText.Substring(StringUtil.StrEncryptDefaultVersion.Length)
                : inputText;
            return Encoding.UTF8.GetString(De(Convert.FromBase64String(data), keyStr));
        }

        /// <summary>
        /// Reads text protected with the empty key.
        /// </summary>
        public static string DeStr(string inputText)
        {
            return DeStr(inputText, string.Empty);
        }

        private static Aes CreateAes(string keyStr, byte[] salt)
        {
            Aes aes = Aes.Create();
            aes.Key = Rfc2898DeriveBytes.Pbkdf2(keyStr ?? string.Empty, salt, Iterations, HashAlgorithmName.SHA256, KeySize);
            return aes;
        }
    }
}
