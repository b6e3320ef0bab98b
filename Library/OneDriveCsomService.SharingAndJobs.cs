using MelveVia.Migrate.Migration.SharePoint;
using Microsoft.SharePoint.Client;
using static MelveVia.Migrate.Common.ThrowIf;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom;
using File = Microsoft.SharePoint.Client.File;

using NLog;
using System;
using System.Linq.Expressions;
using System.Net;

/// <summary>
/// Service to handle CSOM calls to OneDrive.
/// </summary>
internal sealed partial class OneDriveCsomService : ThrottlingRetryHandler, IOneDriveCsom
{
    #region Sharing Methods

    /// <summary>
    /// Share a SharePoint listItem or file.
    /// </summary>
    /// <param name="url">
    /// The url of the OneDrive where the listitem/file is located.
    /// </param>
    /// <param name="permissionId">
    /// The role value of the permission to grant.
    /// </param>
    /// <param name="domain">
    /// always SPUsers
    /// </param>
    /// <param name="objectUrl">
    /// The server relative url of the SharePoint listItem/file
    /// </param>
    /// <param name="groupId">
    /// The group identifier.
    /// </param>
    /// <param name="retryAttempt">
    /// The retry attempt. 1st time for succeeding, there is always a (-)retryAttempt value in it
    /// </param>
    public SharingResultCsom ShareObject(string url, string permissionId, string domain, string objectUrl, int groupId = 0, int retryAttempt = 0)
    {
        Argument.IsEmpty(url, nameof(url));
        Argument.IsEmpty(objectUrl, nameof(objectUrl));
        try
        {
            // A new context is made per attempt and disposed at the end of the block, so a retry
            // never reuses a context left over from a failed call.
            using var context = GetSharePointContext(url);

            var web = context.Web;
            // The web is loaded and executed first so that the share call runs against a context
            // whose Web has already been fetched.
            context.Load(web);
            context.ExecuteQuery();

            // Web.ShareObject only queues the request; nothing is sent until the ExecuteQuery
            // below, so the result object must be loaded before that call or its StatusCode and
            // ErrorMessage cannot be read.
            var result = Web.ShareObject(
                web.Context,
                objectUrl,
                domain,
                permissionId,
                groupId,
                false,
                false,
                false,
				string.Empty,
				string.Empty,
                false);

            web.Context.Load(result);
            web.Context.ExecuteQuery();
            // A successful round trip clears the throttling state; this happens only after both
            // queries have succeeded.
            UpdateThrottlingState(false);

            return new SharingResultCsom()
            {
                StatusCode = result.StatusCode.ToString(),
                ErrorMessage = result.ErrorMessage
            };
        }
        catch (Exception ex)
        {
            // HandleException runs on every failure, including the last one that is rethrown, so
            // its side effects happen once per attempt.
            HandleException(ex);
            // nb: see https://techcommunity.microsoft.com/t5/sharepoint-developer/powershell-script-sharepoint-authorization-failed-due-to-an/m-p/4033111#M3293
            // This is a bug by MS. Even if the folder id does not exist, it returns a 403 Forbidden. The file does exist, but not the folder!!
            if (retryAttempt < ConfigurationResolver.RetryCount)
            {
                retryAttempt++;
                // Only WebExceptions go through HandleWebException; other exception types skip it
                // and fall straight through to the next attempt.
                if (ex is WebException webEx)
                {
                    // Should throw if the file/folder was not found.
                    HandleWebException(
                        url,
                        retryAttempt,
                        webEx,
                        retryStatuses: [HttpStatusCode.Forbidden]);
                }

                // Each retry is a recursive call with the incremented counter, so the recursion
                // depth is bounded by ConfigurationResolver.RetryCount; with RetryCount 3 a call can
                // run at most four times in total before the inner exception is rethrown.
                return ShareObject(url, permissionId, domain, objectUrl, groupId, retryAttempt);
            }

            // Retries are exhausted here; the inner exception is thrown instead of the wrapper, so
            // callers see the underlying cause.
            throw GetInnerException(ex);
        }
    }

    /// <summary>
    /// Unshare a SharePoint listItem or file.
    /// </summary>
    /// <param name="url">
    /// The url of the OneDrive where the listitem/file is located.
    /// </param>
    /// <param name="objectUrl">
    /// The server relative url of the SharePoint listItem/file
    /// </param>
    /// <param name="retryAttempt">
    /// The retry attempt. 1st time for succeeding, there is always a (-)retryAttempt value in it
    /// </param>
    public SharingResultCsom UnShareObject(string url, string objectUrl, int retryAttempt = 0)
    {
        Argument.IsEmpty(url, nameof(url));
        Argument.IsEmpty(objectUrl, nameof(objectUrl));
        try
        {
            using var context = GetSharePointContext(url);
            var web = context.Web;
            context.Load(web);
            context.ExecuteQuery();

            // UnshareObject is queued only; the result must be loaded before ExecuteQuery for its
            // fields to be filled.
            var result = Web.UnshareObject(web.Context, objectUrl);
            web.Context.Load(result);
            web.Context.ExecuteQuery();
            UpdateThrottlingState(false);

            return new SharingResultCsom()
            {
                StatusCode = result.StatusCode.ToString(),
                ErrorMessage = result.ErrorMessage
            };
        }
        catch (Exception ex)
        {
            HandleException(ex);
            // nb: see https://techcommunity.microsoft.com/t5/sharepoint-developer/powershell-script-sharepoint-authorization-failed-due-to-an/m-p/4033111#M3293
            // This is a bug by MS. Even if the folder id does not exist, it returns a 403 Forbidden. The file does exist, but not the folder!!
            if (retryAttempt < ConfigurationResolver.RetryCount)
            {
                retryAttempt++;
                if (ex is WebException webEx)
                {
                    // Should throw if the file/folder was not found.
                    HandleWebException(
                        url,
                        retryAttempt,
                        webEx,
                        retryStatuses: [HttpStatusCode.Forbidden]);
                }

                // Same bounded recursive retry as ShareObject; a 403 is passed to
                // HandleWebException as a status to retry.
                return UnShareObject(url, objectUrl, retryAttempt);
            }

            throw GetInnerException(ex);
        }
    }

    /// <summary>
    /// Resets the role inheritance of a folder or file.
    /// Sets it to the same permissions as its parent.
    /// </summary>
    /// <param name="url">The url.</param>
    /// <param name="objectUrl">The server relative url of the file/folder.</param>
    /// <param name="isFolder">if set to <c>true</c> [is folder].</param>
    public void ResetRoleInheritance(string url, string objectUrl, bool isFolder)
    {
	    Argument.IsEmpty(url, nameof(url));
	    Argument.IsEmpty(objectUrl, nameof(objectUrl));

	    // Files and folders are fetched through different path lookups, so the caller's flag
	    // decides which lookup is used; a wrong flag fails the lookup rather than switching type.
	    if (isFolder)
	    {
		    ResetFolderRoleInheritance(url, objectUrl);
	    }
	    else
	    {
		    ResetFileRoleInheritance(url, objectUrl);
	    }
    }

    /// <summary>
    /// Resets the file inheritance.
    /// The Url can be encoded or non-encoded.
    /// </summary>
    /// <param name="url">The url.</param>
    /// <param name="objectUrl">The server relative url of the file.</param>
    /// <param name="retryAttempt">The retry attempt. 1st time for succeeding, there is always a (-)retryAttempt value in it</param>
    private void ResetFileRoleInheritance(string url, string objectUrl, int retryAttempt = 0)
    {
	    Argument.IsEmpty(url, nameof(url));
	    Argument.IsEmpty(objectUrl, nameof(objectUrl));

	    try
	    {
		    using var context = GetSharePointContext(url);
		    var web = context.Web;
            // FromDecodedUrl takes the decoded form of the path, so the path is built from the
            // decoded url rather than concatenated into a query.
            var resourceUrl = ResourcePath.FromDecodedUrl(objectUrl);
            var file = web.GetFileByServerRelativePath(resourceUrl);
			// HasUniqueRoleAssignments must be in this load, otherwise reading it below throws
			// because the property was not requested.
			context.Load(file, 
				x => x.UniqueId,
				x => x.ServerRelativeUrl,
				x => x.ListItemAllFields.Id,
				x => x.ListItemAllFields.HasUniqueRoleAssignments,
				x => x.ServerRelativePath
				);
			context.ExecuteQuery();

		    // Items already inheriting are left alone: no write is sent and throttling state is
		    // still cleared, so calling this twice for the same item is harmless.
		    if (!file.ListItemAllFields.HasUniqueRoleAssignments)
		    {
			    UpdateThrottlingState(false);
			    return;
		    }

		    // ResetRoleInheritance and Update are only queued; the permissions do not change until
		    // the second ExecuteQuery, which is why the trace is split into two parts around it.
		    file.ListItemAllFields.ResetRoleInheritance();
		    file.Update();
		    logger.Trace($"Finished ResetRoleInheritance (part I) for {objectUrl}.");
		    context.ExecuteQuery();
		    UpdateThrottlingState(false);
		    logger.Trace($"Finished ResetRoleInheritance (part II) for {objectUrl}.");
	    }
	    catch (Exception ex)
	    {
		    HandleException(ex);
		    if (retryAttempt < ConfigurationResolver.RetryCount)
		    {
			    retryAttempt++;
			    // Unlike sharing, no retry statuses are passed here, so HandleWebException applies
			    // its defaults for the reset calls.
			    if (ex is WebException webEx)
			    {
				    // Should throw if the file/folder was not found.
				    HandleWebException(
					    url,
					    retryAttempt,
					    webEx);
			    }

                // The recursive result is void, so an explicit return keeps the rethrow below from
                // running after a retry succeeds.
                ResetFileRoleInheritance(url, objectUrl, retryAttempt);
				return;
		    }

		    throw GetInnerException(ex);
	    }
    }

    /// <summary>
    /// Resets the folder inheritance.
    /// The Url can be encoded or non-encoded.
    /// </summary>
    /// <param name="url">The url.</param>
    /// <param name="objectUrl">The server relative url of the folder.</param>
    /// <param name="retryAttempt">The retry attempt. 1st time for succeeding, there is always a (-)retryAttempt value in it</param>
    private void ResetFolderRoleInheritance(string url, string objectUrl, int retryAttempt = 0)
    {
	    Argument.IsEmpty(url, nameof(url));
	    Argument.IsEmpty(objectUrl, nameof(objectUrl));

	    try
	    {
		    using var context = GetSharePointContext(url);
		    var web = context.Web;
            var resourceUrl = ResourcePath.FromDecodedUrl(objectUrl);
			var folder = web.GetFolderByServerRelativePath(resourceUrl);
			// Same load as for files; HasUniqueRoleAssignments is needed for the early exit below.
			context.Load(folder, 
				x => x.UniqueId,
				x => x.ServerRelativeUrl,
				x => x.ListItemAllFields.Id,
				x => x.ListItemAllFields.HasUniqueRoleAssignments,
				x => x.ServerRelativePath
				);
			context.ExecuteQuery();

		    // A folder that already inherits is skipped without a write; the reset is therefore
		    // safe to repeat.
		    if (!folder.ListItemAllFields.HasUniqueRoleAssignments)
		    {
				UpdateThrottlingState(false);
				return;
		    }

		    folder.ListItemAllFields.ResetRoleInheritance();
		    folder.Update();
		    logger.Trace($"Finished ResetRoleInheritance (part I) for {objectUrl}.");
		    context.ExecuteQuery();
		    UpdateThrottlingState(false);
		    logger.Trace($"Finished ResetRoleInheritance (part II) for {objectUrl}.");
	    }
	    catch (Exception ex)
	    {
		    HandleException(ex);
		    if (retryAttempt < ConfigurationResolver.RetryCount)
		    {
			    retryAttempt++;
			    if (ex is WebException webEx)
			    {
				    // Should throw if the file/folder was not found.
				    HandleWebException(
					    url,
					    retryAttempt,
					    webEx);
			    }

			    // Return after the recursive retry so the throw below is reached only when
			    // attempts run out.
			    ResetFolderRoleInheritance(url, objectUrl, retryAttempt);
			    return;
		    }

		    throw GetInnerException(ex);
	    }
    }

    #endregion Sharing Methods

    #region Provisioning Methods

    /// <summary>
    /// Runs the Provision Migration Containers (interal webcall).
    /// </summary>
    /// <param name="url">The site url. Normaly the host url for the tenant or the root of a TEAMSITE.</param>
    /// <returns>ProvisionedMigrationContainersInfo.</returns>
    /// <exception cref="System.ArgumentNullException">url</exception>
    public ProvisionedMigrationContainersInfoCsom ProvisionMigrationContainers(string url, int retryAttempt = 0)
    {
        Argument.IsEmpty(url, nameof(url));

        try
        {
            using var context = GetSharePointContext(url);
            // The container info is a client result whose Value is empty until ExecuteQuery has
            // run, so it is read only after that call.
            var result = context.Site.ProvisionMigrationContainers();
            context.ExecuteQuery();
            UpdateThrottlingState(false);

            // The encryption key from provisioning is handed back to the caller;
            // CreateMigrationJobEncrypted takes it back as a base64 string.
            return new ProvisionedMigrationContainersInfoCsom
            {
                DataContainerUri = result.Value.DataContainerUri,
                EncryptionKey = result.Value.EncryptionKey,
                MetadataContainerUri = result.Value.MetadataContainerUri
            };
        }
        catch (Exception ex)
        {
            HandleException(ex);
            if (retryAttempt < ConfigurationResolver.RetryCount)
            {
                retryAttempt++;
                if (ex is WebException webEx)
                {
                    // Should throw if the file/folder was not found.
                    HandleWebException(
                        url,
                        retryAttempt,
                        webEx);
                }

                return ProvisionMigrationContainers(url, retryAttempt);
            }

            throw GetInnerException(ex);
        }
    }

    /// <summary>
    /// Creates the migration job (Unencrypted/Internal webcall).
    /// </summary>
    /// <param name="url">The site url. Normaly the host url for the tenant or the root of a TEAMSITE.</param>
    /// <param name="jobId">The job identifier.</param>
    /// <param name="userOrGroupNames">Comma or semi-colon separated list of user or group names.</param>
    /// <param name="dataContainerUrl">The data container URL.</param>
    /// <returns>Guid.</returns>
    /// <exception cref="System.ArgumentNullException">
    /// url
    /// </exception>
    public Guid CreateMigrationJob(
        string url,
        Guid jobId,
        string userOrGroupNames,
        string dataContainerUrl,
        int retryAttempt = 0)
    {
        Argument.IsEmpty(url, nameof(url));

        try
        {
            using var context = GetSharePointContext(url);
            // The fourth argument, passed as null, is left unset for this call; the job id
            // returned comes from result.Value after execution.
            var result = context.Site.CreateMigrationJob(
                jobId,
                userOrGroupNames,
                dataContainerUrl,
                null);

            // This path does not call UpdateThrottlingState(false) after success, unlike the other
            // methods here.
            context.ExecuteQuery();
            return result.Value;
        }
        catch (Exception ex)
        {
            HandleException(ex);
            if (retryAttempt < ConfigurationResolver.RetryCount)
            {
                retryAttempt++;
                if (ex is WebException webEx)
                {
                    // Should throw if the file/folder was not found.
                    HandleWebException(
                        url,
                        retryAttempt,
                        webEx);
                }

                return CreateMigrationJob(url, jobId, userOrGroupNames, dataContainerUrl, retryAttempt);
            }

            throw GetInnerException(ex);
        }
    }

    /// <summary>
    /// Creates the migration job encrypted.
    /// </summary>
    /// <param name="url">The site url. Normaly the host url for the tenant or the root of a TEAMSITE.</param>
    /// <param name="jobId">The job identifier.</param>
    /// <param name="userOrGroupNames">Comma or semi-colon separated list of user or group names.</param>
    /// <param name="dataContainerUrl">The data container URL.</param>
    /// <param name="encryptionKey">he encryption key that is base 64 encoded string.</param>
    /// <returns>Guid.</returns>
    /// <exception cref="System.ArgumentNullException">
    /// url
    /// </exception>
    public Guid CreateMigrationJobEncrypted(
        string url,
        Guid jobId,
        string userOrGroupNames,
        string dataContainerUrl,
        string encryptionKey,
        int retryAttempt = 0)
    {
        Argument.IsEmpty(url, nameof(url));

        try
        {
            // A null or empty key leaves encryption as null, so the job is created without an
            // encryption option.
            EncryptionOption? encryption = null;
            if (!string.IsNullOrEmpty(encryptionKey))
            {
                // Convert.FromBase64String throws FormatException on a malformed key; that happens
                // inside the try, so a bad key is retried RetryCount times before it is rethrown.
                encryption = new EncryptionOption
                {
                    AES256CBCKey = Convert.FromBase64String(encryptionKey)
                };
            }

            // The key is decoded before the context is opened, so a bad key fails before any
            // network call is made.
            using var context = GetSharePointContext(url);
            var result = context.Site.CreateMigrationJobEncrypted(
                jobId,
                userOrGroupNames,
                dataContainerUrl,
                null,
                encryption);

            context.ExecuteQuery();
            UpdateThrottlingState(false);
            return result.Value;
        }
        catch (Exception ex)
        {
            HandleException(ex);
            if (retryAttempt < ConfigurationResolver.RetryCount)
            {
                retryAttempt++;
                if (ex is WebException webEx)
                {
                    // Should throw if the file/folder was not found.
                    HandleWebException(
                        url,
                        retryAttempt,
                        webEx);
                }

                // Every retry decodes the key again and opens a new context; each attempt is
                // self-contained.
                return CreateMigrationJobEncrypted(url, jobId, userOrGroupNames, dataContainerUrl, encryptionKey, retryAttempt);
            }

            throw GetInnerException(ex);
        }
    }

    /// <summary>
    /// Gets the ID of the OneDrive Site.
    /// </summary>
    /// <param name="url">The OneDrive Site Url.</param>
    /// <param name="retryAttempt">The retry attempt. 1st time for succeeding, there is always a (-)retryAttempt value in it.</param>
    /// <returns>The OneDrive Site Id</returns>
    public string GetSiteIdByUrl(string url, int retryAttempt = 0)
    {
        Argument.IsEmpty(url, nameof(url));

        try
        {
	        using var context = GetSharePointContext(url);
            // Only Id is requested, which keeps the round trip small; reading any other Site
            // property would throw.
            context.Load(context.Site, 
				x => x.Id);

            context.ExecuteQuery();
            UpdateThrottlingState(false);
            
            // The Guid is returned in its default "D" format, for example
            // 00000000-0000-0000-0000-000000000000 in shape, with hyphens and no braces.
            return context.Site.Id.ToString();
        }
        catch (Exception ex)
        {
            HandleException(ex);
            if (retryAttempt < ConfigurationResolver.RetryCount)
            {
                retryAttempt++;
                if (ex is WebException webEx)
                {
                    // Should throw if the file/folder was not found.
                    HandleWebException(
                        url,
                        retryAttempt,
                        webEx);
                }

                return GetSiteIdByUrl(url, retryAttempt);
            }

            throw GetInnerException(ex);
        }
    }

    #endregion Provisioning Methods
}
