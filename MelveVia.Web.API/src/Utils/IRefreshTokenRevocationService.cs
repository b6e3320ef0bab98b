/*
 * Declares asynchronous revocation of a user's active tokens with a reason, returning an int.
 */
namespace MelveVia.Web.API.Utils;

public interface IRefreshTokenRevocationService
{
    Task<int> RevokeActiveTokensAsync(Guid userId, string reason);
}
