namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A refresh token of one log-in session, stored with its user.
/// </summary>
public class RefreshToken
{
    public int Id { get; set; }

    public string Token { get; set; }

    public Guid SessionId { get; set; }

    public DateTime Expires { get; set; }

    public DateTime Created { get; set; }

    public DateTime? Revoked { get; set; }

    public string? ReasonRevoked { get; set; }

    /// <summary>
    /// The token that replaced this one when it was rotated; empty when it was revoked without a
    /// replacement.
    /// </summary>
    public string? ReplacedByToken { get; set; }

    public bool IsExpired => DateTime.UtcNow >= Expires;

    public bool IsRevoked => Revoked != null;

    public bool IsActive => !IsRevoked && !IsExpired;
}
