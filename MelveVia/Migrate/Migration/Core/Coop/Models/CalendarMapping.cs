using System;
using MessagePack;

namespace MelveVia.Migrate.Migration.Core.Coop.Models;

/// <summary>
/// Maps source Microsoft Calendar to destination Google Calendar during CMS migration.
/// Tracks delta sync tokens and group-to-calendar mappings for resumable migration.
/// </summary>
public class CalendarMapping
{
    /// <summary>
    /// Fields start empty rather than null, so string properties read as empty on a fresh or partly
    /// filled record.
    /// </summary>
    private string _id = String.Empty;
    private string _userId = String.Empty;
    private string _sourceCalendarId = String.Empty;
    private string _destinationCalendarId = String.Empty;
    private string _displayName = String.Empty;
    private bool _isPrimary;
    private DateTime _lastUpdated;
    private string _importName = String.Empty;
    private string _deltaLink = String.Empty;
    private string _tokenValue = String.Empty;
    private string _permissions = String.Empty;
    private DateTime? _deltaWindowEnd;

    /// <summary>
    /// Parameterless constructor for object initializers and deserializers.
    /// </summary>
    public CalendarMapping()
    {

    }

    /// <summary>
    /// Unique identifier: "{userId}_{sourceCalendarId}"
    /// </summary>
    public string Id { get => _id; set => _id = value; }

    /// <summary>
    /// Source user ID (Google or MSG' account)
    /// </summary>
    public string UserId { get => _userId; set => _userId = value; }

    /// <summary>
    /// Source Microsoft Calendar/Group calendar ID
    /// </summary>
    public string SourceCalendarId { get => _sourceCalendarId; set => _sourceCalendarId = value; }

    /// <summary>
    /// Destination calendar ID (Google calendar or group)
    /// </summary>
    public string DestinationCalendarId { get => _destinationCalendarId; set => _destinationCalendarId = value; }

    /// <summary>
    /// Source calendar/group display name for logging and conflict resolution
    /// </summary>
    public string DisplayName { get => _displayName; set => _displayName = value; }

    /// <summary>
    /// Whether this calendar is the user's primary calendar
    /// </summary>
    public bool IsPrimary { get => _isPrimary; set => _isPrimary = value; }

    /// <summary>
    /// Last time this mapping was updated
    /// </summary>
    public DateTime LastUpdated { get => _lastUpdated; set => _lastUpdated = value; }

    /// <summary>
    /// Import batch name for ownership tracking (which migration project owns this mapping)
    /// </summary>
    public string ImportName { get => _importName; set => _importName = value; }

    /// <summary>
    /// Delta link URL for efficient change tracking (incremental sync)
    /// </summary>
    public string DeltaLink { get => _deltaLink; set => _deltaLink = value; }

    /// <summary>
    /// Token value from delta link (extracted for quick access)
    /// </summary>
    public string TokenValue { get => _tokenValue; set => _tokenValue = value; }

    /// <summary>
    /// Permission level: read, write, owner
    /// </summary>
    public string Permissions { get => _permissions; set => _permissions = value; }

    /// <summary>
    /// Large event delta window end date (for >2MB events that need time-windowed sync)
    /// </summary>
    public DateTime? DeltaWindowEnd { get => _deltaWindowEnd; set => _deltaWindowEnd = value; }

    /// <summary>
    /// Generate composite ID from user and source calendar identifiers
    /// </summary>
    public static string GenerateId(string userId, string sourceCalendarId)
    {
        if (string.IsNullOrEmpty(userId))
            throw new ArgumentNullException(nameof(userId), "User ID cannot be null or empty.");
        if (string.IsNullOrEmpty(sourceCalendarId))
            throw new ArgumentNullException(nameof(sourceCalendarId), "Source calendar ID cannot be null or empty.");

        return $"{userId}_{sourceCalendarId}";
    }

    /// <summary>
    /// Builds a mapping with its composite id and the current time as LastUpdated; null texts
    /// are kept as empty strings.
    /// </summary>
    public static CalendarMapping Create(
        string userId,
        string sourceCalendarId,
        string destinationCalendarId,
        bool isPrimary = false,
        string deltaLink = null,
        string tokenValue = null,
        string permissions = null,
        DateTime? deltaWindowEnd = null)
    {
        return new CalendarMapping
        {
            Id = GenerateId(userId, sourceCalendarId),
            UserId = userId,
            SourceCalendarId = sourceCalendarId,
            DestinationCalendarId = destinationCalendarId,
            IsPrimary = isPrimary,
            DeltaLink = deltaLink ?? string.Empty,
            TokenValue = tokenValue ?? string.Empty,
            Permissions = permissions ?? string.Empty,
            DeltaWindowEnd = deltaWindowEnd,
            LastUpdated = DateTime.UtcNow
        };
    }
}
