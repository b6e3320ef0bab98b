/*
 * Wraps the calls of the Independentsoft Exchange client held in service for one mailbox, the one
 * at UserEmail. Most methods log the call name with AppendToAPILog, make a single client call and
 * return its result. On any exception they pass Retry the exception, their retryCount and a lambda
 * that runs the same method again with the count one higher. Some successful calls then run
 * HandleThrottlingMessaging(false), while others, such as the update, attachment and single-item
 * getters, return right away. ResolveName keeps results in the cachedEmails dictionary, guarded by
 * emailLock and shared across threads; GetAllPeople and GetOrNewRootUserConfiguration have no
 * retry, so their errors reach the caller.
 */
using System.IO;
using Independentsoft.Exchange;
using Task = Independentsoft.Exchange.Task;
using UserConfiguration = Independentsoft.Exchange.UserConfiguration;

namespace MelveVia.Migrate.Migration.ExchangeWS
{
    public partial class ExchangeService
    {
        /// <summary>
        /// The calendar folder's user configuration, whose dictionary holds the calendar's time
        /// zone.
        /// </summary>
        private const string CalendarConfigurationName = "Calendar";

        /// <summary>
        /// Persona page size of GetAllPeople.
        /// </summary>
        private const int PeoplePageSize = 1000;

        /// <summary>
        /// retryCount has no default, so callers start the count themselves, usually at 0; a null
        /// folderShape uses the client overload that takes no shape.
        /// </summary>
        public Folder GetFolder(FolderId folderId, int retryCount, FolderShape folderShape = null, bool isTestConnection = false)
        {
            try
            {
                AppendToAPILog(string.Empty, "GetFolder");
                // The flag is set again on each attempt, because a retry runs this whole method
                // from the top.
                service.SetTestConnectionValue(isTestConnection);
                var folder = folderShape == null ? service.GetFolder(folderId) : service.GetFolder(folderId, folderShape);
                HandleThrottlingMessaging(false);
                return folder;
            }
            catch (Exception ex)
            {
                // Retry decides whether to run the lambda; if it does, the next attempt carries
                // the count plus one, so a failure at 0 leads to an attempt with 1.
                return Retry(() => GetFolder(folderId, retryCount + 1, folderShape, isTestConnection), ex, retryCount);
            }
        }

        /// <summary>
        /// Returns null, not an exception, when the folder read is not a T, because the result is
        /// cast with as.
        /// </summary>
        public T GetFolder<T>(FolderId folderId, IList<PropertyPath> propertyPaths = null, int retryCount = 0) where T : Folder
        {
            try
            {
                AppendToAPILog(string.Empty, "GetFolder");
                var folder = propertyPaths == null ? service.GetFolder(folderId) : service.GetFolder(folderId, propertyPaths);
                HandleThrottlingMessaging(false);
                return folder as T;
            }
            catch (Exception ex)
            {
                // Unlike the overload above, this one has retryCount last with a default of 0, so
                // the lambda passes it by position after propertyPaths.
                return Retry(() => GetFolder<T>(folderId, propertyPaths, retryCount + 1), ex, retryCount);
            }
        }

        public FindFolderResponse FindFolder(FolderId parentFolderId, FolderShape folderShape, PageView view, FolderQueryTraversal traversal, int retryCount = 0)
        {
            // Passes a null restriction, so the folder search is not filtered.
            return FindFolder(parentFolderId, folderShape, view, null, traversal, retryCount);
        }

        public FindFolderResponse FindFolder(FolderId parentFolderId, FolderShape folderShape, PageView view, Restriction restriction, FolderQueryTraversal traversal, int retryCount = 0)
        {
            try
            {
                AppendToAPILog(string.Empty, "FindFolder");
                // The client takes the restriction before the view, the reverse of this method's
                // own parameter order.
                var response = service.FindFolder(parentFolderId, folderShape, restriction, view, traversal);
                HandleThrottlingMessaging(false);
                return response;
            }
            catch (Exception ex)
            {
                return Retry(() => FindFolder(parentFolderId, folderShape, view, restriction, traversal, retryCount + 1), ex, retryCount);
            }
        }

        public FindItemResponse FindItem(FolderId folderId, IList<PropertyPath> propertyPaths, PageView view, int retryCount = 0)
        {
            // Same search with no restriction, so every item in view's page is returned.
            return FindItem(folderId, propertyPaths, null, view, retryCount);
        }

        public FindItemResponse FindItem(FolderId folderId, IList<PropertyPath> propertyPaths, Restriction restriction, PageView view, int retryCount = 0)
        {
            try
            {
                AppendToAPILog(string.Empty, "FindItem");
                // A null restriction selects the client overload without one instead of passing
                // null on.
                var response = restriction == null
                    ? service.FindItem(folderId, propertyPaths, view)
                    : service.FindItem(folderId, propertyPaths, restriction, view);
                HandleThrottlingMessaging(false);
                return response;
            }
            catch (Exception ex)
            {
                return Retry(() => FindItem(folderId, propertyPaths, restriction, view, retryCount + 1), ex, retryCount);
            }
        }

        public FolderId UpdateFolder(FolderChange folderChange, int retryCount = 0)
        {
            try
            {
                AppendToAPILog(string.Empty, "UpdateFolder");
                // Returns the updated folder's id; unlike the reads, a success here does not run
                // HandleThrottlingMessaging.
                return service.UpdateFolder(folderChange);
            }
            catch (Exception ex)
            {
                return Retry(() => UpdateFolder(folderChange, retryCount + 1), ex, retryCount);
            }
        }

        public ItemId CreateItem(Item item, FolderId folderId, int retryCount = 0)
        {
            try
            {
                // Passes the item itself to the log, not an empty text as the other calls do.
                AppendToAPILog(item, "CreateItem");
                var itemId = service.CreateItem(item, folderId);
                HandleThrottlingMessaging(false);
                return itemId;
            }
            catch (Exception ex)
            {
                return Retry(() => CreateItem(item, folderId, retryCount + 1), ex, retryCount);
            }
        }

        public ItemId UpdateItem(ItemChange itemChange, int retryCount = 0)
        {
            try
            {
                AppendToAPILog(string.Empty, "UpdateItem");
                // The client's two further parameters get their default values.
                return service.UpdateItem(itemChange, default, default);
            }
            catch (Exception ex)
            {
                return Retry(() => UpdateItem(itemChange, retryCount + 1), ex, retryCount);
            }
        }

        public AttachmentId CreateAttachment(Attachment attachment, string parentItemId, int retryCount = 0)
        {
            try
            {
                AppendToAPILog(string.Empty, "CreateAttachment");
                // Takes the parent as an id string; the overload below takes an ItemId and a list,
                // and returns one response per attachment.
                return service.CreateAttachment(attachment, parentItemId);
            }
            catch (Exception ex)
            {
                return Retry(() => CreateAttachment(attachment, parentItemId, retryCount + 1), ex, retryCount);
            }
        }

        public IList<CreateAttachmentResponse> CreateAttachment(IList<Attachment> attachments, ItemId parentItemId, int retryCount = 0)
        {
            try
            {
                AppendToAPILog(string.Empty, "CreateAttachment");
                return service.CreateAttachment(attachments, parentItemId);
            }
            catch (Exception ex)
            {
                return Retry(() => CreateAttachment(attachments, parentItemId, retryCount + 1), ex, retryCount);
            }
        }

        public IList<Attachment> GetAttachments(IList<AttachmentInfo> attachments, int retryCount = 0)
        {
            try
            {
                AppendToAPILog(string.Empty, "GetAttachments");
                // Each attempt uses a new AttachmentShape with its default settings.
                return service.GetAttachments(attachments, new AttachmentShape());
            }
            catch (Exception ex)
            {
                return Retry(() => GetAttachments(attachments, retryCount + 1), ex, retryCount);
            }
        }

        public Message GetMessage(ItemId itemId, IList<PropertyPath> propertyPaths = null, Stream mimeStream = null, int retryCount = 0)
        {
            try
            {
                AppendToAPILog(string.Empty, "GetMessage");
                return service.GetMessage(itemId, propertyPaths, mimeStream);
            }
            catch (Exception ex)
            {
                // A retry rewrites the content from the start.
                if (mimeStream != null && mimeStream.CanSeek)
                {
                    // Only a stream that can seek is emptied; one that cannot is passed to the
                    // retry as it stands.
                    mimeStream.SetLength(0);
                }

                return Retry(() => GetMessage(itemId, propertyPaths, mimeStream, retryCount + 1), ex, retryCount);
            }
        }

        public Appointment GetAppointment(ItemId itemId, int retryCount = 0)
        {
            try
            {
                AppendToAPILog(string.Empty, "GetAppointment");
                // The client's second argument is null here, as it is for GetContact and GetTask.
                return service.GetAppointment(itemId, null);
            }
            catch (Exception ex)
            {
                return Retry(() => GetAppointment(itemId, retryCount + 1), ex, retryCount);
            }
        }

        /// <summary>
        /// The id of the user's calendar item whose clean global object id is the given one, or
        /// null when the calendar has none.
        /// </summary>
        public ItemId GetAppointmentByCleanGlobalObjectId(string cleanGlobalObjectId, int retryCount = 0)
        {
            try
            {
                AppendToAPILog(string.Empty, "FindItem");
                // Searches only the Calendar folder of the UserEmail mailbox, asks for just the
                // SensitivityIdA property, and keeps items whose SensitivityIdA equals the given
                // text.
                var response = service.FindItem(new StandardFolderId(StandardFolder.Calendar, new Mailbox(UserEmail)),
                    new List<PropertyPath> { PropertyDefinitions.SensitivityIdA },
                    new IsEqualTo(PropertyDefinitions.SensitivityIdA, cleanGlobalObjectId));
                // With several matches the first one returned is used; a null response, null items
                // or no match all give null.
                return response?.Items?.FirstOrDefault()?.ItemId;
            }
            catch (Exception ex)
            {
                return Retry(() => GetAppointmentByCleanGlobalObjectId(cleanGlobalObjectId, retryCount + 1), ex, retryCount);
            }
        }

        public Contact GetContact(ItemId itemId, int retryCount = 0)
        {
            try
            {
                AppendToAPILog(string.Empty, "GetContact");
                return service.GetContact(itemId, null);
            }
            catch (Exception ex)
            {
                return Retry(() => GetContact(itemId, retryCount + 1), ex, retryCount);
            }
        }

        public DistributionList GetDistributionList(ItemId itemId, int retryCount = 0)
        {
            try
            {
                AppendToAPILog(string.Empty, "GetDistributionList");
                // GetDistributionList and GetNote pass only the id, while the other item getters
                // pass a second null argument.
                return service.GetDistributionList(itemId);
            }
            catch (Exception ex)
            {
                return Retry(() => GetDistributionList(itemId, retryCount + 1), ex, retryCount);
            }
        }

        public Task GetTask(ItemId itemId, int retryCount = 0)
        {
            try
            {
                AppendToAPILog(string.Empty, "GetTask");
                return service.GetTask(itemId, null);
            }
            catch (Exception ex)
            {
                return Retry(() => GetTask(itemId, retryCount + 1), ex, retryCount);
            }
        }

        public Note GetNote(ItemId itemId, int retryCount = 0)
        {
            try
            {
                AppendToAPILog(string.Empty, "GetNote");
                return service.GetNote(itemId);
            }
            catch (Exception ex)
            {
                return Retry(() => GetNote(itemId, retryCount + 1), ex, retryCount);
            }
        }

        /// <summary>
        /// The calendar folder's user configuration of the mailbox, or null when it has none.
        /// </summary>
        public UserConfiguration GetUserConfiguration(int retryCount = 0)
        {
            try
            {
                AppendToAPILog(string.Empty, "GetUserConfiguration");
                // Reads the configuration named "Calendar" from the mailbox's standard Calendar
                // folder.
                var name = new UserConfigurationName(CalendarConfigurationName, new StandardFolderId(StandardFolder.Calendar, new Mailbox(UserEmail)));
                return service.GetUserConfiguration(name)?.UserConfiguration;
            }
            catch (ServiceRequestException sre) when (sre.ResponseCode == "ErrorItemNotFound")
            {
                // A missing configuration is a normal answer, not a failure, so it is not retried;
                // the compiler requires this narrower catch to come before catch (Exception).
                return null;
            }
            catch (Exception ex)
            {
                return Retry(() => GetUserConfiguration(retryCount + 1), ex, retryCount);
            }
        }

        /// <summary>
        /// Resolutions are cached per address and scope for the process, as names do not change
        /// during a migration.
        /// </summary>
        public ResolveNamesResponse ResolveName(string name, ResolveNamesSearchScope searchScope, bool returnFullContactData, int retryCount = 0)
        {
            // The key joins the scope's enum name and the address, for example
            // "ActiveDirectory:a@b", so the same name under two scopes is cached twice.
            var key = searchScope + ":" + name;
            // The lock covers only the dictionary, not the server call, so two threads missing the
            // same key can both call the server.
            lock (emailLock)
            {
                if (cachedEmails.TryGetValue(key, out var cached))
                    return cached;
            }

            try
            {
                AppendToAPILog(string.Empty, "ResolveNames");
                var response = service.ResolveNames(name, returnFullContactData, searchScope);
                lock (emailLock)
                {
                    // The indexer overwrites rather than throwing, so when both threads finish,
                    // the later response replaces the earlier one.
                    cachedEmails[key] = response;
                }
                return response;
            }
            catch (ServiceRequestException sre) when (sre.ResponseCode == ErrorNameResolutionNoResults)
            {
                // A no-results answer gives an empty response that is not cached, so the next call
                // for that name asks the server again.
                return new ResolveNamesResponse();
            }
            catch (Exception ex)
            {
                return Retry(() => ResolveName(name, searchScope, returnFullContactData, retryCount + 1), ex, retryCount);
            }
        }

        /// <summary>
        /// Every mailbox the directory knows ("SMTP:" resolves to all of them), with its contact
        /// data.
        /// </summary>
        public IList<Resolution> GetMailboxeResolutions(int retryCount = 0)
        {
            // Cached under "ActiveDirectory:SMTP:" like any other name; a null response or null
            // Resolutions gives an empty list.
            return ResolveName("SMTP:", ResolveNamesSearchScope.ActiveDirectory, true, retryCount)?.Resolutions ?? new List<Resolution>();
        }

        /// <summary>
        /// The rooms of every room list of the organization.
        /// </summary>
        public List<Mailbox> GetRooms(int retryCount = 0)
        {
            try
            {
                AppendToAPILog(string.Empty, "GetRoomLists");
                var rooms = new List<Mailbox>();
                // One GetRoomLists call, then one GetRooms call per list; a room that belongs to
                // two lists appears twice.
                foreach (var roomList in service.GetRoomLists()?.RoomLists ?? new List<Mailbox>())
                {
                    AppendToAPILog(string.Empty, "GetRooms");
                    rooms.AddRange(service.GetRooms(roomList)?.Rooms ?? new List<Mailbox>());
                }
                return rooms;
            }
            catch (Exception ex)
            {
                // A failure at any step restarts from the GetRoomLists call with a new list, so
                // rooms from the failed attempt are not kept.
                return Retry(() => GetRooms(retryCount + 1), ex, retryCount);
            }
        }

        /// <summary>
        /// The people of the directory, page by page, less those that resolve to no mailbox.
        /// </summary>
        public List<Persona> GetAllPeople()
        {
            var people = new List<Persona>();
            // Reads offsets 0, 1000, 2000 and so on; with 2500 people the pages hold 1000, 1000
            // and 500, and the short page ends the loop after three calls.
            for (var offset = 0; ; offset += PeoplePageSize)
            {
                var view = new IndexedPageView(offset, IndexBasePoint.Beginning) { MaxEntriesReturned = PeoplePageSize };
                AppendToAPILog(string.Empty, "FindPeople");
                var page = service.FindPeople(StandardFolder.Directory, new PersonaShape(), view, string.Empty)?.Personas;
                // A null or empty page also ends the loop; with exactly 2000 people, the third
                // call returns nothing and stops it.
                if (page == null || page.Count == 0)
                    break;
                people.AddRange(page);
                if (page.Count < PeoplePageSize)
                    break;
            }

            return FilterInvalidMailboxes(people);
        }

        public IList<Rule> GetRules(int retryCount = 0)
        {
            try
            {
                AppendToAPILog(string.Empty, "GetRules");
                // A null response or null rule list gives an empty list.
                return service.GetRules()?.Rules ?? new List<Rule>();
            }
            catch (Exception ex)
            {
                return Retry(() => GetRules(retryCount + 1), ex, retryCount);
            }
        }

        /// <summary>
        /// Waits before the next attempt: the server's Retry-After when it gave one, else 2^retry
        /// seconds, never more than maxWaitTime milliseconds.
        /// </summary>
        public static void Sleep(int retryCount, string responseCode, string message, long maxWaitTime, long retryAfter = -1L)
        {
            // retryAfter is used as milliseconds, and 0 counts the same as absent; without it,
            // count 0 waits 1000 ms and count 3 waits 8000 ms.
            var wait = retryAfter > 0 ? retryAfter : (long)Math.Pow(2, retryCount) * 1000L;
            // The cap wins: with maxWaitTime 5000, count 3 waits 5000 ms, and a cap of 0 or less
            // means no wait at all.
            wait = Math.Min(wait, maxWaitTime);
            // Logs retryCount + 1, the number of the attempt that comes after the wait.
            logger.Debug("Waiting {wait} ms before retry {retry} ({code}: {message})", wait, retryCount + 1, responseCode, message);
            if (wait > 0)
            {
                Thread.Sleep(TimeSpan.FromMilliseconds(wait));
            }
        }

        /// <summary>
        /// The user configuration of the given name on the mailbox's root folder, as stored, or a
        /// new empty one (exists false) when the mailbox has none yet.
        /// </summary>
        public UserConfiguration GetOrNewRootUserConfiguration(string objectName, out bool exists)
        {
            // The name pairs objectName with the standard root folder of the UserEmail mailbox.
            var name = new UserConfigurationName(objectName, new StandardFolderId(StandardFolder.MsgFolderRoot, new Mailbox(UserEmail)));
            try
            {
                AppendToAPILog(string.Empty, "GetUserConfiguration");
                // A null response counts as not existing, the same as the not-found error below; a
                // new configuration is not saved by this method.
                var stored = service.GetUserConfiguration(name)?.UserConfiguration;
                exists = stored != null;
                return stored ?? new UserConfiguration(name);
            }
            catch (ServiceRequestException sre) when (sre.ResponseCode == "ErrorItemNotFound")
            {
                // Other errors are not caught, so they reach the caller with exists left unset.
                exists = false;
                return new UserConfiguration(name);
            }
        }
    }
}
