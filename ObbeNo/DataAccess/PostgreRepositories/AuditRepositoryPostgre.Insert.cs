/*
 * Writes one audit entry and returns the Id the database generated for it.
 */
using Dapper;
using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.PostgreRepositories;

public partial class AuditRepositoryPostgre
{
    /// <summary>
    /// A null entry throws; AuditType is passed as its number and every other field as it stands,
    /// each call on its own connection.
    /// </summary>
    public int Insert(AuditEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        using var connection = OpenConnection();
        // RETURNING Id lets one round trip both insert the row and read its new key.
        return connection.ExecuteScalar<int>(@"
INSERT INTO Audits (UserId, CustomerId, Date, AuditType, Controller, Action, ActionParameters, Message, IpAddress, UserAgent, ErrorMessage, ErrorCallstack, AdditionalInfo)
VALUES (@UserId, @CustomerId, @Date, @AuditType, @Controller, @Action, @ActionParameters, @Message, @IpAddress, @UserAgent, @ErrorMessage, @ErrorCallstack, @AdditionalInfo)
RETURNING Id", new
        {
            entry.UserId,
            entry.CustomerId,
            entry.Date,
            AuditType = (int)entry.AuditType,
            entry.Controller,
            entry.Action,
            entry.ActionParameters,
            entry.Message,
            entry.IpAddress,
            entry.UserAgent,
            entry.ErrorMessage,
            entry.ErrorCallstack,
            entry.AdditionalInfo
        });
    }
}
