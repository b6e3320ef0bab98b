using System.Collections.Generic;
using Google.Apis.HangoutsChat.v1.Data;

namespace MelveVia.Migrate.Migration.Google.Import.Spaces;

/// <summary>
/// Custom update request for space permission-only updates.
/// This bypasses Google's SDK which incorrectly adds update_masks for all writable properties.
/// </summary>
public class PermissionOnlyUpdateRequest
{
    /// <summary>
    /// The space object containing the permission settings to update.
    /// </summary>
    public Space Space { get; set; }

    /// <summary>
    /// The specific fields that should be updated (e.g., permissionSettings, externalUserAllowed).
    /// </summary>
    public List<string> UpdateMask { get; set; } = new List<string>();

    /// <summary>
    /// Gets the update mask as a comma-separated string for the query parameter.
    /// </summary>
    public string UpdateMaskString { get; set; } = string.Empty;

    /// <summary>
    /// Determines if this request has any updates to perform.
    /// </summary>
    public bool HasUpdates => UpdateMask != null && UpdateMask.Count > 0;
}
