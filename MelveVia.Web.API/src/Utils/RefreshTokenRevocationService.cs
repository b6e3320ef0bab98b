/*
 * Revokes every active refresh token a user holds, stamping each with the current UTC time and the
 * given reason, and returns how many were revoked. Loading the user with its tokens lets all
 * changes be tracked and written in one SaveChangesAsync call.
 */
using Microsoft.EntityFrameworkCore;
using ObbeNo.DataAccess.Repositories;

namespace MelveVia.Web.API.Utils
{
    public class RefreshTokenRevocationService : IRefreshTokenRevocationService
    {
        private readonly AppDbContext _context;
        private readonly ILogger<RefreshTokenRevocationService> _logger;

        public RefreshTokenRevocationService(AppDbContext context, ILogger<RefreshTokenRevocationService> logger)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<int> RevokeActiveTokensAsync(Guid userId, string reason)
        {
            var user = await _context.Users
                .Include(u => u.RefreshTokens)
                .SingleOrDefaultAsync(u => u.Id == userId);

            // An unknown user id returns 0, the same result as a user with no active tokens.
            if (user is null)
            {
                return 0;
            }

            // ToList fixes the set before the loop changes it and supplies the returned count.
            var activeTokens = user.RefreshTokens
                .Where(token => token.IsActive)
                .ToList();

            foreach (var activeToken in activeTokens)
            {
                activeToken.Revoked = DateTime.UtcNow;
                activeToken.ReasonRevoked = reason;
            }

            // Nothing is saved or logged when no token was active.
            if (activeTokens.Count > 0)
            {
                await _context.SaveChangesAsync();
                _logger.LogInformation(
                    "Revoked {Count} active refresh tokens for user {UserId}. Reason: {Reason}",
                    activeTokens.Count,
                    userId,
                    reason);
            }

            return activeTokens.Count;
        }
    }
}
