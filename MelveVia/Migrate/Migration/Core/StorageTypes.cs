/*
 * Cloud storage provider: Azure, Google or Amazon.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public enum StorageTypes
    {
        Azure,
        Google,
        Amazon
    }
}
