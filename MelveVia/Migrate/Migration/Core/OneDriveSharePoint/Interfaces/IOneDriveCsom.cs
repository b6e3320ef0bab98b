/*
 * Declares the operations the migration code runs against SharePoint and OneDrive sites: lists and
 * libraries, folders and files, sharing and permissions, users and groups, and migration and read
 * jobs. Most methods take the site URL first and end with an optional retryCount that defaults to
 * 0, so callers usually leave it out. Every method that returns an InternalSharePointList, or a
 * list of them, also takes the getAllFields and getSchemaXml flags together. A few methods take
 * one argument object instead of a site URL. The CA1716 analyzer warning, about identifiers that
 * match language keywords, is switched off for the rest of the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Csom;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;

#pragma warning disable CA1716

public interface IOneDriveCsom
{
    /// <summary>
    /// Takes a single parameter object and has no retryCount argument of its own, unlike most
    /// members here.
    /// </summary>
    void ApplySharingLinks(ApplySharingLinkParameters parameters);

    bool CheckSubSiteExists(string siteParentUrl, string webUrl, int retryCount = 0);

    InternalSharePointList CreateDocumentLibrary(string siteUrl, string libraryTitle, bool getAllFields,
        bool getSchemaXml, int retryCount = 0);

    InternalSharePointList CreateSharePointList(string siteUrl, string listTitle, bool isHidden, int templateType,
        bool getAllFields, bool getSchemaXml, int retryCount = 0);

    /// <summary>
    /// Only siteUrl and folderPathToCreate are required; the document and the editor and author
    /// principal ids default to null, and retryCount defaults to 0.
    /// </summary>
    FolderCsom CreateFolder(string siteUrl, string folderPathToCreate, InternalDocument document = null,
        string userPrincipalIdEditor = null,
        string userPrincipalIdAuthor = null, int retryCount = 0);

    /// <summary>
    /// Takes siteUrl first and then the document, which is the reverse of
    /// GetSharePointOnPremiseFileStream below, so check the argument order when switching between
    /// the two.
    /// </summary>
    Stream DownloadFileFromSharePoint(string siteUrl, InternalDocument document, UserType userType, string tempFile,
        int retryCount = 0);

    void CreateListFieldFromXml(string siteUrl, string title, Guid listUniqueId, string fieldXml, bool addToDefaultView,
        int retryCount = 0);

    /// <summary>
    /// Takes a tenant admin URL rather than a site URL, and a whole array of email ids in one call.
    /// </summary>
    void CreatePersonalSiteEnqueueBulk(string tenantAdminUrl, string[] emailIDs, int retryCount = 0);

    void CreateSubTeamSite(string siteUrl, ISharePointTeamSiteImport siteDetail, int retryCount = 0);

    void CreateTeamSite(string adminUrl, string siteUrl, string siteName, string ownerEmail, int retryCount = 0);

    void DeleteListItem(string siteUrl, Guid listUniqueId, int itemId, int retryCount = 0);

    bool FieldExists(string siteUrl, Guid listUniqueId, string internalName, Guid fieldId, int retryCount = 0);

    /// <summary>
    /// Returns nothing and takes only the args object, so any results it produces come back through
    /// GetAllLibraryItemsArgs or through side effects.
    /// </summary>
    void GetAllFilesFolders(GetAllLibraryItemsArgs getAllLibraryItemsArgs);

    SharedWithDetail GetCurrentAcls(string siteUrl, Guid listUniqueId, int itemId, bool isFolder,
        int retryCount = 0);

    InternalSharePointList GetListByTitle(string siteUrl, string listTitle, bool getAllFields, bool getSchemaXml,
        int retryCount = 0);

    List<InternalSharePointList> GetLists(string siteUrl, bool getAllFields, bool getSchemaXml, int retryCount = 0);

    uint GetMaxItemsPerThrottledOperation(string siteUrl, int retryCount = 0);

    PersonPropertiesCsom GetOneDrive(string siteUrl, string targetUser, int retryCount = 0);

    string GetPersonPropertiesFromEmail(string siteUrl, string email, int retryCount = 0);
    WebCsom GetSiteDetails(string siteUrl, int retryCount = 0);

    /// <summary>
    /// Returns void, so the caller-owned dictionary is the only parameter that can carry sub-site
    /// results back; addBaseUrl defaults to true.
    /// </summary>
    void GetSubSiteCollections(string siteUrl, Dictionary<string, ISharePointTeamSiteExport> subSiteCollections,
        bool addBaseUrl = true,
        int retryCount = 0);

    /// <summary>
    /// retryCount comes before the nullable cancellationToken, so passing a token by position also
    /// needs a retryCount, unless a named argument is used.
    /// </summary>
    List<PersonPropertiesCsom> GetUsers(string siteUrl, int retryCount = 0, CancellationToken? cancellationToken = default);

    bool IsAuthorised(string siteUrl, int retryCount = 0);

    bool IsSiteAdmin(string siteUrl, int retryCount = 0);

    List<InternalSharePointList> ReadListProperties(string siteUrl, bool getAllFields, bool getSchemaXml,
        int retryCount = 0);

    /// <summary>
    /// Unlike its neighbours, retryCount has no default here and sits between listId and
    /// listProperties, so callers must always pass it by position.
    /// </summary>
    InternalSharePointList UpdateListProperties(string siteUrl, SharePointDocumentLibrary libraryIdTitle, Guid listId,
        int retryCount,
        Dictionary<string, string> listProperties, bool getAllFields, bool getSchemaXml);

    /// <summary>
    /// Every parameter except retryCount is required, including both the incoming stream and the
    /// stream getter and an uploadId Guid.
    /// </summary>
    FileCsom UploadFileChunk(string siteUrl, InternalDocument document, Stream incomingStream,
        IDisposableSourceStream streamGetter, string fileAbsolutePath,
        Guid uploadId, string userPrincipalIdEditor, string userPrincipalIdAuthor, int retryCount = 0);

    int EnsureUser(string siteUrl, string input, int retryCount = 0);

    void ResetRoleInheritance(string siteUrl, string serverRelativePath, bool isFolder);

    SharingResultCsom UnShareObject(string siteUrl, string urlToDocument, int retryCount = 0);

    string ResolvePeoplePickerValueForEmail(string siteUrl, List<string> emailAddresses, int retryCount = 0);

    /// <summary>
    /// groupId = default makes it 0 for int, and it comes before retryCount, so a positional
    /// retryCount needs a groupId in front of it.
    /// </summary>
    SharingResultCsom ShareObject(string siteUrl, string roleValue, string peoplePickerInput, string urlToDocument,
        int groupId = default, int retryCount = 0);

    bool AddRemoveAdministrator(string siteUrl, string adminAccount, bool addAsAdmin, string sharePointAdminUrl,
        int retryCount = 0);

    List<SitePropertiesCsom> GetSiteCollections(string siteUrl, int retryCount = 0);

    ProvisionedMigrationContainersInfoCsom ProvisionMigrationContainers(string siteUrl, int retryCount = 0);

    ProvisionedMigrationQueueInfoCsom ProvisionMigrationQueue(string siteUrl, int retryCount = 0);

    /// <summary>
    /// Same first five parameters as CreateMigrationJob; this variant adds one key string before
    /// retryCount, and both return a Guid.
    /// </summary>
    Guid CreateMigrationJobEncrypted(string siteUrl, Guid webId, string azureContainerSourceUri,
        string azureContainerManifestUri, string azureQueueReportUri, string aEs256CbcKey, int retryCount = 0);

    List<GroupCsom> GetSiteSharePointGroups(string siteUrl, int retryCount = 0);

    List<UserCsom> GetSiteUsers(string siteUrl, int retryCount = 0);

    /// <summary>
    /// Takes a single listUrl, whereas CreateSpAsyncReadJobWithMultiUrl takes an array of folder
    /// URLs; the rest of the parameter list matches.
    /// </summary>
    Guid CreateSpReadJobStartChangeToken(string siteUrl, string listUrl, AsyncReadOptionsCsom asyncReadOptionsCsom,
        string azureContainerManifestUri, string azureQueueReportUri, string aes256CbcKey, int retryCount = 0);

    string GetSiteIdByUrl(string siteUrl, int retryCount = 0);

    IMigrationApiConfiguration GetMigrationApiConfiguration(string siteUrl, string documentLibraryName, int retryCount = 0);

    Guid CreateMigrationJob(string siteUrl, Guid webId, string azureContainerSourceUri,
        string azureContainerManifestUri, string azureQueueReportUri, int retryCount = 0);

    Guid CreateSpAsyncReadJobWithMultiUrl(string siteUrl, string[] folderUrls, AsyncReadOptionsCsom asyncReadOptionsCsom,
        string azureContainerManifestUri, string azureQueueReportUri, string aes256CbcKey, int retryCount = 0);
    SmTotalFileCount GetSmTotalFileCounts(string siteUrl, string serverRelativeFolderUrl, int retryCount = 0);

    /// <summary>
    /// retryCount is required here and listItemId is nullable, so callers may pass null when only
    /// the unique ids are known.
    /// </summary>
    List<SharePointRoleAssignment> GetItemRoleAssignments(string siteUrl, Guid listId, Guid listItemUniqueId,
        int retryCount, int? listItemId);

    /// <summary>
    /// Has no retryCount parameter at all, unlike the other item lookups.
    /// </summary>
    ItemReportOptions GetItemReportOptions(string siteUrl, string itemUrl, Guid listItemUniqueId, Guid listId,
        int? listItemId);

    Stream GetSharePointOnPremiseFileStream(InternalDocument document, string siteUrl, string tempFile,
        int retryCount = 0);

    /// <summary>
    /// Takes the same GetItemArgs as ProcessItemByPath, so the method name alone selects the
    /// lookup.
    /// </summary>
    InternalSharePointItem ProcessItemById(GetItemArgs getItemArgs);

    InternalSharePointItem ProcessItemByPath(GetItemArgs getItemArgs);

    /// <summary>
    /// Each inner list of string pairs is one entry of the outer batch; updateExisting defaults to
    /// false.
    /// </summary>
    void BulkInsertListItems(string siteUrl, Guid listId, List<List<KeyValuePair<string, string>>> listItemNameValuePairs,
        bool updateExisting = false, int retryCount = 0);

    /// <summary>
    /// orderBy defaults to "ID" when callers give only the site, list and columns.
    /// </summary>
    List<CustomListItem> ReadListItems(string siteUrl, Guid listId, List<string> columns, string orderBy = "ID",
        int retryCount = 0);
}
