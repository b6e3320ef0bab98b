/*
 * Checks CalendarExceptionPairBuilder.Build, which turns a series' exception instances and
 * cancelled occurrence ids into EXDATE lines. It also checks
 * CalendarSeriesTimeZoneResolver.Resolve, which picks the series' time zone. Each expected line is
 * "EXDATE;" followed by UTC stamps in yyyyMMddTHHmmssZ form and Environment.NewLine. A moved
 * occurrence joins its three stamps with "/". A cancelled id contributes its trailing date, set at
 * the series start's local time of day in the given Windows zone. Unreadable ids go to an optional
 * error callback instead of stopping the build.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Microsoft.Helpers;
using Microsoft.Graph.Models;
using Xunit;

namespace MelveVia.Tests.Microsoft
{
    // A recurring Microsoft 365 series is stored with EXDATE lines for its cancelled and moved
    // occurrences, so the target platform can recreate the same series.
    public class CalendarRecurrenceTests
    {
        /// <summary>
        /// A Monday at 09:00 UTC in winter; its local clock time in the series zone is what each
        /// cancelled date is given.
        /// </summary>
        private static readonly DateTime SeriesStart = new DateTime(2025, 1, 6, 9, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void A_cancelled_occurrence_keeps_the_series_time_of_day_in_its_own_zone()
        {
            // 09:00 UTC is 10:00 in Berlin in winter; the cancelled day is put at 10:00 Berlin.
            var lines = CalendarExceptionPairBuilder.Build(null, new[] { "OID.AAMkAGI2=.2025-01-15" }, SeriesStart, "W. Europe Standard Time", null, false);

            Assert.Equal("EXDATE;20250115T090000Z" + Environment.NewLine, lines);
        }

        [Fact]
        public void The_series_time_of_day_follows_summer_time()
        {
            // 10:00 Berlin is 08:00 UTC once summer time has begun.
            var lines = CalendarExceptionPairBuilder.Build(null, new[] { "OID.AAMkAGI2=.2025-06-11" }, SeriesStart, "W. Europe Standard Time", null, false);

            // Because the local time is kept, the UTC stamp moves by an hour across the change:
            // 09:00Z in January, 08:00Z in June.
            Assert.Equal("EXDATE;20250611T080000Z" + Environment.NewLine, lines);
        }

        [Fact]
        public void A_cancellation_seen_twice_is_written_once()
        {
            // The same occurrence as the cancelled id below: 2025-01-15 at the series time, 09:00
            // UTC.
            var cancelledInstance = new Event { IsCancelled = true, OriginalStart = new DateTimeOffset(2025, 1, 15, 9, 0, 0, TimeSpan.Zero) };

            var lines = CalendarExceptionPairBuilder.Build(new[] { cancelledInstance }, new[] { "OID.AAMkAGI2=.2025-01-15" }, SeriesStart, "UTC", null, false);

            // Seen once as a cancelled instance and once as an id, it still yields a single stamp.
            Assert.Equal("EXDATE;20250115T090000Z" + Environment.NewLine, lines);
        }

        [Fact]
        public void A_moved_occurrence_carries_its_original_and_new_times()
        {
            var moved = new Event
            {
                Type = EventType.Exception,
                OriginalStart = new DateTimeOffset(2025, 1, 20, 9, 0, 0, TimeSpan.Zero),
                Start = new DateTimeTimeZone { DateTime = "2025-01-20T14:00:00.0000000", TimeZone = "UTC" },
                End = new DateTimeTimeZone { DateTime = "2025-01-20T15:00:00.0000000", TimeZone = "UTC" },
            };

            var lines = CalendarExceptionPairBuilder.Build(new[] { moved }, null, SeriesStart, "UTC", null, false);

            // Original start 09:00Z, then the new start 14:00Z and new end 15:00Z, taken from
            // Start and End in their UTC zone.
            Assert.Equal("EXDATE;20250120T090000Z/20250120T140000Z/20250120T150000Z" + Environment.NewLine, lines);
        }

        [Fact]
        public void An_all_day_cancellation_is_its_date()
        {
            var lines = CalendarExceptionPairBuilder.Build(null, new[] { "OID.AAMkAGI2=.2025-03-10" }, SeriesStart, "Pacific Standard Time", null, true);

            // An all-day series puts the date at midnight Z; the Pacific zone does not shift it.
            Assert.Equal("EXDATE;20250310T000000Z" + Environment.NewLine, lines);
        }

        [Fact]
        public void A_value_that_cannot_be_read_is_reported_and_the_rest_still_written()
        {
            var errors = new List<Exception>();

            // Neither "no-date-here" nor the empty string yields a date, so each gives one
            // FormatException to errors.Add, and the valid id after them is still written.
            var lines = CalendarExceptionPairBuilder.Build(null, new[] { "no-date-here", "", "OID.AAMkAGI2=.2025-01-15" }, SeriesStart, "UTC", null, false, errors.Add);

            Assert.Equal("EXDATE;20250115T090000Z" + Environment.NewLine, lines);
            Assert.Equal(2, errors.Count);
            Assert.All(errors, e => Assert.IsType<FormatException>(e));
        }

        [Fact]
        public void A_series_without_exceptions_needs_no_line()
        {
            // Empty lists give an empty string, not a bare newline.
            Assert.Equal(string.Empty, CalendarExceptionPairBuilder.Build(new List<Event>(), new List<string>(), SeriesStart, "UTC", null, false));
        }

        [Fact]
        public void The_series_zone_comes_from_the_original_start_zone_first()
        {
            // A weekly series whose range names Tokyo, used to show which zone wins.
            var weekly = new PatternedRecurrence { Pattern = new RecurrencePattern { Type = RecurrencePatternType.Weekly }, Range = new RecurrenceRange { RecurrenceTimeZone = "Tokyo Standard Time" } };

            Assert.Equal("Europe/Berlin", CalendarSeriesTimeZoneResolver.Resolve(new Event { OriginalStartTimeZone = "W. Europe Standard Time", Recurrence = weekly }));
            // The Windows name is matched without regard to case: "utc" resolves to "UTC".
            Assert.Equal("UTC", CalendarSeriesTimeZoneResolver.Resolve(new Event { OriginalStartTimeZone = "utc", Recurrence = weekly }));
            // An unknown original zone falls back to the recurrence range's zone.
            Assert.Equal("Asia/Tokyo", CalendarSeriesTimeZoneResolver.Resolve(new Event { OriginalStartTimeZone = "Nowhere Time", Recurrence = weekly }));
            // A single event has no series zone.
            Assert.Null(CalendarSeriesTimeZoneResolver.Resolve(new Event { OriginalStartTimeZone = "W. Europe Standard Time" }));
        }
    }
}
