/*
 * Answers, in one Postgres query, whether the named user belongs to the given customer. It also
 * checks that the optional project and configuration, and every id in each list handed in, belong
 * to that same customer. A single mismatch anywhere makes the whole answer false.
 */
using Dapper;
using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.PostgreRepositories;

public partial class AuthorizationRepositoryPostgre
{
    public async Task<bool> CheckUserResourceAccess(Guid? customerId, Guid? projectId, Guid? configurationId, string userClaimsName, Enum authorizationCheckType,
        ResourceAccessIds? resourceIds = null)
    {
        // With no customer or no user name, the answer is false and the database is not queried.
        if (customerId == null || string.IsNullOrEmpty(userClaimsName))
        {
            return false;
        }

        // A null argument becomes a fresh ResourceAccessIds, so the member reads in the parameter
        // object below don't run on null.
        resourceIds ??= new ResourceAccessIds();
        using var connection = OpenConnection();
        // The user is matched by comparing NormalizedUserName with the upper-cased claims name. An
        // empty id list passes, since NOT EXISTS over an empty unnest is true. Example:
        // connectionIds [3, 7], with 7 owned by another customer, leaves 7 in the inner NOT
        // EXISTS, so the outer NOT EXISTS fails and the result is false. User ids are lower-cased
        // before they are compared with the text form of the user Id. Every customerIds entry must
        // equal customerId itself.
        return await connection.ExecuteScalarAsync<bool>(@"
SELECT EXISTS (SELECT 1 FROM ""AspNetUsers"" me WHERE me.""NormalizedUserName"" = upper(@userClaimsName) AND me.""CustomerId"" = @customerId)
   AND (@projectId::uuid IS NULL OR EXISTS (SELECT 1 FROM Projects p WHERE p.Id = @projectId AND p.CustomerId = @customerId))
   AND (@configurationId::uuid IS NULL OR EXISTS (SELECT 1 FROM Configurations c JOIN Projects p ON p.Id = c.ProjectId WHERE c.Id = @configurationId AND p.CustomerId = @customerId))
   AND NOT EXISTS (SELECT 1 FROM unnest(@connectionIds::int[]) i(Id) WHERE NOT EXISTS (SELECT 1 FROM PlatformConnections pc WHERE pc.Id = i.Id AND pc.CustomerId = @customerId))
   AND NOT EXISTS (SELECT 1 FROM unnest(@archiveIds::int[]) i(Id) WHERE NOT EXISTS (
        SELECT 1 FROM Archives a JOIN Configurations c ON c.Id = a.ConfigurationId JOIN Projects p ON p.Id = c.ProjectId WHERE a.Id = i.Id AND p.CustomerId = @customerId))
   AND NOT EXISTS (SELECT 1 FROM unnest(@auditIds::int[]) i(Id) WHERE NOT EXISTS (SELECT 1 FROM Audits au WHERE au.Id = i.Id AND au.CustomerId = @customerId))
   AND NOT EXISTS (SELECT 1 FROM unnest(@userIds::text[]) i(Id) WHERE NOT EXISTS (SELECT 1 FROM ""AspNetUsers"" u WHERE u.""Id""::text = lower(i.Id) AND u.""CustomerId"" = @customerId))
   AND NOT EXISTS (SELECT 1 FROM unnest(@customerIds::uuid[]) i(Id) WHERE i.Id <> @customerId)",
            new
            {
                customerId, projectId, configurationId, userClaimsName,
                connectionIds = resourceIds.ConnectionIds.ToArray(),
                archiveIds = resourceIds.ArchiveIds.ToArray(),
                auditIds = resourceIds.AuditIds.ToArray(),
                userIds = resourceIds.UserIds.ToArray(),
                customerIds = resourceIds.CustomerIds.ToArray()
            });
    }
}
