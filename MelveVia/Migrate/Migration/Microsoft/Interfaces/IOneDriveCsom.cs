using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models;
using MelveVia.Migrate.Migration.Microsoft.Models.Args;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom;
using CsomListInfo = MelveVia.Migrate.Migration.Core.InternalSharePointList;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;

/// <summary>
/// The purpose of this interface is to declare a syncronous contract with the Server Side OneDrive Object Model 
/// (http://msdn.microsoft.com/en-us/library/office/jj859864.aspx).
/// used primarily when processing a teams site
/// The client context is also required for the REST API.
/// The server object model has an inconsistent error handling approach, with some WebMethod operations
/// throwing an exception only contained within the object.  This is almost impossible to determine unless one
/// has reviewed the source code for the particular method.  For this reason the target service is the REST API
/// and not the WebMethod.
/// </summary>
public interface IOneDriveCsom
{
    /// <summary>
    /// Each call here takes retryCount, which is the number of attempts already made; callers start
    /// from 0.
    /// </summary>
    ProvisionedMigrationQueueInfoCsom ProvisionMigrationQueue(string siteUrl, int retryCount = 0);
    /// <summary>
    /// Same as CreateMigrationJob, but the package is encrypted with the given AES-256-CBC key.
    /// </summary>
    Guid CreateMigrationJobEncrypted(string siteUrl, Guid webId, string azureContainerSourceUri, string azureContainerManifestUri, string aEs256CbcKey, int retryCount = 0);
    List<GroupCsom> GetSiteSharePointGroups(string siteUrl, int retryCount = 0);
    List<UserCsom> GetSiteUsers(string siteUrl, int retryCount = 0);
    /// <summary>
    /// Starts an async read of one list and writes the manifest to the given container, encrypted
    /// with the key.
    /// </summary>
    Guid CreateSpReadJobStartChangeToken(string siteUrl, string listUrl, AsyncReadOptionsCsom asyncReadOptionsCsom, string azureContainerManifestUri, string aes256CbcKey, int retryCount = 0);
    string GetSiteIdByUrl(string siteUrl, int retryCount = 0);
    /// <summary>
    /// Returns ids for the library, which the caller should check with Validate before starting a
    /// job.
    /// </summary>
    IMigrationApiConfiguration GetMigrationApiConfiguration(string siteUrl, string documentLibraryName, int retryCount = 0);
    Guid CreateMigrationJob(string siteUrl, Guid webId, string azureContainerSourceUri, string azureContainerManifestUri, int retryCount = 0);
    ProvisionedMigrationContainersInfoCsom ProvisionMigrationContainers(string siteUrl, int retryCount = 0);
    /// <summary>
    /// Reapplies sharing links collected from the source.
    /// </summary>
    void ApplySharingLinks(ApplySharingLinkParameters parameters);
    List<SitePropertiesCsom> GetSiteCollections(string siteUrl, int retryCount = 0);
    /// <summary>
    /// Ends unique permissions so the item inherits from its parent again.
    /// </summary>
    void ResetRoleInheritance(string siteUrl, string serverRelativePath, bool isFolder);
    SharingResultCsom UnShareObject(string siteUrl, string urlToDocument, int retryCount = 0);
    /// <summary>
    /// Turns email addresses into the people picker value that ShareObject expects.
    /// </summary>
    string ResolvePeoplePickerValueForEmail(string siteUrl, List<string> emailAddresses, int retryCount = 0);
    /// <summary>
    /// A groupId of 0 means no SharePoint group is used.
    /// </summary>
    SharingResultCsom ShareObject(string siteUrl, string roleValue, string peoplePickerInput, string urlToDocument, int groupId = 0, int retryCount = 0);
    /// <summary>
    /// addAsAdmin chooses between adding and removing, and the change is made through the admin
    /// url.
    /// </summary>
    bool AddRemoveAdministrator(string siteUrl, string adminAccount, bool addAsAdmin, string sharePointAdminUrl, int retryCount = 0);
    bool CheckSubSiteExists(string siteParentUrl, string webUrl, int retryCount = 0);

   /// <summary>
   /// The javascript library equivalent of this method is EnsureByTitle and not CreateListify
   /// The REST API provides a granular set of calls, with two methods called to create a new list.
   /// The first call creating a list with the give Title and the second call to update other list properties
   /// https://learn.microsoft.com/en-us/sharepoint/dev/sp-add-ins/working-with-lists-and-list-items-with-rest
   /// </summary>
   /// <param name="siteUrl">The url of the SharePoint site/subsite</param>
   /// <param name="getSchemaXml">This will be the default unless required.  Added for performance purposes</param>
   /// <returns>List properties for the new list</returns>
    CsomListInfo CreateDocumentLibrary(string siteUrl, string libraryTitle, bool getAllFields, bool getSchemaXml, int retryCount = 0);
    /// <summary>
    /// templateType picks the list template, and getSchemaXml adds the schema to the result at
    /// extra cost.
    /// </summary>
    CsomListInfo CreateSharePointList(string siteUrl, string listTitle, bool isHidden, int templateType, bool getAllFields, bool getSchemaXml, int retryCount = 0);
    /// <summary>
    /// Editor and author ids, when given, are stamped on the new folder.
    /// </summary>
    FolderCsom CreateFolder(string siteUrl, string folderPathToCreate, InternalDocument document = null, string userPrincipalIdEditor = null, string userPrincipalIdAuthor = null, int retryCount = 0);
    /// <summary>
    /// tempFile is a local path used to buffer the download.
    /// </summary>
    Stream DownloadFileFromSharePoint(string siteUrl, InternalDocument document, UserType userType, string tempFile, int retryCount = 0);
    void CreateListFieldFromXml(string siteUrl, string title, Guid listUniqueId, string fieldXml, bool addToDefaultView, int retryCount = 0);
    /// <summary>
    /// Queues OneDrive creation for many users in a single call to the tenant admin site.
    /// </summary>
    void CreatePersonalSiteEnqueueBulk(string tenantAdminUrl, string[] emailIDs, int retryCount = 0);
    void CreateSubTeamSite(string siteUrl, ISharePointTeamSiteImport siteDetail, int retryCount = 0);

    /// <summary>
    /// The parameters of this method are referenced by the imported ISharePointTeamSiteImportSettings
    /// </summary>
    /// <param name="adminUrl">the SiteUrl is preceded by admin</param>
    /// <param name="siteUrl">Eg shared/teamSite.  This will be end of the final url</param>
    /// <param name="siteName">the at mention value for a group</param>
    /// <param name="ownerEmail">the util requires the email to already be allocated to a user</param>
    void CreateTeamSite(string adminUrl, string siteUrl, string siteName, string ownerEmail, int retryCount = 0);
    
    /// <summary>
    /// Items are found by the list's unique id and the item's integer id.
    /// </summary>
    void DeleteListItem(string siteUrl, Guid listUniqueId, int itemId, int retryCount = 0);

    /// <summary>
    /// Checks for the field by both internal name and field id.
    /// </summary>
    bool FieldExists(string siteUrl, Guid listUniqueId, string internalName, Guid fieldId, int retryCount = 0);

    /// <summary>
    /// This method returns all the details of all the items in the library. This is intended to be used as either input
    /// to another
    /// method for processing exports or some help to do bulk operations in the target document library. 
    /// </summary>
    void GetAllFilesFolders(GetAllLibraryItemsArgs getAllLibraryItemsArgs);

    /// <summary>
    /// isFolder must match the item type so that the right ACLs are read.
    /// </summary>
    SharedWithDetail GetCurrentAcls(string siteUrl, Guid listUniqueId, int itemId, bool isFolder, int retryCount = 0);

    CsomListInfo GetListByTitle(string siteUrl, string listTitle, bool getAllFields, bool getSchemaXml, int retryCount = 0);
    List<CsomListInfo> GetLists(string siteUrl, bool getAllFields, bool getSchemaXml, int retryCount = 0);
    /// <summary>
    /// Use this to size batches so that operations stay below the throttle limit.
    /// </summary>
    uint GetMaxItemsPerThrottledOperation(string siteUrl, int retryCount = 0);
    PersonPropertiesCsom GetOneDrive(string siteUrl, string targetUser, int retryCount = 0);
    string GetPersonPropertiesFromEmail(string siteUrl, string email, int retryCount = 0);
    WebCsom GetSiteDetails(string siteUrl, int retryCount = 0);

    /// <summary>
    /// Load all the Site objects and not just the web objects so we can use sitecollectionid to store these
    /// web objects and map these id's to a sites object id         
    /// </summary>
    /// <param name="siteUrl">the SiteUrl is preceded by admin and will be the parent url</param>
    /// <param name="subSiteCollections">This list is primarily used to set the actual parent
    ///  as the sites api only shows subsites without the parent</param>
    /// <param name="addBaseUrl">baseurl will be added to all the entries</param>
    /// <param name="retryCount">retry count</param>
    void GetSubSiteCollections(string siteUrl, Dictionary<string, ISharePointTeamSiteExport> subSiteCollections, bool addBaseUrl = true, int retryCount = 0);

    /// <summary>
    ///  This call gets all the users as they appear in the people picker input, so wont include
    ///  users who arent visible ie if you clear the search terms. Also wont include users that are not assigned.
    /// </summary>
    List<PersonPropertiesCsom> GetUsers(string siteUrl, int retryCount = 0, CancellationToken? cancellationToken = null);

    bool IsAuthorised(string siteUrl, int retryCount = 0);
    bool IsSiteAdmin(string siteUrl, int retryCount = 0);
    List<CsomListInfo> ReadListProperties(string siteUrl, bool getAllFields, bool getSchemaXml, int retryCount = 0);
    CsomListInfo UpdateListProperties(string siteUrl, SharePointDocumentLibrary libraryIdTitle, Guid listId, int retryCount, Dictionary<string, string> listProperties, bool getAllFields, bool getSchemaXml);
    /// <summary>
    /// Uploads one chunk, and uploadId must stay the same for every chunk of a file.
    /// </summary>
    FileCsom UploadFileChunk(string siteUrl, InternalDocument document, Stream incomingStream, IDisposableSourceStream streamGetter, string fileAbsolutePath, Guid uploadId, string userPrincipalIdEditor, string userPrincipalIdAuthor, int retryCount = 0);
    /// <summary>
    /// Returns the site user id for the input and adds the user to the site if needed.
    /// </summary>
    int EnsureUser(string siteUrl, string input, int retryCount = 0);
    /// <summary>
    /// Reads several folders in one job; their number is limited by MaxItemsMultiUrl.
    /// </summary>
    Guid CreateSpAsyncReadJobWithMultiUrl(string siteUrl, string[] folderUrls, AsyncReadOptionsCsom asyncReadOptionsCsom, string azureContainerManifestUri, string aes256CbcKey, int retryCount = 0);
    SmTotalFileCount GetSmTotalFileCounts(string siteUrl, string serverRelativeFolderUrl, int retryCount = 0);
    /// <summary>
    /// listItemId is optional, and the item is also identified by its unique id.
    /// </summary>
    List<SharePointRoleAssignment> GetItemRoleAssignments(string siteUrl, Guid listId, Guid listItemUniqueId, int retryCount, int? listItemId);
    ItemReportOptions GetItemReportOptions(string siteUrl, string itemUrl, Guid listItemUniqueId, Guid listId, int? listItemId);
    InternalSharePointItem ProcessItemById(GetItemArgs getItemArgs);
    InternalSharePointItem ProcessItemByPath(GetItemArgs getItemArgs);
    /// <summary>
    /// Each inner list is one item as field name and value pairs, and updateExisting allows
    /// existing items to be overwritten.
    /// </summary>
    void BulkInsertListItems(string siteUrl, Guid listId, List<List<KeyValuePair<string, string>>> listItemNameValuePairs, bool updateExisting = false, int retryCount = 0);
    /// <summary>
    /// Ordered by ID unless another column is given.
    /// </summary>
    List<CustomListItem> ReadListItems(string siteUrl, Guid listId, List<string> columns, string orderBy = "ID", int retryCount = 0);
    /// <summary>
    /// This overload returns every progress message at once.
    /// </summary>
    List<string> GetMigrationJobProgress(string siteUrl, Guid jobId, int retryCount = 0);
    /// <summary>
    /// This overload pages through progress; pass the token from the previous result to continue.
    /// </summary>
    MigrationJobProgressResult GetMigrationJobProgress(string siteUrl, Guid jobId, string nextToken, int retryCount = 0);
}
