/*
 * Adds a username claim and a single role claim from the Identity store to authenticated
 * principals whose name-identifier claim is a GUID. It adds only the claims that are missing, so a
 * principal that already has both is returned untouched without a store lookup. Claims are added
 * to the existing identity in place, and the same principal object is always returned.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Identity;
using ObbeNo.DataAccess.Models;

namespace MelveVia.Web.API.Infrastructure;

/// <summary>
/// Enriches the authenticated principal with application-level identity claims
/// (username + role) sourced from the ASP.NET Identity store.
/// Runs once per request on every authenticated request.
/// </summary>
public class UserClaimsTransformation : IClaimsTransformation
{
    private readonly UserManager<UserEntry> _userManager;
    private readonly ILogger<UserClaimsTransformation> _logger;

    public UserClaimsTransformation(
        UserManager<UserEntry> userManager,
        ILogger<UserClaimsTransformation> logger)
    {
        _userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<ClaimsPrincipal> TransformAsync(ClaimsPrincipal principal)
    {
        // Read before the guard because the same value is later used as the Identity user id.
        var nameIdentifier = principal.FindFirst(ClaimTypes.NameIdentifier)?.Value;

        // Unauthenticated principals, and subjects that are not GUIDs, pass through unchanged so
        // that they never reach the user store.
        if (principal.Identity is not ClaimsIdentity identity ||
            !identity.IsAuthenticated ||
            !Guid.TryParse(nameIdentifier, out _))
        {
            return principal;
        }

        var alreadyHasUsername = principal.HasClaim(c => c.Type == "preferred_username");
        var alreadyHasRole = principal.HasClaim(c => c.Type == ClaimTypes.Role);

        // Checking first keeps a repeated call from adding duplicate claims and skips the database
        // query.
        if (alreadyHasUsername && alreadyHasRole)
        {
            return principal;
        }

        var user = await _userManager.FindByIdAsync(nameIdentifier);

        // An unknown user is logged and passed through rather than failing the request.
        if (user is null)
        {
            _logger.LogWarning("ClaimsTransformation: no Identity user found for token subject");
            return principal;
        }

        if (!alreadyHasUsername)
        {
            identity.AddClaim(new Claim("preferred_username", user.UserName ?? string.Empty));
        }

        if (!alreadyHasRole)
        {
            var roles = await _userManager.GetRolesAsync(user);
            // Only the first role returned is used; a user with no roles still gets a role claim
            // whose value is an empty string.
            identity.AddClaim(new Claim(ClaimTypes.Role, roles.FirstOrDefault() ?? string.Empty));
        }

        return principal;
    }
}
