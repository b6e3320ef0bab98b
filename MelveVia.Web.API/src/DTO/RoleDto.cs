namespace MelveVia.Web.API.DTO;

/// <summary>
///     Represents the Role object.
/// </summary>
public class RoleDto
{
    /// <summary>
    ///     Gets or sets the Id.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    ///     Gets or sets the RoleName.
    /// </summary>
    public string RoleName { get; set; }
}
