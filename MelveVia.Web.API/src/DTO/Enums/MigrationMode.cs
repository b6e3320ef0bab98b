/*
 * Four migration run modes, numbered implicitly from StartMigration = 0 to RestartFailedItems = 3.
 */
namespace MelveVia.Web.API.DTO.Enums
{
    public enum MigrationMode
    {
        StartMigration,
        CheckUsersOnly,
        RestartFailedUsers,
        RestartFailedItems
    }
}
