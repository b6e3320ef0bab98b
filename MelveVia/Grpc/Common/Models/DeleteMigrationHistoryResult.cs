/*
 * Collects per-item history deletion outcomes and derives overall success, the failed items and a
 * summary message from them.
 */
namespace MelveVia.Grpc.Common.Models;

public class DeleteMigrationHistoryResult
{
    public List<DeleteMigrationHistoryItemResult> DeletedHistoryItems { get; set; }

    public DeleteMigrationHistoryResult()
    {
        DeletedHistoryItems = [];
    }

    /// <summary>
    /// True when no item failed, which includes an empty list.
    /// </summary>
    public bool CompletedSuccessFully
	{
		get
		{
			return !DeletedHistoryItems.Exists(x => x.Success == false);
		}
	}

	public IEnumerable<DeleteMigrationHistoryItemResult> FailedItems => DeletedHistoryItems.Where(x => x.Success == false);

	public string AuditErrorMessage => $"{FailedItems.Count()} of {DeletedHistoryItems.Count} couldn't be deleted from Google Drive";
}
