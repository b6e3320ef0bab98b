/*
 * Per-space deletion outcomes, with the failures and a summary message derived from them.
 */
namespace MelveVia.Grpc.Common.Models;

public class DeleteGoogleSpaceResult
{
	public List<DeleteGoogleSpaceItemResult> DeletedSpaces { get; set; } = new();

	/// <summary>
	/// Recomputed from DeletedSpaces on every read.
	/// </summary>
	public IEnumerable<DeleteGoogleSpaceItemResult> FailedItems => DeletedSpaces.Where(x => x.Success == false);

	public string AuditErrorMessage => $"{FailedItems.Count()} of {DeletedSpaces.Count} couldn't be deleted from Google Drive";
}
