using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MelveVia.Migrate.Common;
using MelveVia.Grpc.Common.Models;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories;

using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using MelveVia.Web.API.Utils;

namespace MelveVia.Web.API.Helpers.ControllerHelpers
{
    /// <summary>
    /// Holds no state of its own beyond the injected services; the only state shared between
    /// instances is the static lock table.
    /// </summary>
    public class AuthHelper : IAuthHelper
    {
        private readonly UserManager<UserEntry>             _userManager;
        private readonly IJwtUtils                          _jwtUtils;
        /// <summary>
        /// Tracked context: tokens are edited on loaded UserEntry graphs and written by
        /// SaveChangesAsync, so loads that lead to a save use tracking queries and read-only checks
        /// use AsNoTracking.
        /// </summary>
        private readonly AppDbContext                       _context;
        private readonly RoleManager<IdentityRole<Guid>>    _roleManager;
        private readonly IConfiguration                     _config;
        private readonly SignInManager<UserEntry>           _signInManager;
        private readonly ILogger<AuthHelper>                _logger;
        private readonly IUserInfoProvider                  _userInfoProvider;

        // Per-user locks that serialize refresh token rotation for the same user.
        private static readonly ConcurrentDictionary<Guid, SemaphoreSlim> _userSessionLocks
            = new ConcurrentDictionary<Guid, SemaphoreSlim>();

        // How long a rotated refresh token still yields its replacement: long enough for refreshes
        // racing with the same token, not for one presented again later.
        private const int RefreshTokenGracePeriodMinutes = 1;

        /// <summary>
        /// Every dependency is required; a null one fails at construction with
        /// ArgumentNullException rather than at first use.
        /// </summary>
        public AuthHelper(
            UserManager<UserEntry> userManager,
            IJwtUtils jwtUtils,
            AppDbContext context,
            RoleManager<IdentityRole<Guid>> roleManager,
            IConfiguration config,
            SignInManager<UserEntry> signInManager,
            ILogger<AuthHelper> logger,
            IUserInfoProvider userInfoProvider)
        {
            _userManager        = userManager ?? throw new ArgumentNullException(nameof(userManager));
            _jwtUtils           = jwtUtils ?? throw new ArgumentNullException(nameof(jwtUtils));
            _context            = context ?? throw new ArgumentNullException(nameof(context));
            _roleManager        = roleManager ?? throw new ArgumentNullException(nameof(roleManager));
            _config             = config ?? throw new ArgumentNullException(nameof(config));
            _signInManager      = signInManager ?? throw new ArgumentNullException(nameof(signInManager));
            _logger             = logger ?? throw new ArgumentNullException(nameof(logger));
            _userInfoProvider   = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
        }

        /// <summary>
        /// Authenticate user with username and password.
        /// </summary>
        public async Task<AuthResponse> Authenticate(string userName, string password, string ipAddress, string userAgent)
        {
            // All four inputs are required, including client IP and user agent, which end up in
            // the user context built at the end of a successful login.
            ThrowIf.Argument.IsEmpty(userName, nameof(userName));
            ThrowIf.Argument.IsEmpty(password, nameof(password));
            ThrowIf.Argument.IsEmpty(ipAddress, nameof(ipAddress));
            ThrowIf.Argument.IsEmpty(userAgent, nameof(userAgent));

            // Find user
            var user = await _userManager.FindByNameAsync(userName);

            // Check password - wrap in try/catch to handle legacy weak password hashes
            SignInResult signinResult;
            // A FormatException while checking the password is treated as a stored hash in a
            // legacy format. The filter sends it to the legacy path only when a user with a
            // non-empty hash exists; any other failure, including a FormatException that fails the
            // filter, falls to the general catch and becomes a plain login failure.
            try
            {
                // Passing true counts a failure toward Identity lockout. An unknown user name gets
                // SignInResult.Failed without any hash work, so it ends at the same
                // invalid-password response as a wrong password.
                signinResult = user != null 
                    ? await _signInManager.CheckPasswordSignInAsync(user, password, true)
                    : SignInResult.Failed;
            }
            catch (FormatException) when (!string.IsNullOrEmpty(user?.PasswordHash))
            {
                // Legacy password hash detected
                // This user needs to reset their password
                return await HandleWeakPasswordMigrationAsync(user, password);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error during password verification");
                throw new UnauthorizedException(InvalidResponseMessages.UsernameOrLoginInvalid);
            }

            // Lockout, unknown user and wrong password all end with the same
            // UsernameOrLoginInvalid message, so the response does not reveal which case applied.
            if (signinResult.IsLockedOut)
            {
                _logger.LogError("AuthenticateMobile failed for user - lockout.");
                throw new UnauthorizedException(InvalidResponseMessages.UsernameOrLoginInvalid);
            }

            var passwordSucceeded = signinResult.Succeeded;
            if (!passwordSucceeded || user == null)
            {
                _logger.LogError("Authentication failed for user - password is invalid");
                throw new UnauthorizedException(InvalidResponseMessages.UsernameOrLoginInvalid);
            }

            // Generate session ID for this login
            var sessionId = Guid.NewGuid();
            
            // Generate JWT tokens
            var claims = ClaimsUtil.GenerateClaims(user, sessionId);
            // The access token claims and the refresh token both carry sessionId; RefreshToken
            // later rebuilds claims from the stored token's SessionId, so the id survives every
            // rotation.
            var accessTokenTuple = _jwtUtils.GenerateAccessToken(claims); // Access token JWT

            // Generate refresh token (needed for cookie creation by controller)
            var refreshToken = _jwtUtils.GenerateRefreshToken(sessionId);
            user.RefreshTokens.Add(refreshToken);
            
            // Pruning runs after the add, so the new active token is kept while expired tokens and
            // ones revoked more than the grace period ago are dropped in the same save.
            RemoveOldRefreshTokens(user);
            
            _context.Update(user);
            // Saved before the user context is cached and roles are read, so a failure after this
            // point still leaves the new refresh token stored.
            await _context.SaveChangesAsync();
            
            // Cache user context at login
            await CacheUserContextAsync(user, sessionId, ipAddress, userAgent);

            var roles = await _userManager.GetRolesAsync(user);

            return new AuthResponse
            {
                UserId = user.Id,
                UserName = user.UserName,
                FullName = GetUserFullName(user),
                Email = user.Email,
                Role = ParseUserRole(roles),
                Message = "Authenticated!",
                AccessToken = accessTokenTuple.TokenString,
                ExpiresIn = accessTokenTuple.ExpiresIn,
                RefreshToken = refreshToken.Token,        // Needed for cookie creation
                RefreshTokenExpiry = refreshToken.Expires // Needed for cookie creation
            };
        }

        /// <summary>
        /// Establishes a session for an already authenticated principal and issues a new refresh token.
        /// </summary>
        public async Task<AuthResponse> EstablishSession(ClaimsPrincipal principal)
        {
            // The principal must carry a user id claim that parses as a Guid; a missing or
            // malformed claim gives the generic error, not the login error.
            var userIdClaim = principal.FindFirst(CredentialClaimTypes.UserId)?.Value;
            if (string.IsNullOrEmpty(userIdClaim) || !Guid.TryParse(userIdClaim, out var userId))
            {
                throw new UnauthorizedException(InvalidResponseMessages.UnknowErrorTryAgain);
            }
            
            // Loaded with tracking and its RefreshTokens so the added token and the pruning below
            // are saved with the user.
            var user = await _context.Users
                .Include(u => u.RefreshTokens)
                .SingleOrDefaultAsync(u => u.Id == userId);
                
            if (user == null)
            {
                throw new UnauthorizedException(InvalidResponseMessages.UnknowErrorTryAgain);
            }
            
            // Check if user is locked out
            if (user.IsPermanentlyLockedOut())
            {
                _logger.LogWarning("Session establishment failed for locked user {UserId}", user.Id);
                throw new UnauthorizedException(InvalidResponseMessages.UsernameOrLoginInvalid);
            }
            
            // Get session ID from claims or generate new one
            var sessionIdStr = principal.FindFirst(CredentialClaimTypes.SessionId)?.Value;
            Guid sessionId;
            // A session id from the principal is kept, so the new refresh token joins that
            // session; if the claim is absent or not a Guid a new session starts. Example: a
            // principal with no session claim gets a new Guid, and later refreshes carry that id.
            if (!Guid.TryParse(sessionIdStr, out sessionId))
            {
                sessionId = Guid.NewGuid();
            }
            
            // Generate new refresh token for the session
            var newRefreshToken = _jwtUtils.GenerateRefreshToken(sessionId);
            user.RefreshTokens.Add(newRefreshToken);
            
            RemoveOldRefreshTokens(user);
            
            _context.Update(user);
            await _context.SaveChangesAsync();
            
            var roles = await _userManager.GetRolesAsync(user);

            // No access token is issued here: AccessToken and ExpiresIn stay at their defaults,
            // and only the refresh token and its expiry are returned.
            return new AuthResponse
            {
                UserId = user.Id,
                UserName = user.UserName,
                FullName = GetUserFullName(user),
                Email = user.Email,
                Role = ParseUserRole(roles),
                Message = "Session established",
                RefreshToken = newRefreshToken.Token,
                RefreshTokenExpiry = newRefreshToken.Expires
            };
        }

        /// <summary>
        /// Refresh token for user.
        /// Returns new refresh token to be stored in cookie.
        /// </summary>
        public async Task<AuthResponse> RefreshToken(string token)
        {
            ThrowIf.Argument.IsEmpty(token, nameof(token));

            // The owner is found first with a read-only query so the lock can be keyed on the user
            // id before anything is loaded for writing.
            var userId = await GetUserIdByRefreshToken(token);
            // Handled failures in this method return an empty AuthResponse instead of throwing, so
            // callers must inspect its fields to tell success from failure.
            if (userId.GetValueOrDefault() == Guid.Empty)
            {
                _logger.LogInformation("RefreshToken failed - token not found in database");
                return new AuthResponse();
            }

            // One semaphore per user, created on first use and shared by all instances through the
            // static table. Two refreshes for the same user run one after the other, so the second
            // sees the first one's rotation and can take the grace branch; different users do not
            // block each other.
            var sessionLock = _userSessionLocks.GetOrAdd(userId.Value, _ => new SemaphoreSlim(1, 1));
            await sessionLock.WaitAsync();
            try
            {
                return await RotateRefreshTokenAsync();
            }
            finally
            {
                // Released in finally so an exception inside the rotation cannot leave the user's
                // semaphore held and block later refreshes.
                sessionLock.Release();
            }

            // Local function sharing token and userId with the caller; every read and write of the
            // rotation runs inside one transaction.
            async Task<AuthResponse> RotateRefreshTokenAsync()
            {
                await using var transaction = await _context.Database.BeginTransactionAsync();
                try
                {
                    // SingleAsync throws if the user no longer exists since the lookup; the catch
                    // below rolls back and rethrows it.
                    var user = await _context.Users
                        .Include(x => x.RefreshTokens)
                        .SingleAsync(u => u.Id == userId);

                    if (user.IsPermanentlyLockedOut())
                    {
                        _logger.LogWarning("RefreshToken failed for user {UserId} - account is permanently locked out", user.Id);
                        return new AuthResponse();
                    }

                    // SingleOrDefault throws if the same token string appears twice in one user's
                    // list.
                    var refreshToken = user.RefreshTokens.SingleOrDefault(x => x.Token == token);
                    if (refreshToken == null)
                    {
                        _logger.LogTrace("RefreshToken failed - refresh token not found in user's tokens");
                        return new AuthResponse();
                    }

                    RefreshToken? newRefreshToken = null;

                    // Active token - rotate it
                    if (refreshToken.IsActive)
                    {
                        // The replacement keeps the old token's SessionId, and the old token
                        // records the new token string in ReplacedByToken; that link is what the
                        // grace branch follows.
                        newRefreshToken = _jwtUtils.GenerateRefreshToken(refreshToken.SessionId);
                        RevokeRefreshToken(refreshToken, "Replaced by new token", newRefreshToken.Token);
                        user.RefreshTokens.Add(newRefreshToken);
                        _logger.LogTrace("RefreshToken rotated active token");
                    }
                    // Revoked token within grace period - reuse its active replacement
                    else if (refreshToken.IsRevoked && IsWithinGracePeriod(refreshToken))
                    {
                        // Example: token A is rotated to B at 12:00:00. A second request with A at
                        // 12:00:40 is inside the one-minute window, finds B through
                        // ReplacedByToken and, if B is still active, returns B again instead of
                        // making a third token, so both callers hold the same refresh token.
                        if (!string.IsNullOrEmpty(refreshToken.ReplacedByToken))
                        {
                            var replacementToken = user.RefreshTokens.FirstOrDefault(t => t.Token == refreshToken.ReplacedByToken);
                            if (replacementToken != null && replacementToken.IsActive)
                            {
                                newRefreshToken = replacementToken;
                                _logger.LogTrace("RefreshToken using existing grace period replacement token");
                            }
                        }

                        // Reached when the revoked token is inside the window but names no
                        // replacement, or its replacement is missing or no longer active. A token
                        // revoked by RevokeToken has an empty ReplacedByToken, so presenting it
                        // within a minute lands here, and every active refresh token of the user
                        // is revoked.
                        if (newRefreshToken == null)
                        {
                            _logger.LogWarning("RefreshToken revoked without active replacement - invalidating session (potential token reuse)");
                            RevokeAllActiveRefreshTokensForUser(user, "Session invalidated - revoked outside grace period.");
                            RemoveOldRefreshTokens(user);
                            _context.Update(user);
                            await _context.SaveChangesAsync();
                            // Committed explicitly because the early return would otherwise
                            // dispose the transaction uncommitted and lose the revocations.
                            await transaction.CommitAsync();
                            return new AuthResponse();
                        }
                    }
                    // Expired, or revoked without grace - deny
                    else
                    {
                        // These branches only log; the client gets the same empty response for an
                        // expired token, one revoked longer ago than the window, or any other
                        // inactive state.
                        if (refreshToken.IsExpired)
                        {
                            _logger.LogTrace("RefreshToken expired, expiry: {Expires}", refreshToken.Expires);
                        }
                        else if (refreshToken.IsRevoked)
                        {
                            _logger.LogTrace("RefreshToken revoked, revoked at: {Revoked}", refreshToken.Revoked);
                        }
                        else
                        {
                            _logger.LogTrace("RefreshToken failed - token is neither active nor in grace period");
                        }
                        return new AuthResponse();
                    }

                    // Generate new access token
                    var claims = ClaimsUtil.GenerateClaims(user, refreshToken.SessionId);
                    var accessTokenTuple = _jwtUtils.GenerateAccessToken(claims);

                    // Pruning after rotation keeps the just-revoked token, which is inside its
                    // grace window, so a racing request can still find its replacement.
                    RemoveOldRefreshTokens(user);

                    _context.Update(user);
                    await _context.SaveChangesAsync();
                    // Roles are read after the commit and are not part of the transaction.
                    await transaction.CommitAsync();

                    var roles = await _userManager.GetRolesAsync(user);

                    return new AuthResponse
                    {
                        UserId = user.Id,
                        UserName = user.UserName,
                        FullName = GetUserFullName(user),
                        Role = ParseUserRole(roles),
                        Email = user.Email,
                        Message = "Authenticated!",
                        AccessToken = accessTokenTuple.TokenString,
                        ExpiresIn = accessTokenTuple.ExpiresIn,
                        RefreshToken = newRefreshToken.Token, // New refresh token for cookie
                        RefreshTokenExpiry = newRefreshToken.Expires // New expiry for cookie
                    };
                }
                catch (Exception ex)
                {
                    // Any failure, from the lookup, the save or the commit, rolls back and is
                    // rethrown, so unlike the handled cases above it reaches the caller as an
                    // exception.
                    await transaction.RollbackAsync();
                    _logger.LogError(ex, "RefreshToken error");
                    throw;
                }
            }
        }

        /// <summary>
        /// Revoke refresh token.
        /// </summary>
        public async Task RevokeToken(string token)
        {
            ThrowIf.Argument.IsEmpty(token, nameof(token));

            // Throws an unauthorized error when no user holds the token; SingleOrDefaultAsync also
            // throws when more than one user does.
            var user = await GetUserByRefreshToken(token);

            var refreshToken = user.RefreshTokens.SingleOrDefault(x => x.Token == token);

            if (refreshToken == null)
            {
                _logger.LogError(InvalidResponseMessages.UnknowErrorTryAgain);
                throw new UnauthorizedException(InvalidResponseMessages.UsernameOrLoginInvalid);
            }

            // Only an active token can be revoked; an already revoked or expired one is reported
            // as a failure rather than ignored.
            if (!refreshToken.IsActive)
            {
                _logger.LogError("RevokeToken failed - token is not active");
                throw new UnauthorizedException(InvalidResponseMessages.UsernameOrLoginInvalid);
            }

            // No replacement is recorded, so the grace branch of RefreshToken treats a later use
            // of this token as a token with no live replacement.
            RevokeRefreshToken(refreshToken, "Revoked without replacement");
            
            _context.Update(user);
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Reset user password.
        /// </summary>
        public async Task ResetPassword(string userName, string newPassword, string currentPassword)
        {
            ThrowIf.Argument.IsEmpty(userName, nameof(userName));
            ThrowIf.Argument.IsEmpty(currentPassword, nameof(currentPassword));
            ThrowIf.Argument.IsEmpty(newPassword, nameof(newPassword));

            // Find user
            var user = await _userManager.FindByNameAsync(userName);
            if (user == null)
            {
                _logger.LogWarning("ResetPassword failed - user not found");
                throw new UnauthorizedException(InvalidResponseMessages.UsernameOrLoginInvalid);
            }

            // Check current password
            var passwordValid = false;
            try
            {
                // The current password check counts toward lockout like a login; the lockout
                // exception thrown here is not a FormatException, so it leaves the method
                // directly.
                var signinResult = await _signInManager.CheckPasswordSignInAsync(user, currentPassword, true);
                if (signinResult.IsLockedOut)
                {
                    _logger.LogWarning("AuthenticateFirstTime failed - account locked");
                    throw new UnauthorizedException(InvalidResponseMessages.UsernameOrLoginInvalid);
                }

                passwordValid = signinResult.Succeeded;
            }
            catch (FormatException) when (!string.IsNullOrEmpty(user.PasswordHash))
            {
                // The legacy path throws on lockout or a wrong password; when it returns,
                // PasswordResetRequired is true and serves as the success flag.
                var legacyResponse = await HandleWeakPasswordMigrationAsync(user, currentPassword);
                passwordValid = legacyResponse.PasswordResetRequired;
            }
            
            if (passwordValid == false)
            {
                _logger.LogWarning("AuthenticateFirstTime failed - invalid current password");
                throw new UnauthorizedException(InvalidResponseMessages.UsernameOrLoginInvalid);
            }

            // Reset password
            var resetToken = await _userManager.GeneratePasswordResetTokenAsync(user);
            // The reset token is generated and consumed at once. Identity validates the new
            // password and stores it with its current hasher, which also replaces a legacy hash.
            var result = await _userManager.ResetPasswordAsync(user, resetToken, newPassword);
            
            // A rejected reset, such as a new password failing the validators, is reported with
            // the generic login message; the Identity error details are not passed on.
            if (!result.Succeeded)
            {
                _logger.LogError("AuthenticateFirstTime failed - password reset failed");
                throw new UnauthorizedException(InvalidResponseMessages.UsernameOrLoginInvalid);
            }
        }

        /// <summary>
        /// Validate refresh token exists and is active (without consuming or creating grace tokens).
        /// </summary>
        public async Task<bool> ValidateRefreshToken(string token)
        {
            ThrowIf.Argument.IsEmpty(token, nameof(token));

            // Read-only lookup with AsNoTracking and no lock: nothing is rotated, revoked or
            // saved.
            var refreshToken = await _context.Users
                .AsNoTracking()
                .Include(x => x.RefreshTokens)
                .Where(u => u.RefreshTokens.Any(t => t.Token == token))
                .Select(u => u.RefreshTokens.FirstOrDefault(t => t.Token == token))
                .FirstOrDefaultAsync();

            if (refreshToken == null)
            {
                return false;
            }

            // Return true if token is active
            if (refreshToken.IsActive)
            {
                return true;
            }
            
            // Return true if revoked with a replacement but within grace period
            if (!string.IsNullOrEmpty(refreshToken.ReplacedByToken) && IsWithinGracePeriod(refreshToken))
            {
                // A revoked token counts as valid when it names a replacement and its grace window
                // is still open; the replacement itself is not looked up. Example: revoked at
                // 12:00 with ReplacedByToken set, checked at 12:00:30 gives true, checked at 12:01
                // gives false.
                return true;
            }

            return false;
        }

        #region Private Methods

        /// <summary>
        /// Get ID of the user owning the token.
        /// </summary>
        private async Task<Guid?> GetUserIdByRefreshToken(string token)
        {
            // Selecting the non-nullable Id makes FirstOrDefaultAsync return Guid.Empty, not null,
            // when no user holds the token; RefreshToken checks for Guid.Empty for that reason.
            var userId = await _context.Users
                .AsNoTracking()
                .Include(x => x.RefreshTokens)
                .Where(u => u.RefreshTokens.Any(t => t.Token == token))
                .Select(u => u.Id)
                .FirstOrDefaultAsync();

            return userId;
        }

        /// <summary>
        /// Get user by token.
        /// </summary>
        private async Task<UserEntry> GetUserByRefreshToken(string token)
        {
            // Tracked load with tokens, so the caller can revoke a token and save the same user.
            var user = await _context.Users
                .Include(x => x.RefreshTokens)
                .SingleOrDefaultAsync(u => u.RefreshTokens.Any(t => t.Token == token));

            if (user == null)
            {
                _logger.LogError(InvalidResponseMessages.UnknowErrorTryAgain);
                throw new UnauthorizedException(InvalidResponseMessages.UsernameOrLoginInvalid);
            }

            return user;
        }

        /// <summary>
        /// Handle users with legacy password hashes.
        /// User needs to reset password.
        /// </summary>
        private async Task<AuthResponse> HandleWeakPasswordMigrationAsync(UserEntry user, string password)
        {
            // The exception replaced the SignInResult, so lockout is checked here before the
            // legacy hash is tried; a locked-out user fails even with the right password.
            if (await _userManager.IsLockedOutAsync(user))
            {
                _logger.LogError("AuthenticateMobile failed for user - lockout.");
                throw new UnauthorizedException(InvalidResponseMessages.UsernameOrLoginInvalid);
            }

            _logger.LogInformation("HandleWeakPasswordMigration attempting to validate password for user {UserName}", user.UserName);

            bool passwordValid;
            try
            {
                // Any exception from the legacy validator becomes a generic login failure without
                // recording a failed attempt.
                passwordValid = PasswordHash.ValidatePassword(password, user.PasswordHash);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "HandleWeakPasswordMigration error validating password for legacy user");
                throw new UnauthorizedException(InvalidResponseMessages.UsernameOrLoginInvalid);
            }

            if (!passwordValid)
            {
                // Password incorrect
                _logger.LogWarning("HandleWeakPasswordMigration password verification failed for legacy user {UserName} - access failed recorded", user.UserName);
                
                // Record failed access attempt manually (PasswordHash exception bypassed SignInManager's tracking)
                await _userManager.AccessFailedAsync(user);
                
                throw new UnauthorizedException(InvalidResponseMessages.UsernameOrLoginInvalid);
            }

            // A correct legacy password clears the failure count, but no tokens or session are
            // created; the caller only learns that a reset is required.
            await _userManager.ResetAccessFailedCountAsync(user);

            // Password valid but hash is weak - user must reset password
            _logger.LogInformation("HandleWeakPasswordMigration legacy weak password detected for user {UserName}", user.UserName);

            return new AuthResponse
            {
                UserName = user.UserName,
                Email = user.UserName,
                Message = "Password update required.",
                PasswordResetRequired = true
            };
        }

        /// <summary>
        /// Gets full name from user (first name + last name).
        /// </summary>
        private string GetUserFullName(UserEntry user)
        {
            // Concatenating null treats it as empty and Trim drops the spare space: FirstName
            // "Ann" with a null LastName gives "Ann", and both null give an empty string.
            return (user.FirstName + " " + user.LastName).Trim();
        }

        /// <summary>
        /// Check if a revoked refresh token is still within the grace period.
        /// </summary>
        private bool IsWithinGracePeriod(RefreshToken refreshToken)
        {
            // A token that is not revoked, or has no revocation time, is never in grace.
            if (!refreshToken.IsRevoked || !refreshToken.Revoked.HasValue)
            {
                return false;
            }
            
            // Check if we're within grace period
            var gracePeriodMinutes = GetGracePeriodMinutes();
            // Example: a token revoked at 12:00 stays usable until 12:01.
            var graceExpires = refreshToken.Revoked.Value.AddMinutes(gracePeriodMinutes);
            // Strictly later: at exactly Revoked plus one minute the token is out of grace,
            // matching the <= test in RemoveOldRefreshTokens, which removes it at that same
            // instant.
            return graceExpires > DateTime.UtcNow;
        }

        /// <summary>
        /// Remove old inactive refresh tokens from user.
        /// Keeps revoked tokens that are still within the grace period.
        /// </summary>
        private void RemoveOldRefreshTokens(UserEntry user)
        {
            // now is read once so every token in one pass is judged against the same instant.
            var gracePeriodMinutes = GetGracePeriodMinutes();
            var now = DateTime.UtcNow;
            
            // Only the tracked collection changes here; the caller's SaveChangesAsync persists it.
            user.RefreshTokens.RemoveAll(x =>
            {
                // Keep active tokens
                if (x.IsActive)
                {
                    return false;
                }
                
                // Remove expired tokens
                if (x.IsExpired)
                {
                    // Expiry wins over grace: an expired token is removed even if it was revoked
                    // moments ago.
                    return true;
                }
                
                // Keep revoked tokens within grace period
                if (x.IsRevoked)
                {
                    if (x.Revoked != null)
                    {
                        var graceExpires = x.Revoked.Value.AddMinutes(gracePeriodMinutes);
                        if (graceExpires <= now)
                        {
                            return true; // Revoked, but grace period expired - remove
                        }
                    }
                }
                
                // Also reached by a revoked token with no Revoked time, and by any token that is
                // inactive yet neither expired nor revoked; all of these are kept.
                return false; // Keep tokens within grace period
            });
        }

        /// <summary>
        /// Revoke all active refresh tokens for a user.
        /// </summary>
        private void RevokeAllActiveRefreshTokensForUser(UserEntry user, string reason)
        {
            // Only currently active tokens are stamped; revoked and expired ones keep their
            // original revocation data, and each newly revoked one gets an empty ReplacedByToken.
            foreach (var activeToken in user.RefreshTokens.Where(rt => rt.IsActive))
            {
                RevokeRefreshToken(activeToken, reason);
            }
            
            _logger.LogWarning("RevokeAllActiveRefreshTokensForUser revoked all active tokens for user {UserId} - {Reason}", 
                user.Id, reason);
        }

        /// <summary>
        /// Follows the ReplacedByToken chain and revokes the first active descendant token.
        /// </summary>
        private void RevokeDescendantRefreshTokens(RefreshToken refreshToken, UserEntry user, string reason)
        {
            if (!string.IsNullOrEmpty(refreshToken.ReplacedByToken))
            {
                var childToken = user.RefreshTokens.Single(x => x.Token == refreshToken.ReplacedByToken);
                if (childToken.IsActive)
                {
                    RevokeRefreshToken(childToken, reason);
                    return;
                }

                RevokeDescendantRefreshTokens(childToken, user, reason);
            }
        }

        /// <summary>
        /// Revoke refresh token.
        /// </summary>
        private void RevokeRefreshToken(RefreshToken refreshToken, string reason, string? replacedByToken = null)
        {
            // Revocation time is UTC, which is what the grace checks compare with DateTime.UtcNow.
            refreshToken.Revoked = DateTime.UtcNow;
            refreshToken.ReasonRevoked = reason??string.Empty;
            // No replacement is stored as an empty string, not null; the grace checks treat both
            // alike through IsNullOrEmpty.
            refreshToken.ReplacedByToken = replacedByToken??string.Empty;
        }

        /// <summary>
        /// Get grace period in minutes.
        /// </summary>
        private int GetGracePeriodMinutes()
        {
            // Single source of the window used by both the grace checks and pruning.
            return RefreshTokenGracePeriodMinutes;
        }

        /// <summary>
        /// Parses role string to UserRole enum.
        /// </summary>
        private UserRole? ParseUserRole(IList<string> roles)
        {
            // Only the first role counts: if its name matches no UserRole member, Role is null
            // even if a later role would match, and a user with no roles also gets null.
            if (roles.Any() && Enum.TryParse(roles.FirstOrDefault(), out UserRole role))
            {
                return role;
            }
            return null;
        }

        /// <summary>
        /// Stores the user's context (session, client and role) with the user info provider.
        /// </summary>
        private async Task CacheUserContextAsync(UserEntry user, Guid sessionId, string? ipAddress = null, string? userAgent = null)
        {
            // Ties the session id, client IP and user agent of this login to the user and
            // customer.
            var userContext = new UserContext
            {
                CustomerId = user.CustomerId,
                UserId = user.Id
            };
            userContext.UserAgent = userAgent ?? string.Empty;
            userContext.IpAddress = ipAddress ?? string.Empty;
            userContext.SessionId = sessionId;

            var roles = await _userManager.GetRolesAsync(user);
            // Only the first role is looked up, to get its Id; with no roles, RoleId is null and
            // ParseRoleName receives a null name.
            var role = roles.Count > 0
                ? await _roleManager.FindByNameAsync(roles.First())
                : null;

            var userRole = UserRoleUtil.ParseRoleName(role?.Name);

            var userInfo = new UserInfo(user.UserName, userContext)
            {
                RoleId = role?.Id,
                UserRole = userRole,
                PasswordResetRequired = user.PasswordResetRequired,
                UserName = user.FirstName + " " + user.LastName
            };

            // Called only from Authenticate after the tokens are saved, so the legacy-password
            // path never reaches it.
            _userInfoProvider.SetCurrentUser(userInfo);
        }

        #endregion
    }
}
