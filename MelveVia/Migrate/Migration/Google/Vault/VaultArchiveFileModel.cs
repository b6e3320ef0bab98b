/*
 * Pairs a Google Vault Export object with a CloudStorageFile as two plain settable properties;
 * ProcessedExportInfo.ArchiveFiles holds lists of these.
 */
using Google.Apis.Vault.v1.Data;

namespace MelveVia.Migrate.Migration.Google.Vault;

using Export = global::Google.Apis.Vault.v1.Data.Export;

public class VaultArchiveFileModel
{
    /// <summary>
    /// The Export alias uses global:: because inside this namespace a bare Google would resolve to
    /// MelveVia.Migrate.Migration.Google.
    /// </summary>
    private Export export;
    private CloudStorageFile file;

    public VaultArchiveFileModel()
    {
    }

    public Export Export
    {
        get
        {
            return export;
        }

        set
        {
            export = value;
        }
    }

    public CloudStorageFile File
    {
        get
        {
            return file;
        }

        set
        {
            file = value;
        }
    }
}
