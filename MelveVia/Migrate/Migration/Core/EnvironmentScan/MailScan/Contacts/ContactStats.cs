namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Contacts;

/// <summary>
/// Represents <see cref="ContactStatsAggregator"/> statistics of contacts.
/// </summary>
public class ContactStats
{
    /// <summary>
    /// Gets or sets the total contacts.
    /// </summary>
    /// <value>
    /// The total contacts.
    /// </value>
    public long TotalContacts { get; set; }

    /// <summary>
    /// Gets or sets the contacts with picture.
    /// </summary>
    /// <value>
    /// The total contacts with a picture.
    /// </value>
    public long TotalWithPicture { get; set; }

    /// <summary>
    /// Gets or sets the total contact with attachment.
    /// </summary>
    /// <value>
    /// The contacts with attachment.
    /// </value>
    public long TotalWithAttachment { get; set; }

    /// <summary>
    /// Gets or sets the errors.
    /// </summary>
    /// <value>
    /// The errors.
    /// </value>
    public long TotalErrors { get; set; }
}
