/*
 * Tests internal GroupWise export helpers by reflection through Call. Call finds a type by name in
 * the library assembly, takes a method of any visibility, closes a generic method over ApiUser and
 * unwraps TargetInvocationException. Instance methods run on objects made with
 * GetUninitializedObject, so no constructor state exists when they run. RestSharp responses are
 * built by hand to drive the admin service's paging and error helpers.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.GroupWise;
using RestSharp;
using Xunit;

namespace MelveVia.Tests.Connectors
{
    // The rules 013's GroupWise export applies to what the server hands it: the date-range queries, the
    // filter-rule conversion, the admin REST service's paging and error checks, group names, contact
    // birthdays and delegate addresses. The server and its COM client can't run here.
    public class GroupWiseRuleTests
    {
        private static readonly Assembly Library = typeof(GroupWiseService).Assembly;

        private static object? Call(string type, string method, object? target, params object?[] args)
        {
            var t = Library.GetType("MelveVia.Migrate.Migration.GroupWise." + type, true)!;
            var m = t.GetMethod(method, BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!;
            // Only one type argument is ever supplied. That matches the ApiListResponse<ApiUser>
            // responses built below.
            if (m.IsGenericMethodDefinition) m = m.MakeGenericMethod(typeof(ApiUser));
            // Rethrowing the inner exception lets tests assert on the helper's own exception type
            // and message.
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { throw e.InnerException!; }
        }

        [Fact]
        public void Mail_and_appointment_queries_take_their_own_date_ranges_in_invariant_slashed_form()
        {
            var configuration = new Configuration(false)
            {
                EmailFromDate = new DateTime(2020, 1, 5), EmailToDate = new DateTime(2020, 3, 1),
                AppointmentsFromDate = new DateTime(2019, 12, 31), AppointmentsToDate = new DateTime(2021, 7, 4),
            };

            // Dates are written as yyyy/MM/dd. The mail filter tests CREATE_DATE with the email
            // range, and the appointment filter tests START_DATE with the appointment range.
            Assert.Equal("(MAIL AND CREATE_DATE >= 2020/01/05) AND (MAIL AND CREATE_DATE <= 2020/03/01)",
                Call("GroupWiseFolder", "GetFindMessagesFilter", null, configuration));
            Assert.Equal("(APPOINTMENT AND START_DATE >= 2019/12/31) AND (APPOINTMENT AND START_DATE <= 2021/07/04)",
                Call("GroupWiseFolder", "GetFindAppointmentsFilter", null, configuration));
        }

        /// <summary>
        /// BuildRule appends its term to the given StringBuilder and returns whether it built one.
        /// The tuple returns both results so a false result can be checked for an empty buffer.
        /// </summary>
        private static (bool, string) BuildRule(string? previousOperator, params string[] words)
        {
            var sb = new StringBuilder();
            var built = (bool)Call("GroupWiseUserItemExporter", "BuildRule", null, sb, previousOperator, new List<string>(words))!;
            return (built, sb.ToString());
        }

        [Fact]
        public void Filter_rules_become_search_terms_with_negation_joining_and_unknown_keys_dropped()
        {
            Assert.Equal((true, "from:(bob)"), BuildRule(null, "FROM", "CONTAINS", "bob"));
            // DoesNotContain wraps the keyed term in -{...}.
            Assert.Equal((true, "-{subject:(spam)}"), BuildRule(null, "SUBJECT", "DoesNotContain", "spam"));
            // MESSAGE searches the whole message: no key.
            Assert.Equal((true, "(invoice)"), BuildRule(null, "MESSAGE", "MATCHES", "invoice"));
            // The exporter hands on " AND "/" OR " between bracketed groups; a group's fourth word joins the next term.
            Assert.Equal((true, "(  AND  to:(amy) OR from:(bob))"),
                BuildRule(" AND ", "TO", "=", "amy", "OR", "FROM", "CONTAINS", "bob"));
            // Keys and operators it has no search form for give no term.
            Assert.Equal((false, ""), BuildRule(null, "PRIORITY", "=", "high"));
            // > is not an operator this conversion knows for FROM, so the result is false and
            // nothing is appended.
            Assert.Equal((false, ""), BuildRule(null, "FROM", ">", "bob"));
            // A rule needs three words. With only two, reading the list runs past its end.
            Assert.Throws<ArgumentOutOfRangeException>(() => BuildRule(null, "FROM", "CONTAINS"));
        }

        /// <summary>
        /// ResultInfo is left null when no next id is given, as on a last page.
        /// </summary>
        private static RestResponse<ApiListResponse<ApiUser>> Response(HttpStatusCode status, string? nextId = null, string? error = null) =>
            new(new RestRequest())
            {
                StatusCode = status, ErrorMessage = error,
                Data = new ApiListResponse<ApiUser> { ResultInfo = nextId == null ? null : new ResultInfo { NextId = nextId } },
            };

        [Fact]
        public void Admin_service_pages_end_without_a_next_id_and_only_2xx_answers_pass()
        {
            // GetNextId returns the next id. It returns null both when ResultInfo is absent and
            // when the response itself is null.
            Assert.Equal("page2", Call("GroupWiseService", "GetNextId", null, Response(HttpStatusCode.OK, "page2")));
            Assert.Null(Call("GroupWiseService", "GetNextId", null, Response(HttpStatusCode.OK)));
            Assert.Null(Call("GroupWiseService", "GetNextId", null, new object?[] { null }));

            // A 204 passes without throwing. A status of 0 surfaces the transport error text, and
            // a 401 becomes a message naming the status.
            Call("GroupWiseService", "ProcessRestException", null, Response(HttpStatusCode.NoContent));
            Assert.Equal("connection refused",
                Assert.Throws<Exception>(() => Call("GroupWiseService", "ProcessRestException", null, Response(0, error: "connection refused"))).Message);
            Assert.Equal("Unable to query GroupWise server. Error code: Unauthorized",
                Assert.Throws<Exception>(() => Call("GroupWiseService", "ProcessRestException", null, Response(HttpStatusCode.Unauthorized))).Message);
        }

        [Fact]
        public void Group_names_keep_letters_and_digits_and_collapse_separators()
        {
            // The name helper is created without its constructor, since GetValidGroupName is
            // tested on its own.
            var helper = RuntimeHelpers.GetUninitializedObject(typeof(GroupWiseGroupsExporterHelper));

            // Traced: the text is lowercased, the double space becomes one dot, the underscore run
            // and the hyphen run each shrink to one, and ! is dropped.
            Assert.Equal("sales.team_-eu", Call("GroupWiseGroupsExporterHelper", "GetValidGroupName", helper, "Sales  Team__--EU!"));
            // Leading separators are dropped, but a trailing one is kept as a dot.
            Assert.Equal("a.b.", Call("GroupWiseGroupsExporterHelper", "GetValidGroupName", helper, " .A. .B. "));
        }

        [Fact]
        public void Contact_birthdays_are_read_in_the_entry_locale_and_empty_or_bad_ones_give_no_date()
        {
            var exporter = RuntimeHelpers.GetUninitializedObject(Library.GetType("MelveVia.Migrate.Migration.GroupWise.GroupWiseAddressBookExporter", true)!);

            // The locale picks the parse order, day.month.year for de-DE and month/day/year for
            // en-US, so 3/4/1980 is 4 March. The output is yyyy-MM-dd.
            Assert.Equal("1980-12-31", Call("GroupWiseAddressBookExporter", "GetGoogleBirthday", exporter, "31.12.1980", "de-DE"));
            Assert.Equal("1980-03-04", Call("GroupWiseAddressBookExporter", "GetGoogleBirthday", exporter, "3/4/1980", "en-US"));
            // Text that cannot be parsed gives an empty string. GetRawBirthday gives EpochTime for
            // empty text rather than throwing.
            Assert.Equal("", Call("GroupWiseAddressBookExporter", "GetGoogleBirthday", exporter, "soon", "en-US"));
            Assert.Equal(new DateTime(1980, 12, 31), Call("GroupWiseAddressBookExporter", "GetRawBirthday", exporter, "31.12.1980", "de-DE"));
            Assert.Equal(MelveVia.Migrate.Common.DateTimeUtility.EpochTime, Call("GroupWiseAddressBookExporter", "GetRawBirthday", exporter, "", "de-DE"));
        }

        [Fact]
        public void Delegates_resolve_by_the_address_local_part_to_the_users_import_address()
        {
            var configuration = new Configuration(false) { MigrationPlatformImport = MigrationPlatformImport.AzureStorage, AzureStorageDomainNameImport = "example.org" };
            // ObjectRef holds a dotted id, then a name after the semicolon. Delegates are matched
            // against its first dotted segment.
            configuration.UserConfigurations.Add(new UserConfiguration { ObjectRef = "jdoe.po1.dom;JDoe", ImportName = "john.doe" });

            string resolved = "unchanged";
            // The address local part matches, so the result is true and resolved becomes
            // ImportName at the configured import domain.
            Assert.True(GroupWiseUserResolver.GetDelegate(configuration, "jdoe@old.example.com", ref resolved));
            Assert.Equal("john.doe@example.org", resolved);
            // The full dotted id in upper case matches as well, so the comparison ignores case.
            Assert.True(GroupWiseUserResolver.GetDelegate(configuration, "JDOE.PO1.DOM", ref resolved));

            resolved = "unchanged";
            // An unknown address and an empty string both return false and leave the ref value as
            // it was.
            Assert.False(GroupWiseUserResolver.GetDelegate(configuration, "nobody@old.example.com", ref resolved));
            Assert.False(GroupWiseUserResolver.GetDelegate(configuration, "", ref resolved));
            Assert.Equal("unchanged", resolved);
        }
    }
}
