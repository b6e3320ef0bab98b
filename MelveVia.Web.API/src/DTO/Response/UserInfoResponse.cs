namespace MelveVia.Web.API.DTO.Response;

/// <summary>
///     Represents the UserInfoResponse object.
/// </summary>
public class UserInfoResponse
{
    /// <summary>
    ///     Gets or sets the ProjectCount.
    /// </summary>
    public int ProjectCount { get; set; }

    /// <summary>
    ///     Gets or sets the UserName.
    /// </summary>
    public string UserName { get; set; }

    /// <summary>
    ///     Gets or sets the UserId.
    /// </summary>
    public Guid UserId { get; set; }

    /// <summary>
    ///     Gets or sets the Login.
    /// </summary>
    public string Login { get; set; }

    /// <summary>
    ///     Gets or sets the Role.
    /// </summary>
    public string Role { get; set; }

    /// <summary>
    ///     Gets or sets the Initials.
    /// </summary>
    public string Initials { get; set; }
}
