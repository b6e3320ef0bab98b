using Microsoft.AspNetCore.Identity;

namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A portal user: the Identity user with the user's customer, names and refresh tokens.
/// </summary>
public class UserEntry : IdentityUser<Guid>
{
    public string? FirstName { get; set; }

    public string? LastName { get; set; }

    public string? Address { get; set; }

    public Guid CustomerId { get; set; }

    /// <summary>
    /// Set when the user must choose a new password at the next log-in.
    /// </summary>
    public bool PasswordResetRequired { get; set; }

    public List<RefreshToken> RefreshTokens { get; set; } = new();
}
