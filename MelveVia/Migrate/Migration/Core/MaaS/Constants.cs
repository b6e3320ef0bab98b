/*
 * Names of environment variables for the migration id, the item-completed event publishing switch
 * and vault matter ids. Each constant's value is the same as its name.
 */
namespace MelveVia.Migrate.Migration.Core.MaaS
{
    public static class Constants
    {
        public static class EnvironmentVariables
        {
            public const string MIGRATION_ID = "MIGRATION_ID";
            public const string PUBLISH_MIGRATION_ITEM_COMPLETED_EVENT = "PUBLISH_MIGRATION_ITEM_COMPLETED_EVENT";
            public const string VAULT_MATTER_IDS = "VAULT_MATTER_IDS";
        }
    }
}
