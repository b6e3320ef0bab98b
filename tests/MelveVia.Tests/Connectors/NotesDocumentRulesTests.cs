/*
 * Calls internal Notes export helpers by reflection on fake documents. Document implements
 * NotesDocument over a dictionary, so GetItemValue returns whatever item table a test writes, and
 * Created defaults to DateTime.MinValue. Every other member throws, so the helpers under test can
 * read only item values and Created. Rule runs BuildRecurrenceRule on a new appointment and
 * returns both its result and the filled appointment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Domino;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Notes;
using Xunit;

namespace MelveVia.Tests.Connectors
{
    // What the Notes export makes of a document's items (the Notes client can't run here, so the
    // documents are item tables written below): repeat rules, time zones, document dates and the
    // special views. (Tasks and mail build their records through the data stores, which need Windows.)
    public class NotesDocumentRulesTests
    {
        private static readonly Assembly Library = typeof(NotesTimeZoneUtils).Assembly;
        private const BindingFlags Static = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Call looks a type up by its full name and invokes a static method of any visibility.
        /// Unlike the GroupWise helper, it does not unwrap TargetInvocationException.
        /// </summary>
        private static object Call(string type, string method, params object[] arguments) =>
            Library.GetType(type, true).GetMethod(method, Static).Invoke(null, arguments);

        // A Notes document as the exporters read it: item values by name (lists as object arrays).
        private sealed class Document : Dictionary<string, object>, NotesDocument
        {
            public object Created { get; set; } = DateTime.MinValue;
            /// <summary>
            /// A missing item gives null, as for a document lacking that item.
            /// </summary>
            public object GetItemValue(string itemName) => TryGetValue(itemName, out object value) ? value : null;
            public string UniversalID => throw new NotSupportedException();
            public bool HasEmbedded => throw new NotSupportedException();
            public NotesDocument CopyToDatabase(NotesDatabase tempDatabase) => throw new NotSupportedException();
            public NotesEmbeddedObject GetAttachment(string pFileName) => throw new NotSupportedException();
            public NotesMIMEEntity GetMIMEEntity(dynamic sTREAM_BODY) => throw new NotSupportedException();
            public object Items => throw new NotSupportedException();
            public string NoteID => throw new NotSupportedException();
            public void RemovePermanently(bool arg0) => throw new NotSupportedException();
            public int Size => throw new NotSupportedException();
            public NotesDocumentCollection Responses => throw new NotSupportedException();
        }

        private static (bool, InternalAppointment) Rule(Document doc, TimeZoneDetail zone)
        {
            var appointment = new InternalAppointment();
            bool built = (bool)Call("AppointmentRecurrenceMapper", "BuildRecurrenceRule", appointment, doc, zone, "ann", false);
            return (built, appointment);
        }

        [Fact]
        public void A_series_with_moved_instances_is_written_as_its_instance_dates_from_the_first_one()
        {
            var begin = new DateTime(2024, 3, 4, 9, 0, 0);
            // The instance dates start one day after StartDateTime, so the series begins at the
            // first instance and not at the stored start.
            var instances = new object[] { begin.AddDays(1), begin.AddDays(8), begin.AddDays(15) };
            var doc = new Document
            {
                ["StartDateTime"] = new object[] { begin },
                ["EndDateTime"] = new object[] { begin.AddMinutes(90) },
                ["RepeatUnit"] = new object[] { "W" },
                ["RepeatInstanceDates"] = instances,
            };

            var (built, appointment) = Rule(doc, TimeZoneUtil.OlsonMap["Europe/Berlin"]);

            Assert.True(built);
            // The first instance starts the series and keeps the stored length.
            Assert.Equal((begin.AddDays(1), begin.AddDays(1).AddMinutes(90)), (appointment.StartDate, appointment.EndDate));
            // With a zone, each instance is written in local yyyyMMddTHHmmss form after a TZID
            // parameter, all at 09:00.
            Assert.EndsWith("EXDATE;TZID=Europe/Berlin:20240305T090000,20240312T090000,20240319T090000", appointment.RecurranceRule);

            // Without a zone the dates are written in UTC; a single entry without instance dates
            // gets no rule.
            Assert.EndsWith("EXDATE:" + string.Join(",", instances.Select(d => ICalHelper.GetZTime((DateTime)d))), Rule(doc, null).Item2.RecurranceRule);
            // With neither instance dates nor a repeat unit the entry is a single one, and no rule
            // is built.
            doc.Remove("RepeatInstanceDates");
            doc.Remove("RepeatUnit");
            Assert.False(Rule(doc, null).Item1);
        }

        [Fact]
        public void A_repeat_for_a_number_of_weeks_ends_that_many_weeks_after_the_first_end()
        {
            var begin = new DateTime(2024, 3, 4, 9, 0, 0);
            var doc = new Document
            {
                ["StartDateTime"] = new object[] { begin },
                ["EndDateTime"] = new object[] { begin.AddHours(1) },
                ["RepeatUnit"] = new object[] { "W" },
                ["RepeatHow"] = new object[] { "F" },
                ["RepeatForUnit"] = new object[] { "W" },
                ["RepeatFor"] = new object[] { "3" },
                ["RepeatInterval"] = new object[] { "2" },
            };

            // Worked: a repeat for 3 weeks sets UNTIL to the first end plus 3*7-1 = 20 days,
            // written in UTC form.
            string rule = Rule(doc, null).Item2.RecurranceRule;

            Assert.Contains(ICalHelper.FREQ, rule);
            // RepeatInterval "2" becomes INTERVAL=2.
            Assert.Contains(";INTERVAL=2;", rule);
            Assert.EndsWith("UNTIL=" + ICalHelper.GetZTime(begin.AddHours(1).AddDays(3 * 7 - 1)), rule);

            // Repeating until a date ends at the start of the next day.
            doc["RepeatHow"] = new object[] { "U" };
            // A repeat-until at 09:00 gives an UNTIL at midnight at the start of the following
            // day.
            doc["RepeatUntil"] = new object[] { new DateTime(2024, 6, 28, 9, 0, 0) };
            Assert.EndsWith("UNTIL=" + ICalHelper.GetZTime(new DateTime(2024, 6, 29)), Rule(doc, null).Item2.RecurranceRule);
        }

        [Fact]
        public void A_time_zone_comes_from_the_zone_map_or_else_from_the_reversed_offset()
        {
            // The offset flag is read with its sign reversed: 5 gives New York (UTC-5) and -1
            // gives Berlin. A map name is tried first, and an unknown one falls through to the
            // flag. A fractional flag or an empty string gives null.
            Assert.Equal("America/New_York", NotesTimeZoneUtils.GetTimeZone("TIME_ZONE_PLUS_FLAG=5").OlsonId);
            Assert.Equal("America/New_York", NotesTimeZoneUtils.GetTimeZone("TIME_ZONE_MAP=US-Eastern").OlsonId);
            Assert.Equal("Europe/Berlin", NotesTimeZoneUtils.GetTimeZone("TIME_ZONE_MAP=Unknown$TIME_ZONE_PLUS_FLAG=-1").OlsonId);
            Assert.Null(NotesTimeZoneUtils.GetTimeZone("TIME_ZONE_PLUS_FLAG=7.25"));
            Assert.Null(NotesTimeZoneUtils.GetTimeZone(string.Empty));
        }

        [Fact]
        public void A_document_is_dated_by_its_last_change_then_revision_then_creation()
        {
            // The date is taken from $LastModified first, then $Revised, then Created. $Updated
            // counts only in the last case, where Created keeps its MinValue default.
            DateTime Date(Document doc) => (DateTime)Call("NotesItemReader", "ResolveDocumentDate", doc);
            var created = new DateTime(2021, 1, 1);
            var revised = new DateTime(2022, 2, 2);
            var modified = new DateTime(2023, 3, 3);

            Assert.Equal(modified, Date(new Document { ["$LastModified"] = new object[] { modified }, ["$Revised"] = new object[] { revised }, Created = created }));
            Assert.Equal(revised, Date(new Document { ["$Revised"] = new object[] { revised }, ["$Updated"] = new object[] { modified }, Created = created }));
            Assert.Equal(created, Date(new Document { ["$Updated"] = new object[] { modified }, Created = created }));
            Assert.Equal(modified, Date(new Document { ["$Updated"] = new object[] { modified } }));
        }

        [Fact]
        public void The_special_views_are_filtered_as_their_folders_and_other_views_by_name()
        {
            // Special views in ($Name) form pass by the MigrationFolders setting. InboxAndSent
            // admits ($Inbox) and ($Sent) but refuses ($Drafts) and a plain view such as Projects.
            // A null view name is allowed, and NoDeleted refuses ($SoftDeletions).
            bool Allowed(Configuration configuration, string view) => (bool)Call("NotesItemReader", "IsFolderMigrationAllowed", configuration, view);
            var inboxAndSent = new Configuration(false) { MigrationFolders = MigrationFolders.InboxAndSent };

            Assert.True(Allowed(inboxAndSent, "($Inbox)"));
            Assert.True(Allowed(inboxAndSent, "($Sent)"));
            Assert.False(Allowed(inboxAndSent, "($Drafts)"));
            Assert.False(Allowed(inboxAndSent, "Projects"));
            Assert.True(Allowed(inboxAndSent, null));
            Assert.False(Allowed(new Configuration(false) { MigrationFolders = MigrationFolders.NoDeleted }, "($SoftDeletions)"));
        }
    }
}
