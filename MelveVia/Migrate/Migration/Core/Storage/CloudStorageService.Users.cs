using System;
using System.IO;

namespace MelveVia.Migrate.Migration.Core.Storage
{
    // The user metadata read that GetAllUsers calls.
    public abstract partial class CloudStorageService
    {
        /// <summary>
        /// Reads the user object that CloudStorageUserImporter uploads (the user's settings as
        /// JSON, under BuildUserObjectName) back into a UserConfiguration. A user object that is
        /// missing, empty or unreadable gives null, and the user is left out of the list.
        /// </summary>
        protected UserConfiguration? GetUserMetadata(string userId)
        {
            string objectName = BuildUserObjectName(userId, CloudStorageDomain);
            try
            {
                byte[] content = DownloadObjectBytes(objectName);
                if (content == null || content.Length == 0)
                {
                    return null;
                }

                using var reader = new StreamReader(new MemoryStream(content), _encoding, true);
                return Newtonsoft.Json.JsonConvert.DeserializeObject<UserConfiguration>(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                _NLogger.Warn(ex, "Could not read the user object {0}", objectName);
                return null;
            }
        }
    }
}
