using ObbeNo.Domain.Json;
using System.Text.Json.Serialization;

namespace MelveVia.Web.API.DTO.Response;

/// <summary>
///     Represents the UserProfileResponse object.
/// </summary>
public class UserProfileResponse
{
    /// <summary>
    ///     Gets or sets the FirstName.
    /// </summary>
    [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
    public string FirstName { get; set; }

    /// <summary>
    ///     Gets or sets the LastName.
    /// </summary>
    [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
    public string LastName { get; set; }

    /// <summary>
    ///     Gets or sets the Login.
    /// </summary>
    public string Login { get; set; }

    /// <summary>
    ///     Gets or sets the Phone.
    /// </summary>
    [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
    public string Phone { get; set; }

    /// <summary>
    ///     Gets or sets the Address.
    /// </summary>
    [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
    public string Address { get; set; }

    /// <summary>
    ///     Gets or sets the PasswordResetRequired.
    /// </summary>
    public bool PasswordResetRequired { get; set; }
}
