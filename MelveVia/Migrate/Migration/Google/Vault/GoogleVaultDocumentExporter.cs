/*
 * Turns one zip entry from a Google Vault Drive export into an InternalDocument and saves it.
 * ProcessDocument loads the entry's Drive metadata as JSON from an object cache, skips the entry
 * when metadata is missing, history shows it already migrated, or document rules filter it, and
 * otherwise builds the document, sets its folder path and owner, and saves it. The target platform
 * decides whether titles and file names get the DocId appended and how long they may be. The
 * constructor's IDbAccess serves only the metadata lookup; the one passed to ProcessDocument goes
 * to the document and Save.
 */
using System.Text.Json;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using NLog;
using ICSharpCode.SharpZipLib.Zip;
using MelveVia.Migrate.Common.DI;

namespace MelveVia.Migrate.Migration.Google.Vault;

public class GoogleVaultDocumentExporter : ItemExporterBase, IGoogleVaultDocumentExporter
{
    private static readonly Logger Logger = LogManager.GetLogger("GoogleVaultDocumentExporter");
    private readonly IDbAccess _dbAccess;

    public GoogleVaultDocumentExporter(Configuration configuration, UserConfiguration userConfiguration,
        string messageId, IDbAccess? dbAccess = null)
        : base(configuration, userConfiguration.ImportName)
    {
        _messageId = messageId;
        _messageType = MessageType.Vault;
        _user = userConfiguration;
        _userId = _user.ImportName;
        // Defaults to a database access for InternalObjectCache under the user's import name, the
        // store GetFileMetaData reads.
        _dbAccess = dbAccess ??
                    DbAccessFactory.Create(_configuration, typeof(InternalObjectCache), _user.ImportName);
    }

    /// <summary>
    /// Returns true only when Save reports success; every skip returns false, and only the
    /// already-migrated skip also records a result.
    /// </summary>
    public bool ProcessDocument(ZipEntry entry, IUserStatistics statistics, IDbAccess dbAccess = null,
        IDestinationFolderProcessor destinationFolderProcessor = null)
    {
        ThrowIf.Argument.IsNull(entry);
        ThrowIf.Argument.IsNull(statistics);

        // Get meta data for this document. Do this first to see if we should process it...
        var fileMetaData = GetFileMetaData(entry.Name);
        if (fileMetaData == null)
        {
            Logger.Debug("Could not retrieve metadata for '{MessageId}', skipping", _messageId);
            return false;
        }

        // Check to see if we have already migrated this document and doesn't need to be re-migrated
        if (IsDocumentAlreadyMigrated(entry, fileMetaData, out var forceRemigration))
        {
            Logger.Debug("Item with id '{MessageId}' has already been migrated, skipping", _messageId);
            ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, _messageId, _user.ImportName, MessageType.Vault);
            return false;
        }

        if (DoesDocumentNeedToBeFiltered(entry, fileMetaData))
        {
            Logger.Debug("Item with id '{MessageId}' is filtered, skipping", _messageId);
            return false;
        }

        // Order matters: ProcessFolderPath and ProcessOwner both change the _document that
        // BuildDocumentMetadata creates, and Save runs after them.
        BuildDocumentMetadata(entry, fileMetaData, dbAccess, forceRemigration);
        ProcessFolderPath(destinationFolderProcessor);
        ProcessOwner();
        var savedSuccessfully = Save(dbAccess: dbAccess);

        if (savedSuccessfully)
        {
            Logger.Debug("Saved file system document: {Document}", _document);
        }

        return savedSuccessfully;
    }

    private bool IsDocumentAlreadyMigrated(ZipEntry entry, VaultDriveMetadata vaultDriveMetadata,
        out bool forceRemigration)
    {
        // A size rule alone can force remigration; then history is not consulted and the entry
        // counts as not migrated.
        forceRemigration = FileUtils.ForceRemigrationOverSize(_configuration, _messageId, entry.Size);

        // With history found, the stored hash is compared with the metadata hash, and the entry
        // counts as migrated only when ForceRemigration says no; without history it never does.
        if (!forceRemigration && TryGetHistoryResult(out var previousHash))
        {
            forceRemigration = FileUtils.ForceRemigration(_configuration, entry.Name, previousHash,
                vaultDriveMetadata.Hash, entry.Size);
            return !forceRemigration;
        }

        return false;
    }

    private bool TryGetHistoryResult(out string? previousHash)
    {
        // When no IMigrationHistoryWorkerManager is resolved, the document is treated as having no
        // history.
        var manager = DIProvider.Resolve<IMigrationHistoryWorkerManager>();
        if (manager == null)
        {
            previousHash = null;
            return false;
        }

        var success = manager.HadHistoryResult(_configuration, _user.ImportName, _messageId, out var hash);
        previousHash = hash;
        return success;
    }

    private bool DoesDocumentNeedToBeFiltered(ZipEntry entry, VaultDriveMetadata vaultDriveMetadata)
    {
        var modified = vaultDriveMetadata.DateModifiedAsDateTime;
        var created = vaultDriveMetadata.DateCreatedAsDateTime;

        var docToFilter = DocumentFilter.GetDocumentToFilter(_messageId, _user.ImportName, false, entry.Name, created, modified);
        // The document is filtered when it fails CheckDocumentRules.
        return !DocumentFilter.CheckDocumentRules(_configuration, docToFilter);
    }

    private void BuildDocumentMetadata(
        ZipEntry entry, 
        VaultDriveMetadata vaultDriveMetadata, 
        IDbAccess? dbAccess,
        bool forceRemigration)
    {
        var extension = StringUtil.GetExtensionSafe(entry.Name);
        var originalLocation = vaultDriveMetadata.DocId;
        
        // Content is not copied here: FileBytes is empty, StreamLocation holds the entry's index
        // within the Vault zip, and StreamType names that source.
        _document = new InternalDocument(_configuration, _user.ImportName, dbAccess)
        {
            Id = _messageId,
            Title = GetDocumentTitle(entry.Name, vaultDriveMetadata),
            MimeType = StringUtil.GetMimeTypeFromExtension(extension),
            Hash = vaultDriveMetadata.Hash,
            FileName = GetDocumentFileName(entry.Name, vaultDriveMetadata),
            Extension = extension,
            FileSize = entry.Size,
            OriginalLocation = originalLocation,
            OriginalUriLocation = "https://drive.google.com/open?id=" + originalLocation,
            IsGoogleDocument = false,
            StreamLocation = entry.ZipFileIndex.ToString(),
            StreamType = DocumentLocationType.GoogleVaultZip,
            LastModified = vaultDriveMetadata.DateModifiedAsDateTime,
            Created = vaultDriveMetadata.DateCreatedAsDateTime,
            FileBytes = [],
            AclList = BuildAcl(vaultDriveMetadata),
            ForceRemigration = forceRemigration,
        };
    }

    /// <summary>
    /// For the listed platforms both title and file name become the DocId-suffixed name; otherwise
    /// the title is the metadata Title.
    /// </summary>
    private string GetDocumentTitle(string fileName, VaultDriveMetadata vaultDriveMetadata)
    {
        var migrationPlatform = _configuration.MigrationPlatformImport;
        return migrationPlatform switch
        {
            MigrationPlatformImport.OneDrive or MigrationPlatformImport.OneDriveBusiness or
                MigrationPlatformImport.Box or MigrationPlatformImport.DropBox or
                MigrationPlatformImport.GoogleSharedDrive or MigrationPlatformImport.GoogleWorkspaceIndividual
                or MigrationPlatformImport.GoogleWorkspaceAdmin => GetDocumentTitleForInvalidCharacters(fileName,
                    vaultDriveMetadata),
            _ => vaultDriveMetadata.Title
        };
    }

    /// <summary>
    /// Unlike GetDocumentTitle, the fallback keeps the zip entry name rather than the metadata
    /// title.
    /// </summary>
    private string GetDocumentFileName(string fileName, VaultDriveMetadata vaultDriveMetadata)
    {
        var migrationPlatform = _configuration.MigrationPlatformImport;
        return migrationPlatform switch
        {
            MigrationPlatformImport.OneDrive or MigrationPlatformImport.OneDriveBusiness or
                MigrationPlatformImport.Box or MigrationPlatformImport.DropBox or
                MigrationPlatformImport.GoogleSharedDrive or MigrationPlatformImport.GoogleWorkspaceIndividual
                or MigrationPlatformImport.GoogleWorkspaceAdmin => GetDocumentTitleForInvalidCharacters(fileName,
                    vaultDriveMetadata),
            _ => fileName
        };
    }

    /// <summary>
    /// Joins the base of the metadata Title, an underscore, the DocId and the zip entry's
    /// extension, cutting the base to the limit minus DocId and extension lengths. Example: title
    /// Report.docx, 10-character DocId, .docx entry, limit 365: 365 - 10 - 5 = 350, so Report stays
    /// whole and the result is Report_, the DocId, then .docx.
    /// </summary>
    private string GetDocumentTitleForInvalidCharacters(string fileName, VaultDriveMetadata vaultDriveMetadata)
    {
        var docId = vaultDriveMetadata.DocId;
        var nameWithoutExt = Path.GetFileNameWithoutExtension(vaultDriveMetadata.Title) ?? "";
        var extension = Path.GetExtension(fileName);
        nameWithoutExt =
            nameWithoutExt.Substring(0, Math.Min(nameWithoutExt.Length, GetMaxDocCharsAllowed() - docId.Length - extension.Length));
        return $"{nameWithoutExt}_{docId}{extension}";
    }

    /// <summary>
    /// Callers reach this only for the listed platforms, so they get 365, or 1024 for DropBox; 248
    /// covers any other platform.
    /// </summary>
    private int GetMaxDocCharsAllowed()
    {
        return _configuration.MigrationPlatformImport switch
        {
            MigrationPlatformImport.OneDrive or MigrationPlatformImport.OneDriveBusiness or
                MigrationPlatformImport.Box or MigrationPlatformImport.GoogleSharedDrive or
                MigrationPlatformImport.GoogleWorkspaceIndividual or MigrationPlatformImport.GoogleWorkspaceAdmin =>
                365,
            MigrationPlatformImport.DropBox => 1024,
            _ => 248
        };
    }

    private void ProcessFolderPath(IDestinationFolderProcessor? destinationFolderProcessor)
    {
        if (_configuration.IsDeprovisioningArchiveBackup)
        {
            // Only an empty, non-null ParentFolders list becomes root and ends the method; a null
            // list falls through to the checks below.
            if (_document.ParentFolders?.Count == 0)
            {
                _document.ParentFolders = ["root"];
                return;
            }
        }

        if (string.IsNullOrEmpty(_configuration.SharePointTopLevelFolder))
        {
            return;
        }

        InternalDocument.SetParentFolderIdsIfTopLevelFolder(_configuration, _document.ParentFolders, _user);
        // Folder names are derived from a list holding a single null entry.
        _document.FolderNames = InternalDocument.SetFolderNames(_configuration, new List<string> { null }, _user);

        // Both destination calls are skipped when no processor is passed.
        destinationFolderProcessor?.ProcessFolderPath(_document.StreamType, !_document.IsFolder);
        destinationFolderProcessor?.SetParentFolder(_document);
    }

    private void ProcessOwner()
    {
        // The role match is exact and case-sensitive; with no owner entry, for example when
        // sharing rights are not migrated and the list is empty, OwnerEmail is not set here.
        var ownerAcl = _document.AclList.FirstOrDefault(a => a.Role.Equals("owner"));
        if (ownerAcl != null)
        {
            _document.OwnerEmail = ownerAcl.User;
            // When the migrating user is to own documents, the owner email is cleared and the
            // original owner keeps access as a writer.
            if (_configuration.DocumentsSetMigratingUserAsOwner)
            {
                _document.OwnerEmail = string.Empty;
                ownerAcl.Role = "writer";
            }
        }
    }

    private VaultDriveMetadata? GetFileMetaData(string messageId)
    {
        // The zip entry name is the cache Id; the stored Value is JSON for VaultDriveMetadata, and
        // null or empty means no metadata.
        var objectCache = new InternalObjectCache(_configuration, null)
            { Id = messageId, UserId = _user.ImportName };
        var vaultDriveMetadataString = _dbAccess.LoadSingleValue("Value", objectCache)?.ToString();
        if (!string.IsNullOrEmpty(vaultDriveMetadataString))
        {
            return JsonSerializer.Deserialize<VaultDriveMetadata>(vaultDriveMetadataString);
        }

        return null;
    }

    private List<AclItem> BuildAcl(VaultDriveMetadata vaultDriveMetadata)
    {
        if (_configuration.DocumentFileSystemSharingType == DocumentEmailSharingType.SharingRightsNotMigrated)
        {
            return [];
        }

        // Authors become owners, collaborators writers and viewers readers, in that order, so an
        // author comes first for ProcessOwner's first-match lookup.
        var aclList = new List<AclItem>();
        aclList.AddRange(BuildAcl(vaultDriveMetadata.Author, "owner"));
        aclList.AddRange(BuildAcl(vaultDriveMetadata.Collaborators, "writer"));
        aclList.AddRange(BuildAcl(vaultDriveMetadata.Viewers, "reader"));
        return aclList;
    }

    private IEnumerable<AclItem> BuildAcl(string values, string role)
    {
        // Entries are split on semicolons with empty ones dropped but not trimmed: a;;b gives two
        // items, a; b gives a and a space-prefixed b, and null gives none.
        var splitValues = values?.Split(';', StringSplitOptions.RemoveEmptyEntries);
        return splitValues?.Select(userEmail =>
                new AclItem
                {
                    Scope = "user",
                    User = userEmail,
                    Role = role
                }) ??
               new List<AclItem>();
    }
}
