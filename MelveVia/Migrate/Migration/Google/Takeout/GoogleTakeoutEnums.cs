/*
 * Separates manifest directories from files, and Mail from Drive migrations; Drive takes the
 * implicit value 1.
 */
namespace MelveVia.Migrate.Migration.Google.Takeout;

public enum GoogleTakeoutManifestItemType
{
    Directory = 0,
    File = 1
}

public enum GoogleTakeoutMigrationType
{
    Mail = 0,
    Drive
}
