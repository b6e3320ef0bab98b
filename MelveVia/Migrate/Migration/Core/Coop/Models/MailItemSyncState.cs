/*
 * Holds the sync record for one mail message or folder, keyed by an Id built from job id, item
 * kind and item id. Three factory methods fill in a record. The first is for a message taken over
 * during the initial sync: it gets status 3 and expires 30 days after creation. The other two are
 * for a failed message or folder: they get status 4, carry the error text in Details and use
 * DateTime.MaxValue as expiry. Every factory uses the fixed job id "InitialSync" and stamps queued
 * and completed time with the same UTC moment.
 */
namespace MelveVia.Migrate.Migration.Core.Coop.Models;

public class MailItemSyncState
{
    public const string InitialSyncJobId = "InitialSync";
    private string _id = string.Empty;
    /// <summary>
    /// Same text as InitialSyncJobId but written as a literal, so a change to the constant must be
    /// repeated here to keep the defaults aligned.
    /// </summary>
    private string _jobId = "InitialSync";
    /// <summary>
    /// GenerateId writes 0 as "Message" and every other value as "Folder"; the factories only ever
    /// set 0 or 1.
    /// </summary>
    private int _itemType;
    private string _itemId = string.Empty;
    private string _sourceId = string.Empty;
    private string _targetId = string.Empty;
    private string _userId = string.Empty;
    /// <summary>
    /// Operation type 1 and status 3 match what CreateForInitialSyncMessage sets, so a record built
    /// with the parameterless constructor starts in the same state.
    /// </summary>
    private int _operationType = 1;
    private int _status = 3;
    private DateTime _queuedAtUtc;
    private DateTime? _completedAtUtc;
    private DateTime _expireAt;
    private string _importName = string.Empty;
    private string _syncId = string.Empty;
    private string? _displayName;
    private DateTime? _receivedDateTime;
    private string? _details;

    public MailItemSyncState()
    {
    }

    public string Id
    {
        get => _id;
        set => _id = value;
    }

    public string JobId
    {
        get => _jobId;
        set => _jobId = value;
    }

    public int ItemType
    {
        get => _itemType;
        set => _itemType = value;
    }

    public string ItemId
    {
        get => _itemId;
        set => _itemId = value;
    }

    public string SourceId
    {
        get => _sourceId;
        set => _sourceId = value;
    }

    public string TargetId
    {
        get => _targetId;
        set => _targetId = value;
    }

    public string UserId
    {
        get => _userId;
        set => _userId = value;
    }

    public int OperationType
    {
        get => _operationType;
        set => _operationType = value;
    }

    public int Status
    {
        get => _status;
        set => _status = value;
    }

    public DateTime QueuedAtUtc
    {
        get => _queuedAtUtc;
        set => _queuedAtUtc = value;
    }

    public DateTime? CompletedAtUtc
    {
        get => _completedAtUtc;
        set => _completedAtUtc = value;
    }

    public DateTime ExpireAt
    {
        get => _expireAt;
        set => _expireAt = value;
    }

    public string ImportName
    {
        get => _importName;
        set => _importName = value;
    }

    /// <summary>
    /// Der SyncId zum Zeitpunkt als diese Nachricht synchronisiert wurde.
    /// </summary>
    public string SyncId
    {
        get => _syncId;
        set => _syncId = value;
    }

    /// <summary>Anzeigename der Nachricht (Subject)</summary>
    public string? DisplayName
    {
        get => _displayName;
        set => _displayName = value;
    }

    /// <summary>Empfangszeitpunkt (ReceivedDateTime)</summary>
    public DateTime? ReceivedDateTime
    {
        get => _receivedDateTime;
        set => _receivedDateTime = value;
    }

    /// <summary>Fehlermeldung bei Status Failed, sonst null</summary>
    public string? Details
    {
        get => _details;
        set => _details = value;
    }

    /// <summary>
    /// Example: ("InitialSync", 0, "abc") gives "InitialSync_Message_abc"; itemType 1 or 7 would
    /// both give "InitialSync_Folder_abc". The id is inserted unchanged, so an id that itself
    /// contains underscores is not escaped.
    /// </summary>
    public static string GenerateId(string jobId, int itemType, string itemId)
    {
        return $"{jobId}_{(itemType == 0 ? "Message" : "Folder")}_{itemId}";
    }

    public static MailItemSyncState CreateForInitialSyncMessage(
        string userId,
        string importName,
        string internetMessageId,
        string sourceId,
        string? targetId = null,
        string? syncId = null,
        string? displayName = null,
        DateTime? receivedDateTime = null)
    {
        // UtcNow is read once, so QueuedAtUtc and CompletedAtUtc are equal and ExpireAt is exactly
        // 30 days after them.
        var now = DateTime.UtcNow;
        return new MailItemSyncState
        {
            Id = GenerateId(InitialSyncJobId, 0, internetMessageId),
            JobId = InitialSyncJobId,
            ItemType = 0,
            ItemId = internetMessageId,
            SourceId = sourceId,
            TargetId = targetId ?? string.Empty,
            UserId = userId,
            ImportName = importName ?? string.Empty,
            SyncId = syncId ?? string.Empty,
            DisplayName = displayName,
            ReceivedDateTime = receivedDateTime,
            OperationType = 1,
            Status = 3,
            QueuedAtUtc = now,
            CompletedAtUtc = now,
            ExpireAt = now.AddDays(30),
        };
    }

    /// <summary>
    /// Erstellt einen Failed-Eintrag fuer eine fehlgeschlagene Nachricht (kein TTL).
    /// </summary>
    public static MailItemSyncState CreateForFailedMessage(
        string userId,
        string importName,
        string messageId,
        string sourceId,
        string? syncId = null,
        string? displayName = null,
        DateTime? receivedDateTime = null,
        string? errorMessage = null)
    {
        // Empty strings are rejected too, not only null, and both cases raise
        // ArgumentNullException.
        if (string.IsNullOrEmpty(userId)) throw new ArgumentNullException(nameof(userId));
        if (string.IsNullOrEmpty(importName)) throw new ArgumentNullException(nameof(importName));
        // Only one of messageId and sourceId needs a value; the exception is thrown only when both
        // are null or empty.
        if (string.IsNullOrEmpty(messageId) && string.IsNullOrEmpty(sourceId))
            throw new ArgumentException("messageId or sourceId must be set");

        var now = DateTime.UtcNow;
        // messageId wins when present. Example: messageId "" and sourceId "s1" give Id
        // "InitialSync_Message_s1".
        var id = !string.IsNullOrEmpty(messageId) ? messageId : sourceId;

        return new MailItemSyncState
        {
            Id = GenerateId(InitialSyncJobId, 0, id!),
            JobId = InitialSyncJobId,
            ItemType = 0,
            ItemId = messageId ?? string.Empty,
            SourceId = sourceId ?? string.Empty,
            UserId = userId,
            ImportName = importName,
            SyncId = syncId ?? string.Empty,
            DisplayName = displayName,
            ReceivedDateTime = receivedDateTime,
            Details = errorMessage,
            OperationType = 1,
            Status = 4,
            QueuedAtUtc = now,
            CompletedAtUtc = now,
            ExpireAt = DateTime.MaxValue,
        };
    }

    /// <summary>
    /// Erstellt einen Failed-Eintrag fuer einen fehlgeschlagenen Ordner (kein TTL).
    /// </summary>
    public static MailItemSyncState CreateForFailedFolder(
        string userId,
        string importName,
        string folderId,
        string displayName,
        string? syncId = null,
        string? errorMessage = null)
    {
        if (string.IsNullOrEmpty(userId)) throw new ArgumentNullException(nameof(userId));
        if (string.IsNullOrEmpty(importName)) throw new ArgumentNullException(nameof(importName));
        // folderId fills Id, ItemId and SourceId alike, so it must be present. Example: "f1" gives
        // Id "InitialSync_Folder_f1".
        if (string.IsNullOrEmpty(folderId)) throw new ArgumentNullException(nameof(folderId));

        var now = DateTime.UtcNow;
        return new MailItemSyncState
        {
            Id = GenerateId(InitialSyncJobId, 1, folderId),
            JobId = InitialSyncJobId,
            ItemType = 1,
            ItemId = folderId,
            SourceId = folderId,
            UserId = userId,
            ImportName = importName,
            SyncId = syncId ?? string.Empty,
            DisplayName = displayName,
            Details = errorMessage,
            OperationType = 1,
            Status = 4,
            QueuedAtUtc = now,
            CompletedAtUtc = now,
            ExpireAt = DateTime.MaxValue,
        };
    }
}
