/*
 * Import progress states; an unassigned field defaults to None, the zero value.
 */
namespace MelveVia.Grpc.Common.Models.Enums
{
    public enum ImportMigrationItemsState
    {
        None,
        InProgress,
        Completed
    }
}
