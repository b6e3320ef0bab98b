using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core;

/// <summary>
///     Class SharePointUser.
/// </summary>
/// <remarks>
///     SharePointUser wrapper class.
/// </remarks>
public class SharePointUser
{
    /// <summary>
    ///     Gets or sets the email.
    /// </summary>
    /// <value>The email.</value>
    public string? Email { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether this instance is site admin.
    /// </summary>
    /// <value><c>true</c> if this instance is site admin; otherwise, <c>false</c>.</value>
    public bool IsSiteAdmin { get; set; }

    /// <summary>
    ///     Gets or sets the name of the login.
    /// </summary>
    /// <value>The name of the login.</value>
    public string? LoginName { get; set; }

    /// <summary>
    ///     Gets or sets the type of the principal.
    /// </summary>
    /// <value>The type of the principal.</value>
    public SharePointPrincipalType PrincipalType { get; set; }

    /// <summary>
    ///     Gets or sets the title.
    /// </summary>
    /// <value>The title.</value>
    public string? Title { get; set; }

    /// <summary>
    ///     Gets or sets the identifier.
    /// </summary>
    /// <value>The identifier.</value>
    public int Id { get; set; }

    /// <summary>
    ///     Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
    public override string ToString() => JsonConvert.SerializeObject(this);
}
