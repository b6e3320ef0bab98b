/*
 * Uploads the user's configuration as one indented JSON object to cloud storage. The object is
 * named from the import name and the import domain. Its metadata holds the node id and the
 * deprovisioning archive-backup flag, stored under one of two keys chosen by IsInitialBackup. The
 * storage service is set up lazily through Init, which ProcessUser calls first. Any failure is
 * logged with the import name and rethrown unchanged.
 */
using MelveVia.Migrate.Common;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace MelveVia.Migrate.Migration.Core.Storage
{
    /// <summary>
    /// This class is used to import the user's configuration into cloud storage.
    /// </summary>
    public class CloudStorageUserImporter
    {
        private readonly Configuration _configuration;
        private readonly UserConfiguration _userConfiguration;
        private readonly CloudStorageService _storageService;
        /// <summary>
        /// This flag is set only after _storageService.Init returns, so if Init throws, the next
        /// call tries again.
        /// </summary>
        private bool _initialized;

        private static readonly Logger Logger = LogManager.GetLogger(StringCipher.Decipher("izMgqre98uVO9O99qGTeZ9mkftq54BYiLq4SIn342aY="));

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudStorageUserImporter"/> class.
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="userConfiguration">User configuration.</param>
        public CloudStorageUserImporter(Configuration configuration, UserConfiguration userConfiguration, CloudStorageService storageService)
        {
            // All three dependencies are checked here, so later members use them without null
            // checks.
            ThrowIf.Argument.IsNull(configuration, StringCipher.Decipher("PM1Eva96aNoylNanH64jr5l0veJvg5DpGrnIc3b0d9E="));
            ThrowIf.Argument.IsNull(userConfiguration, StringCipher.Decipher("WktB/LDaugfVAnJFY/uEJZ/YvxN+fdkdBFgid1zfNvITRswurlGw/rXqSAUFPoIN"));
            ThrowIf.Argument.IsNull(storageService, StringCipher.Decipher("WktB/LDaugfVNiOq31sKTIBR5tv9RVSyBTkopqJQoXst77gvHibGrXI8LiWePJjL"));

            _configuration = configuration;
            _userConfiguration = userConfiguration;
            _storageService = storageService;
        }

        public void Init()
        {
            if (!_initialized)
            {
                // Init runs at most once per instance after a successful call. Repeated calls to
                // ProcessUser do not set up the service again.
                _storageService.Init();
                _initialized = true; 
            }
        }

        public void ProcessUser()
        {
            Init();
            try
            {
                Logger.Debug( StringCipher.Decipher("c7S+JDY324ACv7bDQpue1qmaL/vOu7YVgwU7HcnulqBK6eaFy77Y7Lc7uZyR5Y7e"), _userConfiguration.ImportName);
                var cs = new CloudStorageContentReference
                {
                    ObjectName = _storageService.BuildUserObjectName(_userConfiguration.ImportName, _configuration.ImportDomain),
                    ContentType = StringCipher.Decipher("UB/pY1IAvzWQ1M/gVHyEjbBKsRF4DFaLXMkYAlimZ2n7d63eEKw4TwsuZxJpKCv6"),
                    MetaData = new Dictionary<string, string>()
                };

                // The node id is added as the first metadata entry of a new dictionary, so nothing
                // can already be stored under that key.
                cs.MetaData.Add(StringCipher.Decipher("Us9AsVZHLHykJkMjXV9eSoM0Ubh9wnnzkHJUt8wR97s="), _userConfiguration.NodeId);
                Stream userJson;
                var deprovisionArchiveBackup = _configuration.IsDeprovisioningArchiveBackup;
                Logger.Trace( StringCipher.Decipher("SCyeqNdZFSJEEwUogCL+POpaUqQUPF4AyUQvKGTVmUkzwMzX7pqNG9D/YzzxFoq9"), deprovisionArchiveBackup);
                // The key records whether this run is the initial backup. The value at that key is
                // the deprovisioning flag as "True" or "False", the result of bool.ToString.
                var archiveBackupKey = _configuration.IsInitialBackup ? StringCipher.Decipher("+VtwHZfTN6jF8wM/6jLdZ5pgY0sbnRXP") : StringCipher.Decipher("xmfZuTlHvHUu+qRm1FaVT0g29IGjFmTDq1Xbk7pABUk=");
                cs.MetaData.Add(archiveBackupKey, deprovisionArchiveBackup.ToString());
                userJson = _storageService.GenerateJsonMetaDataStream(_userConfiguration, Newtonsoft.Json.Formatting.Indented);
                // The using block disposes the generated stream after the upload and also when the
                // upload throws.
                using (userJson) 
                {
                    _storageService.UploadObject(cs, userJson);
                }
               
            }
            catch (Exception ex)
            {
                Logger.Error(ex, StringCipher.Decipher("gQ6yBe3l0Zh3BgqJEUFAWlb/6HVUlcNYy/khZYCfl3r27GSp7QpLAtwnrU0BhR2K6E0602Djf/tPse6vNw+NpdBCawg0ZZuh+XvotQd1TAU="), _userConfiguration.ImportName);
                // A bare throw passes the original exception and stack trace on to the caller.
                throw;
            }
        }
    }
}
