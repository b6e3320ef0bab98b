namespace MelveVia.Migrate.Migration.Google.Coop;

/// <summary>
/// Chooses what happens to an ACL entry when the destination user is resolved.
/// </summary>
public enum CoopAclAction
{
    UseDestination = 0,
    Skip = 1,
    Fail = 2
}

/// <summary>
/// Unavailable is distinct from NoMapping, separating a failed lookup from a missing mapping.
/// </summary>
public enum CoopResolutionStatus
{
    Mapped = 0,
    NoMapping = 1,
    Unavailable = 2
}

public interface ICoopDestinationUserResolver
{
    CoopDestinationUserResolution ResolveDestinationUser(string backendServiceUrl, long tenantId, string identifier);
}
