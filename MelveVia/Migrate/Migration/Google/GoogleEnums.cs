namespace MelveVia.Migrate.Migration.Google;

/// <summary>
/// Chooses what a lookup does when nothing is found: return a default, throw, or return null.
/// </summary>
public enum ReturnBehaviour
{
    Default = 0,
    Throw = 1,
    Null = 2,

    // Another spelling that callers use for the value above.
    ThrowWithDetails = Throw
}

public enum ScopeMessageType
{
    Unknown = 0,
    Mail = 1
}

public enum SharedDrivePermissionTarget
{
    ItemOnly = 0,
    RootOnly = 1,
    RootAndFolder = 2,
    None = 3
}

/// <summary>
/// Exists is zero, so an uninitialised value reads as an existing user.
/// </summary>
public enum UserCheckState
{
    Exists = 0,
    DoesNotExist = 1,
    Suspended = 2,
    NonPrimary = 3,
    BadDomain = 4,
    Error = 5,
    Services = 6,
    Archived = 7,
    // The states that 005's item-state check names: an absent user, and the failures of the check itself.
    NotExists = DoesNotExist,
    TaskAuthenticationError = 8,
    InsufficientScopeError = 9,
    GroupError = 10,
    InvalidCredentials = 11
}

/// <summary>
/// Reports running counts of users, groups and group members obtained so far.
/// </summary>
public delegate void UsersObtainedHandler(string userId, long usersObtained, long groupsObtained, long groupMembersObtained);
