/*
 * Wraps Dropbox SDK calls for user, team, sharing, file and namespace operations so that callers
 * get plain synchronous results. Each call blocks on the async SDK task through
 * TaskHelper.ExecuteSyncTask inside MainPolicy.Execute, and each call gets a Polly.Context whose
 * name identifies the operation. Calls made for one account go through Client(migrationContext),
 * and team-wide calls go through TeamClient. Listing methods either follow the cursor loop
 * themselves or take a cursor from the caller. Failures go to HandleDropboxExceptions, which logs
 * them, and are then rethrown unchanged.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OAuth.Dropbox.Exceptions;
using MelveVia.Migrate.Migration.Dropbox.Export;
using MelveVia.Migrate.Migration.Dropbox.Interfaces;
using Dropbox.Api;
using Dropbox.Api.Files;
using Dropbox.Api.FileProperties;
using Dropbox.Api.Sharing;
using Dropbox.Api.Stone;
using Dropbox.Api.Team;
using Dropbox.Api.Users;
using NLog;
using Polly;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;

namespace MelveVia.Migrate.Migration.Dropbox.Services;

public class DropboxSdkService : DropboxService, IDropboxSdkService
{
    /// <summary>
    /// A static logger shared by all instances; only Dropbox SDK errors and the team member count
    /// are written to it.
    /// </summary>
    private static readonly Logger _logger = LogManager.GetLogger(typeof(DropboxSdkService).FullName);

    /// <summary>
    /// Built once per service from the init args' Configuration; GetDropboxFileStream uses it to
    /// turn a download into the stream it returns.
    /// </summary>
    private readonly WebRequestHelper _webRequestHelperService;

    public DropboxSdkService(IDropboxServiceInitArgs dropboxServiceInitArgs) : base(dropboxServiceInitArgs)
    {
        _webRequestHelperService = new WebRequestHelper(dropboxServiceInitArgs.Configuration);
    }

    #region Public Methods

    /// <summary>
    /// Gets every team member described by membersListArg by fetching the first page and then
    /// following the cursor until HasMore is false. For example, 2,500 members at 1,000 per page
    /// means one list call plus two continue calls, each appended in order. A null first result
    /// yields an empty list.
    /// </summary>
    public List<TeamMemberInfo> GetUsers(MembersListArg membersListArg)
    {
        ThrowIf.Argument.IsNull(membersListArg, nameof(membersListArg));

        var membersList = new List<TeamMemberInfo>();

        MembersListResult listMembersResult;
        try
        {
            // A bare throw keeps the original stack trace, and the handler only logs, so the
            // exception that escapes is the same one the policy let through.
            listMembersResult = MainPolicy.Execute(_ => TaskHelper.ExecuteSyncTask(() => TeamClient.Team.MembersListAsync(membersListArg)), new Polly.Context(nameof(IDropboxSdkService.GetUsers)));
        }
        catch (Exception ex)
        {
            HandleDropboxExceptions(nameof(IDropboxSdkService.GetUsers), ex);
            throw;
        }

        // handle pagination
        if (listMembersResult != null)
        {
            membersList.AddRange(listMembersResult.Members);
            while (listMembersResult.HasMore)
            {
                try
                {
                    // Each continuation has its own context name, so a retry of a later page can
                    // be told apart from a retry of the first page.
                    listMembersResult = MainPolicy.Execute(_ => TaskHelper.ExecuteSyncTask(() => TeamClient.Team.MembersListContinueAsync(listMembersResult.Cursor)), new Polly.Context(nameof(IDropboxSdkService.GetUsers) + ".ListMembersContinue"));
                }
                catch (Exception ex)
                {
                    HandleDropboxExceptions(nameof(IDropboxSdkService.GetUsers), ex);
                    throw;
                }

                membersList.AddRange(listMembersResult.Members);
            }
        }

        return membersList;
    }

    /// <summary>
    /// Exports a file for the account in migrationContext, returning the SDK download response
    /// whose content the caller reads.
    /// </summary>
    public IDownloadResponse<ExportResult> Export(MigrationContext migrationContext, ExportArg exportArg)
    {
        ThrowIf.Argument.IsNull(exportArg, nameof(exportArg));
        ThrowIf.Argument.IsNull(migrationContext, nameof(migrationContext));

        try
        {
            return MainPolicy.Execute(_ => TaskHelper.ExecuteSyncTask(() => Client(migrationContext).Files.ExportAsync(exportArg)), new Polly.Context(nameof(IDropboxSdkService.Export)));
        }
        catch (Exception ex)
        {
            HandleDropboxExceptions(nameof(IDropboxSdkService.Export), ex);
            throw;
        }
    }

    /// <summary>
    /// Resolves one team member by email. The request carries a single selector, so the result is
    /// expected to hold exactly one item. Zero items and more than one item each raise
    /// DropboxExporterException instead of returning.
    /// </summary>
    public MembersGetInfoItem GetTeamMemberInfo(string userEmail)
    {
        // The format check runs before any API call, so an input that fails it never costs a
        // request or a retry.
        if (!StringUtil.IsValidEmail(userEmail))
        {
            throw new DropboxExporterException(userEmail + " is a valid email.");
        }

        var email = new UserSelectorArg.Email(userEmail);
        var emailToMember = new MembersGetInfoArgs(new[] { email });

        List<MembersGetInfoItem> memberList;
        try
        {
            memberList = MainPolicy.Execute(_ => TaskHelper.ExecuteSyncTask(() => TeamClient.Team.MembersGetInfoAsync(emailToMember)), new Polly.Context(nameof(IDropboxSdkService.GetTeamMemberInfo)));
        }
        catch (Exception ex)
        {
            HandleDropboxExceptions(nameof(IDropboxSdkService.GetTeamMemberInfo), ex);
            throw;
        }

        if (!memberList.Any())
        {
            throw new DropboxExporterException(userEmail + " could not be found in team list.");
        }

        if (memberList.Count > 1)
        {
            throw new DropboxExporterException(userEmail + " has more than 1 match in team.");
        }

        return memberList.First();
    }

    /// <summary>
    /// Like GetUsers, but with a fixed first request of 1,000 members per page that leaves removed
    /// members out. The first result is not null-checked here.
    /// </summary>
    public List<TeamMemberInfo> GetTeamList()
    {
        var membersList = new List<TeamMemberInfo>();

        MembersListResult members;
        try
        {
            members = MainPolicy.Execute(_ => TaskHelper.ExecuteSyncTask(() => TeamClient.Team.MembersListAsync(1000, false)), new Polly.Context(nameof(IDropboxSdkService.GetTeamList)));
        }
        catch (Exception ex)
        {
            HandleDropboxExceptions(nameof(IDropboxSdkService.GetTeamList), ex);
            throw;
        }

        membersList.AddRange(members.Members);
        while (members.HasMore)
        {
            try
            {
                // The cursor is part of the context name, so a retried page can be identified from
                // the cursor it resumed from.
                members = MainPolicy.Execute(_ => TaskHelper.ExecuteSyncTask(() => TeamClient.Team.MembersListContinueAsync(members.Cursor)), new Polly.Context($"{nameof(IDropboxSdkService.GetTeamList)}.ListMembersContinue cursor: {members.Cursor}"));
            }
            catch (Exception ex)
            {
                HandleDropboxExceptions(nameof(IDropboxSdkService.GetTeamList), ex);
                throw;
            }

            membersList.AddRange(members.Members);
        }

        _logger.Debug("MemberInfo count: {memberInfoListCount}", membersList.Count);

        return membersList;
    }

    /// <summary>
    /// Returns the full account profile of the user the migrationContext client acts as.
    /// </summary>
    public FullAccount GetCurrentAccount(MigrationContext migrationContext)
    {
        ThrowIf.Argument.IsNull(migrationContext, nameof(migrationContext));

        try
        {
            return MainPolicy.Execute(_ => TaskHelper.ExecuteSyncTask(() => Client(migrationContext).Users.GetCurrentAccountAsync()), new Polly.Context(nameof(IDropboxSdkService.GetCurrentAccount)));
        }
        catch (Exception ex)
        {
            HandleDropboxExceptions(nameof(IDropboxSdkService.GetCurrentAccount), ex);
            throw;
        }
    }

    /// <summary>
    /// Reads the team's values for the requested features in one batch call; an empty list is
    /// rejected before any request.
    /// </summary>
    public FeaturesGetValuesBatchResult GetFeatures(List<Feature> features)
    {
        ThrowIf.Argument.IsEmpty(features, nameof(features));

        try
        {
            return MainPolicy.Execute(_ => TaskHelper.ExecuteSyncTask(() => TeamClient.Team.FeaturesGetValuesAsync(new FeaturesGetValuesBatchArg(features))), new Polly.Context(nameof(IDropboxSdkService.GetFeatures)));
        }
        catch (Exception ex)
        {
            HandleDropboxExceptions(nameof(IDropboxSdkService.GetFeatures), ex);
            throw;
        }
    }

    /// <summary>
    /// The three flags ask for media info, leave out deleted entries, and report whether the item
    /// has explicit shared members. GetFileInformation sends all three as false.
    /// </summary>
    public Metadata GetMetadata(MigrationContext migrationContext, string path)
    {
        ThrowIf.Argument.IsNull(path, nameof(path));
        ThrowIf.Argument.IsNull(migrationContext, nameof(migrationContext));

        try
        {
            return MainPolicy.Execute(_ => TaskHelper.ExecuteSyncTask(() => Client(migrationContext).Files.GetMetadataAsync(new GetMetadataArg(path, true, false, true))), new Polly.Context(nameof(IDropboxSdkService.GetMetadata) + ". Re-attempting the GetMetadata path: " + path));
        }
        catch (Exception ex)
        {
            HandleDropboxExceptions(nameof(IDropboxSdkService.GetMetadata), ex);
            throw;
        }
    }

    /// <summary>
    /// Returns one page of a shared folder's members. An empty cursor starts a new listing from
    /// sharedFolderId, and any other cursor continues an earlier one, so the caller drives paging.
    /// sharedFolderId is still checked for null when a cursor is given.
    /// </summary>
    public SharedFolderMembers ListFolderMembers(MigrationContext migrationContext, string sharedFolderId, string cursor = "")
    {
        ThrowIf.Argument.IsNull(sharedFolderId, nameof(sharedFolderId));
        ThrowIf.Argument.IsNull(migrationContext, nameof(migrationContext));

        // The SDK call is started here, before the try block and before the policy runs.
        var task = string.IsNullOrEmpty(cursor)
            ? Client(migrationContext).Sharing.ListFolderMembersAsync(new ListFolderMembersArgs(sharedFolderId))
            : Client(migrationContext).Sharing.ListFolderMembersContinueAsync(new ListFolderMembersContinueArg(cursor));

        // Only continued pages carry the cursor in the context name, matching the choice made
        // above.
        var processDescription = nameof(IDropboxSdkService.ListFolderMembers);
        if (!string.IsNullOrEmpty(cursor))
        {
            processDescription += $" with cursor: {cursor}";
        }

        try
        {
            return MainPolicy.Execute(_ => TaskHelper.ExecuteSyncTask(() => task), new Polly.Context(processDescription));
        }
        catch (Exception ex)
        {
            HandleDropboxExceptions(nameof(IDropboxSdkService.ListFolderMembers), ex);
            throw;
        }
    }

    /// <summary>
    /// Downloads the file at fileOriginalLocation and passes its content to GetEncryptedHashStream
    /// with the document and optional temp file path. Unlike the other methods, failures here are
    /// not logged by HandleDropboxExceptions and go straight to the caller.
    /// </summary>
    public Stream GetDropboxFileStream(MigrationContext migrationContext, InternalDocument document, string fileOriginalLocation, string tempFile = "")
    {
        ThrowIf.Argument.IsNull(document, nameof(document));
        ThrowIf.Argument.IsNull(migrationContext, nameof(migrationContext));
        ThrowIf.Argument.IsEmpty(fileOriginalLocation, nameof(fileOriginalLocation));

        var response = MainPolicy.Execute(_ => TaskHelper.ExecuteSyncTask(() => Client(migrationContext).Files.DownloadAsync(new DownloadArg(fileOriginalLocation))), new Polly.Context(nameof(IDropboxSdkService.GetDropboxFileStream)));

        // The download content is disposed when this method returns, so the stream handed back
        // cannot rely on reading from it later.
        using var content = TaskHelper.ExecuteSyncTask(() => response.GetContentAsStreamAsync());
        return _webRequestHelperService.GetEncryptedHashStream(document, content, tempFile, false);
    }

    /// <summary>
    /// Returns one page of a file's members, including inherited access, with up to limit entries.
    /// A non-empty cursor continues an earlier page, and then limit and id play no part in the
    /// request.
    /// </summary>
    public SharedFileMembers ListFileMembers(MigrationContext migrationContext, string id, uint limit, string cursor = "")
    {
        ThrowIf.Argument.IsNull(migrationContext, nameof(migrationContext));
        ThrowIf.Argument.IsEmpty(id, nameof(id));

        try
        {
            var task = string.IsNullOrEmpty(cursor)
                ? Client(migrationContext).Sharing.ListFileMembersAsync(new ListFileMembersArg(id, null, true, limit))
                : Client(migrationContext).Sharing.ListFileMembersContinueAsync(new ListFileMembersContinueArg(cursor));

            return MainPolicy.Execute(_ => TaskHelper.ExecuteSyncTask(() => task), new Polly.Context(nameof(IDropboxSdkService.ListFileMembers)));
        }
        catch (Exception ex)
        {
            HandleDropboxExceptions(nameof(IDropboxSdkService.ListFileMembers), ex);
            throw;
        }
    }

    /// <summary>
    /// Returns one page of a folder listing: folderArgs starts the listing, and a non-empty cursor
    /// continues it instead. folderArgs is required even when a cursor is given.
    /// </summary>
    public ListFolderResult ListFolderResult(MigrationContext migrationContext, ListFolderArg folderArgs, string cursor = "")
    {
        ThrowIf.Argument.IsNull(migrationContext, nameof(migrationContext));
        ThrowIf.Argument.IsNull(folderArgs, nameof(folderArgs));

        try
        {
            // The cursor choice is made inside the lambda, so each policy attempt issues a new
            // list or continue request.
            return MainPolicy.Execute(_ => TaskHelper.ExecuteSyncTask(() =>
            {
                return string.IsNullOrEmpty(cursor)
                    ? Client(migrationContext).Files.ListFolderAsync(folderArgs)
                    : Client(migrationContext).Files.ListFolderContinueAsync(new ListFolderContinueArg(cursor));
            }), new Polly.Context(nameof(IDropboxSdkService.ListFolderResult)));
        }
        catch (Exception ex)
        {
            HandleDropboxExceptions(nameof(IDropboxSdkService.ListFolderResult), ex);
            throw;
        }
    }

    /// <summary>
    /// Fetches the metadata of a shared folder by its shared folder ID through the account in
    /// migrationContext.
    /// </summary>
    public SharedFolderMetadata GetFolderMetadata(MigrationContext migrationContext, string sharedFolderId)
    {
        ThrowIf.Argument.IsNull(migrationContext, nameof(migrationContext));
        ThrowIf.Argument.IsEmpty(sharedFolderId, nameof(sharedFolderId));

        try
        {
            return MainPolicy.Execute(_ => TaskHelper.ExecuteSyncTask(() => Client(migrationContext).Sharing.GetFolderMetadataAsync(new GetMetadataArgs(sharedFolderId))), new Polly.Context(nameof(IDropboxSdkService.GetFolderMetadata)));
        }
        catch (Exception ex)
        {
            HandleDropboxExceptions(nameof(IDropboxSdkService.GetFolderMetadata), ex);
            throw;
        }
    }

    /// <summary>
    /// Fetches basic metadata for a path or ID with no media info, deleted entries or sharing flag,
    /// which makes it lighter than GetMetadata.
    /// </summary>
    public Metadata GetFileInformation(MigrationContext migrationContext, string originalLocation)
    {
        ThrowIf.Argument.IsNull(migrationContext, nameof(migrationContext));
        ThrowIf.Argument.IsEmpty(originalLocation, nameof(originalLocation));

        try
        {
            return MainPolicy.Execute(_ => TaskHelper.ExecuteSyncTask(() => Client(migrationContext).Files.GetMetadataAsync(new GetMetadataArg(originalLocation, false, false, false))), new Polly.Context(nameof(IDropboxSdkService.GetFileInformation)));
        }
        catch (Exception ex)
        {
            HandleDropboxExceptions(nameof(IDropboxSdkService.GetFileInformation), ex);
            throw;
        }
    }

    /// <summary>
    /// Returns one page of a group's members through the team client, at up to 1,000 per page on
    /// the first request. A non-empty cursor continues an earlier page and is added to the context
    /// name.
    /// </summary>
    public GroupsMembersListResult ListGroupMembers(string groupId, string cursor = "")
    {
        ThrowIf.Argument.IsEmpty(groupId, nameof(groupId));

        try
        {
            var task = string.IsNullOrEmpty(cursor)
                ? TeamClient.Team.GroupsMembersListAsync(new GroupsMembersListArg(new GroupSelector.GroupId(groupId), 1000))
                : TeamClient.Team.GroupsMembersListContinueAsync(new GroupsMembersListContinueArg(cursor));

            var processDescription = nameof(IDropboxSdkService.ListGroupMembers);
            if (!string.IsNullOrEmpty(cursor))
            {
                processDescription += $" with cursor: {cursor}";
            }

            return MainPolicy.Execute(_ => TaskHelper.ExecuteSyncTask(() => task), new Polly.Context(processDescription));
        }
        catch (Exception ex)
        {
            HandleDropboxExceptions(nameof(IDropboxSdkService.ListGroupMembers), ex);
            throw;
        }
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Logs only DropboxException instances, using their full ToString text under the calling
    /// method's name. Any other exception type is not logged here, and in every case the caller
    /// rethrows.
    /// </summary>
    private void HandleDropboxExceptions(string methodName, Exception ex)
    {
        if (ex is DropboxException dropboxException)
        {
            _logger.Error("{methodName}: Error message: {dropboxException}", methodName, dropboxException.ToString());
        }
    }

    /// <summary>
    /// Every namespace of the team (team folders, team member folders, shared folders), page by
    /// page.
    /// </summary>
    public List<NamespaceMetadata> GetNamespacesList()
    {
        // One try block covers the first page and all continuations, so a failure on any page
        // discards the pages already collected.
        var namespaces = new List<NamespaceMetadata>();
        try
        {
            // The first page goes through GetTeamNamespaces, and later pages call the SDK continue
            // method directly.
            var result = MainPolicy.Execute(_ => GetTeamNamespaces(Context.AsAdmin), new Polly.Context(nameof(IDropboxSdkService.GetNamespacesList)));
            namespaces.AddRange(result.Namespaces);
            while (result.HasMore)
            {
                // The cursor is copied from the page just read before the next request replaces
                // result.
                var cursor = result.Cursor;
                result = MainPolicy.Execute(_ => TaskHelper.ExecuteSyncTask(() => TeamClient.Team.NamespacesListContinueAsync(cursor)), new Polly.Context(nameof(IDropboxSdkService.GetNamespacesList) + ".Continue"));
                namespaces.AddRange(result.Namespaces);
            }
        }
        catch (Exception ex)
        {
            HandleDropboxExceptions(nameof(IDropboxSdkService.GetNamespacesList), ex);
            throw;
        }

        return namespaces;
    }

    /// <summary>
    /// Lists the first page of team namespaces with default arguments, blocking on the task. The
    /// call is not wrapped in a policy here because GetNamespacesList already runs it inside
    /// MainPolicy.
    /// </summary>
    private TeamNamespacesListResult GetTeamNamespaces(Context context)
    {
        return TaskHelper.ExecuteSyncTask(() => TeamClient.Team.NamespacesListAsync(new TeamNamespacesListArg()));
    }

    #endregion Private Methods
}
