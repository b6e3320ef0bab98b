using MelveVia.Migrate.Migration.Google.Vault;

namespace MelveVia.Migrate.Migration.Google.Takeout;

/// <summary>
/// A Takeout file downloaded from the bucket or extracted from an archive, held encrypted on disk:
/// the same key, IV and random value as a Vault export file, and its backing file is removed on
/// dispose.
/// </summary>
public class TakeoutEncryptedExportFile : VaultEncryptedExportFile
{
}
