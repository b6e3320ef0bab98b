using System.Text.Json.Serialization;
using ObbeNo.Common.User;

namespace MelveVia.Web.API.DTO.Response;

/// <summary>
/// The access token and its lifetime are serialized to the client.
/// </summary>
public class AuthResponse
{
    public Guid? UserId { get; set; }
    public string UserName { get; set; } = string.Empty;
    public string FullName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public UserRole? Role { get; set; }
    public string Message { get; set; } = string.Empty;
    public string AccessToken { get; set; } = string.Empty;
    /// <summary>
    /// ExpiresIn is the lifetime of the access token, not of the refresh token.
    /// </summary>
    public int ExpiresIn { get; set; }
    public bool PasswordResetRequired { get; set; }
    public bool IsHosted { get; set; }


    /// <summary>
    /// Refresh token issued alongside the access token; not serialized.
    /// </summary>
    [JsonIgnore]
    public string RefreshToken { get; set; } = string.Empty;

    /// <summary>
    /// Expiry time of the refresh token
    /// </summary>
    [JsonIgnore]
    public DateTime RefreshTokenExpiry { get; set; }
}
