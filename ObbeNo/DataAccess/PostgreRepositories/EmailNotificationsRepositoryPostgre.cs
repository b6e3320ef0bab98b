/*
 * Reads and writes a project's email notification rows with Dapper, opening a new connection from
 * the base class on each call. Insert stores the settings and writes the generated Id back into
 * the model, and Update rewrites the editable settings. The Data column is handled apart from the
 * rest: GetData reads it alone, and only Update changes it, and only when it is given new data.
 */
using Dapper;
using ObbeNo.Common.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class EmailNotificationsRepositoryPostgre : RepositoryPostgreBase, IEmailNotificationsRepository
{
    public EmailNotificationsRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public IEnumerable<EmailNotificationModel> Get(Guid projectId)
    {
        using var connection = OpenConnection();
        // Ordering by Id keeps the list in the same order from one call to the next.
        return connection.Query<EmailNotificationModel>("SELECT * FROM EmailNotifications WHERE ProjectId = @projectId ORDER BY Id", new { projectId }).ToList();
    }

    public EmailNotificationModel? GetById(int id)
    {
        using var connection = OpenConnection();
        return connection.QuerySingleOrDefault<EmailNotificationModel>("SELECT * FROM EmailNotifications WHERE Id = @id", new { id });
    }

    public string? GetData(int id)
    {
        using var connection = OpenConnection();
        return connection.ExecuteScalar<string?>("SELECT Data FROM EmailNotifications WHERE Id = @id", new { id });
    }

    public void Insert(EmailNotificationModel model)
    {
        ArgumentNullException.ThrowIfNull(model);

        using var connection = OpenConnection();
        // RETURNING Id hands back the generated key, and the enum Type is sent as its int value;
        // Data is not written here, only through Update.
        model.Id = connection.ExecuteScalar<int>(@"
INSERT INTO EmailNotifications (ProjectId, Enable, Type, Address, Subject, Body, LocalTimeZone)
VALUES (@ProjectId, @Enable, @Type, @Address, @Subject, @Body, @LocalTimeZone) RETURNING Id",
            new { model.ProjectId, model.Enable, Type = (int)model.Type, model.Address, model.Subject, model.Body, model.LocalTimeZone });
    }

    public void Update(EmailNotificationModel model, string? data)
    {
        ArgumentNullException.ThrowIfNull(model);

        using var connection = OpenConnection();
        // ProjectId and Type are not rewritten, and a null data keeps the stored Data through
        // COALESCE, so Update can't set Data to null.
        connection.Execute(@"
UPDATE EmailNotifications SET Enable = @Enable, Address = @Address, Subject = @Subject, Body = @Body,
    LocalTimeZone = @LocalTimeZone, Data = COALESCE(@data, Data) WHERE Id = @Id",
            new { model.Id, model.Enable, model.Address, model.Subject, model.Body, model.LocalTimeZone, data });
    }
}
