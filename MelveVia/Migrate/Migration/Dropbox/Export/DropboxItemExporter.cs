using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.Models;
using MelveVia.Migrate.Migration.Dropbox.Interfaces;
using MelveVia.Migrate.Migration.Dropbox.Models;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using DropboxListFolderEntry = MelveVia.Migrate.Migration.Dropbox.Models.V2.DropboxListFolder.ListFolderEntry;

namespace MelveVia.Migrate.Migration.Dropbox.Export;

/// <summary>
/// Class DropboxItemExporter.
/// Implements the <see cref="MelveVia.Migrate.Migration.Core.ItemExporterBase" />
/// Implements the <see cref="IDisposable" />
/// </summary>
/// <seealso cref="MelveVia.Migrate.Migration.Core.ItemExporterBase" />
/// <seealso cref="IDisposable" />
public partial class DropboxItemExporter : ItemExporterBase, IDisposable
{
    #region Fields

    /// <summary>
    /// The logger for this class
    /// </summary>
    private static readonly Logger Logger = LogManager.GetLogger(nameof(DropboxItemExporter));

    private readonly IDestinationFolderProcessor _destinationFolderProcessor;
    private readonly IDropboxPermissionCache _permissionCache;

    /// <summary>
    /// The user statistics for updating statistics
    /// </summary>
    private IUserStatistics _userStatistics;
    #endregion
    /// <summary>
    /// Initializes a new instance of the <see cref="DropboxItemExporter" /> class.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="userConfiguration">The user configuration.</param>
    /// <param name="messageId">The message identifier.</param>
    /// <param name="messageType">Type of the message.</param>
    public DropboxItemExporter(
        Configuration configuration,
        UserConfiguration userConfiguration,
        string messageId,
        MessageType messageType,
        IDestinationFolderProcessor? destinationFolderProcessor = null,
        IDropboxPermissionCache? permissionCache = null)
        : base(configuration, userConfiguration.ImportName)
    {
        _messageId = messageId;
        _messageType = messageType;
        _user = userConfiguration;
        _userId = _user.ImportName;
        _destinationFolderProcessor = destinationFolderProcessor;
        _permissionCache = permissionCache;
    }

    #region Methods

    /// <summary>
    /// Releases the resources used by this instance
    /// </summary>
    public new void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// Only called for files with explicit shared members when the permission cache is present and
    /// the import targets Google, so the null-forgiving access to the cache holds on that path.
    /// </summary>
    private void HandleSharedFileOwnership(DropboxListFolderEntry item, SqliteBackedDictionary<object> exportedIds)
    {
        var transformation = _permissionCache!.AnalyzeFileOnDemand(item);
        // When no transformation is required the method returns after a trace line and exportedIds
        // is left untouched.
        if (!transformation.RequiresTransformation)
        {
            Logger.Trace("HandleSharedFileOwnership — no action needed, Id: {0}, Name: {1}", item.Id, item.Name);
            return;
        }

        Logger.Debug("HandleSharedFileOwnership — transformation needed, Id: {0}, Name: {1}, Reason: {2}",
            item.Id, item.Name, transformation.Reason);

        LogTransformationNeeded(item, exportedIds);
    }

    /// <summary>
    /// Processes the document.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="statistics">The statistics.</param>
    /// <param name="isFolder">if set to <c>true</c> [is folder].</param>
    /// <param name="fileHash">The file hash.</param>
    /// <param name="forceRemigration">if set to <c>true</c> [force remigration].</param>
    /// <param name="failedItemRetry">The failed item retry.</param>
    /// <returns><c>true</c> if item is created, <c>false</c> otherwise</returns>
    public bool ProcessDocument(DropboxListFolderEntry item, IUserStatistics statistics,
        bool isFolder, string fileHash, bool forceRemigration, FailedItemRetry failedItemRetry,
        SqliteBackedDictionary<object> exportedIds)
    {
        // Stored before the try block, so the statistics are replaced even when building or saving
        // the document fails.
        _userStatistics = statistics;
        try
        {
            // The extension is computed once and reused for the MIME type, the Extension field and
            // the filter rules.
            var ext = StringUtil.GetExtensionSafe(item.Name);
            // Folders get size zero and an empty MIME type, and only files carry FailedItemRetry;
            // with no ServerModified, Created and LastModified both fall back to the epoch time.
            _document = new InternalDocument(_configuration, _user.ImportName)
            {
                Id = _messageId,
                Title = item.Name,
                IsFolder = isFolder,
                Hash = fileHash,
                FileName = item.Name,
                FileSize = isFolder ? 0 : item.Size ?? 0,
                MimeType = isFolder ? string.Empty : StringUtil.GetMimeTypeFromExtension(ext),
                Extension = ext,
                OriginalLocation = item.Id,
                OriginalUriLocation =
                    isFolder ? $"/{item.ParentPath}/{item.Name}" : $"/{item.ParentPath}/" + item.Name,
                ParentFolders = new List<string>() { item.ParentFolderId },
                IsGoogleDocument = item.IsDownloadable != null && !item.IsDownloadable.GetValueOrDefault(),
                StreamType = DocumentLocationType.Temporary,
                LastModified = item.ServerModified ?? DateTimeUtility.EpochTime,
                Created = item.ServerModified ?? DateTimeUtility.EpochTime,
                FileBytes = Array.Empty<byte>(),
                ForceRemigration = forceRemigration,
                AclList = GetAllAclItems(item),
                SourceContentHash = item.Hash ?? string.Empty,
                FolderNames =
                    InternalDocument.SetFolderNames(_configuration, string.IsNullOrEmpty(item.ParentPath)
                        ? new List<string> { string.Empty }
                        : new List<string> { item.ParentPath.TrimStart('/') }, _user),
                FailedItemRetry = isFolder ? null : failedItemRetry
            };

            // Permission handling runs only when a permission cache was supplied and the import
            // platform is Google. Folders are handled whatever their members, files only when they
            // have explicit shared members.
            if (_permissionCache != null
                && PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport))
            {
                if (isFolder)
                {
                    HandleFolderPermissions(item);
                }
                else if (item.HasExplicitSharedMembers)
                {
                    HandleSharedFileOwnership(item, exportedIds);
                }
            }

            // Set parent folder Id's if necessary
            InternalDocument.SetParentFolderIdsIfTopLevelFolder(_configuration, _document.ParentFolders, _user);

            // Both calls are skipped when no destination folder processor was given. The path is
            // processed before the parent folder is set on the document.
            _destinationFolderProcessor?.ProcessFolderPath(_document.StreamType, !_document.IsFolder);
            _destinationFolderProcessor?.SetParentFolder(_document);

            // A document rejected by the filter rules is not saved and its id is not recorded, and
            // false is returned without an exception.
            if (!DocumentFilter.CheckDocumentRules(_configuration, new DocumentFilterModel()
            {
                MessageId = _messageId,
                UserId = _userId,
                Created = _document.Created,
                Extension = _document.Extension,
                IsFolder = _document.IsFolder,
                LastModified = _document.LastModified,
                MimeType = _document.MimeType,
                Title = _document.Title,
            }))
            {
                return false;
            }

            // Save the document metadata to the backing store
            base.Save();

            Logger.Debug("Document exported => {0}", _document);

            // The contains check keeps a repeated item from a second Add, and the first isFolder
            // value recorded for that id stays.
            if (!exportedIds.ContainsKey(item.Id))
            {
                exportedIds.Add(item.Id, isFolder);
            }
        }
        catch (Exception e)
        {
            // The exception is logged and rethrown, so callers see every failure and false only
            // ever means the filter rejected the item.
            Logger.Warn(e, "ProcessDocument => {0}", e.Message);
            throw;
        }

        return true;
    }

    #region Phase B — AclList construction

    /// <summary>
    /// Merges three data sources into a single ACL list:
    /// <list type="number">
    ///   <item>Explicit-member permissions from <see cref="DropboxListFolderEntry.Users"/>
    ///         and <see cref="DropboxListFolderEntry.Groups"/>.</item>
    ///   <item>Explicit invitees from <see cref="DropboxListFolderEntry.Invitees"/>.</item>
    ///   <item>Inherited folder permissions from <see cref="IDropboxPermissionCache"/>,
    ///         only for team folder exports of inheriting entries inside a team folder.</item>
    /// </list>
    /// </summary>
    private List<AclItem> GetAllAclItems(DropboxListFolderEntry entry)
    {
        // With sharing Off the document gets an empty list and none of the member sources are
        // read.
        if (_configuration.DropboxDocumentSharingType == DocumentEmailSharingType.Off)
        {
            return new List<AclItem>();
        }

        var acl = new List<AclItem>();
        // Emails compare case-insensitively, so an inherited member whose address differs only in
        // letter case from an explicit member is not added twice.
        var explicitEmails = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // 1. Explicit user members
        if (entry.Users != null)
        {
            foreach (var member in entry.Users)
            {
                // User members without an email are skipped and never enter the list.
                if (!string.IsNullOrEmpty(member.User?.MemberEmail))
                {
                    acl.Add(new AclItem
                    {
                        Role = GetDropboxAccessLoopupToGoogleRole(member.AccessType.Tag),
                        Scope = "user",
                        User = member.User.MemberEmail
                    });
                    explicitEmails.Add(member.User.MemberEmail);
                }
            }
        }

        // 2. Explicit group members
        if (entry.Groups != null)
        {
            foreach (var member in entry.Groups)
            {
                // Groups are keyed by group name, not email, and are not put in explicitEmails, so
                // group entries are never checked for duplicates.
                acl.Add(new AclItem
                {
                    Role = GetDropboxAccessLoopupToGoogleRole(member.AccessType.Tag),
                    Scope = "group",
                    User = member.Group.GroupName
                });
            }
        }

        // 3. Explicit invitees
        if (entry.Invitees != null)
        {
            foreach (var invitee in entry.Invitees)
            {
                // The invitee is added even when its email is empty, and only a non-empty email is
                // recorded for de-duplication.
                acl.Add(new AclItem
                {
                    Role = GetDropboxAccessLoopupToGoogleRole(invitee.AccessType.Tag),
                    Scope = "user",
                    User = invitee.Invitee?.Email ?? string.Empty
                });
                if (!string.IsNullOrEmpty(invitee.Invitee?.Email))
                {
                    explicitEmails.Add(invitee.Invitee.Email);
                }
            }
        }

        // 4. Inherited folder permissions, emitted only when the permission cache is available,
        //    the export identity is a team folder and the entry inherits permissions inside a team folder.
        if (_permissionCache != null
            && _user.ExportObjectType == UserType.TeamFolder
            && entry.IsInherit
            && (entry.IsInsideTeamFolder || entry.IsTeamFolder))
        {
            // Explicit entries come first, so an email already present from users or invitees
            // keeps its explicit role and the inherited role is dropped.
            var summary = _permissionCache.GetFolderSummary(entry.Id);
            if (summary != null && summary.DirectMemberEmails != null)
            {
                foreach (var email in summary.DirectMemberEmails)
                {
                    if (!string.IsNullOrEmpty(email) && !explicitEmails.Contains(email))
                    {
                        // A member with no recorded level defaults to 2, which maps to "writer";
                        // for example a level of 1 maps to "reader".
                        var googleRole = MapAccessLevelToGoogleRole(summary.MemberRoles.TryGetValue(email, out var level) ? level : 2);
                        acl.Add(new AclItem { Role = googleRole, Scope = "user", User = email });
                        // Recording the email here also drops repeats within DirectMemberEmails
                        // itself.
                        explicitEmails.Add(email);
                        Logger.Trace("Phase B inherited ACL: {0} -> {1} (folder: {2})", email, googleRole, entry.Id);
                    }
                }
            }
        }

        return acl;
    }

    /// <summary>
    /// Only 3 and 2 have their own roles; any other value, including 0 or a negative number, gives
    /// "reader".
    /// </summary>
    private static string MapAccessLevelToGoogleRole(int accessLevel) =>
        accessLevel switch
        {
            3 => "owner",
            2 => "writer",
            _ => "reader"
        };

    /// <summary>
    /// Maps a Dropbox access-loopup tag to a Google import role.
    /// </summary>
    private string GetDropboxAccessLoopupToGoogleRole(string accessLoopup)
    {
        switch (accessLoopup)
        {
            case API.V2.DropboxConstants.AccessLoopup_Editor:
                return "writer";
            case API.V2.DropboxConstants.AccessLoopup_Viewer:
                return "reader";
            case API.V2.DropboxConstants.AccessLoopup_Owner:
            {
                // For a Google import into a team member folder the owner tag becomes "writer";
                // every other case keeps "owner".
                if (PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport))
                {
                    if (_user.ObjectType == UserType.TeamMemberFolder)
                    {
                        Logger.Trace("Create a editor rule instead of owner role, for a person folder import");
                        return "writer";
                    }
                }
                return "owner";
            }
            // Unknown tags, including null, are logged as a warning and given the least privileged
            // role, "reader".
            default:
            {
                Logger.Warn("Unknown access loopup value: {0}", accessLoopup);
                return "reader";
            }
        }
    }
    #endregion

    #endregion
}
