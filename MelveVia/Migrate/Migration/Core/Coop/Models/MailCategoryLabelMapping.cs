using System;
using MessagePack;

namespace MelveVia.Migrate.Migration.Core.Coop.Models;

/// <summary>
/// Maps source Google Mail category to destination Gmail label (virtual or dedicated).
/// </summary>
public class MailCategoryLabelMapping
{
    /// <summary>
    /// Unlike CalendarMapping and MailDeltaToken, these fields start null, so unset strings read as
    /// null.
    /// </summary>
    private string _id;
    private string _userId;
    private string _categoryName;
    private string _sourceCategoryId;
    private string _destinationLabelId;
    private DateTime _lastUpdated;
    private bool _isVirtual;
    private int _priorityScore;
    private int _messageCount;
    private string _importName;

    /// <summary>
    /// Parameterless constructor for object initializers and deserializers.
    /// </summary>
    public MailCategoryLabelMapping()
    {

    }

    /// <summary>
    /// Unique identifier: "{userId}_{categoryName}"
    /// </summary>
    public string Id { get => _id; set => _id = value; }

    /// <summary>
    /// Source user ID (Google or MSG account)
    /// </summary>
    public string UserId { get => _userId; set => _userId = value; }

    /// <summary>
    /// Source Google Mail category
    /// </summary>
    public string CategoryName { get => _categoryName; set => _categoryName = value; }

    /// <summary>
    /// Source Gmail category label ID
    /// </summary>
    public string SourceCategoryId { get => _sourceCategoryId; set => _sourceCategoryId = value; }

    /// <summary>
    /// Destination Gmail label ID where messages will be tagged
    /// </summary>
    public string DestinationLabelId { get => _destinationLabelId; set => _destinationLabelId = value; }

    /// <summary>
    /// Last time this mapping was updated
    /// </summary>
    public DateTime LastUpdated { get => _lastUpdated; set => _lastUpdated = value; }

    /// <summary>
    /// Whether this is a virtual folder label (beyond the label quota)
    /// </summary>
    public bool IsVirtual { get => _isVirtual; set => _isVirtual = value; }

    /// <summary>
    /// Priority score for label assignment (higher = create label if quota allows)
    /// </summary>
    public int PriorityScore { get => _priorityScore; set => _priorityScore = value; }

    /// <summary>
    /// Number of messages in this category (for metrics tracking)
    /// </summary>
    public int MessageCount { get => _messageCount; set => _messageCount = value; }

    /// <summary>
    /// Import batch name for ownership tracking (which migration project owns this mapping)
    /// </summary>
    public string ImportName { get => _importName; set => _importName = value; }

    /// <summary>
    /// Generate composite ID from user and category identifiers
    /// </summary>
    public static string GenerateId(string userId, string categoryName)
    {
        return $"{userId}_{categoryName}";
    }

    /// <summary>
    /// Builds a mapping with its composite id and the current time as LastUpdated.
    /// </summary>
    public static MailCategoryLabelMapping Create(
        string userId,
        string sourceCategoryId,
        string categoryName,
        string destinationLabelId,
        bool isVirtual = false,
        int priorityScore = 0)
    {
        return new MailCategoryLabelMapping
        {
            Id = GenerateId(userId, categoryName),
            UserId = userId,
            SourceCategoryId = sourceCategoryId,
            CategoryName = categoryName,
            DestinationLabelId = destinationLabelId,
            IsVirtual = isVirtual,
            PriorityScore = priorityScore,
            LastUpdated = DateTime.UtcNow
        };
    }
}
