using System;
using System.Globalization;
using System.IO;

namespace MelveVia.Migrate.Migration.Core.StorageLocationManager
{
    // The archive folder that IStorageLocationManager promises.
    public partial class StorageLocationManager
    {
        public const string ARCHIVES_FOLDER_NAME = "Archives";

        /// <summary>
        /// The folder of one archive's files (its reports among them): Archives/{archiveId} under
        /// the common application folder. The folder is created only when createDir is set, so a
        /// reader can tell an archive that was never written from an empty one.
        /// </summary>
        public string GetArchivesFolder(int archiveId, bool createDir = false)
        {
            string folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                COMMON_FOLDER_NAME,
                ARCHIVES_FOLDER_NAME,
                archiveId.ToString(CultureInfo.InvariantCulture));

            return createDir ? CreateDirectoryIsRequired(folder) : folder;
        }
    }
}
