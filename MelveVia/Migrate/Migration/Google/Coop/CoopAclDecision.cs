namespace MelveVia.Migrate.Migration.Google.Coop;

/// <summary>
/// Decides how an ACL entry is handled from the outcome of its Coop destination user resolution.
/// </summary>
public static class CoopAclDecision
{
    /// <summary>
    /// Returns the action to take for the given resolution status.
    /// </summary>
    /// <param name="status">Resolution status of the source user.</param>
    /// <returns>The action to take for the ACL entry.</returns>
    public static CoopAclAction Decide(CoopResolutionStatus status)
    {
        // Anything other than Mapped or NoMapping, including Unavailable and any status added
        // later, fails the entry instead of silently skipping it.
        switch (status)
        {
            case CoopResolutionStatus.Mapped:
                return CoopAclAction.UseDestination;
            case CoopResolutionStatus.NoMapping:
                return CoopAclAction.Skip;
            default:
                return CoopAclAction.Fail;
        }
    }
}
