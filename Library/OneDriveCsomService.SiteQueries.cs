/*
 * Wraps SharePoint client object model calls that a migration uses to read sharing settings, check
 * admin rights, look up profiles, lists, users, groups and folder counts, start async export jobs,
 * and stamp tracking fields onto migrated items. Each public query opens its own ClientContext
 * from a URL, queues loads, runs one or more ExecuteQuery round trips and calls
 * UpdateThrottlingState(false) on success. Failures follow one pattern: CheckForTermination first,
 * then a recursive call with retryCount incremented while it is below
 * ConfigurationResolver.RetryCount, passing only WebExceptions to HandleWebException. Once retries
 * run out, the exception returned by HandleThrownException is thrown. ApplyListItemMetadata only
 * queues field changes and leaves the round trip to its caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Security;

using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.DocumentSet;
using Microsoft.SharePoint.Client.Taxonomy;
using Microsoft.SharePoint.Client.UserProfiles;

using NLog;

using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Logging;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom;
using MelveVia.Migrate.Migration.Report;
using Microsoft.SharePoint.Client.Search.Query;
using MelveVia.Migrate.Migration.SharePoint;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.Common.Exceptions;
using MelveVia.Migrate.Migration.Microsoft.Models;
using Microsoft.SharePoint.Client.Utilities;
using ObjectSharingSettings = global::Microsoft.SharePoint.Client.ObjectSharingSettings;
using SharePointItemNotFoundException = global::MelveVia.Migrate.Migration.SharePoint.Common.SharePointItemNotFoundException;

internal sealed partial class OneDriveCsomService : ThrottlingRetryHandler, IOneDriveCsom
{
	#region Interface methods

	#region Common

	/// <summary>
	/// Uses the caller's context rather than opening one, so it neither disposes it nor changes its
	/// URL, and every retry reuses that same context.
	/// </summary>
	private ObjectSharingSettings LoadObjectSharingSettings(ClientContext clientContext, string webUrl, bool retrieveUniquePermissions, int retryCount)
	{
		// Any platform other than SharePoint Online to SharePoint Online gets null, so callers
		// must handle a null result.
		if (ConfigurationResolver.Configuration.MigrationPlatform != MigrationPlatformExport.SharepointOnlineSharepointOnline)
			return null;

		try
		{
#pragma warning disable SP0005
			// The URL is escaped before the server call, so characters such as spaces reach the
			// server percent-encoded while the trace keeps both forms.
			string encodedUrl = Uri.EscapeUriString(webUrl);
#pragma warning restore SP0005
			logger.Trace("Trying to download: {0}. Encoded: {1}. Flag: {2}.", webUrl, encodedUrl, retrieveUniquePermissions);

#pragma warning disable SP0006
			var objSharingSettings = Microsoft.SharePoint.Client.Web.GetObjectSharingSettings(clientContext, encodedUrl, 0, retrieveUniquePermissions);
#pragma warning restore SP0006

			// Only these three property paths are requested, so other members of the returned
			// settings are not populated after ExecuteQuery.
			clientContext.Load(objSharingSettings, 
				r => r.ObjectSharingInformation, 
				r => r.ObjectSharingInformation.SharedWithUsersCollection,
				r => r.SharingPermissions);
			clientContext.ExecuteQuery();
			UpdateThrottlingState(false);

			return objSharingSettings;
		}
		catch (Exception exception)
		{
			CheckForTermination(exception);

			var serverException = exception as ServerException;
			// A server-side ArgumentException with a message is treated as a missing item and
			// rethrown at once as SharePointItemNotFoundException, with no retry.
			if (serverException != null && !string.IsNullOrEmpty(serverException.Message) &&
				serverException.ServerErrorTypeName.Equals("System.ArgumentException"))
			{
				throw new SharePointItemNotFoundException(serverException.Message, serverException);
			}

			// retryCount starts at 0, so with RetryCount 3 the call runs at most four times: 0, 1
			// and 2 each retry, and at 3 the check fails and the exception is thrown.
			if (retryCount < ConfigurationResolver.RetryCount)
			{
				retryCount++;
				var webException = exception as WebException;
				if (webException != null)
				{
					// Non-web exceptions retry immediately with no handling; here the context's
					// own URL, not webUrl, is reported.
					HandleWebException(clientContext.Url, retryCount, webException, null, null, null);
				}
				return LoadObjectSharingSettings(clientContext, webUrl, retrieveUniquePermissions, retryCount);
			}

			// HandleThrownException returns the exception to raise, and this line throws it.
			throw HandleThrownException(exception);
		}
	}

	/// <summary>
	/// Online, the flag comes straight from the loaded current user. On-premises, it is read from
	/// the IsSiteAdmin field of the root web's user information list item with the user's Id, which
	/// costs a second round trip.
	/// </summary>
	public bool IsSiteAdmin(string webUrl, int retryCount = 0)
	{
		ThrowIf.Argument.IsEmpty(webUrl, nameof(webUrl));

		try
		{
			using (var clientContext = GetSharePointContext(webUrl))
			{
				var currentUser = clientContext.Web.CurrentUser;
				clientContext.Load(currentUser);
				clientContext.ExecuteQuery();
				if (!ConfigurationResolver.IsSharePointOnPremise)
				{
					UpdateThrottlingState(false);
					return currentUser.IsSiteAdmin;
				}
				else
				{
					var user = clientContext.Site.RootWeb.SiteUserInfoList.GetItemById(currentUser.Id);
					clientContext.Load(user);
					clientContext.ExecuteQuery();
					UpdateThrottlingState(false);
					// The field value is cast directly to bool after the second query.
					return (bool)user["IsSiteAdmin"];
				}
			}
		}
		catch (Exception exception)
		{
			CheckForTermination(exception);

			if (retryCount < ConfigurationResolver.RetryCount)
			{
				retryCount++;
				var webException = exception as WebException;
				if (webException != null)
				{
					var webResponse = webException.Response as HttpWebResponse;
					// A 401 response stops retrying and becomes UnauthorizedAccessException naming
					// the configured admin account and the URL. This check sits inside the retry
					// branch, so a 401 on the last allowed attempt goes to HandleThrownException
					// instead.
					if (webResponse != null && webResponse.StatusCode == HttpStatusCode.Unauthorized)
					{
						throw new UnauthorizedAccessException($"The account {ConfigurationResolver.AdminUserName} needs site admin permission on {webUrl}.");
					}
					HandleWebException(webUrl, retryCount, webException, null, null, null);
				}
				return IsSiteAdmin(webUrl, retryCount);
			}

			throw HandleThrownException(exception);
		}
	}

	/// <summary>
	/// Queues migration tracking values onto a list item and calls Update. Nothing is sent until
	/// the caller runs ExecuteQuery on the item's context. A null listItem is logged and left
	/// untouched. A null internalDocument skips all document fields, but the version, job and batch
	/// fields are still written.
	/// </summary>
	private void ApplyListItemMetadata(InternalDocument internalDocument, string jobGuid, string batchId, ListItem listItem)
	{
		if (listItem == null)
		{
			logger.Trace("ListItem property is null InternalDocumentId '{0}'.", internalDocument?.Id);
			return;
		}

		if (internalDocument != null)
		{
			if (ConfigurationResolver.Configuration.SharePointPreserveFileCreatedModifiedDates)
			{
				// EpochTime marks an unknown date, so such dates are not written and the item
				// keeps whatever value the server gives it.
				if (internalDocument.Created != DateTimeUtility.EpochTime)
				{
					listItem[PseudoPropertyNames.CreatedDateTimeProperty] = internalDocument.Created;
				}
				if (internalDocument.LastModified != DateTimeUtility.EpochTime)
				{
					listItem[PseudoPropertyNames.ModifiedDateTimeProperty] = internalDocument.LastModified;
				}
			}

			if (internalDocument.IsOneNoteNotebook)
			{
				listItem[PseudoPropertyNames.ContentTypeProperty] = ConstValue.OneNoteNotebookContentType;
			}

			// For these two stream types the original location is written only for files, not
			// folders. The else branch is the exact complement, so every other stream type writes
			// it for files and folders alike.
			if (internalDocument.StreamType == DocumentLocationType.SharePointOnPremisesGoogleDoc ||
				internalDocument.StreamType == DocumentLocationType.AmazonDrive)
			{
				if (!internalDocument.IsFolder)
				{
					listItem[PseudoPropertyNames.OriginalLocationProperty] = internalDocument.OriginalLocation;
				}
			}
			else if (!(internalDocument.StreamType == DocumentLocationType.SharePointOnPremisesGoogleDoc ||
					   internalDocument.StreamType == DocumentLocationType.AmazonDrive))
			{
				listItem[PseudoPropertyNames.OriginalLocationProperty] = internalDocument.OriginalLocation;
			}

			// The hash is written even when it is null or empty, unlike description and title
			// below.
			listItem[PseudoPropertyNames.HashProperty] = internalDocument.Hash;

			// Add Description if we have one.
			if (!string.IsNullOrEmpty(internalDocument.Description))
			{
				listItem[PseudoPropertyNames.DescriptionProperty] = internalDocument.Description;
			}

			// Add Title if we have one.
			if (!string.IsNullOrEmpty(internalDocument.Title))
			{
				listItem[PseudoPropertyNames.TitleProperty] = internalDocument.Title;
			}
		}

		// The application version is stamped on every item, with or without a document.
		listItem[PseudoPropertyNames.CodeBaseVersionProperty] = VersionHelper.GetAppVersionString();

		if (!string.IsNullOrEmpty(jobGuid))
		{
			listItem[PseudoPropertyNames.JobGuidProperty] = jobGuid;
		}

		if (!string.IsNullOrEmpty(batchId))
		{
			listItem[PseudoPropertyNames.BatchIdProperty] = batchId;
		}

		listItem.Update();
	}

	#endregion

	#region OneDrive

	/// <summary>
	/// Looks up the user profile for the account name in director and maps it with
	/// BuildPersonProperties. Only account name, display name, profile properties and personal URL
	/// are loaded, so the builder sees nothing else.
	/// </summary>
	public PersonPropertiesCsom GetOneDrive(string webUrl, string director, int retryCount = 0)
	{
		ThrowIf.Argument.IsEmpty(webUrl, nameof(webUrl));
		ThrowIf.Argument.IsEmpty(director, nameof(director));

		try
		{
			using (var clientContext = GetSharePointContext(webUrl))
			{
				var peopleManager = new PeopleManager(clientContext);
				var person = peopleManager.GetPropertiesFor(director);

				clientContext.Load(person,
					r => r.AccountName,
					r => r.DisplayName,
					r => r.UserProfileProperties,
					r => r.PersonalUrl);
				clientContext.ExecuteQuery();
				UpdateThrottlingState(false);

				// ServerObjectIsNull is nullable. Only an explicit true means no profile exists
				// and yields null, while a missing value is treated as a found profile.
				if (person.ServerObjectIsNull != null && person.ServerObjectIsNull.Value)
				{
					return null;
				}

				return SharePointHelper.BuildPersonProperties(person);
			}
		}
		catch (Exception exception)
		{
			CheckForTermination(exception);

			if (retryCount < ConfigurationResolver.RetryCount)
			{
				retryCount++;
				var webException = exception as WebException;
				if (webException != null)
				{
					HandleWebException(webUrl, retryCount, webException, null, null, null);
				}
				return GetOneDrive(webUrl, director, retryCount);
			}

			throw HandleThrownException(exception);
		}
	}

	#endregion


	#region Query List Discovery

	public InternalSharePointList GetListByTitle(string webUrl, string listTitle, bool includeDataRowsCount, bool includeGuestUsers, int retryCount = 0)
	{
		ThrowIf.Argument.IsEmpty(webUrl, nameof(webUrl));
		ThrowIf.Argument.IsEmpty(listTitle, nameof(listTitle));

		try
		{
			using (var clientContext = GetSharePointContext(webUrl))
			{
				(var site, var web) = GetSiteAndWeb(clientContext);

				var lists = web.Lists;
				// All lists of the web come back in one round trip, shaped by the shared load
				// expressions. The site and web Ids from GetSiteAndWeb are then passed to the
				// builder with the row-count and guest-user flags.
				clientContext.Load(lists, CsomExpressionHelper.CreateListCollectionLoadExpressions());
				clientContext.ExecuteQuery();
				UpdateThrottlingState(false);

				// The match is on the internal name (the last segment of the list's root folder
				// URL), not the display title, and is case-sensitive.
				// Every list in the web is loaded and built before filtering, and null is returned
				// when none match.
				return SharePointHelper.BuildInternalSharePointLists(lists.ToList(), includeDataRowsCount, includeGuestUsers, site.Id, web.Id).FirstOrDefault(l => l.ServerRelativeUrl?.Split('/').Last() == listTitle);
			}
		}
		catch (Exception exception)
		{
			CheckForTermination(exception);

			if (retryCount < ConfigurationResolver.RetryCount)
			{
				retryCount++;
				var webException = exception as WebException;
				if (webException != null)
				{
					HandleWebException(webUrl, retryCount, webException, null, null, null);
				}
				return GetListByTitle(webUrl, listTitle, includeDataRowsCount, includeGuestUsers, retryCount);
			}

			throw HandleThrownException(exception);
		}
	}

	#endregion

	#region Async Site-Level Export

	/// <summary>
	/// Starts a server-side async read job over the given source URLs and returns its job id right
	/// away, without waiting for the job to finish. Nothing here checks jobSourceUrls, which are
	/// passed as given.
	/// </summary>
	public Guid CreateSpAsyncReadJobWithMultiUrl(string siteUrl, string[] jobSourceUrls, AsyncReadOptionsCsom asyncReadOptions, string batchIdPath, string aes256CbcKey, int retryCount = 0)
	{
		ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
		ThrowIf.Argument.IsNull(asyncReadOptions, nameof(asyncReadOptions));

		try
		{
			EncryptionOption encryptionOption = null;

			// A null or empty key means no encryption option. Otherwise the key is base64-decoded
			// to raw bytes, and a malformed key throws FormatException inside the try, so it goes
			// through the same retries as server errors.
			if (!string.IsNullOrEmpty(aes256CbcKey))
			{
				encryptionOption = new EncryptionOption
				{
					AES256CBCKey = Convert.FromBase64String(aes256CbcKey)
				};
			}

			var asyncReadOptionsRequest = new AsyncReadOptions
			{
				IncludeDirectDescendantsOnly = asyncReadOptions.IncludeDirectDescendantsOnly,
				IncludeExtendedMetadata = asyncReadOptions.IncludeExtendedMetadata,
				IncludeSecurity = asyncReadOptions.IncludeSecurity,
				IncludeVersions = asyncReadOptions.IncludeVersions,
				IncludePermission = asyncReadOptions.IncludePermission
			};

			// The change token is set only when present, otherwise the request keeps its default.
			if (!string.IsNullOrEmpty(asyncReadOptions.StartChangeToken))
			{
				asyncReadOptionsRequest.StartChangeToken = asyncReadOptions.StartChangeToken;
			}

			using (var clientContext = GetSharePointContext(siteUrl))
			{
				var readJob = clientContext.Site.CreateSPAsyncReadJobWithMultiUrl(jobSourceUrls, asyncReadOptionsRequest, encryptionOption, batchIdPath, null);
				clientContext.ExecuteQuery();
				UpdateThrottlingState(false);
				// The job result's Value is filled only by the ExecuteQuery above, so JobId must
				// be read after it.
				return readJob.Value.JobId;
			}
		}
		catch (Exception exception)
		{
			CheckForTermination(exception);

			if (retryCount < ConfigurationResolver.RetryCount)
			{
				retryCount++;
				var webException = exception as WebException;
				if (webException != null)
				{
					HandleWebException(siteUrl, retryCount, webException, null, null, null);
				}
				return CreateSpAsyncReadJobWithMultiUrl(siteUrl, jobSourceUrls, asyncReadOptions, batchIdPath, aes256CbcKey, retryCount);
			}

			throw HandleThrownException(exception);
		}
	}

	#endregion

	#region Total File Count of a document ID enabled folder

	/// <summary>
	/// The count is stored as a lookup-typed field on the folder's list item, and its LookupId is
	/// returned as the number. For example, a lookup with LookupId 42 yields
	/// SmTotalFileCount(folderUrl, 42).
	/// </summary>
	public SmTotalFileCount GetSmTotalFileCounts(string webUrl, string folderUrl, int retryCount = 0)
	{
		logger.Trace("webUrl: '{0}', folderUrl: '{1}'", webUrl, folderUrl);

		ThrowIf.Argument.IsEmpty(webUrl, nameof(webUrl));
		ThrowIf.Argument.IsEmpty(folderUrl, nameof(folderUrl));

		try
		{
			using (var clientContext = GetSharePointContext(webUrl))
			{
				clientContext.Load(clientContext.Web);
				var targetFolder = clientContext.Web.GetFolderByServerRelativeUrl(folderUrl);
				clientContext.Load(targetFolder, f => f.ListItemAllFields[PseudoPropertyNames.FileCountSmProperty], f => f.ServerRelativeUrl);
				clientContext.ExecuteQuery();
				UpdateThrottlingState(false);

				// Two cases fail: the field is absent from the loaded values, or it is present but
				// not a FieldLookupValue, for example null. Both exceptions are thrown inside the
				// try, so they are retried like any other failure before HandleThrownException is
				// reached.
				if (!targetFolder.ListItemAllFields.FieldValues.ContainsKey(PseudoPropertyNames.FileCountSmProperty))
				{
					throw new Exception("FeatureW Document Id is not enabled on the folder. SmTotaleFileCount filed does not exists.");
				}
				if (!(targetFolder.ListItemAllFields[PseudoPropertyNames.FileCountSmProperty] is FieldLookupValue smTotalFileCount))
				{
					throw new Exception("FeatureW FileCount does not available on the folder, it could be populated yet.");
				}
				// The placeholders are given in swapped order, so the count prints before the
				// folder URL.
				logger.Trace("FeatureW SmTotalFileCount {1} on the folder {0}", targetFolder.ServerRelativeUrl, smTotalFileCount.LookupId);
				return new SmTotalFileCount(targetFolder.ServerRelativeUrl, smTotalFileCount.LookupId);
			}
		}
		catch (Exception exception)
		{
			CheckForTermination(exception);

			if (retryCount < ConfigurationResolver.RetryCount)
			{
				retryCount++;
				var webException = exception as WebException;
				if (webException != null)
				{
					HandleWebException(webUrl, retryCount, webException, null, null, null);
				}
				return GetSmTotalFileCounts(webUrl, folderUrl, retryCount);
			}

			throw HandleThrownException(exception);
		}
	}

	#endregion

	#region Pre Migration Report

	public List<UserCsom> GetSiteUsers(string siteUrl, int retryCount = 0)
	{
		ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));

		try
		{
			using (var clientContext = GetSharePointContext(siteUrl))
			{
				List<UserCsom> results = null;
				// An empty CamlQuery puts no filter on the site's user information list. Every
				// returned row is turned into a UserCsom by BuildUserCsom.
				var listItemCollection = clientContext.Web.SiteUserInfoList.GetItems(
					new CamlQuery());

				clientContext.Load(listItemCollection);
				clientContext.ExecuteQuery();
				UpdateThrottlingState(false);

				// The result list is built only after the query succeeds, so a failure never
				// returns a partial list.
				results = new List<UserCsom>();
				listItemCollection.ToList().ForEach(r =>
				{
					results.Add(SharePointHelper.BuildUserCsom(r));
				});

				return results;
			}
		}
		catch (Exception exception)
		{
			CheckForTermination(exception);

			if (retryCount < ConfigurationResolver.RetryCount)
			{
				retryCount++;
				var webException = exception as WebException;
				if (webException != null)
				{
					HandleWebException(siteUrl, retryCount, webException, null, null, null);
				}
				return GetSiteUsers(siteUrl, retryCount);
			}

			throw HandleThrownException(exception);
		}
	}

	public List<GroupCsom> GetSiteSharePointGroups(string siteUrl, int retryCount = 0)
	{
		ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));

		try
		{
			using (var clientContext = GetSharePointContext(siteUrl))
			{
				List<GroupCsom> results = null;

				// SiteGroups holds the groups of the whole site collection, not just this web's.
				// Each group is mapped with BuildInternalGroup after one round trip.
				Microsoft.SharePoint.Client.GroupCollection groupCollection = clientContext.Web.SiteGroups;

				clientContext.Load(groupCollection);
				clientContext.ExecuteQuery();
				UpdateThrottlingState(false);

				results = new List<GroupCsom>();
				groupCollection.ToList().ForEach(g =>
				{
					results.Add(SharePointHelper.BuildInternalGroup(g));
				});

				return results;
			}
		}
		catch (Exception exception)
		{
			CheckForTermination(exception);

			if (retryCount < ConfigurationResolver.RetryCount)
			{
				retryCount++;
				var webException = exception as WebException;
				if (webException != null)
				{
					HandleWebException(siteUrl, retryCount, webException, null, null, null);
				}
				return GetSiteSharePointGroups(siteUrl, retryCount);
			}

			throw HandleThrownException(exception);
		}
	}

	#endregion

	#endregion
}
