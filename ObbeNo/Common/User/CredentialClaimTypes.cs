using System.Security.Claims;

namespace ObbeNo.Common.User;

/// <summary>
/// The claim types under which a portal token carries the user, the user's customer and the
/// log-in session; the web API's user-info middleware reads the same ones.
/// </summary>
public static class CredentialClaimTypes
{
    public const string UserId = ClaimTypes.Sid;

    public const string CustomerId = ClaimTypes.GroupSid;

    public const string SessionId = ClaimTypes.PrimarySid;
}
