using MessagePack;

namespace MelveVia.Migrate.Migration.Core.Coop;

/// <summary>
/// Outcome of creating or fetching a destination folder, carrying both the legacy status code and
/// the rule for whether a label slot was used.
/// </summary>
public class FolderOperationResult
{
    private bool _success;
    private bool _created;
    private string _destinationId;
    private string _actualLabelPath;
    private string _errorMessage;
    private List<string> _deletedChildLabelIds;
    private int _affectedMessageCount;

    /// <summary>
    /// Whether the operation was successful
    /// </summary>
    public bool Success{get=>_success;set=>_success=value;}

    /// <summary>
    /// Whether the folder was created (true) or already existed (false)
    /// </summary>
    public bool Created{get=>_created;set=>_created=value;}

    /// <summary>
    /// The destination folder ID (normal Gmail label or virtual folder ID)
    /// </summary>
    public string? DestinationId{get=>_destinationId;set=>_destinationId=value;}

    /// <summary>
    /// The actual label path used (may differ from requested path for virtual folders)
    /// Example: "Inbox" for batch overflow vs "Inbox/Subfolder" for normal labels
    /// Used for storing correct parent references in virtual folder labels
    /// </summary>
    public string? ActualLabelPath{get=>_actualLabelPath;set=>_actualLabelPath=value;}

    /// <summary>
    /// Error message if the operation failed
    /// </summary>
    public string? ErrorMessage{get=>_errorMessage;set=>_errorMessage=value;}

    /// <summary>
    /// List of deleted child label IDs (when overwriting existing folder)
    /// </summary>
    public List<string> DeletedChildLabelIds{get=>_deletedChildLabelIds;set=>_deletedChildLabelIds=value;}

    /// <summary>
    /// Number of messages affected by the operation
    /// </summary>
    public int AffectedMessageCount{get=>_affectedMessageCount;set=>_affectedMessageCount=value;}

    /// <summary>
    /// Create a successful result for folder creation/get
    /// </summary>
    public static FolderOperationResult Succeeded(
        string? destinationId = null,
        List<string>? deletedChildLabelIds = null,
        int affectedMessageCount = 0,
        string? actualLabelPath = null,
        bool created = true)
    {
        // DeletedChildLabelIds is never null on success, so callers can enumerate it without a
        // check.
        return new FolderOperationResult
        {
            Success = true,
            Created = created,
            DestinationId = destinationId,
            DeletedChildLabelIds = deletedChildLabelIds ?? new List<string>(),
            AffectedMessageCount = affectedMessageCount,
            ActualLabelPath = actualLabelPath
        };
    }

    /// <summary>
    /// Create a failed result
    /// </summary>
    public static FolderOperationResult Failed(string errorMessage)
    {
        // On failure DeletedChildLabelIds stays null and Created stays false. Check Success before
        // reading the list.
        return new FolderOperationResult
        {
            Success = false,
            ErrorMessage = errorMessage
        };
    }

    /// <summary>
    /// Convert to legacy ImportResult code format
    /// 200 = created new folder, 201 = existing folder, 500 = failure
    /// </summary>
    public int ToImportResultCode()
    {
        // Failure is tested first, so a failed result returns 500 whatever Created holds.
        if (!Success) return 500;
        if (Created) return 200;
        return 201; // Existing folder
    }

    /// <summary>
    /// Whether a label slot was consumed (only when success)
    /// Failed operations must NOT consume label budget to prevent phantom allocations
    /// </summary>
    public bool ConsumesLabelBudget()
    {
        return Success;
    }

    /// <summary>
    /// Implicit conversion to bool for backward compatibility
    /// </summary>
    public static implicit operator bool(FolderOperationResult result) => result?.Success ?? false;

    /// <summary>
    /// Implicit conversion from bool for backward compatibility
    /// </summary>
    public static implicit operator FolderOperationResult(bool success)
    {
        return new FolderOperationResult
        {
            Success = success,
            Created = success,
            DeletedChildLabelIds = success ? new List<string>() : null
        };
    }
}
