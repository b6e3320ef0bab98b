using Dapper;

namespace ObbeNo.DataAccess.PostgreRepositories;

public partial class AuthorizationRepositoryPostgre
{
    public async Task<bool> CheckUserResourceAccess(Guid? customerId, Guid? projectId, Guid? configurationId, string userClaimsName, Enum authorizationCheckType)
    {
        if (customerId == null)
        {
            return false;
        }

        using var connection = OpenConnection();
        return await connection.ExecuteScalarAsync<bool>(@"
SELECT (@projectId::uuid IS NULL OR EXISTS (SELECT 1 FROM Projects p WHERE p.Id = @projectId AND p.CustomerId = @customerId))
   AND (@configurationId::uuid IS NULL OR EXISTS (SELECT 1 FROM Configurations c JOIN Projects p ON p.Id = c.ProjectId WHERE c.Id = @configurationId AND p.CustomerId = @customerId))",
            new { customerId, projectId, configurationId });
    }
}
