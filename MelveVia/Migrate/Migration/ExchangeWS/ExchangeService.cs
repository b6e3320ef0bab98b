/*
 * Wraps an authenticated Independentsoft.Exchange service for one mailbox user and adds retries,
 * throttling reports and per-call statistics around its calls. Each call first records a key in
 * the static ApiStats dictionary, which every instance shares, and then calls the service. When a
 * call fails, the method calls itself again with a counter one higher, until the counter passes
 * the configured retry limit. Sleep picks the wait from the exception type and response code, and
 * it can throw on its own to end retrying early. ThrowException ends the retry chain and wraps EWS
 * errors as ExchangeServerException.
 */
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Common;
using Independentsoft.Exchange;
using MelveVia.Migrate.Migration.Core;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver;
using MelveVia.Migrate.Common.Extensions;
using UserConfiguration = Independentsoft.Exchange.UserConfiguration;

namespace MelveVia.Migrate.Migration.ExchangeWS
{
    public partial class ExchangeService
    {
        /// <summary>
        /// Time zone definitions keyed by zone name, shared by all instances and read or written
        /// only under timeZoneLock.
        /// </summary>
        private readonly static Dictionary<string, TimeZoneDefinition> cachedTimeZones = new();
        private readonly static Dictionary<string, ResolveNamesResponse> cachedEmails = new();

        private readonly static object timeZoneLock = new object();
        private readonly static object emailLock = new object();
        private readonly static Logger logger = LogManager.GetLogger(nameof(ExchangeService));
        public String UserEmail { get => userEmail; set => userEmail = value; }
        public IAuthenticatedService Service => this.service;
        /// <summary>
        /// Call counters shared by every instance; the setter replaces the whole dictionary for all
        /// of them.
        /// </summary>
        public static ConcurrentDictionary<string, long> ApiStats { get => apiStats; set => apiStats = value; }

        /// <summary>
        /// Named copies of EWS response code strings, for matching against error text.
        /// </summary>
        public const string ErrorServerBusy = "ErrorServerBusy";
        public const string ErrorNoRespondingCASInDestinationSite = "ErrorNoRespondingCASInDestinationSite";
        public const string ErrorNameResolutionNoResults = "ErrorNameResolutionNoResults";
        public const string ErrorFolderExists = "ErrorFolderExists";
        public const string ErrorFolderNotFound = "ErrorFolderNotFound";
        public const string ErrorNonPrimarySmtpAddress = "ErrorNonPrimarySmtpAddress";
        public const string ErrorADUnavailable = "ErrorADUnavailable";
        public const string ErrorMailboxStoreUnavailable = "ErrorMailboxStoreUnavailable";
        public const string ErrorInvalidUserInfo = "ErrorInvalidUserInfo";
        public const string ErrorNonExistentMailbox = "ErrorNonExistentMailbox";
        public const string ErrorSchemaValidation = "ErrorSchemaValidation";
        public const string ErrorAccessDenied = "ErrorAccessDenied";

        private string userEmail;
        private readonly string userId;
        private readonly bool export;
        private readonly Configuration configuration;
        private readonly IAuthenticatedService service;
        /// <summary>
        /// The default of 4 is always replaced by the constructor, which takes the value from
        /// serviceConfiguration.RetryCount.
        /// </summary>
        private readonly int retryCount = 4;

        private static ConcurrentDictionary<string, long> apiStats = new ConcurrentDictionary<string, long>();
        /// <summary>
        /// Passed to the Sleep overloads as the maximum wait; the constructor overwrites the
        /// default from MaxWait.
        /// </summary>
        public long _maxWaitTime = 120000;

        public ExchangeService(ExchangeServiceConfiguration serviceConfiguration, Configuration configuration)
        {
            service = serviceConfiguration.Service;
            // Sets the timeout on the service object that was passed in, so anything else holding
            // that same object gets the new timeout too.
            service.Timeout = serviceConfiguration.Timeout;
            userEmail = serviceConfiguration.UserEmail;
            userId = serviceConfiguration.UserId;
            retryCount = serviceConfiguration.RetryCount;
            _maxWaitTime = serviceConfiguration.MaxWait;
            export = serviceConfiguration.Export;
            this.configuration = configuration;
        }

        /// <summary>
        /// Callers start with retryCount 0 and a limit of 4, and the check is "greater than", so a
        /// folder that keeps failing is tried six times (counters 0 to 5) before the error is
        /// thrown.
        /// </summary>
        public FolderId CreateFolder(Folder folder, FolderId parentFolder, int retryCount = 0)
        {
            try
            {
                AppendToAPILog(folder, "CreateFolder");
                var result = service.CreateFolder(folder, parentFolder);
                // A success reports a Normal throughput state, which clears any throttling state
                // set earlier by a 429 or 503.
                HandleThrottlingMessaging(false);
                return result;
            }
            catch (Exception ex)
            {
                MelveVia.Migrate.Migration.Core.MemoryUtils.FlushMemoryLow();
                if (retryCount > this.retryCount)
                    ThrowException(ex);
                Sleep(retryCount, ex);
                return CreateFolder(folder, parentFolder, retryCount + 1);
            }
        }

        /// <summary>
        /// The public folders root belongs to no mailbox, so it is addressed without one; every
        /// other standard folder is tied to the current user's mailbox.
        /// </summary>
        public FolderId CreateFolderInStandardFolder(Folder folder, StandardFolder parentFolder)
        {
            var destinationFolderId = parentFolder
                == StandardFolder.PublicFoldersRoot
                ? new StandardFolderId(parentFolder)
                : new StandardFolderId(parentFolder, new Mailbox(UserEmail));
            return CreateFolderInStandardFolderSub(folder, destinationFolderId, 0);
        }

        private FolderId CreateFolderInStandardFolderSub(Folder folder, StandardFolderId parentFolder, int retryCount = 0)
        {
            try
            {
                AppendToAPILog(folder, "CreateFolderInStandardFolder");
                var result = service.CreateFolder(folder, parentFolder);
                HandleThrottlingMessaging(false);
                return result;
            }
            catch (Exception ex)
            {
                MelveVia.Migrate.Migration.Core.MemoryUtils.FlushMemoryLow();
                if (retryCount > this.retryCount)
                    ThrowException(ex);
                Sleep(retryCount, ex);
                return CreateFolderInStandardFolderSub(folder, parentFolder, retryCount + 1);
            }
        }

        /// <summary>
        /// Returns the first definition the server sends for the zone and caches it, so later calls
        /// for that zone make no request.
        /// </summary>
        public TimeZoneDefinition GetTimeZoneDefinition(string zone, int retryCount = 0)
        {
            try
            {
                // The lock is held during the server call, so concurrent lookups wait in line,
                // even for zones that differ.
                lock (timeZoneLock)
                {
                    if (cachedTimeZones.ContainsKey(zone))
                        return cachedTimeZones[zone];
                    AppendToAPILog(string.Empty, "GetServerTimeZones");
                    var response = service.GetServerTimeZones(zone);
                    HandleThrottlingMessaging(false);
                    // An empty result is not cached, so the next call for the same zone asks the
                    // server again.
                    if (response.TimeZoneDefinitions.Count > 0)
                    {
                        cachedTimeZones.Add(zone, response.TimeZoneDefinitions[0]);
                        return response.TimeZoneDefinitions[0];
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                // After the retries run out this returns null instead of throwing, so callers must
                // handle a missing time zone.
                if (retryCount > this.retryCount)
                    return null;
                Sleep(retryCount, ex);
                // The catch is outside the lock, so the lock is already released during the wait
                // and the recursive retry.
                return GetTimeZoneDefinition(zone, retryCount + 1);
            }
        }

        public Folder GetPublicFolderRoot()
        {
            return GetFolder(new StandardFolderId(StandardFolder.PublicFoldersRoot), 0);
        }

        /// <summary>
        /// Both mailbox overloads pass a retry counter of 0 to the GetFolder overload that takes a
        /// folder id.
        /// </summary>
        public Folder GetFolder(StandardFolder standardFolder, bool isTestConnection= false)
        {
            return GetFolder(new StandardFolderId(standardFolder, new Mailbox(UserEmail)), 0, null, isTestConnection);
        }

        public Folder GetFolder(StandardFolder standardFolder, FolderShape folderShape)
        {
            return GetFolder(new StandardFolderId(standardFolder, new Mailbox(UserEmail)), 0, folderShape);
        }

        /// <summary>
        /// The item is hard-deleted without going to the recoverable items store, and attendees are
        /// not notified.
        /// </summary>
        public void DeleteItem(ItemId itemId, int retryCount)
        {
            try
            {
                AppendToAPILog(string.Empty, "DeleteItem");
                service.DeleteItem(itemId, DeleteType.HardDelete, SendMeetingInvitations.DoNotSendToAllAttendees);
            }
            catch (Exception ex)
            {
                Retry(() => DeleteItem(itemId, retryCount + 1), ex, retryCount);
            }
        }

        /// <summary>
        /// No retries: any failure is logged and null is returned, so callers such as
        /// ProcessTeamsPrivateChatMessages skip the item.
        /// </summary>
        public Message GetMessageOrNull(ItemId itemId, List<PropertyPath> ppc)
        {
            try
            {
                AppendToAPILog(string.Empty, "GetMessage");
                return service.GetMessage(itemId, ppc, null);
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"MessageConversion.GetMessageOrNull");
            }
            return null;
        }

        public void SetOutOfOffice(OutOfOffice outOfOffice, string email, int retryCount = 0)
        {
            try
            {
                //  clear ExternalReply and InternalReply 'Language' property to avoid error of language malformed
                outOfOffice.ExternalReply.Language = null;
                // The same object is passed to each retry, so the cleared languages stay cleared
                // and also remain changed for the caller afterwards.
                outOfOffice.InternalReply.Language = null;

                AppendToAPILog(string.Empty, "SetOutOfOffice");
                service.SetOutOfOffice(outOfOffice, email);
            }
            catch (Exception ex)
            {
                Retry(() => SetOutOfOffice(outOfOffice, email, retryCount + 1), ex, retryCount);
            }
        }

        public void SetDelegate(DelegateUser item, string email, int retryCount = 0)
        {
            try
            {
                AppendToAPILog(string.Empty, "AddDelegate");
                service.AddDelegate(new Mailbox(email), item);
            }
            catch (Exception ex)
            {
                // Every retry calls AddDelegate again with the same delegate.
                Retry(() => SetDelegate(item, email, retryCount + 1), ex, retryCount);
            }
        }

        public void UpdateUserConfiguration(UserConfiguration config, int retryCount = 0)
        {
            try
            {
                AppendToAPILog(string.Empty, "UpdateUserConfiguration");
                service.UpdateUserConfiguration(config);
            }
            catch (Exception ex)
            {
                Retry(() => UpdateUserConfiguration(config, retryCount + 1), ex, retryCount);
            }
        }

        public void CreateUserConfiguration(UserConfiguration config, int retryCount = 0)
        {
            try
            {
                AppendToAPILog(string.Empty, "CretateUserConfiguration");
                service.CreateUserConfiguration(config);
            }
            catch (Exception ex)
            {
                Retry(() => CreateUserConfiguration(config, retryCount + 1), ex, retryCount);
            }
        }

        // Keeps only the personas whose email resolves to a mailbox
        private List<Persona> FilterInvalidMailboxes(List<Persona> personaList)
        {
            List<Persona> filteredPersonaList = new List<Persona>();
            for (int i = 0; i < personaList.Count; i++)
            {
                // Personas without an address are skipped without a server call.
                if (string.IsNullOrEmpty(personaList[i].EmailAddress?.EmailAddress))
                {
                    logger.Trace("Cannot resolve contact {index} because email is empty", i);
                    continue;
                }

                try
                {
                    var response = service.ResolveNames(personaList[i].EmailAddress.EmailAddress, false, ResolveNamesSearchScope.ActiveDirectory);
                    if (response?.Resolutions != null && response.Resolutions.Count > 0)
                    {
                        // Only the first resolution is checked. It must be of type Mailbox and
                        // have a non-empty address, so distribution lists and contacts are
                        // dropped.
                        var resoution = response.Resolutions[0];
                        if (resoution.Mailbox != null
                            && resoution.Mailbox.Type == MailboxType.Mailbox
                            && !string.IsNullOrEmpty(resoution.Mailbox.EmailAddress))
                        {
                            filteredPersonaList.Add(personaList[i]);
                            logger.Trace("Including contact {email} because EAS.ResolveNames returned a mailbox", personaList[i].EmailAddress.EmailAddress);
                        }
                        else
                        {
                            logger.Trace("Skipping {email} because EAS.ResolveName returned type {type}, instead of mailbox", personaList[i].EmailAddress.EmailAddress, resoution.Mailbox?.Type);
                        }
                    }
                    else
                    {
                        logger.Warn("Skipping contact {email} because EAS.ResolveName didn't return a mailbox", personaList[i].EmailAddress.EmailAddress);
                    }

                    // The pause runs only after a call that did not throw; the catch blocks
                    // continue without waiting.
                    Thread.Sleep(50); // lets not hit the service too hard
                }
                catch (ServiceRequestException sre) when (sre.Message.Contains("ErrorNonExistentMailbox"))
                {
                    logger.Debug("Skipping contact {email} because does not exist.", personaList[i].EmailAddress.EmailAddress);
                    continue;
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, "Skipping contact {email} because request raised an exception", personaList[i].EmailAddress.EmailAddress);
                    continue;
                }
            }

            logger.Debug("Pre-Filter. Count: {preFilter} Post-Filter {postFilter}", personaList.Count, filteredPersonaList.Count);

            return filteredPersonaList;
        }

        /// <summary>
        /// No retry, logging of failures or wrapping here: service exceptions reach the caller as
        /// they are.
        /// </summary>
        public void CreateRule(Rule rule)
        {
            AppendToAPILog(string.Empty, "CreateRule");
            service.CreateRule(rule);
        }

        /// <summary>
        /// Shared retry step: free memory, throw if the counter is past the limit, wait according
        /// to the error, then run the callback, which itself carries the next counter.
        /// </summary>
        private T Retry<T>(Func<T> func, Exception ex, int retryCount)
        {
            MelveVia.Migrate.Migration.Core.MemoryUtils.FlushMemoryLow();
            if (retryCount > this.retryCount)
                ThrowException(ex);
            Sleep(retryCount, ex);
            return func();
        }

        private void Retry(Action func, Exception ex, int retryCount)
        {
            MelveVia.Migrate.Migration.Core.MemoryUtils.FlushMemoryLow();
            if (retryCount > this.retryCount)
                ThrowException(ex);
            Sleep(retryCount, ex);
            func();
        }

        /// <summary>
        /// Chooses a wait from the exception. For response codes that are not handled and for other
        /// exception types it only logs, so the next attempt follows at once.
        /// </summary>
        private void Sleep(int retryCount, Exception ex)
        {
            if (ex is ServiceRequestException sre)
            {
                logger.Debug("SRE {response} , {message} retryCount {retryCount}", sre.ResponseCode, sre.Message, retryCount);
                switch (sre.ResponseCode)
                {
                    case ServiceError.ErrorServerBusy:
                    case ServiceError.ErrorADUnavailable:
                    case ServiceError.InternalServerError:
                        Sleep(retryCount, sre.ResponseCode, sre.Message, _maxWaitTime);
                        break;
                    case ServiceError.ErrorBatchProcessingStopped:
                        // A new cookie container drops any session cookies, so the next request
                        // starts without the old session.
                        Service.CookieContainer = new System.Net.CookieContainer();
                        Sleep(retryCount, sre.ResponseCode, sre.Message, _maxWaitTime);
                        break;
                    case ServiceError.ErrorImpersonationFailed:
                        // When impersonation can move to the address the server reported, the
                        // retry follows at once with no wait; otherwise retrying stops.
                        if (ChangeImpersonatedContext(sre))
                        {
                            break;
                        }
                        ThrowException(sre);
                        break;
                    case ServiceError.ErrorMailboxStoreUnavailable:
                        // The mailbox store cannot be reached, so the error is thrown straight
                        // away and no further tries are made.
                        ThrowException(sre);
                        break;
                    default:
                        break;
                }
                return;
            }
            else if (ex is WebException webex)
            {
                logger.Debug("WexE {message}", webex.Message);
                var message = webex.Response;
                // The response is null when no HTTP reply arrived at all; that case gets a plain
                // wait with no Retry-After.
                HttpWebResponse webResponse = (HttpWebResponse)message;
                if (webResponse != null)
                {
                    if (webResponse.StatusCode == HttpStatusCode.InsufficientStorage)
                    {
                        // A 507 Insufficient Storage ends retrying by rethrowing the original
                        // exception.
                        throw ex;
                    }

                    if (webResponse.StatusCode == HttpStatusCode.TooManyRequests || webResponse.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        // A 429 or 503 reports throttling and passes the Retry-After value, in
                        // milliseconds, to the wait. Other status codes fall through to the log
                        // line without waiting.
                        var retryAfter = ExchangeService.GetRetryAfter(webResponse);
                        HandleThrottlingMessaging(true);
                        Sleep(retryCount, webResponse.StatusCode.ToString(), webex.Message, _maxWaitTime, retryAfter);
                        return;
                    }
                }
                else
                {
                    Sleep(retryCount, null, webex.Message, _maxWaitTime);
                }
            }

            logger.Debug("Message {Message}, RetryCount {retryCount}", ex.Message, retryCount);
        }

        // any value over zero seems to be throttling
        public static long GetRetryAfter(HttpWebResponse ws)
        {
            var retryAfter = -1L;
            if (ws.Headers != null)
            {
                string ra = ws.Headers.Get("Retry-After");
                if (!string.IsNullOrEmpty(ra) && long.TryParse(ra, out retryAfter))
                {
                    retryAfter = retryAfter * 1000;
                }
            }
            return retryAfter;
        }


        /// <summary>
        /// The configuration parameter hides the instance field here; it only selects which message
        /// properties are loaded.
        /// </summary>
        public void ProcessTeamsPrivateChatMessages(MelveVia.Migrate.Migration.Core.Configuration configuration, StandardFolderId folderId, Action<Message> messageProcessor, int batchSize = 1000)
        {
            logger.Trace("ProcessTeamsPrivateChatMessages");

            var folderProperties = ItemPropertyPathCatalog.GetItemBasicPaths();

            // Only a direct child named "Conversation History" is searched for, and the method
            // continues only if exactly one such folder is found.
            var folderResponse = FindFolder(folderId, new FolderShape(folderProperties), new IndexedPageView(), new IsEqualTo(ItemPropertyPath.DisplayName, "Conversation History"), FolderQueryTraversal.Shallow);
            if (folderResponse.Folders?.Count == 1)
            {
                var itemProperties = ItemPropertyPathCatalog.BuildPropertyPaths(configuration);
                var offset = 0;
                IndexedPageView indexedPageView;
                FindItemResponse foundMessages;
                var moreItemsInView = true;
                var conversationHistory = folderResponse.Folders[0];
                do
                {
                    logger.Trace("Calling findItem (batch: {BatchSize}, offset: {Offset})", batchSize, offset);
                    // Both branches produce a view starting at offset from the beginning; offset
                    // is 0 on the first page and after that the server's next-page offset.
                    indexedPageView = offset > 0 ? new IndexedPageView(offset, IndexBasePoint.Beginning) : new IndexedPageView(0, IndexBasePoint.Beginning);
                    indexedPageView.MaxEntriesReturned = batchSize;
                    // The search loads only the basic properties; each message is then fetched
                    // again one by one with the full property set.
                    foundMessages = FindItem(conversationHistory.FolderId, folderProperties, indexedPageView);

                    if (foundMessages != null && foundMessages.Items != null && foundMessages.Items.Any())
                    {
                        // Paging continues until the server says the last item is in range or a
                        // page comes back empty.
                        moreItemsInView = !foundMessages.IncludesLastItemInRange;
                        offset = foundMessages.IndexedPagingOffset;
                        foreach (var itemInfo in foundMessages.Items)
                        {
                            var messageUpload = GetMessageOrNull(itemInfo.ItemId, itemProperties);
                            if (messageUpload != null)
                            {
                                messageProcessor(messageUpload);
                            }
                        }
                    }
                    else
                    {
                        logger.Trace("There are no more items in the folder");
                        break;
                    }
                } while (moreItemsInView);
            }
        }

        // return true if we need to retry
        private bool ChangeImpersonatedContext(ServiceRequestException sre)
        {
            try
            {
                // Impersonation is applied again with the same user id, using the primary SMTP
                // address the server put in the exception; an address that is empty or not valid
                // gives false.
                if (!string.IsNullOrEmpty(sre.PrimarySmtpAddress) && Common.StringUtil.IsValidEmail(sre.PrimarySmtpAddress))
                {
                    AppendToAPILog(string.Empty, "ChangeImpersonatedContext");
                    service.ApplyImpersonation(userId, sre.PrimarySmtpAddress);
                    logger.Debug("Request has been impersonated to {Email}", sre.PrimarySmtpAddress); 
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.Warn("Auto User Renaming Failed {ex}", ex.Message);
            }
            // Reached after an address that is not usable or after ApplyImpersonation throws, so
            // the exception case logs two warnings.
            logger.Warn("Auto User Renaming Failed");
            return false;
        }

        /// <summary>
        /// Other exceptions are rethrown as they are. A message "Mailbox busy" with code
        /// ErrorServerBusy becomes "EWS Service Error: Mailbox busy. Response Code:
        /// ErrorServerBusy", and the original is kept as the inner exception.
        /// </summary>
        private static void ThrowException(Exception ex, string suffix = null)
        {
            var exchangeException = ex as ServiceRequestException;
            if (exchangeException == null)
                throw ex;

            var message = suffix ?? exchangeException.Message;
            if (message != null && !message.EndsWith("."))
                message += ".";
            throw new ExchangeServerException(string.Format("EWS Service Error: {0} Response Code: {1}", message, exchangeException.ResponseCode)
                , exchangeException);
        }

        private void AppendToAPILog(Item item, string method)
        {
            var itemClass = string.Empty;
            if (item != null && item.ItemClass != null)
                itemClass = item.ItemClass;
            AppendToAPILog(itemClass, method);
        }

        private void AppendToAPILog(Folder folder, string method)
        {
            var folderClass = string.Empty;
            if (folder != null && folder.FolderClass != null)
                folderClass = folder.FolderClass;
            AppendToAPILog(folderClass, method);
        }

        /// <summary>
        /// Builds a tab-separated key from direction, method and class. For example, export with
        /// "CreateFolder" and "IPF.Note" gives "EWS\tOUT\t:EWS\tCreateFolder\tIPF.Note". A call
        /// with no method and no class records nothing.
        /// </summary>
        private void AppendToAPILog(string folderClass, string method)
        {
            var itemClass = string.Empty;
            if (!string.IsNullOrEmpty(method))
                itemClass = method;
            if (!string.IsNullOrEmpty(folderClass))
            {
                if (itemClass.Length > 0)
                    itemClass += "\t";
                itemClass += folderClass;
            }
            if (!string.IsNullOrEmpty(itemClass))
            {
                apiStats.IncrementApiLogCount("EWS" + (export ? "\tOUT\t" : "\tIN\t") + ":EWS\t" + itemClass);
            }
        }

        /// <summary>
        /// The throttling manager is resolved on every call, and when none is registered nothing is
        /// reported. The export flag picks the upload state and import picks the download state.
        /// </summary>
        public void HandleThrottlingMessaging(bool isThrottling)
        {
            var apiType = this.export ? APIThroughputStateType.UploadAPIThroughputState : APIThroughputStateType.DownloadAPIThroughputState;
            var throttlingNotificationManager = DIProvider.Resolve<IThrottlingNotificationManager>();

            if (throttlingNotificationManager == null)
                return;
            if (isThrottling)
                throttlingNotificationManager.UpdateThrottlingNotication(this.configuration, System.DateTime.UtcNow, APIThroughputState.APIThrottlingDetected, apiType);
            else
                throttlingNotificationManager.UpdateThrottlingNotication(this.configuration, System.DateTime.UtcNow, APIThroughputState.Normal, apiType);
        }
    }
}
