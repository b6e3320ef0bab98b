/*
 * Reads audit rows from Postgres through Dapper. It returns either one entry by id or a filtered
 * search that joins each audit to its customer's name and its user's email. Each call opens its
 * own connection and disposes it before returning.
 */
using Dapper;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public partial class AuditRepositoryPostgre : RepositoryPostgreBase, IAuditRepository
{
    public AuditRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public AuditEntry? GetAuditEntry(int id)
    {
        using var connection = OpenConnection();
        return connection.QuerySingleOrDefault<AuditEntry>("SELECT * FROM Audits WHERE Id = @id", new { id });
    }

    /// <summary>
    /// Each filter left null drops its clause. The parameter is cast so Postgres can type a null,
    /// and "IS NULL OR" then switches the test off. With only DateFrom set, every audit at or after
    /// that time comes back, newest first. The left joins keep audits whose customer or user row is
    /// missing, with those columns null.
    /// </summary>
    public IEnumerable<AuditRecord> GetAuditData(AuditSearchParameters parameters)
    {
        ArgumentNullException.ThrowIfNull(parameters);

        const string sql = @"
SELECT a.Id AS AuditId, c.Name AS Customer, u.""Email"" AS UserEmail, a.Date, a.AuditType, a.Message, a.IpAddress, a.UserAgent
FROM Audits a
LEFT JOIN Customers c ON c.Id = a.CustomerId
LEFT JOIN ""AspNetUsers"" u ON u.""Id"" = a.UserId
WHERE (@AuditType::int IS NULL OR a.AuditType = @AuditType)
  AND (@CustomerId::uuid IS NULL OR a.CustomerId = @CustomerId)
  AND (@UserId::uuid IS NULL OR a.UserId = @UserId)
  AND (@DateFrom::timestamptz IS NULL OR a.Date >= @DateFrom)
  AND (@DateTo::timestamptz IS NULL OR a.Date <= @DateTo)
  AND (@IpAddress::text IS NULL OR a.IpAddress = @IpAddress)
ORDER BY a.Date DESC";

        using var connection = OpenConnection();
        return connection.Query<AuditRecord>(sql, new
        {
            AuditType = (int?)parameters.AuditType,
            parameters.CustomerId,
            parameters.UserId,
            parameters.DateFrom,
            parameters.DateTo,
            parameters.IpAddress
        }).ToList();
    }
}
