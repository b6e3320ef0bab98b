/*
 * Declares the contracts for reading a Dropbox source during migration. A reader scans folders,
 * resolves metadata, sharing members and ownership, and streams file content. An SDK service
 * returns Dropbox API types, and most of its calls take a migration context. A factory builds both
 * from one set of read-only init arguments: retry limit, export and admin emails, client id,
 * configuration and token handling. The Context enum names whether a call runs as admin, as
 * member, or neither.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OAuth.Dropbox.Interfaces;
using MelveVia.Migrate.Migration.Dropbox.EnvironmentScan;
using MelveVia.Migrate.Migration.Dropbox.Models.V2;
using MelveVia.Migrate.Migration.Dropbox.Services;
using Dropbox.Api.Files;
using Dropbox.Api.Sharing;
using Dropbox.Api.Team;
using System.Collections.Generic;
using System.IO;

namespace MelveVia.Migrate.Migration.Dropbox.Interfaces
{
    public interface IDropboxServiceReader
    {
        Dictionary<string, string> TeamUsers { get; set; }
        /// <summary>
        /// Reads the document's content between the from and to offsets; retryCount defaults to 0
        /// for a first attempt.
        /// </summary>
        Stream GetDropboxStream(InternalDocument document, long from, long to, string tempFile, int retryCount = 0);
        bool IsTeam { get; }
        TeamMemberInfo UserTeamMemberProfile { get; }
        /// <summary>
        /// Takes the concrete DropboxServiceInitArgs type, not the IDropboxServiceInitArgs
        /// interface that the factory accepts.
        /// </summary>
        void SetUp(DropboxServiceInitArgs dropboxServiceInitArgs);
        DropboxEnvironmentScanResults EnvironmentScan(ListFolderArg folderPath, bool processPermissions, string cursor = null);
        /// <summary>
        /// Same as the scan above, plus a cancellation token; cursor defaults to null in both
        /// overloads.
        /// </summary>
        DropboxEnvironmentScanResults EnvironmentScan(ListFolderArg folderPath, bool processPermissions, System.Threading.CancellationToken cancellationToken, string cursor = null);
        void GetUsersFoldersFiles(DropboxProcessItemArgs dropboxProcessItemArgsLanvivia);
        void UpdateFolderPath(DropboxListFolder.ListFolderEntry entry, int folderDepth);
        /// <summary>
        /// Both member lookups default to true, so a call given only a path asks for both shared
        /// folder members and shared file members.
        /// </summary>
        DropboxListFolder.ListFolderEntry GetMetadata(string path, bool getSharedFolderMembers = true, bool getSharedFileMembers = true);
        DropboxFolderMetadata GetFolderMetadata(string sharedFolderId);
        bool IsSharedFileOwner(string fileId, string userTeamMemberId, DropboxListFolder.ListFolderEntry entry);
        bool IsSharedFolderOwner(string sharedFolderId, string userTeamMemberId, DropboxListFolder.ListFolderEntry entry);
        void ProcessItem(DropboxProcessItemArgs dropboxProcessItemArgs);
        DropboxListFolder.ListFolderEntry GetFileInformation(string originalLocation);
        string GetTeamFolderNamespaceId();
        List<DropboxListMembers.UserDetail> GetSharedFolderMembersList(string sharedFolderId);
        /// <summary>
        /// Here cursor defaults to an empty string, unlike EnvironmentScan, where it defaults to
        /// null.
        /// </summary>
        GroupsMembersListResult GetGroupMembers(string groupId, string cursor = "");
        SharedFolderMembers GetSharedFolderMembersRaw(string sharedFolderId, string cursor = "");
    }



    public interface IDropboxServiceInitArgs
    {
        /// <summary>
        /// Exposes only getters, so a holder of this interface can read the settings but not change
        /// them.
        /// </summary>
        int MaxRetryCount { get; }
        string ExportUserEmail { get; }
        string AdminEmail { get; }
        string ClientId { get; }
        Configuration Configuration { get; }
        IDropboxTokensWrapper DropboxTokenWrapper { get; }
        IDropboxTokenManager TokenManager { get; }

    }

    public interface IDropboxSdkService
    {
        List<TeamMemberInfo> GetUsers(MembersListArg membersListArg);
        /// <summary>
        /// Returns the SDK's download response, which carries the export result together with the
        /// downloadable content.
        /// </summary>
        global::Dropbox.Api.Stone.IDownloadResponse<ExportResult> Export(Services.MigrationContext migrationContext, ExportArg exportArg);
        MembersGetInfoItem GetTeamMemberInfo(string userEmail);
        List<TeamMemberInfo> GetTeamList();
        global::Dropbox.Api.Users.FullAccount GetCurrentAccount(Services.MigrationContext migrationContext);
        FeaturesGetValuesBatchResult GetFeatures(List<Feature> features);
        List<NamespaceMetadata> GetNamespacesList();
        Metadata GetMetadata(Services.MigrationContext migrationContext, string path);
        SharedFolderMembers ListFolderMembers(Services.MigrationContext migrationContext, string sharedFolderId, string cursor = "");
        /// <summary>
        /// Here tempFile defaults to an empty string, while the reader's GetDropboxStream requires
        /// one.
        /// </summary>
        Stream GetDropboxFileStream(Services.MigrationContext migrationContext, InternalDocument document, string fileOriginalLocation, string tempFile = "");
        /// <summary>
        /// The limit is unsigned, so a negative page size cannot be passed.
        /// </summary>
        SharedFileMembers ListFileMembers(Services.MigrationContext migrationContext, string id, uint limit, string cursor = "");
        ListFolderResult ListFolderResult(Services.MigrationContext migrationContext, ListFolderArg folderArgs, string cursor = "");
        SharedFolderMetadata GetFolderMetadata(Services.MigrationContext migrationContext, string sharedFolderId);
        Metadata GetFileInformation(Services.MigrationContext migrationContext, string originalLocation);
        /// <summary>
        /// Like the team-level lookups above, it takes no migration context.
        /// </summary>
        GroupsMembersListResult ListGroupMembers(string groupId, string cursor = "");
    }


    public interface IDropboxServiceFactory
    {
        /// <summary>
        /// Both creators take the same init-argument interface, so one settings object can
        /// configure the reader and the SDK service alike.
        /// </summary>
        IDropboxServiceReader CreateServiceReader(IDropboxServiceInitArgs dropboxServiceInitArgs);
        IDropboxSdkService CreateDropboxSdkService(IDropboxServiceInitArgs dropboxServiceInitArgs);
    }
}

namespace MelveVia.Migrate.Migration.Dropbox.Services
{
    /// <summary>
    /// Since Unset aliases None, the two compare equal, and default(Context) is None.
    /// </summary>
    public enum Context
    {
        None,
        AsAdmin,
        AsMember,

        // The other spelling that callers use for None.
        Unset = None
    }
}
