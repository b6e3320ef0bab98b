using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;

/// <summary>
/// Represents e-mail statistics.
/// </summary>
public class EmailScanItem
{
    /// <summary>
    /// Gets or sets the date.
    /// </summary>
    /// <value>
    /// The email date.
    /// </value>
    public DateTime Date { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="EmailScanItem" /> has attachments.
    /// </summary>
    /// <value>
    ///   <c>true</c> if these are attachments; otherwise, <c>false</c>.
    /// </value>
    public bool HasAttachments { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is archived.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is archived; otherwise, <c>false</c>.
    /// </value>
    public bool IsArchived { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is deleted.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is deleted; otherwise, <c>false</c>.
    /// </value>
    public bool IsDeleted { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is junk mail.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is junk mail; otherwise, <c>false</c>.
    /// </value>
    public bool IsJunkMail { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is encrypted.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is encrypted; otherwise, <c>false</c>.
    /// </value>
    public bool IsEncrypted { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="EmailScanItem" /> is from a public folder.
    /// </summary>
    /// <value>
    ///   <c>true</c> if from a public folder; otherwise, <c>false</c>.
    /// </value>
    public bool IsFromPublicFolder { get; set; }

    /// <summary>
    /// Gets or sets the size in bytes of the Email content.
    /// </summary>
    /// <value>
    /// The size.
    /// </value>
    public long Size { get; set; }

    /// <summary>
    /// Gets or sets a list of folders or labels to which this email belongs.
    /// </summary>
    /// <value>
    /// The folders or labels.
    /// </value>
    public HashSet<EmailScanFolder> FoldersOrLabels { get; set; } = new HashSet<EmailScanFolder>();

    /// <summary>
    /// Gets or sets the item identifier.
    /// </summary>
    /// <value>
    /// The item identifier.
    /// </value>
    public string ItemID { get; set; }

    /// <summary>
    /// Gets or sets the attachments size in bytes.
    /// </summary>
    /// <value>
    /// The attachments size.
    /// </value>
    public long AttachmentsSize { get; set; }
}
