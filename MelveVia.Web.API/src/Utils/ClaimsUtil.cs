/*
 * Builds the claim list for a user session. The user id, customer id and session id each appear
 * twice as strings: once under fixed claim types, and again under NameIdentifier and the
 * CredentialClaimTypes names.
 */
using System.Security.Claims;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;

namespace MelveVia.Web.API.Utils;

public static class ClaimsUtil
{
    public static List<Claim> GenerateClaims(UserEntry user, Guid sessionId)
    {
        return new List<Claim>
        {
            new(e.sp(1650941805), user.Id.ToString()),
            new(e.sp(1650941812), user.CustomerId.ToString()),
            new(e.sp(1650941767), sessionId.ToString()),
            // The claims the bearer events, the claims transformation and the user-info
            // middleware read.
            new(ClaimTypes.NameIdentifier, user.Id.ToString()),
            new(CredentialClaimTypes.UserId, user.Id.ToString()),
            new(CredentialClaimTypes.CustomerId, user.CustomerId.ToString()),
            new(CredentialClaimTypes.SessionId, sessionId.ToString())
        };
    }
}
