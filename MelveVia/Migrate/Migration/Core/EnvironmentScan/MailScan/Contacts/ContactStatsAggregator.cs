using System;
using System.Collections.Concurrent;
using System.Linq;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Stats;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Contacts;

/// <summary>
/// A thread-safe aggregator for contact statistics that are common across all mail services.
/// </summary>
public class ContactStatsAggregator : IContactStatsAggregator
{
    /// <summary>
    /// Keyed by the user's ItemKey, so repeated Append and TrackError calls for one user share a
    /// single UserContactStats entry.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, UserContactStats> userContactStats = new ConcurrentDictionary<Guid, UserContactStats>();
    /// <summary>
    /// Counts errors not tied to any user; OverallStats adds these to the per-user error counts.
    /// </summary>
    private readonly LongStat connectionErrors = new LongStat();

    /// <summary>
    /// Appends the specified source.
    /// Any <see cref="ContactScanItem.Surname" />, <see cref="ContactScanItem.Forenames" />, <see cref="ContactScanItem.EmailAddress" /> and <see cref="ContactScanItem.EmailDisplayName" /> will transfer as-is. No filtering is done.
    /// </summary>
    /// <param name="user">The user to append.</param>
    /// <param name="items">The iterable list of items.</param>
    public void Append(ItemToScan user, IGenericSqliteBackedDictionary<ContactScanItem> items)
    {
        // if the iterator is null, we need to bail
        if (items == null)
            return;

        // get the given request origin, or the new one we've now added
        var stats = userContactStats.GetOrAdd(user.ItemKey, new UserContactStats(user));

        // Append all available data
        foreach (var item in items)
        {
            stats.TotalContacts.Increment();
            // A contact with both a picture and an attachment counts in both totals, so the two
            // can sum past TotalContacts.
            stats.WithPicture.IncrementIf(() => item.Value.HasPicture);
            stats.WithAttachments.IncrementIf(() => item.Value.HasAttachments);
        }

        // Append disposes the items once enumerated, so the caller must not reuse the dictionary;
        // an early return on null skips this.
        items.Dispose();
    }

    /// <summary>
    /// Tracks the error.
    /// </summary>
    /// <param name="errorMessage">The error message.</param>
    public void TrackError(string errorMessage)
    {
        // Only the count is kept; the message text is dropped.
        connectionErrors.Increment();
    }

    /// <summary>
    /// Tracks an error that occurred at a user level.
    /// </summary>
    /// <param name="errorMessage">The error message.</param>
    /// <param name="user">The user.</param>
    /// <param name="userLevelError">If <c>true</c>, the error occurs at a user level.</param>
    public void TrackError(ItemToScan user, string errorMessage, bool userLevelError)
    {
        // GetOrAdd builds a new UserContactStats even when the key exists, and the extra instance
        // is discarded.
        var stats = userContactStats.GetOrAdd(user.ItemKey, new UserContactStats(user));
        // The userLevelError flag is not used; every call here lands in the user's error bag.
        stats.Errors.Add(errorMessage);
    }

    /// <summary>
    /// The overall stats for contacts.
    /// </summary>
    /// <value>
    /// The <see cref="ContactStats"/>.
    /// </value>
    public ContactStats OverallStats => new ContactStats
    {
        TotalContacts = userContactStats.Values.Sum(c => c.TotalContacts.Value),
        TotalWithPicture = userContactStats.Values.Sum(c => c.WithPicture.Value),
        TotalWithAttachment = userContactStats.Values.Sum(c => c.WithAttachments.Value),
        TotalErrors = connectionErrors.Value + userContactStats.Values.Sum(c => c.Errors.Count)
    };

    /// <summary>
    /// Gets the user stats.
    /// </summary>
    /// <value>
    /// The user stats.
    /// </value>
    public ConcurrentDictionary<Guid, UserContactStats> UserStats => userContactStats;
}
