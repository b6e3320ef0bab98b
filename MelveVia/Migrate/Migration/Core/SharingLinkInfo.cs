namespace MelveVia.Migrate.Migration.Core;

public class SharingLinkInfo
{
    /// <summary>
    ///     Gets or sets a value indicating whether this instance is edit link.
    /// </summary>
    /// <value><c>true</c> if this instance is edit link; otherwise, <c>false</c>.</value>
    public bool IsEditLink { get; set; }

    /// <summary>
    ///     Gets or sets the share identifier.
    /// </summary>
    /// <value>The share identifier.</value>
    public Guid ShareId { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether [restricted share membership].
    /// </summary>
    /// <value><c>true</c> if [restricted share membership]; otherwise, <c>false</c>.</value>
    public bool RestrictedShareMembership { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether [requires password].
    /// </summary>
    /// <value><c>true</c> if [requires password]; otherwise, <c>false</c>.</value>
    public bool RequiresPassword { get; set; }

    /// <summary>
    ///     Gets or sets the kind of the link.
    /// </summary>
    /// <value>The kind of the link.</value>
    public SharingLinkKind LinkKind { get; set; }

    /// <summary>
    ///     Gets or sets the last modified.
    /// </summary>
    /// <value>The last modified.</value>
    public string? LastModified { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether this instance is unhealthy.
    /// </summary>
    /// <value><c>true</c> if this instance is unhealthy; otherwise, <c>false</c>.</value>
    public bool IsUnhealthy { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether this instance is forms link.
    /// </summary>
    /// <value><c>true</c> if this instance is forms link; otherwise, <c>false</c>.</value>
    public bool IsFormsLink { get; set; }

    /// <summary>
    ///     Gets or sets the type identifier.
    /// </summary>
    /// <value>The type identifier.</value>
    public string? TypeId { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether this instance is active.
    /// </summary>
    /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
    public bool IsActive { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether [has external guest invitees].
    /// </summary>
    /// <value><c>true</c> if [has external guest invitees]; otherwise, <c>false</c>.</value>
    public bool HasExternalGuestInvitees { get; set; }

    /// <summary>
    ///     Gets or sets the expiration.
    /// </summary>
    /// <value>The expiration.</value>
    public string? Expiration { get; set; }

    /// <summary>
    ///     Gets or sets the created.
    /// </summary>
    /// <value>The created.</value>
    public string? Created { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether [allows anonymous access].
    /// </summary>
    /// <value><c>true</c> if [allows anonymous access]; otherwise, <c>false</c>.</value>
    public bool AllowsAnonymousAccess { get; set; }

    /// <summary>
    ///     Gets or sets the URL.
    /// </summary>
    /// <value>The URL.</value>
    public string? Url { get; set; }
}
