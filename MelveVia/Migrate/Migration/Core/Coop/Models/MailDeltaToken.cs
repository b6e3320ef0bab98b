using System;
using MessagePack;

namespace MelveVia.Migrate.Migration.Core.Coop.Models;

/// <summary>
/// Stores MS Graph delta link for incremental sync per folder.
/// CRITICAL for hybrid sync strategy - never lose delta tokens.
/// </summary>
public class MailDeltaToken
{
    /// <summary>
    /// Defaults to empty strings so no property reads as null before it is assigned.
    /// </summary>
    private string _id = String.Empty;
    private string _userId = String.Empty;
    private string _folderId = String.Empty;
    private string _tokenValue = String.Empty;
    private string _tokenType = String.Empty;
    private string _deltaLink = String.Empty;
    private DateTime _lastUpdated;
    private string _importName = String.Empty;

    /// <summary>
    /// Parameterless constructor for object initializers and deserializers.
    /// </summary>
    public MailDeltaToken()
    {

    }

    /// <summary>
    /// Unique identifier: "{userId}_{folderId}_{tokenType}"
    /// </summary>
    public string Id { get => _id; set => _id = value; }

    /// <summary>
    /// Source user ID (MS Graph account)
    /// </summary>
    public string UserId { get => _userId; set => _userId = value; }

    /// <summary>
    /// Source folder ID (MS Graph folder)
    /// </summary>
    public string FolderId { get => _folderId; set => _folderId = value; }

    /// <summary>
    /// Delta link token value (for incremental sync)
    /// </summary>
    public string TokenValue { get => _tokenValue; set => _tokenValue = value; }

    /// <summary>
    /// Token type: "delta" for full delta, "windowed" for special cases
    /// </summary>
    public string TokenType { get => _tokenType; set => _tokenType = value; }

    /// <summary>
    /// Full delta link URL for MS Graph API
    /// </summary>
    public string DeltaLink { get => _deltaLink; set => _deltaLink = value; }

    /// <summary>
    /// Last time this token was updated
    /// </summary>
    public DateTime LastUpdated { get => _lastUpdated; set => _lastUpdated = value; }

    /// <summary>
    /// Import batch name for ownership tracking (which migration project owns this mapping)
    /// </summary>
    public string ImportName { get => _importName; set => _importName = value; }

    /// <summary>
    /// Generate composite ID from user, folder, and token type identifiers
    /// </summary>
    public static string GenerateId(string userId, string folderId, string tokenType)
    {
        if (string.IsNullOrEmpty(userId))
            throw new ArgumentNullException(nameof(userId), "User ID cannot be null or empty.");
        if (string.IsNullOrEmpty(folderId))
            throw new ArgumentNullException(nameof(folderId), "Folder ID cannot be null or empty.");
        if (string.IsNullOrEmpty(tokenType))
            throw new ArgumentNullException(nameof(tokenType), "Token type cannot be null or empty.");

        return $"{userId}_{folderId}_{tokenType}";
    }
}
