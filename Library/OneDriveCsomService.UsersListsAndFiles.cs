/*
 * Wraps SharePoint client-object-model calls for a migration: resolving users and people picker
 * values, reading and creating lists, creating folders, uploading and downloading files, paging
 * through a library for export or scan, and reading an item's permissions and sharing links. Most
 * public methods open a fresh client context for the given URL, queue loads, run ExecuteQuery, and
 * then clear the throttling state kept by the ThrottlingRetryHandler base. On failure they pass
 * the exception and their attempt count to CanRetry and call themselves again with the raised
 * count, so retries run as recursion with the count carried in the arguments. Once attempts run
 * out, the file download and the library walk throw SharePointExporterException, while the others
 * throw what Throw builds.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models.Args;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom;
using MelveVia.Migrate.Migration.SharePoint;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.Common.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using File = Microsoft.SharePoint.Client.File;
using List = Microsoft.SharePoint.Client.List;
using PrincipalType = global::Microsoft.SharePoint.Client.Utilities.PrincipalType;
using SharingLinkInfo = global::MelveVia.Migrate.Migration.Core.SharingLinkInfo;
using SharingLinkKind = global::MelveVia.Migrate.Migration.Core.SharingLinkKind;
using SharePointPathHelper = global::MelveVia.Migrate.Migration.Microsoft.Models.SharePointPathHelper;

/// <summary>
/// The members of IOneDriveCsom the other pieces leave out: users and the people picker, lists and
/// their properties, folders and files (created, uploaded, downloaded), the library walk of an
/// export or scan, the destination's access list and the site's details. Each call retries as the
/// others do, counting the attempts already made.
/// </summary>
internal sealed partial class OneDriveCsomService : ThrottlingRetryHandler, IOneDriveCsom
{
    /// <summary>
    /// An exception that is already a SharePointExporterException is returned as it is, so it is
    /// never wrapped twice. Any other exception is wrapped, keeping its message and holding the
    /// original as the inner exception.
    /// </summary>
    private static Exception CreateExporterException(Exception exception) =>
        exception as SharePointExporterException ?? new SharePointExporterException(exception.Message, exception);

    /// <summary>
    /// Retries a failed call while attempts remain: a web failure goes through the throttling
    /// handling first. False once the attempts are used up.
    /// </summary>
    private bool CanRetry(string siteUrl, Exception exception, ref int retryCount)
    {
        // HandleException runs on every failure before the attempt count is checked, so it also
        // sees the last failure, the one that ends up being thrown.
        HandleException(exception);
        if (retryCount >= ConfigurationResolver.RetryCount)
        {
            return false;
        }

        // The count is raised through the ref parameter before the caller recurses. With
        // RetryCount 3 and a first call at 0, failures at counts 0, 1 and 2 each allow another
        // try, and the fourth failure (count 3) returns false, so at most four attempts run.
        retryCount++;
        // Only a WebException gets the throttling handling, and it is given the raised count. Any
        // other exception is retried at once.
        if (exception is WebException webException)
        {
            HandleWebException(siteUrl, retryCount, webException, null, null, null);
        }

        return true;
    }

    #region Users

    public int EnsureUser(string siteUrl, string input, int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        ThrowIf.Argument.IsEmpty(input, nameof(input));

        try
        {
            // `using var` disposes the context when the try block is left, so each retry opens a
            // new context instead of reusing the one whose request failed.
            using var clientContext = GetSharePointContext(siteUrl);
            // EnsureUser resolves the input to a user of this site and adds the user to the site's
            // users when missing. Only the numeric site user id is loaded and returned.
            var user = clientContext.Web.EnsureUser(input);
            clientContext.Load(user, u => u.Id);
            clientContext.ExecuteQuery();
            UpdateThrottlingState(false);
            return user.Id;
        }
        catch (Exception exception)
        {
            if (CanRetry(siteUrl, exception, ref retryCount))
            {
                return EnsureUser(siteUrl, input, retryCount);
            }

            throw Throw(exception);
        }
    }

    /// <summary>
    /// The people picker value (a JSON array, one entity per address) that sharing calls take. An
    /// address the site cannot resolve keeps its entity, with an empty entity type, so the caller
    /// can tell it apart.
    /// </summary>
    public string ResolvePeoplePickerValueForEmail(string siteUrl, List<string> emailAddresses, int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        ThrowIf.Argument.IsNull(emailAddresses, nameof(emailAddresses));

        try
        {
            using var clientContext = GetSharePointContext(siteUrl);
            // Blank or whitespace addresses are dropped rather than kept as unresolved entries, so
            // the output can be shorter than the input: three addresses with one blank give two
            // entities. ToList makes every ResolvePrincipal call queue now, before ExecuteQuery.
            // Under LINQ's deferred execution the calls would otherwise run only when read
            // afterwards, and their results would never be filled.
            var resolved = emailAddresses
                .Where(email => !string.IsNullOrWhiteSpace(email))
                .Select(email => (Email: email, Result: global::Microsoft.SharePoint.Client.Utilities.Utility.ResolvePrincipal(clientContext, clientContext.Web, email,
                    PrincipalType.User | PrincipalType.SecurityGroup, global::Microsoft.SharePoint.Client.Utilities.PrincipalSource.All, null, true)))
                .ToList();
            // Every address is resolved in this one round trip.
            clientContext.ExecuteQuery();
            UpdateThrottlingState(false);

            // A null Value marks an address the site could not resolve, and its key stays the
            // address. A resolved address takes the principal's login name as its key. The display
            // text is the address in both cases.
            var entities = resolved.Select(r => r.Result.Value == null
                ? new PeoplePicker { Key = r.Email, DisplayText = r.Email, IsResolved = false, EntityType = string.Empty }
                : new PeoplePicker { Key = r.Result.Value.LoginName, DisplayText = r.Email, IsResolved = true, EntityType = "User" });
            // Serializing enumerates the lazy Select here, after the resolved results have been
            // filled.
            return JsonConvert.SerializeObject(entities);
        }
        catch (Exception exception)
        {
            if (CanRetry(siteUrl, exception, ref retryCount))
            {
                return ResolvePeoplePickerValueForEmail(siteUrl, emailAddresses, retryCount);
            }

            throw Throw(exception);
        }
    }

    /// <summary>
    /// The site's users as the people picker lists them: its user principals (not its groups), with
    /// their email address as a profile property.
    /// </summary>
    public List<PersonPropertiesCsom> GetUsers(string siteUrl, int retryCount = 0, CancellationToken? cancellationToken = null)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));

        try
        {
            using var clientContext = GetSharePointContext(siteUrl);
            var users = clientContext.Web.SiteUsers;
            clientContext.Load(users);
            clientContext.ExecuteQuery();
            UpdateThrottlingState(false);

            var result = new List<PersonPropertiesCsom>();
            // SiteUsers also holds groups, and only entries whose principal type is User are
            // mapped. The email is kept under the WorkEmail key, so callers read it like a profile
            // property.
            foreach (var user in users.Where(u => u.PrincipalType == PrincipalType.User))
            {
                // Cancellation is checked only while the loaded users are mapped, not during the
                // request itself.
                cancellationToken?.ThrowIfCancellationRequested();
                result.Add(new PersonPropertiesCsom
                {
                    AccountName = user.LoginName,
                    DisplayName = user.Title,
                    UserProfileProperties = new Dictionary<string, string> { { "WorkEmail", user.Email } }
                });
            }

            return result;
        }
        catch (OperationCanceledException)
        {
            // Rethrowing cancellation here keeps it out of the general handler below, so a
            // cancelled call is neither retried nor turned into another exception.
            throw;
        }
        catch (Exception exception)
        {
            if (CanRetry(siteUrl, exception, ref retryCount))
            {
                return GetUsers(siteUrl, retryCount, cancellationToken);
            }

            throw Throw(exception);
        }
    }

    /// <summary>
    /// True when the account can read the site; a refusal (401 or 403) is false rather than an
    /// error, and other failures are retried.
    /// </summary>
    public bool IsAuthorised(string siteUrl, int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));

        try
        {
            using var clientContext = GetSharePointContext(siteUrl);
            // Loading only the web's Id is the smallest read that shows the account has access.
            clientContext.Load(clientContext.Web, w => w.Id);
            clientContext.ExecuteQuery();
            UpdateThrottlingState(false);
            return true;
        }
        catch (Exception exception) when (exception is UnauthorizedAccessException
            || (exception as WebException)?.Response is HttpWebResponse { StatusCode: HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden })
        {
            // A refusal is caught by the exception filter ahead of the general handler, so it
            // spends no attempt and never reaches CanRetry.
            logger.Debug(exception, "Not authorised on {0}", siteUrl);
            return false;
        }
        catch (Exception exception)
        {
            if (CanRetry(siteUrl, exception, ref retryCount))
            {
                return IsAuthorised(siteUrl, retryCount);
            }

            throw Throw(exception);
        }
    }

    #endregion

    #region Sites and lists

    public WebCsom GetSiteDetails(string siteUrl, int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));

        try
        {
            using var clientContext = GetSharePointContext(siteUrl);
            var web = clientContext.Web;
            // Only Title is loaded, so the returned WebCsom carries nothing else.
            clientContext.Load(web, w => w.Title);
            clientContext.ExecuteQuery();
            UpdateThrottlingState(false);
            return new WebCsom { Title = web.Title };
        }
        catch (Exception exception)
        {
            if (CanRetry(siteUrl, exception, ref retryCount))
            {
                return GetSiteDetails(siteUrl, retryCount);
            }

            throw Throw(exception);
        }
    }

    /// <summary>
    /// Delegates to GetLists with the same flags and attempt count, and the retry handling is left
    /// to GetLists.
    /// </summary>
    public List<InternalSharePointList> ReadListProperties(string siteUrl, bool getAllFields, bool getSchemaXml, int retryCount = 0) =>
        GetLists(siteUrl, getAllFields, getSchemaXml, retryCount);

    public InternalSharePointList CreateSharePointList(string siteUrl, string listTitle, bool isHidden, int templateType, bool getAllFields, bool getSchemaXml, int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        ThrowIf.Argument.IsEmpty(listTitle, nameof(listTitle));

        try
        {
            using var clientContext = GetSharePointContext(siteUrl);
            var (site, web) = GetSiteAndWeb(clientContext);

            // The first ExecuteQuery creates the list. The list is then fetched again by title,
            // and that lookup goes out in the second round trip together with the hidden flag and
            // the property loads.
            clientContext.Web.Lists.Add(new ListCreationInformation { Title = listTitle, TemplateType = templateType });
            clientContext.ExecuteQuery();

            var list = clientContext.Web.Lists.GetByTitle(listTitle);
            // Hiding is queued with Update and is sent in the same request as the load below.
            if (isHidden)
            {
                list.Hidden = true;
                list.Update();
            }

            clientContext.Load(list, CsomExpressionHelper.CreateListLoadExpressions());
            clientContext.ExecuteQuery();
            UpdateThrottlingState(false);

            return SharePointHelper.BuildInternalSharePointList(list, getAllFields, getSchemaXml, site.Id, web.Id);
        }
        catch (Exception exception)
        {
            if (CanRetry(siteUrl, exception, ref retryCount))
            {
                return CreateSharePointList(siteUrl, listTitle, isHidden, templateType, getAllFields, getSchemaXml, retryCount);
            }

            throw Throw(exception);
        }
    }

    /// <summary>
    /// Writes the given values into the property bag of the list's root folder (where the export
    /// reads UniqueSourceRef, the source list a library came from) and returns the list as it is
    /// then.
    /// </summary>
    public InternalSharePointList UpdateListProperties(string siteUrl, SharePointDocumentLibrary libraryIdTitle, Guid listId, int retryCount, Dictionary<string, string> listProperties, bool getAllFields, bool getSchemaXml)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));

        try
        {
            using var clientContext = GetSharePointContext(siteUrl);
            var (site, web) = GetSiteAndWeb(clientContext);
            var list = clientContext.Web.Lists.GetById(listId);

            // A null or empty dictionary makes no write, and the list is only reloaded. Keys
            // already in the bag are overwritten, and other keys there are left as they are.
            if (listProperties != null && listProperties.Count > 0)
            {
                var rootFolder = list.RootFolder;
                foreach (var property in listProperties)
                {
                    rootFolder.Properties[property.Key] = property.Value;
                }

                rootFolder.Update();
                clientContext.ExecuteQuery();
                // libraryIdTitle is used only for this log line and may be null.
                logger.Debug("Updated {0} properties of library {1} ({2})", listProperties.Count, libraryIdTitle?.Name, listId);
            }

            // The reload runs after the property write has been sent, as its own round trip.
            clientContext.Load(list, CsomExpressionHelper.CreateListLoadExpressions());
            clientContext.ExecuteQuery();
            UpdateThrottlingState(false);

            return SharePointHelper.BuildInternalSharePointList(list, getAllFields, getSchemaXml, site.Id, web.Id);
        }
        catch (Exception exception)
        {
            if (CanRetry(siteUrl, exception, ref retryCount))
            {
                return UpdateListProperties(siteUrl, libraryIdTitle, listId, retryCount, listProperties, getAllFields, getSchemaXml);
            }

            throw Throw(exception);
        }
    }

    #endregion

    #region Folders and files

    /// <summary>
    /// A path below the web (as EnsureCorrectCsomPath builds from a library's last segment) made
    /// server-relative; a path already under the web's URL is kept.
    /// </summary>
    private static string ServerRelativePath(ClientContext clientContext, string path)
    {
        var web = clientContext.Web;
        // This costs one round trip on every call, just to learn the web's server-relative URL,
        // and CreateFolder and UploadFileChunk pay it before their own requests.
        clientContext.Load(web, w => w.ServerRelativeUrl);
        clientContext.ExecuteQuery();

        // A root web's URL "/" trims to an empty string, and then any path is returned as
        // normalised below.
        var webUrl = web.ServerRelativeUrl.TrimEnd('/');
        // Backslashes become slashes and all leading slashes collapse to one, so "Docs\A" and
        // "//Docs/A" both give "/Docs/A".
        path = "/" + path.Replace('\\', '/').TrimStart('/');
        // The prefix test ignores case and needs a slash after the web URL. For a web at
        // "/sites/a", "/Docs/A" becomes "/sites/a/Docs/A", while "/SITES/A/Docs/A" is kept as
        // given.
        return webUrl.Length == 0 || path.StartsWith(webUrl + "/", StringComparison.OrdinalIgnoreCase) ? path : webUrl + path;
    }

    /// <summary>
    /// The editor and author given by their site user ids; an id that is not a number leaves the
    /// field as SharePoint set it.
    /// </summary>
    private static void SetPrincipals(ListItem listItem, string userPrincipalIdEditor, string userPrincipalIdAuthor)
    {
        // An id that is null, empty or not a number is skipped. These writes are only queued on
        // the item, and in both callers they reach the server through the Update that
        // ApplyListItemMetadata issues and the ExecuteQuery after it.
        if (int.TryParse(userPrincipalIdEditor, out var editorId))
        {
            listItem["Editor"] = new FieldUserValue { LookupId = editorId };
        }

        if (int.TryParse(userPrincipalIdAuthor, out var authorId))
        {
            listItem["Author"] = new FieldUserValue { LookupId = authorId };
        }
    }

    /// <summary>
    /// Creates the folder and the folders above it that are missing; with a document or principals
    /// given, the folder's item gets the document's metadata and them.
    /// </summary>
    public FolderCsom CreateFolder(string siteUrl, string folderPathToCreate, InternalDocument document = null, string userPrincipalIdEditor = null, string userPrincipalIdAuthor = null, int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        ThrowIf.Argument.IsEmpty(folderPathToCreate, nameof(folderPathToCreate));

        try
        {
            using var clientContext = GetSharePointContext(siteUrl);
            // The path is made server-relative first, which takes its own round trip before the
            // folder is added.
            var folder = clientContext.Web.Folders.Add(ServerRelativePath(clientContext, folderPathToCreate));
            // The parent folder's id and the item id are loaded in the same request as the
            // creation, so building the result needs no further call.
            clientContext.Load(folder, f => f.UniqueId, f => f.ServerRelativeUrl, f => f.ServerRelativePath, f => f.ListItemAllFields.Id, f => f.ParentFolder.UniqueId);
            clientContext.ExecuteQuery();

            // Metadata is written only when there is something to write. With only principals
            // given, document is null and ApplyListItemMetadata still stamps the tool version. The
            // job and batch arguments are passed as null, so those two stamps are never written
            // here.
            if (document != null || userPrincipalIdEditor != null || userPrincipalIdAuthor != null)
            {
                // SetPrincipals has to run before ApplyListItemMetadata, because the Update that
                // ends that method carries these field values into the ExecuteQuery below.
                SetPrincipals(folder.ListItemAllFields, userPrincipalIdEditor, userPrincipalIdAuthor);
                ApplyListItemMetadata(document, null, null, folder.ListItemAllFields);
                clientContext.ExecuteQuery();
            }

            // Throttling state is cleared only after the last request has succeeded.
            UpdateThrottlingState(false);
            return new FolderCsom
            {
                UniqueId = folder.UniqueId,
                ParentFolderUniqueId = folder.ParentFolder.UniqueId,
                Id = folder.ListItemAllFields.Id,
                DecodedUrl = folder.ServerRelativePath.DecodedUrl,
                ServerRelativeUrl = folder.ServerRelativeUrl
            };
        }
        catch (Exception exception)
        {
            if (CanRetry(siteUrl, exception, ref retryCount))
            {
                return CreateFolder(siteUrl, folderPathToCreate, document, userPrincipalIdEditor, userPrincipalIdAuthor, retryCount);
            }

            throw Throw(exception);
        }
    }

    /// <summary>
    /// Uploads the stream as the file at the path (overwriting what is there), then stamps the
    /// document's metadata and the editor and author on its item. A retry starts the stream again:
    /// from its beginning when it can seek, otherwise from a stream the getter opens anew.
    /// </summary>
    public FileCsom UploadFileChunk(string siteUrl, InternalDocument document, Stream incomingStream, IDisposableSourceStream streamGetter, string fileAbsolutePath, Guid uploadId, string userPrincipalIdEditor, string userPrincipalIdAuthor, int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        ThrowIf.Argument.IsNull(incomingStream, nameof(incomingStream));
        ThrowIf.Argument.IsEmpty(fileAbsolutePath, nameof(fileAbsolutePath));

        try
        {
            using var clientContext = GetSharePointContext(siteUrl);
            var path = ServerRelativePath(clientContext, fileAbsolutePath);
            // Splits at the last slash: "/sites/a/Docs/f.txt" gives folder "/sites/a/Docs" and
            // name "f.txt". ServerRelativePath always returns a leading slash, so a top-level
            // "/f.txt" gives index 0 and the folder "/".
            var separator = path.LastIndexOf('/');
            var folder = clientContext.Web.GetFolderByServerRelativeUrl(separator <= 0 ? "/" : path.Substring(0, separator));
            // The whole stream is sent as the content of this one request, and Overwrite replaces
            // any file already at that URL.
            var file = folder.Files.Add(new FileCreationInformation { Url = path.Substring(separator + 1), ContentStream = incomingStream, Overwrite = true });
            clientContext.Load(file, f => f.UniqueId, f => f.Length, f => f.LinkingUrl, f => f.ServerRelativeUrl, f => f.ServerRelativePath, f => f.ListItemAllFields.Id);
            // This request sends the upload, and the metadata goes in a second request, so a
            // failure in the second request repeats the whole upload on retry.
            clientContext.ExecuteQuery();

            SetPrincipals(file.ListItemAllFields, userPrincipalIdEditor, userPrincipalIdAuthor);
            ApplyListItemMetadata(document, null, null, file.ListItemAllFields);
            clientContext.ExecuteQuery();
            UpdateThrottlingState(false);

            // uploadId is used only in this log line.
            logger.Trace("Uploaded {0} ({1} bytes, upload {2})", file.ServerRelativeUrl, file.Length, uploadId);
            return new FileCsom
            {
                Id = file.ListItemAllFields.Id,
                UniqueId = file.UniqueId,
                Length = file.Length,
                LinkingUrl = file.LinkingUrl,
                ServerRelativeUrl = file.ServerRelativeUrl,
                DecodedUrl = file.ServerRelativePath.DecodedUrl,
                Url = SharePointPathHelper.GetBaseUrl(siteUrl) + file.ServerRelativePath.DecodedUrl
            };
        }
        catch (Exception exception)
        {
            // When CanRetry returns true it has already raised retryCount. A false return throws
            // at once.
            if (!CanRetry(siteUrl, exception, ref retryCount))
            {
                throw Throw(exception);
            }

            // A seekable stream is rewound and reused, since the failed attempt may have read part
            // or all of it.
            if (incomingStream.CanSeek)
            {
                incomingStream.Position = 0;
                return UploadFileChunk(siteUrl, document, incomingStream, streamGetter, fileAbsolutePath, uploadId, userPrincipalIdEditor, userPrincipalIdAuthor, retryCount);
            }

            // A stream that cannot seek, with no getter to reopen it, is thrown at once even when
            // attempts remain.
            if (streamGetter == null)
            {
                throw Throw(exception);
            }

            // The length requested is the document's FileSize, or 0 when there is no document. The
            // reopened stream is disposed when the nested call returns or throws, and the stream
            // the caller passed in is never disposed here.
            using var reopened = streamGetter.Stream(document, 0, document?.FileSize ?? 0);
            return UploadFileChunk(siteUrl, document, reopened, streamGetter, fileAbsolutePath, uploadId, userPrincipalIdEditor, userPrincipalIdAuthor, retryCount);
        }
    }

    /// <summary>
    /// The content of the document's file (its StreamLocation, the file's server-relative URL).
    /// With a temporary file named, the content is written there and read back from it, so a large
    /// file is not held in memory; the caller removes the file.
    /// </summary>
    public Stream DownloadFileFromSharePoint(string siteUrl, InternalDocument document, UserType userType, string tempFile, int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        ThrowIf.Argument.IsNull(document, nameof(document));

        try
        {
            using var clientContext = GetSharePointContext(siteUrl);
            // StreamLocation is read as a decoded path, so it must hold literal characters: an
            // escaped "%20" would be looked up as those three characters.
            var file = clientContext.Web.GetFileByServerRelativePath(ResourcePath.FromDecodedUrl(document.StreamLocation));
            // The binary stream is a result that is filled only by the ExecuteQuery below.
            var content = file.OpenBinaryStream();
            clientContext.ExecuteQuery();
            UpdateThrottlingState(false);

            // Without a temporary file, the stream is handed to the caller as it came back.
            if (string.IsNullOrEmpty(tempFile))
            {
                return content.Value;
            }

            // File.Create truncates any file left by an earlier failed attempt, so a retry never
            // adds to partial content. The downloaded stream is disposed once it has been copied.
            using (var target = System.IO.File.Create(tempFile))
            using (content.Value)
            {
                content.Value.CopyTo(target);
            }

            // The file is opened read-only and shared for reading. The caller disposes the stream
            // and deletes the file.
            return new FileStream(tempFile, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
        catch (Exception exception)
        {
            if (CanRetry(siteUrl, exception, ref retryCount))
            {
                return DownloadFileFromSharePoint(siteUrl, document, userType, tempFile, retryCount);
            }

            // After the last attempt, the failure surfaces as a SharePointExporterException rather
            // than going through Throw.
            throw CreateExporterException(exception);
        }
    }

    #endregion

    #region Library walk

    /// <summary>
    /// Reads the library page by page (the export's batch size, every folder level). A scan reports
    /// each item as it is read; an export maps every item first, then hands the folders to the
    /// pre-process step and each item to the item step, so a retry after a failed page starts
    /// from the first page without handing anything twice.
    /// </summary>
    public void GetAllFilesFolders(GetAllLibraryItemsArgs getAllLibraryItemsArgs)
    {
        ThrowIf.Argument.IsNull(getAllLibraryItemsArgs, nameof(getAllLibraryItemsArgs));
        // An id that is not a Guid throws before the try block, so it is never retried.
        if (!Guid.TryParse(getAllLibraryItemsArgs.ListUniqueId, out var listId))
        {
            throw new SharePointExporterException("ListUniqueId is not a valid Guid");
        }

        // exported is local to this call. A retry starts a new call with a new list, so items
        // mapped before a failure are dropped along with the failed call.
        var exported = new List<InternalSharePointItem>();
        try
        {
            using var clientContext = GetSharePointContext(getAllLibraryItemsArgs.SiteUrl);
            var list = clientContext.Web.Lists.GetById(listId);
            var loadExpressions = getAllLibraryItemsArgs.IsEnvironmentScan
                ? CsomExpressionHelper.CreateListItemLoadExpressionsReport(ConfigurationResolver.Configuration)
                : CsomExpressionHelper.CreateListItemLoadExpressions(ConfigurationResolver.Configuration, getAllLibraryItemsArgs.CustomFields, getAllLibraryItemsArgs.IncludeDescriptionColumn);
            // A batch size of zero or less falls back to 500 rows per page.
            var rowLimit = getAllLibraryItemsArgs.BatchSizeExport > 0 ? getAllLibraryItemsArgs.BatchSizeExport : 500;
            attemptCount = 0;

            ListItemCollectionPosition position = null;
            do
            {
                // RecursiveAll returns files and folders from every level. Paging follows
                // ListItemCollectionPosition, which is null for the first page.
                var items = list.GetItems(new CamlQuery
                {
                    ViewXml = $"<View Scope='RecursiveAll'><RowLimit Paged='TRUE'>{rowLimit}</RowLimit></View>",
                    ListItemCollectionPosition = position
                });
                // Each page costs two round trips: the first fetches the page, and the second
                // loads the fields named by loadExpressions for every item in it.
                clientContext.Load(items);
                clientContext.ExecuteQuery();
                foreach (var item in items)
                {
                    clientContext.Load(item, loadExpressions);
                }

                clientContext.ExecuteQuery();
                UpdateThrottlingState(false);

                if (getAllLibraryItemsArgs.IsEnvironmentScan)
                {
                    // A scan reports each page as it arrives, and nothing is held back until the
                    // walk ends.
                    ScanListItems(getAllLibraryItemsArgs.UserId, getAllLibraryItemsArgs.Library, getAllLibraryItemsArgs.ProcessReportItem, getAllLibraryItemsArgs.UserContext, clientContext, list, items);
                }
                else
                {
                    // ProcessItemBatch receives exported and fills it for the hand-off after the
                    // loop.
                    ProcessItemBatch(listId, getAllLibraryItemsArgs.Statistics, clientContext, list, items, getAllLibraryItemsArgs.UserId, getAllLibraryItemsArgs.SharePointDocumentLibrary,
                        getAllLibraryItemsArgs.ListServerRelativeUrl, getAllLibraryItemsArgs.GoogleFolder, getAllLibraryItemsArgs.CustomFields, exported);
                }

                // The position is null after the last page. TestRead ends the walk after the first
                // page, whatever the position.
                position = items.ListItemCollectionPosition;
            }
            while (position != null && !getAllLibraryItemsArgs.TestRead);
        }
        catch (Exception exception)
        {
            // Runs first on every failure, including one that the description fallback then
            // handles.
            HandleInvalidOperationException(exception);

            // The description column is missing from some libraries; the walk is repeated without
            // it, without using up an attempt.
            if (getAllLibraryItemsArgs.IncludeDescriptionColumn && exception.Message.Contains("The expected property is missing from the payload"))
            {
                // The flag is cleared before recursing, so this branch cannot match again: the
                // fallback runs at most once per args object, and RetryCount stays as it was.
                getAllLibraryItemsArgs.IncludeDescriptionColumn = false;
                GetAllFilesFolders(getAllLibraryItemsArgs);
                return;
            }

            // The attempt count lives on the args object, so it carries across the recursive calls
            // and this method never resets it. An args object reused for a second walk starts with
            // the count the first walk left.
            if (getAllLibraryItemsArgs.RetryCount < ConfigurationResolver.RetryCount)
            {
                getAllLibraryItemsArgs.RetryCount++;
                if (exception is WebException webException)
                {
                    // Unlike the other callers, this one passes HandleWebException a set holding
                    // InternalServerError, together with the walk's statistics.
                    HandleWebException(getAllLibraryItemsArgs.SiteUrl, getAllLibraryItemsArgs.RetryCount, webException, new() { HttpStatusCode.InternalServerError }, null, getAllLibraryItemsArgs.Statistics);
                }

                // Returning right after the nested call stops this call from reaching the hand-off
                // below, because the nested call has already handed off its own complete list.
                GetAllFilesFolders(getAllLibraryItemsArgs);
                return;
            }

            throw CreateExporterException(exception);
        }

        // A scan has already reported everything during the walk, so there is nothing to hand off.
        if (getAllLibraryItemsArgs.IsEnvironmentScan)
        {
            return;
        }

        // Folders go to PreProcess first, as one list. Then every item, folders included, goes to
        // ProcessItem in the order it was read. Both delegates are optional.
        getAllLibraryItemsArgs.PreProcess?.Invoke(exported.Where(i => i.IsFolder).ToList());
        foreach (var item in exported)
        {
            getAllLibraryItemsArgs.ProcessItem?.Invoke(item);
        }
    }

    #endregion

    #region Permissions and sharing

    /// <summary>
    /// The destination item's access list: each principal with its roles, and whether the item has
    /// permissions of its own.
    /// </summary>
    public SharedWithDetail GetCurrentAcls(string siteUrl, Guid listUniqueId, int itemId, bool isFolder, int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));

        try
        {
            using var clientContext = GetSharePointContext(siteUrl);
            var item = clientContext.Web.Lists.GetById(listUniqueId).GetItemById(itemId);
            // The item is reached again through its folder or its file, so isFolder has to match
            // the item's kind.
            var securable = isFolder ? item.Folder.ListItemAllFields : item.File.ListItemAllFields;
            // Each assignment's member and role bindings are loaded with the assignments in one
            // request.
            clientContext.Load(securable, i => i.HasUniqueRoleAssignments, i => i.RoleAssignments.Include(ra => ra.Member, ra => ra.RoleDefinitionBindings));
            clientContext.ExecuteQuery();
            UpdateThrottlingState(false);

            var detail = new SharedWithDetail { DestinationHasUniquePermissions = securable.HasUniqueRoleAssignments };
            foreach (var assignment in securable.RoleAssignments)
            {
                // Any principal type other than a SharePoint group or a security group, users
                // included, is recorded as a user. Role definition ids are cast to RoleDefId
                // without a check, so an id with no named value is kept as its number.
                detail.AclItems.Add(new SharePointAclItem
                {
                    PrincipalLogin = assignment.Member.LoginName,
                    Scope = assignment.Member.PrincipalType switch
                    {
                        PrincipalType.SharePointGroup => AclItem.TypeGroup,
                        PrincipalType.SecurityGroup => AclItem.TypeSecurityGroup,
                        _ => AclItem.TypeUser
                    },
                    RoleDef = assignment.RoleDefinitionBindings.Select(r => (RoleDefId)r.Id).ToList()
                });
            }

            return detail;
        }
        catch (Exception exception)
        {
            if (CanRetry(siteUrl, exception, ref retryCount))
            {
                return GetCurrentAcls(siteUrl, listUniqueId, itemId, isFolder, retryCount);
            }

            throw Throw(exception);
        }
    }

    /// <summary>
    /// The sharing links the destination item has already, as access entries (id, scope and role
    /// as the export writes them), so that a rerun does not create them twice. A failure to read
    /// them is logged and leaves the list empty.
    /// </summary>
    private void GetExistingSharingLinks(string siteUrl, Guid listId, Guid listItemUniqueId, List<AclItem> sharingLinkPermissions, out List<AclItem> existingLinks, IOneDriveRest request)
    {
        // existingLinks is assigned before the try block, so the out value is set even when
        // reading fails. A failure partway through keeps the entries added up to that point.
        existingLinks = new List<AclItem>();
        try
        {
            using var clientContext = GetSharePointContext(siteUrl);
            var item = clientContext.Web.Lists.GetById(listId).GetItemByUniqueId(listItemUniqueId);
            // Only the file reference field is loaded, and its value is the item URL that the
            // sharing settings call takes.
            clientContext.Load(item, i => i[Constants.FILE_REF]);
            clientContext.ExecuteQuery();

            // Settings come back null on any platform other than SharePoint Online to SharePoint
            // Online, and when the helper yields no links the list stays empty. This call runs its
            // own retries, starting from 0, before any failure reaches the warning below.
            var settings = LoadObjectSharingSettings(clientContext, item[Constants.FILE_REF]?.ToString(), true, 0);
            var links = OneDriveHelper.BuildObjectSharingInformation(settings)?.SharingLinks ?? new List<SharingLinkInfo>();
            // Only active links are recorded.
            foreach (var link in links.Where(l => l.IsActive))
            {
                // Organization links, edit or view, get "default" as both scope and user. Any
                // other kind becomes a user-scoped entry whose user is the link kind's enum name.
                var isOrganization = link.LinkKind == SharingLinkKind.OrganizationEdit || link.LinkKind == SharingLinkKind.OrganizationView;
                // The role is taken from the first permission whose scope, role and user resolve
                // to this link's kind, and it is null when none does.
                existingLinks.Add(new AclItem
                {
                    PermissionId = link.ShareId.ToString(),
                    IsSharingLinkPermission = true,
                    WithLink = true,
                    Scope = isOrganization ? "default" : AclItem.TypeUser,
                    User = isOrganization ? "default" : link.LinkKind.ToString(),
                    Role = sharingLinkPermissions.FirstOrDefault(p => OneDriveHelper.ResolveLinkKind(p.Scope, p.Role, p.User) == link.LinkKind)?.Role
                });
            }
        }
        catch (Exception exception)
        {
            logger.Warn(exception, "Could not read the sharing links of item {0} in list {1}", listItemUniqueId, listId);
        }
    }

    #endregion
}
