using ObbeNo.DataAccess.Models;
using System.Security.Claims;

namespace MelveVia.Web.API.Utils;

public interface IJwtUtils
{
    (string AccessToken, int ExpiryTime) GenerateAccessToken(List<Claim> claims);

    (string AccessToken, int ExpiryTime) GenerateHubAccessToken(IEnumerable<Claim> userClaims);

    /// <summary>
    /// Each refresh token is tied to a session id.
    /// </summary>
    RefreshToken GenerateRefreshToken(Guid sessionId);
}
