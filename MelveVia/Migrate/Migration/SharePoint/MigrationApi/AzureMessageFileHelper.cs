/*
 * Turns migration API queue messages into MigrationApiMessage objects and decrypts AES-encrypted
 * files and message bodies using base64 keys and IVs. GetMessage decodes base64 text to UTF-8
 * JSON. When storage is ApiContent it reads an encrypted envelope, looks up the job's key through
 * the supplied function and decrypts the content with DecryptMessage. CreateEncryptionKey produces
 * a random base64 AES key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Exceptions;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;
using Newtonsoft.Json;
using NLog;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
    public static class AzureMessageFileHelper
    {
        public const string INITIALIZATION_VECTOR = "IV";

        public static MigrationApiMessage GetMessage(IConfigurationResolver configurationResolver, string message, Func<Guid?, string> jobIdEncryptionKey = null)
        {

            // A null message makes FromBase64String throw ArgumentNullException, and text that is
            // not base64 throws FormatException.
            var compressedBytes = Convert.FromBase64String(message);
            var json = Encoding.UTF8.GetString(compressedBytes);

            if (configurationResolver.MigrationApiAzureStorage == SharePointMigrationApiStorage.ApiContent)
            {

                var encryptedMessage = JsonConvert.DeserializeObject<MigrationApiMessageEncrypted>(json);
                // Without a key lookup function an encrypted message cannot be read, so null is
                // returned; the same happens when the lookup gives a null or empty key.
                if (jobIdEncryptionKey == null)
                    return null;

                var encryptionKey = jobIdEncryptionKey(encryptedMessage?.JobId);
                if (!string.IsNullOrEmpty(encryptionKey))
                {
                    return DecryptMessage(encryptionKey, encryptedMessage?.Iv, encryptedMessage?.Content);
                }
            }
            else
            {
                // For any other storage setting the JSON is the message itself, with no
                // decryption.
                return JsonConvert.DeserializeObject<MigrationApiMessage>(json);
            }
            return null;
        }

        public static string DecryptFile(Configuration configuration, string inputFile, string key, string iv, string type)
        {
            return DecryptFileInt(configuration, inputFile, key, iv, type);
        }

        internal static string CreateEncryptionKey()
        {
            return GenerateIVandKeyIfEncryptedInt();
        }

        private static string DecryptFileInt(Configuration configuration, string inputFile, string key, string iv, string type)
        {
            // Example: a temp name T and type manifest give T-manifest; FileMode.Create below
            // overwrites any existing file there, and the caller owns the returned file.
            var filePath = configuration.StorageContext.GetTempFileName(configuration.ApplicationName) + "-" + type;

            using (var AES = Aes.Create())
            {
                AES.Key = Convert.FromBase64String(key);
                AES.IV = Convert.FromBase64String(iv);

                using (var fsIn = new FileStream(inputFile, FileMode.Open))
                using (var fsOut = new FileStream(filePath, FileMode.Create))
                using (var transform = AES.CreateDecryptor(AES.Key, AES.IV))
                using (var decryptStream = new CryptoStream(fsIn, transform, CryptoStreamMode.Read))
                {
                    int value;
                    while ((value = decryptStream.ReadByte()) != -1)
                    {
                        fsOut.WriteByte((byte)value);
                    }
                }
            }

            return filePath;
        }

        internal static MigrationApiMessage DecryptMessage(string secret, string messageIV, string content)
        {
            return DecryptJsonMessageBodyInt(secret, messageIV, content);
        }

        private static MigrationApiMessage DecryptJsonMessageBodyInt(string secret, string messageIV, string content)
        {
            try
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = Convert.FromBase64String(secret);
                    string base64EncryptedMessage = Convert.ToBase64String(Convert.FromBase64String(content));
                    aes.IV = Convert.FromBase64String(messageIV);
                    using (ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                    {
                        var bytes = Convert.FromBase64String(base64EncryptedMessage);
                        // TransformFinalBlock decrypts the whole buffer in one call and removes
                        // the padding before the UTF-8 text is parsed as JSON.
                        var jsonString = Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
                        return JsonConvert.DeserializeObject<MigrationApiMessage>(jsonString);
                    }
                }
            }
            catch (CryptographicException ex)
            {
                // A CryptographicException whose message mentions invalid padding yields null; any
                // other cryptographic error is rethrown.
                if (!ex.Message.Contains("Padding is invalid"))
                    throw;
            }

            return null;
        }

        private static string GenerateIVandKeyIfEncryptedInt()
        {
            using (var cryptoServiceProvider = Aes.Create())
            {
                cryptoServiceProvider.GenerateIV();
                // Aes.Create defaults to a 256-bit key, so the result is 32 random bytes in
                // base64, 44 characters long.
                cryptoServiceProvider.GenerateKey();
                return Convert.ToBase64String(cryptoServiceProvider.Key);
            }
        }
    }
}
