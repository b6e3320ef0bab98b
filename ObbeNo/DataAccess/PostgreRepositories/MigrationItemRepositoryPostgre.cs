/*
 * Reads migration items of a configuration and keeps their passwords encrypted in the table. Each
 * full read goes through DecryptPassword, so callers see plain passwords, while Insert and Update
 * encrypt through Encrypted. A stored value counts as encrypted only by its version prefix, so
 * plain rows can sit beside encrypted ones until EncryptPlaintextPasswords converts them. Each
 * method opens its own connection and returns a materialized list.
 */
using Dapper;
using MelveVia.Migrate.Common;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

/// <summary>
/// Migration items. Passwords are stored encrypted with the project's string encryption, whose
/// output starts with its version prefix; a password without one is a plain text one.
/// </summary>
public partial class MigrationItemRepositoryPostgre : RepositoryPostgreBase, IMigrationItemRepository
{
    /// <summary>
    /// The columns that a copy of an item takes over, all but its id and batch.
    /// </summary>
    internal const string CopiedColumns =
        "IdField, Name, Description, ExportName, ExportType, ImportName, ImportType, Password, ObjectRef, ImportObjectRef, ArchivePath, " +
        "DocumentsPath, DocumentsDestinationPath, Migrate, Priority, Mail, Calendar, Contacts, Tasks, Notes, Drive, Sites, Channels, LinksParser";

    /// <summary>
    /// This key is passed to both StringUtil.EncStr and StringUtil.DeStr in this class, so values
    /// written with it are read back with the same key.
    /// </summary>
    private const string PasswordKey = "ObbeNo.DataAccess.MigrationItems";

    public MigrationItemRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public IEnumerable<MigrationItem> GetByConfigurationId(Guid configurationId)
    {
        using var connection = OpenConnection();
        // Ordered by Id; a row whose password has no prefix comes back with that password as
        // stored.
        return connection.Query<MigrationItem>("SELECT * FROM MigrationItems WHERE ConfigurationId = @configurationId ORDER BY Id", new { configurationId })
            .Select(DecryptPassword).ToList();
    }

    public IEnumerable<MigrationItem> GetByIds(Guid configurationId, List<int> ids)
    {
        ArgumentNullException.ThrowIfNull(ids);

        using var connection = OpenConnection();
        return connection.Query<MigrationItem>("SELECT * FROM MigrationItems WHERE ConfigurationId = @configurationId AND Id = ANY(@ids) ORDER BY Id",
            new { configurationId, ids = ids.ToArray() }).Select(DecryptPassword).ToList();
    }

    public List<MigrationItemRef> GetRefsByIds(Guid configurationId, List<int> ids)
    {
        ArgumentNullException.ThrowIfNull(ids);

        using var connection = OpenConnection();
        // Reads only the name and type columns, so no password is loaded or decrypted; ids that
        // are not found, or belong to another configuration, are simply absent.
        return connection.Query<MigrationItemRef>(@"
SELECT Id, ConfigurationId, ExportName, ExportType, ImportName, ImportType FROM MigrationItems
WHERE ConfigurationId = @configurationId AND Id = ANY(@ids) ORDER BY Id", new { configurationId, ids = ids.ToArray() }).ToList();
    }

    public IEnumerable<int> GetIds(Guid configurationId, MigrationItemsFilter? filter)
    {
        // An empty type list becomes null, which the SQL treats as no filter, the same as a
        // missing filter.
        var exportTypes = filter?.ExportUserTypes?.Count > 0 ? filter.ExportUserTypes.Select(t => (int)t).ToArray() : null;
        var importTypes = filter?.ImportUserTypes?.Count > 0 ? filter.ImportUserTypes.Select(t => (int)t).ToArray() : null;
        // Wildcards in the search text are escaped; for example, "50%" becomes "%50\%%", which
        // matches the literal text anywhere in a name.
        var search = ListQuery.ContainsPattern(filter?.SearchText);

        using var connection = OpenConnection();
        // Each parameter is cast so that Postgres knows its type when it is null; a null filter
        // returns every id of the configuration, in Id order.
        return connection.Query<int>(@"
SELECT Id FROM MigrationItems
WHERE ConfigurationId = @configurationId
  AND (@search::text IS NULL OR Name ILIKE @search OR ExportName ILIKE @search OR ImportName ILIKE @search)
  AND (@exportTypes::int[] IS NULL OR ExportType = ANY(@exportTypes))
  AND (@importTypes::int[] IS NULL OR ImportType = ANY(@importTypes))
  AND (@migrate::boolean IS NULL OR Migrate = @migrate)
  AND (@priority::boolean IS NULL OR Priority = @priority)
ORDER BY Id", new { configurationId, search, exportTypes, importTypes, migrate = filter?.Migrate, priority = filter?.Priority }).ToList();
    }

    public int EncryptPlaintextPasswords()
    {
        using var connection = OpenConnection();
        // The prefix test runs in C# after every non-empty password is loaded, because it relies
        // on StringUtil's version prefix.
        var plain = connection.Query<(int Id, string Password)>(
            "SELECT Id, Password FROM MigrationItems WHERE Password IS NOT NULL AND Password <> ''").Where(p => !IsEncrypted(p.Password)).ToList();
        // Rows are updated one at a time without a transaction, so a failure partway through
        // leaves the earlier rows encrypted; a second run picks up only the rest and returns their
        // count.
        foreach (var (id, password) in plain)
        {
            connection.Execute("UPDATE MigrationItems SET Password = @password WHERE Id = @id", new { id, password = StringUtil.EncStr(password, PasswordKey) });
        }

        return plain.Count;
    }

    private static MigrationItem DecryptPassword(MigrationItem item)
    {
        // Only prefixed values are decrypted, and a plain password is returned as stored; the item
        // is changed in place and returned so that it fits Select.
        if (!string.IsNullOrEmpty(item.Password) && IsEncrypted(item.Password))
        {
            item.Password = StringUtil.DeStr(item.Password, PasswordKey);
        }

        return item;
    }

    private static bool IsEncrypted(string value)
    {
        // The comparison is ordinal, so the prefix must match character for character, including
        // case.
        return value.StartsWith(StringUtil.StrEncryptDefaultVersion, StringComparison.Ordinal);
    }
}
