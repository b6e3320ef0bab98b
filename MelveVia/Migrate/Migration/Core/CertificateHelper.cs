/*
 * Loads PKCS#12 certificates, preferring bytes held in a SQLite-backed dictionary named by
 * FILE_DATA and keyed by file path, and falling back to the file on disk. When a configuration is
 * given, both path-based overloads ask GetFileData first and load from disk only if no stored
 * entry exists. A stored hit also deletes the disk file at that path.
 */
using NLog;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using MelveVia.Migrate.Common;
using System.Transactions;

namespace MelveVia.Migrate.Migration.Core
{
    using System.Security.Cryptography.X509Certificates;
    public static class CertificateHelper
    {
        public const string NOT_A_SECRET = "notasecret";

        public const string FILE_DATA = "filedata";

        private static readonly Logger LOG = LogManager.GetLogger(nameof(CertificateHelper));

        public static X509Certificate2 X509Certificate2(Configuration config, string filePath, string password = null)
        {
            if (config != null)
            {
                var data = GetFileData(config, filePath);

                if (data != null)
                {
                    // Stored bytes take precedence over the disk file, so a path with a stored
                    // entry loads even if no file exists there.
                    return X509CertificateLoader.LoadPkcs12(data, password, X509KeyStorageFlags.DefaultKeySet);
                }
            }

            // With no configuration or no stored entry, a missing file throws
            // FileNotFoundException naming the path.
            if (!SafeFileUtils.Exists(filePath))
            {
                throw new FileNotFoundException($"Specified certificate file does not exist: {filePath}");
            }

            var clientCert = X509CertificateLoader.LoadPkcs12FromFile(filePath, password, X509KeyStorageFlags.DefaultKeySet);

            return clientCert;
        }

        public static X509Certificate2 X509Certificate2(Configuration config, string filePath, string password, X509KeyStorageFlags flags)
        {
            if (config != null)
            {
                var data = GetFileData(config, filePath);

                if (data != null)
                {
                    return X509CertificateLoader.LoadPkcs12(data, password, flags);
                }
            }

            if (!SafeFileUtils.Exists(filePath))
            {
                throw new FileNotFoundException($"Specified certificate file does not exist: {filePath}");
            }

            var clientCert = X509CertificateLoader.LoadPkcs12FromFile(filePath, password, flags);

            return clientCert;
        }

        public static byte[] GetFileData(Configuration configuration, string filePath)
        {
            byte[] file = null;

            // The dictionary is read with any ambient transaction suppressed, so this work is not
            // enlisted in, or rolled back with, a caller's transaction.
            using (var d = new TransactionScope(TransactionScopeOption.Suppress, TransactionScopeAsyncFlowOption.Enabled))
            {
                var map = new GenericSqliteBackedDictionary<InternalBinaryFileData, List<byte>>(configuration, FILE_DATA, false);

                if (map.TryGetValue(filePath, out var data))
                {
                    // On a hit the disk copy at the same path is deleted, so later loads rely on
                    // the stored entry alone.
                    SafeFileUtils.RemoveFileSafe(filePath);

                    file = data.ToArray();
                }

                d.Complete();
            }

            return file;
        }

        public static X509Certificate2 X509Certificate2(byte[] bytes, string password, X509KeyStorageFlags flags)
        {
            var clientCert = X509CertificateLoader.LoadPkcs12(bytes, password, flags);

            return clientCert;
        }
    }
}
