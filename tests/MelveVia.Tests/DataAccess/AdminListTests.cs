/*
 * Seeds rows directly into the shared PostgreSQL database, through Dapper or the EF context, then
 * reads them back through the repository classes and checks the filtering, ordering, role scoping
 * and counts. Each test creates its own customer GUID and filters by it, so rows left by other
 * tests in the same database do not affect the results.
 */
using Dapper;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.PostgreRepositories;
using ObbeNo.DataAccess.Repositories;
using Xunit;

namespace MelveVia.Tests.DataAccess
{
    // The lists of the administration pages: the audit log (AdminAuditHelper), the portal users
    // (AdminUserHelper) and the platform connections with their project counts (ConnectionsHelper).
    public class AdminListTests : IClassFixture<PostgresDatabase>
    {
        /// <summary>
        /// Fixture shared by all tests of the class; it supplies both the connection factory and
        /// the connection string.
        /// </summary>
        private readonly PostgresDatabase _database;

        public AdminListTests(PostgresDatabase database)
        {
            _database = database;
        }

        [PostgresFact]
        public void Audit_list_keeps_the_entries_that_match_every_filter_newest_first()
        {
            var customer = Guid.NewGuid();
            var user = Guid.NewGuid();
            // Midnight UTC, so the date offsets below land on whole days and compare exactly after
            // ToUniversalTime.
            var day = new DateTime(2026, 3, 10, 0, 0, 0, DateTimeKind.Utc);
            using (var connection = _database.ConnectionFactory.CreateConnection())
            {
                connection.Execute("INSERT INTO Customers (Id, Name) VALUES (@customer, 'Contoso')", new { customer });
                // Tuples are (day offset, audit type, IP, user). Only the first row passes every
                // filter: the second has the other type, the third the other IP, the fourth falls
                // outside the three-day range and the fifth belongs to another user.
                foreach (var (offset, type, ip, who) in new[] { (0, 0, "10.0.0.1", user), (1, 1, "10.0.0.1", user), (2, 0, "10.0.0.2", user), (5, 0, "10.0.0.1", user), (1, 0, "10.0.0.1", Guid.NewGuid()) })
                {
                    connection.Execute("INSERT INTO Audits (UserId, CustomerId, Date, AuditType, IpAddress) VALUES (@who, @customer, @date, @type, @ip)",
                        new { who, customer, date = day.AddDays(offset), type, ip });
                }
            }

            var repository = new AuditRepositoryPostgre(_database.ConnectionFactory);
            var found = repository.GetAuditData(new AuditSearchParameters
            {
                AuditType = AuditType.OK, CustomerId = customer, UserId = user, DateFrom = day, DateTo = day.AddDays(3), IpAddress = "10.0.0.1",
            }).ToList();
            var allOfCustomer = repository.GetAuditData(new AuditSearchParameters { CustomerId = customer }).ToList();

            // Dates are converted to UTC before comparing, because the stored day is a UTC
            // instant.
            Assert.Equal(new[] { day }, found.Select(a => a.Date.ToUniversalTime()));
            // The customer name comes back on the entry, read from the Customers row inserted
            // above.
            Assert.Equal("Contoso", found[0].Customer);
            // With only the customer filter, all five rows come back, and the first is the one
            // five days later, so the list is newest first.
            Assert.Equal(5, allOfCustomer.Count);
            Assert.Equal(day.AddDays(5), allOfCustomer[0].Date.ToUniversalTime());
            // Exactly one row was inserted with the other type, and GetAuditEntry returns it by
            // its id with the same type.
            Assert.Equal(AuditType.ERROR, repository.GetAuditEntry(allOfCustomer.Single(a => a.AuditType == AuditType.ERROR).AuditId)?.AuditType);
        }

        [PostgresFact]
        public void User_list_of_a_customer_holds_the_users_of_the_same_or_a_less_privileged_role()
        {
            var customer = Guid.NewGuid();
            var options = new DbContextOptionsBuilder<AppDbContext>().UseNpgsql(_database.ConnectionString).Options;
            using var context = new AppDbContext(options);
            // Looks up each UserRole by name and adds it only if missing, so a database that
            // already holds the roles gets no duplicates.
            var roles = Enum.GetValues<UserRole>().ToDictionary(r => r, r => context.Roles.SingleOrDefault(x => x.Name == r.ToString())
                ?? context.Roles.Add(new IdentityRole<Guid> { Id = Guid.NewGuid(), Name = r.ToString(), NormalizedName = r.ToString().ToUpperInvariant() }).Entity);
            // Admin, OpsLead and User for the test customer, plus one User of an unrelated
            // customer.
            foreach (var (name, role, customerId) in new[] { ("admin", UserRole.Admin, customer), ("lead", UserRole.OpsLead, customer), ("user", UserRole.User, customer), ("other", UserRole.User, Guid.NewGuid()) })
            {
                // The customer GUID in the user name keeps names unique across tests that share
                // the database.
                var user = new UserEntry { Id = Guid.NewGuid(), UserName = name + customer, CustomerId = customerId };
                context.Users.Add(user);
                context.UserRoles.Add(new IdentityUserRole<Guid> { UserId = user.Id, RoleId = roles[role].Id });
            }

            // A single SaveChanges writes the new roles, the users and the role links together.
            context.SaveChanges();

            // Asking as OpsLead returns the OpsLead and the User of this customer; the Admin is
            // above that role and the fourth user belongs to another customer.
            var users = new ApiUserRepositoryPostgre(context).GetAll(customer, UserRole.OpsLead);

            Assert.Equal(new[] { "lead" + customer, "user" + customer }, users.Select(u => u.UserName));
        }

        [PostgresFact]
        public void Connection_list_filters_by_source_or_destination_and_counts_each_connections_projects()
        {
            var customer = Guid.NewGuid();
            using (var connection = _database.ConnectionFactory.CreateConnection())
            {
                // Inserts a connection with platform 1 and returns its generated Id through
                // RETURNING.
                int Add(string name, PlatformConnectionType type) => connection.ExecuteScalar<int>(
                    "INSERT INTO PlatformConnections (CustomerId, Name, Platform, ConnectionType) VALUES (@customer, @name, 1, @type) RETURNING Id",
                    new { customer, name, type = (int)type });
                var source = Add("Source A", PlatformConnectionType.Source);
                Add("Source B", PlatformConnectionType.Source);
                var destination = Add("Destination", PlatformConnectionType.Destination);
                // Both projects link the first source to the destination, so each of them counts
                // two projects and the second source counts none.
                foreach (var project in new[] { Guid.NewGuid(), Guid.NewGuid() })
                {
                    connection.Execute("INSERT INTO Projects (Id, CustomerId, Domain, CreatedBy) VALUES (@project, @customer, 'p', @customer)", new { project, customer });
                    connection.Execute("INSERT INTO ProjectConnections (ProjectId, SourceConnectionId, DestinationConnectionId, CreatedBy) VALUES (@project, @source, @destination, @customer)",
                        new { project, source, destination, customer });
                }
            }

            var repository = new PlatformConnectionRepositoryPostgre(_database.ConnectionFactory);
            // The second source has no projects and is still listed, with a count of zero.
            var sources = repository.GetSummaryWithProjectCountByCustomerId(customer, PlatformProjectConnectionType.Source).ToList();
            // A null type lists source and destination connections together, and the assert
            // expects them in name order.
            var all = repository.GetSummaryWithProjectCountByCustomerId(customer, null).ToList();

            Assert.Equal(new[] { ("Source A", 2), ("Source B", 0) }, sources.Select(c => (c.Name, c.NumberOfConnectedProjects)));
            Assert.Equal(new[] { "Destination", "Source A", "Source B" }, all.Select(c => c.Name));
            Assert.Equal(2, repository.GetNumberOfConnectedProjectsByConnectionId(all[0].Id));
            // A customer with no connections gives an empty list, not null.
            Assert.Empty(repository.GetByCustomerId(Guid.NewGuid()));
        }
    }
}
