/*
 * Declares token creation: an access token and a hub access token built from claims, each returned
 * with an ExpiresIn value, and a refresh token tied to a session id.
 */
using ObbeNo.DataAccess.Models;
using System.Security.Claims;

namespace MelveVia.Web.API.Utils;

public interface IJwtUtils
{
    (string TokenString, int ExpiresIn) GenerateAccessToken(List<Claim> claims);

    (string TokenString, int ExpiresIn) GenerateHubAccessToken(IEnumerable<Claim> userClaims);

    RefreshToken GenerateRefreshToken(Guid sessionId);
}
