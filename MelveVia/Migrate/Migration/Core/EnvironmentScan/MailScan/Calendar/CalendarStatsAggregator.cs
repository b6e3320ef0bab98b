using System;
using System.Collections.Concurrent;
using System.Linq; 
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Stats;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Calendar;

/// <summary>
/// A thread-safe aggregator for calendar statistics that are common across all mail services.
/// </summary>
public class CalendarStatsAggregator : ICalendarStatsAggregator
{
   /// <summary>
   /// Keyed by the user's ItemKey, so repeated Append and TrackError calls for one user share a
   /// single UserCalendarStats entry.
   /// </summary>
   private readonly ConcurrentDictionary<Guid, UserCalendarStats> userCalendarStats = new ConcurrentDictionary<Guid, UserCalendarStats>();
   /// <summary>
   /// Counts errors not tied to any user; OverallStats adds these to the per-user error counts.
   /// </summary>
   private readonly LongStat connectionErrors = new LongStat();

   /// <summary>
   /// Appends the specified source. Any <see cref="CalendarScanItem"/> that have no <see cref="CalendarScanItem.StartTime" />, will result in a <see cref="DateTime.MinValue" />.
   /// </summary>
   /// <param name="user">The user to append.</param>
   /// <param name="items">The enumerable of items belonging to that user.</param>
   public void Append(ItemToScan user, IGenericSqliteBackedDictionary<CalendarScanItem> items)
   {
      // if the iterator is null, we need to bail
      if (items == null)
         return;

      // get the given request origin, or the new one we've now added
      var stats = userCalendarStats.GetOrAdd(user.ItemKey, new UserCalendarStats(user));

      // Append all available data
      foreach (var item in items)
      {
         // Counts accumulate across calls, so appending the same user's items twice doubles their
         // totals.
         stats.TotalItems.Increment();
         stats.Historical.IncrementIf(() => item.Value.IsHistoric);

         // An item with no start time carries DateTime.MinValue, which becomes the oldest date for
         // that user.
         stats.OldestItem.ReplaceIfEarlier(item.Value.StartTime);
         stats.NewestItem.ReplaceIfLater(item.Value.StartTime);
      }

      // Append disposes the items once enumerated, so the caller must not reuse the dictionary
      // afterwards; an early return on null skips this.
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
      // GetOrAdd builds a new UserCalendarStats even when the key exists, and the extra instance
      // is discarded.
      var stats = userCalendarStats.GetOrAdd(user.ItemKey, new UserCalendarStats(user));
      // The userLevelError flag is not used; every call here lands in the user's error bag.
      stats.Errors.Add(errorMessage);
   }

   /// <summary>
   /// The overall stats for calendars.
   /// </summary>
   /// <value>
   /// The <see cref="CalendarStats"/>.
   /// </value>
   public CalendarStats OverallStats => new CalendarStats
   {
      TotalItems = userCalendarStats.Values.Sum(c => c.TotalItems.Value),
      TotalHistoric = userCalendarStats.Values.Sum(c => c.Historical.Value),
      TotalErrors = connectionErrors.Value + userCalendarStats.Values.Sum(c => c.Errors.Count)
   };

   /// <summary>
   /// Gets the user stats.
   /// </summary>
   /// <value>
   /// The user stats.
   /// </value>
   public ConcurrentDictionary<Guid, UserCalendarStats> UserStats => userCalendarStats;
}
