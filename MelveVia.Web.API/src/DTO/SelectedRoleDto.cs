namespace MelveVia.Web.API.DTO;

/// <summary>
///     Represents the SelectedRole object.
/// </summary>
public class SelectedRoleDto
{
    /// <summary>
    ///     Gets or sets the Text.
    /// </summary>
    public string Text { get; set; }

    /// <summary>
    ///     Gets or sets the Value.
    /// </summary>
    public string Value { get; set; }
}
