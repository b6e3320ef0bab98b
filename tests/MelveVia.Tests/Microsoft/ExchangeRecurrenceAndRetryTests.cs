/*
 * Tests two parts of the Exchange Web Services migration code. The first is the conversion between
 * iCalendar RRULE text and Independentsoft Exchange recurrence objects in both directions,
 * including a binary recurrence blob read by RecurrenceParser and moved occurrences that are
 * written out and read back as exception dates. The second is the retry rule that ExchangeService
 * applies to its calls. For the retry tests, a DispatchProxy that fails a set number of times sits
 * behind an ExchangeService, and the tests count how often GetMessage reached it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Independentsoft.Exchange;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.ExchangeWS;
using MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver;
using Xunit;
using DayOfWeek = Independentsoft.Exchange.DayOfWeek;
using ExchangeService = MelveVia.Migrate.Migration.ExchangeWS.ExchangeService;
using RecurrenceParser = MelveVia.Migrate.Migration.Core.RecurrenceParser;

namespace MelveVia.Tests.Microsoft
{
    // Exchange series are carried as iCalendar rules both ways, and every Exchange call is retried
    // through one rule: waits on busy servers, gives up on a store that is gone.
    public class ExchangeRecurrenceAndRetryTests
    {
        /// <summary>
        /// Shared series start for the recurrence tests; the blob test's appointment also starts
        /// here, so the rules it produces are anchored to this time.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2025, 1, 6, 9, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void A_weekly_rule_becomes_a_weekly_pattern_with_its_count()
        {
            // BuildRecurranceFromICal returns a sequence, and Single asserts that one RRULE yields
            // exactly one recurrence. INTERVAL becomes Interval, BYDAY becomes Days in rule order,
            // and COUNT becomes a numbered range.
            var recurrence = ExchangeICalHelper.BuildRecurranceFromICal(Start, "DTSTART:20250106T090000Z\r\nRRULE:FREQ=WEEKLY;INTERVAL=2;BYDAY=MO,WE;COUNT=10").Single();

            var weekly = Assert.IsType<WeeklyRecurrencePattern>(recurrence.Pattern);
            Assert.Equal(2, weekly.Interval);
            Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Wednesday }, weekly.Days);
            Assert.Equal(10, Assert.IsType<NumberedRecurrenceRange>(recurrence.Range).OccurrenceCount);
        }

        [Fact]
        public void A_monthly_rule_on_the_last_day_keeps_that_day_and_its_end_date()
        {
            // BYMONTHDAY=-1 comes out as DayOfMonth 31, not as a negative value, and UNTIL becomes
            // an end-date range rather than a count.
            var recurrence = ExchangeICalHelper.BuildRecurranceFromICal(Start, "RRULE:FREQ=MONTHLY;BYMONTHDAY=-1;UNTIL=20250630T090000Z").Single();

            Assert.Equal(31, Assert.IsType<AbsoluteMonthlyRecurrencePattern>(recurrence.Pattern).DayOfMonth);
            Assert.Equal(new DateTime(2025, 6, 30, 9, 0, 0), Assert.IsType<EndDateRecurrenceRange>(recurrence.Range).EndDate);
        }

        [Fact]
        public void A_daily_rule_on_weekdays_becomes_a_weekly_pattern()
        {
            // A daily rule limited to the five weekdays is expected back as a weekly pattern with
            // interval 1 and five days, not as a daily pattern.
            var recurrence = ExchangeICalHelper.BuildRecurranceFromICal(Start, "RRULE:FREQ=DAILY;BYDAY=MO,TU,WE,TH,FR").Single();

            var weekly = Assert.IsType<WeeklyRecurrencePattern>(recurrence.Pattern);
            Assert.Equal(1, weekly.Interval);
            Assert.Equal(5, weekly.Days.Count);
        }

        [Fact]
        public void A_text_without_a_rule_gives_no_recurrence()
        {
            // With no RRULE line the helper returns null, not an empty sequence, so the Single
            // used by the other tests would fail on such text.
            Assert.Null(ExchangeICalHelper.BuildRecurranceFromICal(Start, "DTSTART:20250106T090000Z"));
        }

        [Fact]
        public void An_Exchange_weekly_pattern_is_written_as_the_rule_it_came_from()
        {
            var pattern = new WeeklyRecurrencePattern { Interval = 2, Days = new List<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Wednesday } };

            // For this pattern only the interval and day parts are produced, each ending in a
            // semicolon; FREQ and the range are not part of the string.
            Assert.Equal("INTERVAL=2;BYDAY=MO,WE;", ExchangeICalHelper.BuildICalFromRecurrence(pattern));
        }

        [Fact]
        public void A_recurrence_blobs_day_mask_counts_from_sunday_in_the_rule()
        {
            // MS-OXOCAL's pattern: weekly (or monthly on the nth day) with a day mask whose lowest
            // bit is Sunday, ending after 10 occurrences.
            static byte[] Blob(ushort patternType, byte days, params uint[] nth)
            {
                // BinaryWriter writes each ushort and uint little-endian, so the field widths here
                // fix the layout RecurrenceParser reads: five 16-bit fields, then three 32-bit
                // fields, the day mask as one 32-bit field, any nth values, then the trailing
                // 32-bit fields.
                var stream = new System.IO.MemoryStream();
                var writer = new System.IO.BinaryWriter(stream);
                // The third word depends on patternType: type 1 takes one constant and every other
                // type takes the other.
                foreach (ushort value in new ushort[] { 0x3004, 0x3004, (ushort)(patternType == 1 ? 0x200B : 0x200C), patternType, 0 }) writer.Write(value);
                foreach (uint value in new uint[] { 0, 1, 0 }) writer.Write(value);
                // The day mask is a single byte padded with zeros to four bytes, so only the seven
                // lowest bits can be set here.
                writer.Write(new byte[] { days, 0, 0, 0 });
                // nth is empty for the weekly blob and holds 2 for the monthly one; it sits
                // between the day mask and the trailing fields, and the 10 among those fields is
                // the occurrence count that reappears as COUNT=10.
                foreach (uint value in nth.Concat(new uint[] { 0x2022, 10, 0, 0, 0, 0, 0 })) writer.Write(value);
                return stream.ToArray();
            }
            var appointment = new MelveVia.Migrate.Migration.Core.InternalAppointment { StartDate = Start, EndDate = Start.AddHours(1) };
            // Chains the two steps under test: RecurrenceParser turns the bytes into a pattern,
            // and ExchangeWebDavICalHelper writes it as iCalendar text for the fixed appointment.
            // The asserts only look for the RRULE line inside that text.
            string Rule(byte[] blob) => new MelveVia.Migrate.Migration.Core.ExchangeWebDavICalHelper().BuildICalRecurrence(appointment, new RecurrenceParser().ParseRecurrence(blob), false, false);

            // The Sunday and Wednesday bits give BYDAY=WE,SU. Sunday is the lowest bit, yet it is
            // written after Wednesday.
            Assert.Contains("RRULE:FREQ=WEEKLY;INTERVAL=1;BYDAY=WE,SU;COUNT=10", Rule(Blob(1, RecurrenceParser.ptnWeekSunday | RecurrenceParser.ptnWeekWednesday)));
            // Pattern type 3 with the Tuesday bit and nth 2 becomes a monthly rule on the second
            // Tuesday, written as BYDAY=TU plus BYSETPOS=2.
            Assert.Contains("RRULE:FREQ=MONTHLY;INTERVAL=1;BYDAY=TU;BYSETPOS=2;COUNT=10", Rule(Blob(3, RecurrenceParser.ptnWeekTuesday, 2)));
        }

        [Fact]
        public void Moved_occurrences_are_read_back_as_extra_instances_with_their_ends()
        {
            var series = new Appointment();
            series.ModifiedOccurrences.Add(new Occurrence { StartTime = new DateTime(2025, 1, 15, 14, 0, 0, DateTimeKind.Utc), EndTime = new DateTime(2025, 1, 15, 15, 0, 0, DateTimeKind.Utc) });
            // GetModifiedRange's output for the series is appended after a minimal weekly rule, so
            // GetExceptionDates has a whole text to read.
            var text = "RRULE:FREQ=WEEKLY;INTERVAL=1\r\n" + ExchangeICalHelper.GetModifiedRange(series, null);
            var starts = new List<DateTime>();
            var ends = new List<DateTime>();
            var deleted = new List<DateTime>();

            // The true result and the single entries show that the moved occurrence is read as one
            // extra instance with its own end time, and not as a deleted date.
            Assert.True(ICalHelper.GetExceptionDates(text, ref starts, ref ends, ref deleted));
            Assert.Equal(new DateTime(2025, 1, 15, 14, 0, 0), starts.Single());
            Assert.Equal(new DateTime(2025, 1, 15, 15, 0, 0), ends.Single());
            Assert.Empty(deleted);
        }

        [Fact]
        public void A_busy_server_is_retried_until_the_call_succeeds()
        {
            // Three busy failures and then success: the proxy is reached four times, and the
            // fourth answer, a Message that echoes the requested ItemId, is returned to the
            // caller.
            var (service, calls) = ServiceFailing(3, ServiceError.ErrorServerBusy);

            var message = service.GetMessage(new ItemId("m1"));

            Assert.Equal("m1", message.ItemId.Id);
            Assert.Equal(4, calls.Count);
        }

        [Fact]
        public void A_busy_server_is_given_up_on_after_the_retry_limit()
        {
            // 100 failures outlast any retry count, so this test shows where the retry loop stops
            // when RetryCount is 2.
            var (service, calls) = ServiceFailing(100, ServiceError.ErrorServerBusy, retryCount: 2);

            var error = Assert.Throws<ExchangeServerException>(() => service.GetMessage(new ItemId("m1")));

            Assert.Contains(ServiceError.ErrorServerBusy, error.Message);
            // Attempts with counts 0 to 3: the limit of 2 allows four before the error goes up.
            Assert.Equal(4, calls.Count);
        }

        [Fact]
        public void An_unavailable_mailbox_store_is_not_retried()
        {
            // The default RetryCount of 4 applies, yet the mailbox-store code ends the loop at the
            // first failure, so only one call reaches the proxy.
            var (service, calls) = ServiceFailing(100, ServiceError.ErrorMailboxStoreUnavailable);

            Assert.Throws<ExchangeServerException>(() => service.GetMessage(new ItemId("m1")));
            Assert.Single(calls);
        }

        /// <summary>
        /// Builds an ExchangeService over a proxy whose first `failures` GetMessage calls throw
        /// responseCode. It returns the proxy's Calls list itself, so the test reads the count
        /// after the service has used it.
        /// </summary>
        private static (ExchangeService Service, List<string> Calls) ServiceFailing(int failures, string responseCode, int retryCount = 4)
        {
            // DispatchProxy.Create generates a type that derives from FailingService and
            // implements IAuthenticatedService; the cast through object gives access to its
            // properties.
            var proxy = DispatchProxy.Create<IAuthenticatedService, FailingService>();
            var failing = (FailingService)(object)proxy;
            failing.Failures = failures;
            failing.ResponseCode = responseCode;
            var service = new ExchangeService(new ExchangeServiceConfiguration { Service = proxy, RetryCount = retryCount, MaxWait = 0, UserEmail = "user@example.com" }, null);
            return (service, failing.Calls);
        }

        // An Exchange service whose GetMessage fails a given number of times with a given response
        // code before it answers; everything else does nothing.
        public class FailingService : DispatchProxy
        {
            public int Failures { get; set; }

            public string ResponseCode { get; set; }

            public List<string> Calls { get; } = new List<string>();

            /// <summary>
            /// Only GetMessage calls are counted and can fail. Every other interface method returns
            /// a default, either a new instance for a value type or null, so those calls neither
            /// throw nor add to Calls.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                if (targetMethod.Name != nameof(IAuthenticatedService.GetMessage))
                {
                    return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
                }

                Calls.Add(targetMethod.Name);
                // Calls.Count is already incremented here, so with Failures 3, calls 1 to 3 throw
                // and call 4 returns.
                if (Calls.Count <= Failures)
                {
                    // The exception carries ResponseCode, and the retry tests vary only that code;
                    // the message text is the same for every code.
                    throw new ServiceRequestException("The server is busy", ResponseCode);
                }

                // args[0] is the ItemId passed to GetMessage, so the returned message echoes the
                // requested id.
                return new Message { ItemId = (ItemId)args[0] };
            }
        }
    }
}
