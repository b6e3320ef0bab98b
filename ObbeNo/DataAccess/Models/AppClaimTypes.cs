using System.Security.Claims;

namespace ObbeNo.DataAccess.Models;

/// <summary>
/// The claim types under which the portal's tokens carry the user id and the user's role; they
/// are the ones the web API's user-info middleware reads.
/// </summary>
public static class AppClaimTypes
{
    public const string UserId = ClaimTypes.Sid;

    public const string Role = ClaimTypes.Role;
}
