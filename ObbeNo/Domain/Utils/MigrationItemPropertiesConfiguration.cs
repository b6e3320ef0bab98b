/*
 * Answers which item kinds and content columns a migration between two platforms offers, using
 * four static tables. Export kinds come from the source's table, filtered to those that have at
 * least one import kind the destination takes. Import kinds are the destination-filtered choices
 * of those export kinds. A column is on for an export/import pair only when both kinds carry it,
 * both platforms hold it, and the recoverable-items and SharePoint Online API rules allow it. The
 * grid's visible columns are those that are on for any pair, and the Migration* overloads first
 * map their platform enums to SourcePlatform and DestinationPlatform.
 */
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Platforms;

namespace ObbeNo.Domain.Utils;

/// <summary>
/// Which kinds of migration item a pair of platforms offers (the export types a source holds, the
/// import types a destination takes), and which content columns each pair of item kinds carries.
/// </summary>
public static class MigrationItemPropertiesConfiguration
{
    /// <summary>
    /// Mailbox columns shared by users, public folders and mail-system platforms; ColumnsByType and
    /// PlatformColumns reuse this same array instance, so changing its contents would change every
    /// place that uses it.
    /// </summary>
    private static readonly MigrationItemColumnName[] MailboxContent =
    [
        MigrationItemColumnName.Mail, MigrationItemColumnName.Calendar, MigrationItemColumnName.Contact,
        MigrationItemColumnName.Task, MigrationItemColumnName.Note
    ];

    /// <summary>
    /// STCLinkParser travels with the document columns, so every kind or platform that carries
    /// documents also carries it.
    /// </summary>
    private static readonly MigrationItemColumnName[] DocumentContent =
    [
        MigrationItemColumnName.Document, MigrationItemColumnName.Files, MigrationItemColumnName.STCLinkParser
    ];

    // The item kinds of each source platform; platforms not named hold users only.
    private static readonly Dictionary<SourcePlatform, UserType[]> SourceTypes = new()
    {
        [SourcePlatform.GoogleWorkspace] = [UserType.User, UserType.Resource, UserType.Group, UserType.TeamDrive, UserType.GoogleSpace],
        [SourcePlatform.Office365] = [UserType.User, UserType.Resource, UserType.PublicFolder, UserType.UnifiedGroup, UserType.MicrosoftTeam, UserType.TeamSite],
        [SourcePlatform.ExchangeOnline] = [UserType.User, UserType.Resource, UserType.PublicFolder],
        [SourcePlatform.Exchange] = [UserType.User, UserType.Resource, UserType.PublicFolder],
        [SourcePlatform.HostedExchange] = [UserType.User, UserType.Resource, UserType.PublicFolder],
        [SourcePlatform.SharePointOnline] = [UserType.TeamSite],
        [SourcePlatform.SharePoint] = [UserType.TeamSite],
        [SourcePlatform.Dropbox] = [UserType.User, UserType.DropboxTeamFolder],
        [SourcePlatform.Dummy] = [UserType.User, UserType.Resource, UserType.Group, UserType.PublicFolder, UserType.TeamSite, UserType.TeamDrive, UserType.UnifiedGroup, UserType.MicrosoftTeam, UserType.GoogleSpace]
    };

    // The item kinds each destination platform takes; platforms not named take users only.
    private static readonly Dictionary<DestinationPlatform, UserType[]> DestinationTypes = new()
    {
        [DestinationPlatform.GoogleWorkspace] = [UserType.User, UserType.Resource, UserType.Group, UserType.TeamDrive, UserType.GoogleSpace],
        [DestinationPlatform.Office365] = [UserType.User, UserType.Resource, UserType.PublicFolder, UserType.UnifiedGroup, UserType.MicrosoftTeam, UserType.TeamSite],
        [DestinationPlatform.Exchange] = [UserType.User, UserType.Resource, UserType.PublicFolder],
        [DestinationPlatform.SharePointOnline] = [UserType.TeamSite],
        [DestinationPlatform.SharePoint] = [UserType.TeamSite],
        [DestinationPlatform.Dropbox] = [UserType.User, UserType.DropboxTeamFolder],
        [DestinationPlatform.Unknown] = []
    };

    // The import kinds an item of each export kind may be migrated as, the first being its default.
    private static readonly Dictionary<UserType, UserType[]> ImportTypesByExportType = new()
    {
        [UserType.User] = [UserType.User, UserType.TeamSite, UserType.TeamDrive],
        [UserType.Resource] = [UserType.Resource, UserType.User],
        [UserType.Group] = [UserType.Group, UserType.UnifiedGroup, UserType.MicrosoftTeam, UserType.User],
        [UserType.PublicFolder] = [UserType.PublicFolder, UserType.User],
        [UserType.TeamSite] = [UserType.TeamSite, UserType.TeamDrive, UserType.User],
        [UserType.TeamDrive] = [UserType.TeamDrive, UserType.TeamSite, UserType.User],
        [UserType.UnifiedGroup] = [UserType.UnifiedGroup, UserType.MicrosoftTeam, UserType.Group, UserType.TeamSite],
        [UserType.MicrosoftTeam] = [UserType.MicrosoftTeam, UserType.UnifiedGroup, UserType.GoogleSpace],
        [UserType.GoogleSpace] = [UserType.GoogleSpace, UserType.MicrosoftTeam],
        [UserType.DropboxTeamFolder] = [UserType.DropboxTeamFolder, UserType.TeamSite, UserType.TeamDrive, UserType.User]
    };

    // The content each kind of item carries.
    private static readonly Dictionary<UserType, MigrationItemColumnName[]> ColumnsByType = new()
    {
        [UserType.User] = [.. MailboxContent, .. DocumentContent, MigrationItemColumnName.Conversation],
        [UserType.Resource] = [MigrationItemColumnName.Mail, MigrationItemColumnName.Calendar],
        [UserType.Group] = [MigrationItemColumnName.Mail, MigrationItemColumnName.Conversation, .. DocumentContent],
        [UserType.PublicFolder] = MailboxContent,
        [UserType.TeamSite] = [MigrationItemColumnName.Site, .. DocumentContent],
        [UserType.TeamDrive] = DocumentContent,
        [UserType.UnifiedGroup] = [MigrationItemColumnName.Mail, MigrationItemColumnName.Calendar, MigrationItemColumnName.Site, MigrationItemColumnName.Conversation, .. DocumentContent],
        [UserType.MicrosoftTeam] = [MigrationItemColumnName.Mail, MigrationItemColumnName.Calendar, MigrationItemColumnName.Site, MigrationItemColumnName.Conversation, .. DocumentContent],
        [UserType.GoogleSpace] = [MigrationItemColumnName.Conversation],
        [UserType.DropboxTeamFolder] = DocumentContent
    };

    // The content a platform holds: mail systems hold mailboxes, storages hold documents.
    private static MigrationItemColumnName[] PlatformColumns(SourcePlatform platform) => platform switch
    {
        SourcePlatform.GoogleWorkspace or SourcePlatform.Office365 or SourcePlatform.Dummy => Enum.GetValues<MigrationItemColumnName>(),
        SourcePlatform.Exchange or SourcePlatform.ExchangeOnline or SourcePlatform.HostedExchange or SourcePlatform.Zimbra
            or SourcePlatform.Scalix or SourcePlatform.OracleCommunications or SourcePlatform.PST => MailboxContent,
        SourcePlatform.Imap or SourcePlatform.MailArchive => [MigrationItemColumnName.Mail],
        SourcePlatform.GoogleVault => [MigrationItemColumnName.Mail, MigrationItemColumnName.Conversation, .. DocumentContent],
        SourcePlatform.GoogleTakeout => [.. MailboxContent, .. DocumentContent],
        SourcePlatform.SharePoint or SourcePlatform.SharePointOnline => [MigrationItemColumnName.Site, .. DocumentContent],
        _ => DocumentContent
    };

    /// <summary>
    /// Destination counterpart of the source mapping: Unknown holds nothing, so every column of a
    /// pair into it is off, and destinations not named hold documents only.
    /// </summary>
    private static MigrationItemColumnName[] PlatformColumns(DestinationPlatform platform) => platform switch
    {
        DestinationPlatform.GoogleWorkspace or DestinationPlatform.Office365 => Enum.GetValues<MigrationItemColumnName>(),
        DestinationPlatform.Exchange or DestinationPlatform.ExchangeOnlineArchive or DestinationPlatform.Pst => MailboxContent,
        DestinationPlatform.GoogleVault => [MigrationItemColumnName.Mail, .. DocumentContent],
        DestinationPlatform.SharePoint or DestinationPlatform.SharePointOnline => [MigrationItemColumnName.Site, .. DocumentContent],
        DestinationPlatform.Unknown => [],
        _ => DocumentContent
    };

    /// <summary>
    /// Dropbox to SharePointOnline keeps both User and DropboxTeamFolder, because each may become a
    /// TeamSite; any source to Unknown gives an empty list, since Unknown takes no kind.
    /// </summary>
    public static List<UserType> GetAllowedExportTypes(SourcePlatform source, DestinationPlatform destination)
    {
        // A source missing from the table falls back to users only, so Imap offers just User
        // whenever the destination takes users.
        return SourceTypes.GetValueOrDefault(source, [UserType.User])
            .Where(exportType => GetImportTypes(exportType, destination).Any())
            .ToList();
    }

    /// <summary>
    /// Dropbox to SharePointOnline gives only TeamSite, even though both export kinds map to it;
    /// Distinct keeps each kind at its first appearance.
    /// </summary>
    public static List<UserType> GetAllowedImportTypes(SourcePlatform source, DestinationPlatform destination)
    {
        return GetAllowedExportTypes(source, destination)
            .SelectMany(exportType => GetImportTypes(exportType, destination))
            .Distinct()
            .ToList();
    }

    /// <summary>
    /// These overloads follow the same rules for the Migration* platform enums, mapped through
    /// PlatformsConverter.
    /// </summary>
    public static List<UserType> GetAllowedExportTypes(MigrationPlatformExport source, MigrationPlatformImport destination) =>
        GetAllowedExportTypes(PlatformsConverter.MapSourcePlatformByMigrationPlatformExport(source), PlatformsConverter.MapDestinationPlatformByMigrationPlatformImport(destination));

    public static List<UserType> GetAllowedImportTypes(MigrationPlatformExport source, MigrationPlatformImport destination) =>
        GetAllowedImportTypes(PlatformsConverter.MapSourcePlatformByMigrationPlatformExport(source), PlatformsConverter.MapDestinationPlatformByMigrationPlatformImport(destination));

    /// <summary>
    /// This is used for both export and import kinds; a kind absent from ColumnsByType carries no
    /// column, so every column of its pairs is off.
    /// </summary>
    public static bool IsExportTypeSupportColumn(UserType exportType, MigrationItemColumnName column) =>
        ColumnsByType.TryGetValue(exportType, out var columns) && columns.Contains(column);

    /// <summary>
    /// The content columns of an item of the given kinds between the two platforms: a column is on
    /// when both kinds carry it and both platforms hold it. Recoverable items only leave the mail.
    /// </summary>
    public static Dictionary<MigrationItemColumnName, bool> GetFieldsConfiguration(MigrationPlatformExport source, MigrationPlatformImport destination,
        UserType exportType, UserType importType, RecoverableItemsMigration recoverableItems, bool isSpoApi)
    {
        // Both platform column sets are computed once here rather than once per column.
        var sourceColumns = PlatformColumns(PlatformsConverter.MapSourcePlatformByMigrationPlatformExport(source));
        var destinationColumns = PlatformColumns(PlatformsConverter.MapDestinationPlatformByMigrationPlatformImport(destination));
        // Tracing Exchange to GoogleWorkspace with User to User turns on Mail, Calendar, Contact,
        // Task and Note. Document, Files, STCLinkParser and Conversation stay off because Exchange
        // holds only mailbox content. With RecoverableItemsOnly, only Mail remains. Every enum
        // value gets a key, so callers can index any column without a missing-key check.
        return Enum.GetValues<MigrationItemColumnName>().ToDictionary(column => column, column =>
            IsExportTypeSupportColumn(exportType, column) && IsExportTypeSupportColumn(importType, column)
            && sourceColumns.Contains(column) && destinationColumns.Contains(column)
            && (recoverableItems != RecoverableItemsMigration.RecoverableItemsOnly || column == MigrationItemColumnName.Mail)
            // The SharePoint Online migration API moves documents, not site structures.
            && !(isSpoApi && column == MigrationItemColumnName.Site));
    }

    /// <summary>
    /// The content columns of every allowed pair of item kinds, keyed "ExportType_ImportType".
    /// </summary>
    public static Dictionary<string, Dictionary<MigrationItemColumnName, bool>> GetFullColumnsConfiguration(MigrationPlatformExport source,
        MigrationPlatformImport destination, RecoverableItemsMigration recoverableItems, bool isSpoApi)
    {
        // The destination is mapped here because GetImportTypes takes a DestinationPlatform;
        // GetAllowedExportTypes maps it again through its own overload.
        var destinationPlatform = PlatformsConverter.MapDestinationPlatformByMigrationPlatformImport(destination);
        // Keys look like "User_TeamSite" or "DropboxTeamFolder_TeamSite". ToDictionary throws on a
        // repeated key, and no key repeats because no export kind appears twice in a source list
        // and no import kind appears twice in an export kind's list.
        return GetAllowedExportTypes(source, destination)
            .SelectMany(exportType => GetImportTypes(exportType, destinationPlatform).Select(importType => (exportType, importType)))
            .ToDictionary(pair => $"{pair.exportType}_{pair.importType}",
                pair => GetFieldsConfiguration(source, destination, pair.exportType, pair.importType, recoverableItems, isSpoApi));
    }

    /// <summary>
    /// The columns the batch's grid shows: those that any allowed pair of item kinds carries.
    /// </summary>
    public static Dictionary<MigrationItemColumnName, bool> GetVisibleColumns(MigrationPlatformExport source, MigrationPlatformImport destination,
        RecoverableItemsMigration recoverableItems, bool isSpoApi)
    {
        // With no allowed pair, as for destination Unknown, the list is empty and every column
        // comes out false.
        var pairs = GetFullColumnsConfiguration(source, destination, recoverableItems, isSpoApi).Values.ToList();
        // pair[column] always finds its key because GetFieldsConfiguration fills every enum value.
        return Enum.GetValues<MigrationItemColumnName>().ToDictionary(column => column, column => pairs.Any(pair => pair[column]));
    }

    /// <summary>
    /// The import kind an item is migrated as: the selected one where the destination takes it for
    /// the item's export kind, else that export kind's default.
    /// </summary>
    public static UserType MapImportTypeNoneDefault(MigrationPlatformExport source, MigrationPlatformImport destination, UserType exportType, UserType selected)
    {
        // ToList evaluates the filtered sequence once, so Contains and indexing see the same
        // items.
        var importTypes = GetImportTypes(exportType, PlatformsConverter.MapDestinationPlatformByMigrationPlatformImport(destination)).ToList();
        // For a Resource item into a destination that takes users only, the import kinds are just
        // User, so a selected Resource becomes User. When the destination takes none of the kinds,
        // the list is empty and the selection is returned unchanged.
        return importTypes.Contains(selected) || importTypes.Count == 0 ? selected : importTypes[0];
    }

    /// <summary>
    /// Returns the export kind's candidate import kinds in preference order, kept only where the
    /// destination's table lists them; an export kind missing from the table offers only itself.
    /// </summary>
    private static IEnumerable<UserType> GetImportTypes(UserType exportType, DestinationPlatform destination)
    {
        var destinationTypes = DestinationTypes.GetValueOrDefault(destination, [UserType.User]);
        // Where keeps the candidate order, so the first kind that survives is the default
        // MapImportTypeNoneDefault falls back to.
        return ImportTypesByExportType.GetValueOrDefault(exportType, [exportType]).Where(destinationTypes.Contains);
    }
}
