/*
 * Runs the SharePoint client-object-model calls behind a migration: it reads a library's
 * identifiers into a migration configuration, starts async read jobs, provisions a migration
 * queue, writes list items in bulk, pages through list items and collects job progress logs. Each
 * call opens its own client context for the given site and sends its queued work with
 * ExecuteQuery. On failure, the methods that take a retry count log the error and then retry by
 * calling themselves with the count raised by one. When the count reaches
 * ConfigurationResolver.RetryCount, they wrap the exception and throw it instead. Web exceptions
 * go through HandleWebException before each retry. Several methods clear the throttling state with
 * UpdateThrottlingState(false) once a call succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom;
using MelveVia.Migrate.Migration.SharePoint;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi;
using Microsoft.SharePoint.Client;
using NLog;
using System.Diagnostics;
using InternalCore = MelveVia.Migrate.Migration.Core;
using Models = MelveVia.Migrate.Migration.Microsoft.Models;

internal sealed partial class OneDriveCsomService : ThrottlingRetryHandler, IOneDriveCsom
{
    /// <summary>
    /// libraryId is passed to GetByTitle, so the list is looked up by its title, not by a Guid.
    /// </summary>
    public IMigrationApiConfiguration GetMigrationApiConfiguration(string subSite, string libraryId, int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(subSite, nameof(subSite));
        ThrowIf.Argument.IsEmpty(libraryId, nameof(libraryId));
        try
        {
            var configuration = new MigrationApiConfiguration(subSite);
            using var ctx = GetSharePointContext(subSite);
            var list = ctx.Web.Lists.GetByTitle(libraryId);
            ctx.Load(list, l => l.RootFolder);
            // The root folder is loaded in its own round trip so the rootFolder reference exists
            // before the second batch loads its UniqueId and its parent folder's UniqueId.
            ctx.ExecuteQuery();
            var rootFolder = list.RootFolder;

            ctx.Load(ctx.Site, s => s.Id);
            ctx.Load(ctx.Web, w => w.Id);
            ctx.Load(list, l => l.Id);
            ctx.Load(rootFolder, f => f.UniqueId);
            ctx.Load(rootFolder, f => f.ParentFolder.UniqueId);
            ctx.ExecuteQuery();
            UpdateThrottlingState(false);
            // ParentSite is joined to the root folder's server-relative URL; if RootFolder were
            // null, string concatenation would leave just ParentSite.
            configuration.ListUrl = configuration.ParentSite + list.RootFolder?.ServerRelativeUrl;
            configuration.ListServerRelativePath = list.RootFolder?.ServerRelativeUrl;
            configuration.ListId = list.Id;
            configuration.WebId = ctx.Web.Id;
            configuration.RootFolderId = rootFolder.UniqueId;
            configuration.RootFolderParentId = rootFolder.ParentFolder.UniqueId;
            configuration.SiteId = ctx.Site.Id;
            // For a server-relative URL of "/sites/a/Shared Documents", Split gives "", "sites",
            // "a" and "Shared Documents", so the last segment is "Shared Documents".
            configuration.ListServerRelativePathLastSegment = list.RootFolder?.ServerRelativeUrl?.Split('/').Last();
            return configuration;
        }
        catch (Exception ex)
        {
            LogError(ex);
            // retryCount starts at 0, so with a RetryCount of 3 the method runs at most four times
            // (counts 0, 1, 2, 3) before throwing. Only web exceptions go through
            // HandleWebException here; other failures retry at once.
            if (retryCount < ConfigurationResolver.RetryCount)
            {
                retryCount++;
                if (ex is System.Net.WebException webException)
                {
                    HandleWebException(subSite, retryCount, webException, null, null, null);
                }
                return GetMigrationApiConfiguration(subSite, libraryId, retryCount);
            }
            throw WrapException(ex);
        }
    }

    /// <summary>
    /// Copies the caller's options into a CSOM AsyncReadOptions, optionally adds an AES key, and
    /// starts an async read job for spUrl, returning its job id.
    /// </summary>
    public Guid CreateSpReadJobStartChangeToken(string subSite, string spUrl,
        AsyncReadOptionsCsom options, string token, string key,
        int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(subSite, nameof(subSite));
        try
        {
            // Instantiate our AsyncReadOptions object
            var readOptions = new AsyncReadOptions
            {
                IncludeDirectDescendantsOnly = options.IncludeDirectDescendantsOnly,
                IncludeExtendedMetadata = options.IncludeExtendedMetadata,
                IncludeSecurity = options.IncludeSecurity,
                IncludeVersions = options.IncludeVersions,
                StartChangeToken = options.StartChangeToken,
                IncludePermission = options.IncludePermission
            };

            EncryptionOption? encryptionOption = null;
            // A null or empty key means no encryption option is sent. The key must be Base64; if
            // it is not, FormatException goes to the catch below like any other failure.
            if (!string.IsNullOrEmpty(key))
            {
                // Instantiate our EncryptionOption object and configure it with the appropriate key.
                encryptionOption = new EncryptionOption()
                {
                    AES256CBCKey = Convert.FromBase64String(key)
                };
            }

            // Instantiate our service.
            using var ctx = GetSharePointContext(subSite);
            var result = ctx.Site.CreateSPAsyncReadJob(spUrl, readOptions, encryptionOption, token, null);
            ctx.ExecuteQuery();
            var jobId = result.Value.JobId;
            // An empty job id is turned into a MigrationApiJobException so the catch treats it
            // like an API job failure and retries with a delay.
            if (jobId.Equals(Guid.Empty))
            {
                throw new MigrationApiJobException(
                    "Job does not appear to actually have been started, no job id was returned by api. Site url - " +
                    subSite);
            }
            return jobId;
        }
        catch (Exception ex)
        {
            LogError(ex);
            if (retryCount < ConfigurationResolver.RetryCount)
            {
                retryCount++;

                if (ex is System.Net.WebException webException)
                {
                    HandleWebException(subSite, retryCount, webException, null, null, null);
                }
                else if (ex is MigrationApiJobException migrationApiJobException)
                {
                    // Too many inflight jobs offset with delay. This is standard migration api behaviour.
                    if (migrationApiJobException.Message.IndexOf("inflight jobs", StringComparison.OrdinalIgnoreCase) >
                        -1)
                    {
                        // Only a message mentioning inflight jobs, matched case-insensitively,
                        // sets the throttling state.
                        UpdateThrottlingState(true);
                    }
                    // Every MigrationApiJobException, throttled or not, waits through
                    // ExponentialDelayHelper before the retry, with the delay scaled by the raised
                    // retry count.
                    ExponentialDelayHelper.ExponentialDelay(retryCount, subSite, migrationApiJobException);
                }

                return CreateSpReadJobStartChangeToken(subSite, spUrl, options, token, key, retryCount);
            }
            throw WrapException(ex);
        }
    }

    /// <summary>
    /// Provisions the site's migration queue and returns only its job queue URI.
    /// </summary>
    public ProvisionedMigrationQueueInfoCsom ProvisionMigrationQueue(string subSite, int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(subSite, nameof(subSite));
        try
        {
            using var ctx = GetSharePointContext(subSite);
            var result = ctx.Site.ProvisionMigrationQueue();
            ctx.ExecuteQuery();
            UpdateThrottlingState(false);
            return new ProvisionedMigrationQueueInfoCsom
            {
                JobQueueUri = result.Value.JobQueueUri,
            };
        }
        catch (Exception ex)
        {
            LogError(ex);
            if (retryCount < ConfigurationResolver.RetryCount)
            {
                retryCount++;

                if (ex is System.Net.WebException webException)
                {
                    HandleWebException(subSite, retryCount, webException, null, null, null);
                }

                return ProvisionMigrationQueue(subSite, retryCount);
            }
            throw WrapException(ex);
        }
    }


    /// <summary>
    /// Queues every add or update on one context and sends them in a single ExecuteQuery, so a
    /// web failure there retries the whole batch. A server error is not retried, because items
    /// before it may already have been written.
    /// </summary>
    public void BulkInsertListItems(string subSite, Guid libraryId, List<List<KeyValuePair<string, string>>> items, bool upsert = false, int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(subSite, nameof(subSite));
        ThrowIf.Argument.IsEmpty(libraryId, nameof(libraryId));

        try
        {
            logger.Trace("BulkInsertListItems. library '{0}'.", libraryId);
            using var ctx = GetSharePointContext(subSite);
            var library = ctx.Web.Lists.GetById(libraryId);
            if (library == null)
                throw new Exception("The specified list could not be located.");

            logger.Trace("Inserting items into library '{0}'.", libraryId);
            foreach (var entry in items)
            {
                try
                {
                    if (upsert)
                    {
                        // The ID key is matched case-insensitively. If no entry has it,
                        // FirstOrDefault returns a default pair whose Value is null, so the entry
                        // falls through to being added as a new item.
                        var id = entry.FirstOrDefault(z => string.Equals(z.Key, "ID", StringComparison.InvariantCultureIgnoreCase)).Value;
                        if (!string.IsNullOrEmpty(id))
                        {
                            // For an entry of ("id", "12") and ("Title", "A") with upsert set,
                            // item 12 gets Title "A" and is queued for update, and continue skips
                            // the add below.
                            var existingItem = library.GetItemById(id);
                            if (existingItem != null)
                            {
                                foreach (var kp in entry)
                                {
                                    // The ID pair picks the item to update and is never written as
                                    // a field value.
                                    if (!string.Equals(kp.Key, "ID", StringComparison.InvariantCultureIgnoreCase))
                                        existingItem[kp.Key] = kp.Value;
                                }
                                existingItem.Update();
                                continue;
                            }
                        }
                    }
                    var itemCreateInfo = new ListItemCreationInformation();
                    var newItem = library.AddItem(itemCreateInfo);

                    foreach (var kp in entry)
                    {
                        // The ID pair is skipped here as well, so a new item never has its ID set
                        // from the entry.
                        if (!string.Equals(kp.Key, "ID", StringComparison.InvariantCultureIgnoreCase))
                            newItem[kp.Key] = kp.Value;
                    }

                    newItem.Update();
                }
                catch (Exception e)
                {
                    // This catch covers only client-side errors while queuing one entry; the entry
                    // is logged and skipped, and the rest of the batch still goes out.
                    logger.Error(e, "Error updating entries for folder in import {0}", libraryId);
                }
            }
            // Every queued add and update is sent in this one request, so server-side errors show
            // up here and not in the loop above.
            ctx.ExecuteQuery();
            UpdateThrottlingState(false);
        }
        catch (System.Net.WebException webException)
        {
            LogError(webException);
            if (retryCount < ConfigurationResolver.RetryCount)
            {
                retryCount++;

                HandleWebException(subSite, retryCount, webException, null, null, null);

                BulkInsertListItems(subSite, libraryId, items, upsert, retryCount);
                return;
            }
            throw WrapException(webException);
        }
        catch (Exception ex)
        {
            LogError(ex);
            if (retryCount < ConfigurationResolver.RetryCount && !(ex is ServerException))
            {
                retryCount++;

                // Other non-web failures retry immediately with no delay.
                BulkInsertListItems(subSite, libraryId, items, upsert, retryCount);
                return;
            }
            throw WrapException(ex);
        }
    }

    /// <summary>
    /// Reads every item in the library, including items in subfolders because of Scope='Recursive'.
    /// It orders them by uniqueKey and returns each item's ID and the requested fields.
    /// </summary>
    public List<InternalCore.CustomListItem> ReadListItems(string subSite, Guid libraryId, List<string> fields, string uniqueKey = "ID", int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(subSite, nameof(subSite));
        ThrowIf.Argument.IsEmpty(libraryId, nameof(libraryId));

        try
        {
            logger.Trace("ReadLibraryItems. library '{0}'.", libraryId);
            using var ctx = GetSharePointContext(subSite);
            var library = ctx.Web.Lists.GetById(libraryId);
            if (library == null)
                throw new Exception("The specified list could not be located.");

            logger.Trace("Inserting items into library '{0}'.", libraryId);
            // With 12,001 items, the loop makes three round trips of 5000, 5000 and 2001 items.
            // After the last page, ListItemCollectionPosition is null, which ends the loop.
            int pageSize = 5000;
            // uniqueKey and each field name are placed into the CAML markup as given, with no
            // escaping.
            var orderByField = String.Format("<FieldRef Name='{0}'/>", uniqueKey);
            var camlQuery = string.Format(@"
                        <View Scope='Recursive'>
                            <Query>
                                <OrderBy>
                                    {0}
                                </OrderBy>                            
                            </Query>
                            <ViewFields>
                                {1}
                            </ViewFields>
                            <RowLimit>{2}</RowLimit>                            
                        </View>"
                        , orderByField, string.Join(string.Empty, fields.Select(f => String.Format("<FieldRef Name='{0}'/>", f))), pageSize);
            var returnValue = new List<InternalCore.CustomListItem>();
            ListItemCollectionPosition? position = null;
            ListItemCollection? items;

            do
            {
                var query = new CamlQuery
                {
                    ViewXml = camlQuery,
                    ListItemCollectionPosition = position
                };

                items = library.GetItems(query);
                ctx.Load(items);
                ctx.ExecuteQuery();
                // The position returned by this page is fed into the next CamlQuery, so the server
                // continues after the last row it sent.
                position = items.ListItemCollectionPosition;
                foreach (var item in items)
                {
                    var entry = new InternalCore.CustomListItem { Id = (int)item.FieldValues["ID"] };
                    foreach (var field in fields)
                    {
                        // A requested field that is absent from an item's values is left out of
                        // entry.Fields instead of being stored as null.
                        if (item.FieldValues.ContainsKey(field))
                            entry.Fields.Add(field, item.FieldValues[field]);
                    }
                    returnValue.Add(entry);
                }
            } while (position != null);

            return returnValue;
        }
        catch (Exception ex)
        {
            LogError(ex);
            if (retryCount < ConfigurationResolver.RetryCount)
            {
                retryCount++;

                if (ex is System.Net.WebException webException)
                {
                    HandleWebException(subSite, retryCount, webException, null, null, null);
                }

                // A retry starts again from the first page, and items read before the failure are
                // discarded with the local list.
                return ReadListItems(subSite, libraryId, fields, uniqueKey, retryCount);
            }
            throw WrapException(ex);
        }
    }

    /// <summary>
    /// Starts from an empty token and returns only the collected log lines, dropping the token that
    /// the overload returns.
    /// </summary>
    public List<string> GetMigrationJobProgress(string subSite, Guid jobId, int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(subSite, nameof(subSite));
        var result = GetMigrationJobProgress(subSite, jobId, string.Empty, retryCount);
        return result.Logs;
    }

    /// <summary>
    /// Gathers the job's log lines page by page, passing each returned token into the next call.
    /// NextToken keeps the last non-null token, so a caller can resume from it later.
    /// </summary>
    public Models.MigrationJobProgressResult GetMigrationJobProgress(string subSite, Guid jobId, string token, int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(subSite, nameof(subSite));
        // NextToken starts as the caller's token, so if the first call returns no token, the
        // caller gets its own token back.
        var retunValue = new Models.MigrationJobProgressResult { NextToken = token };
        var nextToken = token;

        // A null token skips the loop, so the result has no logs and a null NextToken.
        while (nextToken != null)
        {
            try
            {
                using var ctx = GetSharePointContext(subSite);
                var result = ctx.Site.GetMigrationJobProgress(jobId, nextToken);
                ctx.ExecuteQuery();

                if (result.Value.Logs?.Any() == true)
                {
                    retunValue.Logs.AddRange(result.Value.Logs);
                }
                var newToken = result.Value.NextToken;

                UpdateThrottlingState(false);
                // The retry count is reset after each successful page, so the retry limit applies
                // to consecutive failures on one page rather than to the whole loop.
                retryCount = 0;

                if (newToken != null)
                {
                    retunValue.NextToken = newToken;
                }

                // The loop also stops when the server returns the same token it was given, which
                // would otherwise repeat the same page forever.
                if (newToken == null || newToken == nextToken)
                {
                    break;
                }

                nextToken = newToken;

            }
            catch (Exception ex)
            {
                LogError(ex);
                if (retryCount < ConfigurationResolver.RetryCount)
                {
                    retryCount++;

                    if (ex is System.Net.WebException webException)
                    {
                        HandleWebException(subSite, retryCount, webException, null, null, null);
                    }

                    // continue retries the same token, and logs gathered from earlier pages are
                    // kept.
                    continue;
                }
                throw WrapException(ex);
            }
        }
        return retunValue;
    }
}
