namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Contacts;

/// <summary>
/// Represents a contact item, part of the per user statistics.
/// </summary>
public class ContactScanItem
{
    /// <summary>
    /// Gets or sets the surname.
    /// </summary>
    /// <value>
    /// The name of the surname.
    /// </value>
    public string Surname { get; set; }

    /// <summary>
    /// Gets or sets the forenames.
    /// </summary>
    /// <value>
    /// The forenames.
    /// </value>
    public string Forenames { get; set; }

    /// <summary>
    /// Gets or sets the email address.
    /// </summary>
    /// <value>
    /// The email address.
    /// </value>
    public string EmailAddress { get; set; }

    /// <summary>
    /// Gets or sets the email display name.
    /// </summary>
    /// <value>
    /// The email display name.
    /// </value>
    public string EmailDisplayName { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance has picture.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance has picture; otherwise, <c>false</c>.
    /// </value>
    public bool HasPicture { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance has attachments.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance has attachments; otherwise, <c>false</c>.
    /// </value>
    public bool HasAttachments { get; set; }
}
