using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.MigrationReadiness.Validators;

/// <summary>
/// The groups of a readiness scan's tests (<c>MigrationReadinessTestEntry.ValidatorType</c>), in
/// the order the portal shows them; each member's title is the text of <c>HR_</c> + its
/// <c>LocalizationAttribute</c>'s key.
/// </summary>
public enum ValidatorType
{
    /// <summary>
    /// The batch's settings that the engine marks for the readiness check, and settings that
    /// conflict.
    /// </summary>
    [Localization("ReadinessSettings")]
    Settings,

    /// <summary>
    /// The users and groups read from the source and the destination.
    /// </summary>
    [Localization("ReadinessDomainData")]
    DomainData,

    /// <summary>
    /// The batch's user list against the users read.
    /// </summary>
    [Localization("ReadinessUserList")]
    UserList,

    /// <summary>
    /// The source's users and groups found at the destination.
    /// </summary>
    [Localization("ReadinessUsersAndGroups")]
    UsersAndGroups,

    /// <summary>
    /// Google Drive's external sharing and sharing policies.
    /// </summary>
    [Localization("ReadinessDriveSharing")]
    DriveSharing
}
