using System;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;

/// <summary>
/// Represents new <see cref="EmailStats"/> statistics of e-mails.
/// </summary>
public class EmailStats
{
    /// <summary>
    /// Gets or sets the start date for e-mail migration statistics.
    /// </summary>
    /// <value>
    /// The from date.
    /// </value>
    public DateTime? From { get; set; }

    /// <summary>
    /// Gets or sets the to date for e-mail migration statistics.
    /// </summary>
    /// <value>
    /// The to date.
    /// </value>
    public DateTime? To { get; set; }

    /// <summary>
    /// Gets or sets the total e-mails.
    /// </summary>
    /// <value>
    /// The total e-mails.
    /// </value>
    public long TotalEmails { get; set; }

    /// <summary>
    /// Gets or sets the total folders.
    /// </summary>
    /// <value>
    /// The total folders.
    /// </value>
    public long TotalFolders { get; set; }

    /// <summary>
    /// Gets or sets the total size.
    /// </summary>
    /// <value>
    /// The total size.
    /// </value>
    public long TotalSizeBytes { get; set; }

    /// <summary>
    /// Gets or sets the errors.
    /// </summary>
    /// <value>
    /// The errors.
    /// </value>
    public long TotalErrors { get; set; }

    /// <summary>
    /// Gets or sets the user level errors.
    /// </summary>
    /// <value>
    /// The user level errors.
    /// </value>
    public long TotalUserLevelErrors { get; set; }
}
