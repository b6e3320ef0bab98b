namespace MelveVia.Web.API.DTO.Request;

/// <summary>
/// Represents a request to check password strength.
/// </summary>
public class CheckPasswordStrengthRequest
{
    /// <summary>
    /// Gets or sets the password to evaluate.
    /// </summary>
    public string Pwd { get; set; } = string.Empty;
}
