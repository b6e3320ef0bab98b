/*
 * Outcome of deleting one migration history item, with the error text when it failed.
 */
namespace MelveVia.Grpc.Common.Models;

public class DeleteMigrationHistoryItemResult
{
    public string ItemId { get; set; }
    public bool Success { get; set; }
    public string ExceptionMessage { get; set; }
}
