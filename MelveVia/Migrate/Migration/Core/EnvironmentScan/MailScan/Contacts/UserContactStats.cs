using System;
using System.Collections.Concurrent;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Stats;
 

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Contacts;

/// <summary>
/// Represents statistics related to contacts at a user-level.
/// </summary>
public class UserContactStats : IUserStats
{
    /// <summary>
    /// Copied from the ItemToScan at construction, so later changes to that item do not reach these
    /// stats.
    /// </summary>
    private readonly Guid itemKey;
    private readonly string user;
    /// <summary>
    /// Each counter is its own LongStat, so a reader may see a total from before an item and a
    /// picture count from after it.
    /// </summary>
    private readonly LongStat totalContacts = new LongStat();
    private readonly LongStat withPicture = new LongStat();
    private readonly LongStat withAttachments = new LongStat();
    /// <summary>
    /// A bag rather than a list so concurrent TrackError calls can add without locking; order is
    /// not kept and duplicates stay.
    /// </summary>
    private readonly ConcurrentBag<string> errors = new ConcurrentBag<string>();

    /// <summary>
    /// Initializes a new instance of the <see cref="UserContactStats" /> class.
    /// </summary>
    /// <param name="item">The user to which the information relates.</param>
    public UserContactStats(ItemToScan item)
    {
        this.itemKey = item.ItemKey;
        this.user = item.ExportUserName;
    }

    /// <summary>
    /// Gets the item key.
    /// </summary>
    /// <value>
    /// The unique identifier of the item that represents a user for which the stats relate to.
    /// </value>
    public Guid ItemKey => this.itemKey;
    /// <summary>
    /// Gets the user.
    /// </summary>
    /// <value>
    /// The user string.
    /// </value>
    public string User => this.user;
    /// <summary>
    /// Gets the total contacts.
    /// </summary>
    /// <value>
    /// The total amount of contacts.
    /// </value>
    public LongStat TotalContacts { get => totalContacts; }

    /// <summary>
    /// Gets the with picture.
    /// </summary>
    /// <value>
    /// The number of <see cref="ContactScanItem"/> with a picture.
    /// </value>
    public LongStat WithPicture => withPicture;

    /// <summary>
    /// Gets the with attachments.
    /// </summary>
    /// <value>
    /// The number of <see cref="ContactScanItem"/> with an attachment.
    /// </value>
    public LongStat WithAttachments => withAttachments;

    /// <summary>
    /// Gets the errors recorded at a per-user level on their <see cref="IUserStats.Errors"/>.
    /// </summary>
    /// <value>
    /// The errors.
    /// </value>
    public ConcurrentBag<string> Errors => errors;
}
