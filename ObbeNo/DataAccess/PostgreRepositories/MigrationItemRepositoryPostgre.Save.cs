/*
 * Writes migration items. Insert and Update send each item through Encrypted, so a plain password
 * is encrypted before it is stored, and Delete removes a set of ids. Update and Delete match on
 * ConfigurationId as well as Id, so an id that belongs to another configuration is left alone.
 */
using Dapper;
using MelveVia.Migrate.Common;
using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.PostgreRepositories;

public partial class MigrationItemRepositoryPostgre
{
    public int Insert(MigrationItem item)
    {
        ArgumentNullException.ThrowIfNull(item);

        using var connection = OpenConnection();
        // The column list comes from CopiedColumns, and the VALUES list must follow its order
        // exactly; the new Id is returned, not written into the item.
        return connection.ExecuteScalar<int>($@"
INSERT INTO MigrationItems (ConfigurationId, {CopiedColumns})
VALUES (@ConfigurationId, @IdField, @Name, @Description, @ExportName, @ExportType, @ImportName, @ImportType, @Password, @ObjectRef, @ImportObjectRef,
        @ArchivePath, @DocumentsPath, @DocumentsDestinationPath, @Migrate, @Priority, @Mail, @Calendar, @Contacts, @Tasks, @Notes, @Drive, @Sites,
        @Channels, @LinksParser)
RETURNING Id", Encrypted(item));
    }

    public void Update(MigrationItem item)
    {
        ArgumentNullException.ThrowIfNull(item);

        using var connection = OpenConnection();
        // ConfigurationId is only matched, never changed, so an item can't be moved to another
        // configuration here; if no row matches, nothing is updated and no error is raised.
        connection.Execute(@"
UPDATE MigrationItems SET IdField = @IdField, Name = @Name, Description = @Description, ExportName = @ExportName, ExportType = @ExportType,
    ImportName = @ImportName, ImportType = @ImportType, Password = @Password, ObjectRef = @ObjectRef, ImportObjectRef = @ImportObjectRef,
    ArchivePath = @ArchivePath, DocumentsPath = @DocumentsPath, DocumentsDestinationPath = @DocumentsDestinationPath, Migrate = @Migrate,
    Priority = @Priority, Mail = @Mail, Calendar = @Calendar, Contacts = @Contacts, Tasks = @Tasks, Notes = @Notes, Drive = @Drive,
    Sites = @Sites, Channels = @Channels, LinksParser = @LinksParser
WHERE ConfigurationId = @ConfigurationId AND Id = @Id", Encrypted(item));
    }

    public void Delete(Guid configurationId, List<int> ids)
    {
        ArgumentNullException.ThrowIfNull(ids);

        using var connection = OpenConnection();
        // The list is sent as an array for ANY, so an empty list deletes nothing.
        connection.Execute("DELETE FROM MigrationItems WHERE ConfigurationId = @configurationId AND Id = ANY(@ids)", new { configurationId, ids = ids.ToArray() });
    }

    // The stored copy of an item: its password encrypted.
    private static object Encrypted(MigrationItem item)
    {
        // A null or empty password, or one that already has the version prefix, passes through
        // unchanged, so an item that was read back decrypted and then saved is encrypted once,
        // never twice.
        var password = string.IsNullOrEmpty(item.Password) || IsEncrypted(item.Password) ? item.Password : StringUtil.EncStr(item.Password, PasswordKey);
        // The enum types are sent as ints; the object carries both Id and ConfigurationId so that
        // Update's WHERE can find the row, while Insert does not use Id.
        return new
        {
            item.Id, item.ConfigurationId, item.IdField, item.Name, item.Description, item.ExportName, ExportType = (int)item.ExportType, item.ImportName,
            ImportType = (int)item.ImportType, Password = password, item.ObjectRef, item.ImportObjectRef, item.ArchivePath, item.DocumentsPath,
            item.DocumentsDestinationPath, item.Migrate, item.Priority, item.Mail, item.Calendar, item.Contacts, item.Tasks, item.Notes, item.Drive,
            item.Sites, item.Channels, item.LinksParser
        };
    }
}
