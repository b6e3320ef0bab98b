// Stand-in for Independentsoft.Exchange.Service (an Exchange Web Services client), which no
// registry serves. No Exchange server can be had here, so the Service is one: its Url names a
// folder on this machine (file:///path or an absolute path) where LocalStore keeps each mailbox's
// folders, items and settings; what one run writes the next reads back. A Url that names no such
// folder fails as an unreachable server would. The service makes no web requests, so
// OnBeforeExecuteWebRequest is never called.
using System.Net;
using System.Reflection;
using System.Text;

namespace Independentsoft.Exchange
{
    public class Service
    {
        private bool _isTestConnection;

        public Service()
        {
        }

        public Service(string url)
        {
            Url = url;
        }

        public Service(string url, ICredentials credentials)
        {
            Url = url;
            Credentials = credentials;
        }

        public string Url { get; set; }

        /// <summary>
        /// Only the user name is read, to choose the mailbox area when no mailbox is named or
        /// impersonated, and the password is never checked; an Exchange server rejects a request
        /// whose credentials fail.
        /// </summary>
        public ICredentials Credentials { get; set; }

        public CookieContainer CookieContainer { get; set; } = new CookieContainer();

        public bool PreAuthenticate { get; set; }

        public Encoding RequestEncoding { get; set; } = Encoding.UTF8;

        public RequestServerVersion RequestServerVersion { get; set; } = RequestServerVersion.Exchange2010;

        /// <summary>Request timeout in milliseconds.</summary>
        public int Timeout { get; set; } = 100000;

        /// <summary>The user the requests act as; without one, the user of the credentials.</summary>
        public Identity ExchangeImpersonation { get; set; }

        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public void SetTestConnectionValue(bool value)
        {
            _isTestConnection = value;
        }

        /// <summary>Lets a subclass adjust each web request; this stand-in sends none.</summary>
        protected virtual void OnBeforeExecuteWebRequest(HttpWebRequest request, bool isTestConnection = false)
        {
        }

        // ---------------------------------------------------------------- folders

        public FolderId CreateFolder(Folder folder, FolderId parentFolderId)
        {
            var store = Store();
            return store.Locked(() =>
            {
                var (area, parent) = FolderRecordOf(store, parentFolderId);
                if (store.Folders(area).Any(f => f.ParentKey == parent.Key && string.Equals(f.Folder.DisplayName, folder.DisplayName, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new ServiceRequestException("A folder with the specified name already exists.", "ErrorFolderExists");
                }
                var record = new LocalStore.FolderRecord
                {
                    Key = Guid.NewGuid().ToString("N"),
                    ParentKey = parent.Key,
                    Created = DateTime.UtcNow,
                    Folder = LocalStore.Clone(folder),
                };
                record.Folder.FolderId = null;
                store.Save(area, record);
                return new FolderId(LocalStore.MakeId(area, record.Key));
            });
        }

        public Folder GetFolder(FolderId folderId) => GetFolder(folderId, (IList<PropertyPath>)null);

        public Folder GetFolder(FolderId folderId, FolderShape folderShape) => GetFolder(folderId, folderShape?.PropertyPaths);

        public Folder GetFolder(StandardFolder standardFolder, FolderShape folderShape) => GetFolder(new StandardFolderId(standardFolder), folderShape);

        public Folder GetFolder(FolderId folderId, IList<PropertyPath> propertyPaths)
        {
            var store = Store();
            return store.Locked(() =>
            {
                var (area, record) = FolderRecordOf(store, folderId);
                return ToFolder(store, area, record);
            });
        }

        public FindFolderResponse FindFolder(FolderId parentFolderId) => FindFolder(parentFolderId, null, null, null, FolderQueryTraversal.Shallow);

        public FindFolderResponse FindFolder(StandardFolder standardFolder) => FindFolder(new StandardFolderId(standardFolder));

        public FindFolderResponse FindFolder(FolderId parentFolderId, PageView view, FolderQueryTraversal traversal) => FindFolder(parentFolderId, null, null, view, traversal);

        public FindFolderResponse FindFolder(FolderId parentFolderId, FolderShape folderShape, PageView view, FolderQueryTraversal traversal) => FindFolder(parentFolderId, folderShape, null, view, traversal);

        public FindFolderResponse FindFolder(FolderId parentFolderId, FolderShape folderShape, Restriction restriction, PageView view, FolderQueryTraversal traversal)
        {
            var store = Store();
            return store.Locked(() =>
            {
                var (area, parent) = FolderRecordOf(store, parentFolderId);
                var all = store.Folders(area).ToList();
                var found = new List<LocalStore.FolderRecord>();
                var parents = new HashSet<string> { parent.Key };
                foreach (var record in all)
                {
                    // Records come in creation order, so a parent is always seen before its children.
                    if (record.ParentKey != null && parents.Contains(record.ParentKey))
                    {
                        found.Add(record);
                        if (traversal == FolderQueryTraversal.Deep)
                        {
                            parents.Add(record.Key);
                        }
                    }
                }
                var folders = found.Select(r => ToFolder(store, area, r)).Where(f => restriction == null || restriction.Matches(p => ValueOf(f, p))).ToList();
                var response = new FindFolderResponse();
                var page = Page(folders, view, out var next, out var last);
                response.Folders = page;
                response.IndexedPagingOffset = next;
                response.IncludesLastItemInRange = last;
                return response;
            });
        }

        public FolderId UpdateFolder(FolderChange folderChange)
        {
            var store = Store();
            return store.Locked(() =>
            {
                var (area, record) = FolderRecordOf(store, folderChange.FolderId);
                if (folderChange.PropertiesToSet.Any(p => p.PropertyPath?.Field == "PermissionSet") && !(record.Folder is CalendarFolder))
                {
                    record.Folder = new CalendarFolder { DisplayName = record.Folder.DisplayName, FolderClass = record.Folder.FolderClass };
                }
                foreach (var property in folderChange.PropertiesToSet)
                {
                    SetValue(record.Folder, property);
                }
                store.Save(area, record);
                return new FolderId(LocalStore.MakeId(area, record.Key));
            });
        }

        // ---------------------------------------------------------------- items

        public ItemId CreateItem(Item item, FolderId parentFolderId)
        {
            var store = Store();
            return store.Locked(() =>
            {
                var (area, folder) = FolderRecordOf(store, parentFolderId);
                return Insert(store, area, folder, item);
            });
        }

        public ItemId CreateItem(Item item, StandardFolder standardFolder) => CreateItem(item, new StandardFolderId(standardFolder));

        public IList<ItemInfoResponse> CreateItem(IList<Item> items, FolderId parentFolderId)
        {
            return items.Select(item => new ItemInfoResponse { ItemId = CreateItem(item, parentFolderId) }).ToList();
        }

        public Item GetItem(ItemId itemId) => Load(itemId, null);

        public Message GetMessage(ItemId itemId, Stream mimeStream) => GetMessage(itemId, null, mimeStream);

        public Message GetMessage(ItemId itemId, IList<PropertyPath> propertyPaths, Stream mimeStream)
        {
            var message = Load(itemId, propertyPaths) as Message ?? throw new ServiceRequestException("The item is not a message.", "ErrorItemNotFound");
            if (mimeStream != null && message.MimeContent?.Bytes != null)
            {
                mimeStream.Write(message.MimeContent.Bytes, 0, message.MimeContent.Bytes.Length);
            }
            return message;
        }

        public Appointment GetAppointment(ItemId itemId, IList<PropertyPath> propertyPaths) => Load(itemId, propertyPaths) as Appointment ?? throw NotFound();

        public Contact GetContact(ItemId itemId, IList<PropertyPath> propertyPaths) => Load(itemId, propertyPaths) as Contact ?? throw NotFound();

        public Task GetTask(ItemId itemId, IList<PropertyPath> propertyPaths) => Load(itemId, propertyPaths) as Task ?? throw NotFound();

        public Note GetNote(ItemId itemId) => Load(itemId, null) as Note ?? throw NotFound();

        public DistributionList GetDistributionList(ItemId itemId) => Load(itemId, null) as DistributionList ?? throw NotFound();

        /// <summary>
        /// Only checks that the distribution list exists and answers with an empty response,
        /// whereas Exchange's ExpandDL operation returns the list's members.
        /// </summary>
        public ExpandDistributionListResponse ExpandDistributionList(ItemId itemId)
        {
            GetDistributionList(itemId);
            return new ExpandDistributionListResponse();
        }

        public FindItemResponse FindItem(FolderId parentFolderId, IList<PropertyPath> propertyPaths) => Find(parentFolderId, propertyPaths, null, null, null);

        public FindItemResponse FindItem(FolderId parentFolderId, ItemShape itemShape) => Find(parentFolderId, itemShape?.PropertyPaths, null, null, null);

        public FindItemResponse FindItem(FolderId parentFolderId, View view) => Find(parentFolderId, null, null, view, null);

        public FindItemResponse FindItem(StandardFolder standardFolder, IList<PropertyPath> propertyPaths) => Find(new StandardFolderId(standardFolder), propertyPaths, null, null, null);

        public FindItemResponse FindItem(FolderId parentFolderId, ItemShape itemShape, View view) => Find(parentFolderId, itemShape?.PropertyPaths, null, view, null);

        public FindItemResponse FindItem(FolderId parentFolderId, Restriction restriction, View view) => Find(parentFolderId, null, restriction, view, null);

        public FindItemResponse FindItem(FolderId parentFolderId, IList<PropertyPath> propertyPaths, View view) => Find(parentFolderId, propertyPaths, null, view, null);

        public FindItemResponse FindItem(StandardFolder standardFolder, IList<PropertyPath> propertyPaths, Restriction restriction) => Find(new StandardFolderId(standardFolder), propertyPaths, restriction, null, null);

        public FindItemResponse FindItem(FolderId parentFolderId, IList<PropertyPath> propertyPaths, Restriction restriction) => Find(parentFolderId, propertyPaths, restriction, null, null);

        public FindItemResponse FindItem(FolderId parentFolderId, IList<PropertyPath> propertyPaths, Restriction restriction, View view) => Find(parentFolderId, propertyPaths, restriction, view, null);

        /// <summary>
        /// The traversal argument is ignored, so each folder is searched as if shallow.
        /// </summary>
        public IList<FindItemResponse> FindItem(IList<FolderId> parentFolderIds, ItemShape itemShape, View view, ItemQueryTraversal traversal, QueryString queryString)
        {
            return parentFolderIds.Select(id => Find(id, itemShape?.PropertyPaths, null, view, queryString)).ToList();
        }

        /// <summary>
        /// The conflictResolution and sendMeetingOption arguments are ignored. The caller's change
        /// key is never compared with the stored version, and no meeting update goes to attendees.
        /// Exchange can refuse a stale change key and, when asked, sends updates.
        /// </summary>
        public ItemId UpdateItem(ItemChange itemChange, ConflictResolution conflictResolution, SendMeetingOption sendMeetingOption)
        {
            var store = Store();
            return store.Locked(() =>
            {
                var (area, record, index) = ItemRecordOf(store, itemChange.ItemId);
                if (index > 0)
                {
                    // A change to one occurrence is kept on its series as a modified occurrence.
                    var series = (Appointment)record.Item;
                    var occurrence = Recurrences.Occurrence(series, index) ?? throw NotFound();
                    var modified = series.ModifiedOccurrences.FirstOrDefault(o => o.OriginalStartTime == occurrence.OriginalStartTime);
                    if (modified == null)
                    {
                        modified = occurrence;
                        series.ModifiedOccurrences.Add(modified);
                    }
                    foreach (var property in itemChange.PropertiesToSet)
                    {
                        SetValue(modified, property);
                    }
                }
                else
                {
                    foreach (var property in itemChange.PropertiesToSet)
                    {
                        SetValue(record.Item, property);
                    }
                }
                record.Item.LastModifiedTime = DateTime.UtcNow;
                record.Version++;
                store.Save(area, record);
                return new ItemId(itemChange.ItemId.Id, record.Version.ToString(System.Globalization.CultureInfo.InvariantCulture));
            });
        }

        public Response DeleteItem(ItemId itemId) => DeleteItem(itemId, DeleteType.HardDelete, SendMeetingInvitations.DoNotSendToAllAttendees);

        /// <summary>
        /// The deleteType and sendMeetingInvitations arguments are ignored. The record is removed
        /// outright even for MoveToDeletedItems or SoftDelete, where Exchange would move it to
        /// Deleted Items or keep it recoverable, and no cancellation is sent.
        /// </summary>
        public Response DeleteItem(ItemId itemId, DeleteType deleteType, SendMeetingInvitations sendMeetingInvitations)
        {
            var store = Store();
            return store.Locked(() =>
            {
                var (area, record, index) = ItemRecordOf(store, itemId);
                if (index > 0)
                {
                    var series = (Appointment)record.Item;
                    var occurrence = Recurrences.Occurrence(series, index) ?? throw NotFound();
                    series.DeletedOccurrences.Add(occurrence);
                    record.Version++;
                    store.Save(area, record);
                }
                else
                {
                    store.Delete(area, record);
                }
                return new Response();
            });
        }

        public ItemInfoResponse Send(Message message) => Send(message, default);

        /// <summary>
        /// Delivers a copy to the Inbox of each recipient whose mailbox is in the store and keeps one in the
        /// sender's Sent Items.
        /// </summary>
        public ItemInfoResponse Send(Message message, MessageDisposition messageDisposition)
        {
            // The messageDisposition argument is ignored, so every call both delivers and keeps a
            // copy in Sent Items. Exchange saves only a draft for SaveOnly and keeps no copy for
            // SendOnly.
            var store = Store();
            return store.Locked(() =>
            {
                var copy = LocalStore.Clone(message);
                MimeConverter.Complete(copy);
                var recipients = copy.ToRecipients.Concat(copy.CcRecipients).Concat(copy.BccRecipients)
                    .Select(m => LocalStore.AreaOf(m?.EmailAddress)).Where(a => a != null).Distinct();
                foreach (var area in recipients.Intersect(store.Mailboxes().Select(LocalStore.AreaOf)))
                {
                    var delivered = LocalStore.Clone(copy);
                    delivered.ReceivedTime = DateTime.UtcNow;
                    Insert(store, area, store.WellKnown(area, StandardFolder.Inbox), delivered);
                }
                var sender = MailboxArea(null);
                store.EnsureArea(sender);
                copy.IsRead = true;
                return new ItemInfoResponse { ItemId = Insert(store, sender, store.WellKnown(sender, StandardFolder.SentItems), copy) };
            });
        }

        // ---------------------------------------------------------------- attachments

        public AttachmentId CreateAttachment(Attachment attachment, string itemId)
        {
            var store = Store();
            return store.Locked(() =>
            {
                var (area, record, _) = ItemRecordOf(store, new ItemId(itemId));
                var stored = LocalStore.Clone(attachment);
                stored.Id = itemId + ":" + Guid.NewGuid().ToString("N");
                if (stored is FileAttachment file)
                {
                    stored.Size = file.Content?.Length ?? 0;
                }
                record.Item.StoredAttachments.Add(stored);
                record.Item.Attachments.Add(new AttachmentInfo { Id = stored.Id, Name = stored.Name, Size = stored.Size, IsInline = stored.IsInline });
                record.Version++;
                store.Save(area, record);
                return new AttachmentId(stored.Id);
            });
        }

        public IList<CreateAttachmentResponse> CreateAttachment(IList<Attachment> attachments, ItemId itemId)
        {
            return attachments.Select(a => new CreateAttachmentResponse { AttachmentId = CreateAttachment(a, itemId.Id) }).ToList();
        }

        public Attachment GetAttachment(string attachmentId, AttachmentShape attachmentShape)
        {
            var separator = attachmentId?.LastIndexOf(':') ?? -1;
            if (separator < 0)
            {
                throw new ServiceRequestException("The attachment id is malformed.", "ErrorInvalidIdMalformed");
            }
            var store = Store();
            return store.Locked(() =>
            {
                var (_, record, _) = ItemRecordOf(store, new ItemId(attachmentId.Substring(0, separator)));
                return record.Item.StoredAttachments.FirstOrDefault(a => a.Id == attachmentId)
                    ?? throw new ServiceRequestException("The attachment was not found.", "ErrorAttachmentNotFound");
            });
        }

        public IList<Attachment> GetAttachments(IList<AttachmentInfo> attachments, AttachmentShape attachmentShape)
        {
            return attachments.Select(a => GetAttachment(a.Id, attachmentShape)).ToList();
        }

        // ---------------------------------------------------------------- settings

        public GetUserConfigurationResponse GetUserConfiguration(UserConfigurationName name) => GetUserConfiguration(name, UserConfigurationProperty.XmlData);

        public GetUserConfigurationResponse GetUserConfiguration(UserConfigurationName name, UserConfigurationProperty property)
        {
            var store = Store();
            return store.Locked(() =>
            {
                var (area, folder) = FolderRecordOf(store, name.FolderId);
                var configuration = store.Setting<UserConfiguration>(area, "config:" + folder.Key + ":" + name.Name);
                return configuration == null
                    ? new GetUserConfigurationResponse { ResponseCode = ResponseCode.ErrorItemNotFound, MessageText = "The specified object was not found in the store." }
                    : new GetUserConfigurationResponse { UserConfiguration = configuration };
            });
        }

        public Response CreateUserConfiguration(UserConfiguration userConfiguration) => SaveUserConfiguration(userConfiguration, false);

        public Response UpdateUserConfiguration(UserConfiguration userConfiguration) => SaveUserConfiguration(userConfiguration, true);

        private Response SaveUserConfiguration(UserConfiguration userConfiguration, bool mustExist)
        {
            var store = Store();
            return store.Locked(() =>
            {
                var (area, folder) = FolderRecordOf(store, userConfiguration.Name.FolderId);
                var name = "config:" + folder.Key + ":" + userConfiguration.Name.Name;
                var exists = store.Setting<UserConfiguration>(area, name) != null;
                if (mustExist && !exists)
                {
                    throw new ServiceRequestException("The specified object was not found in the store.", "ErrorItemNotFound");
                }
                if (!mustExist && exists)
                {
                    throw new ServiceRequestException("An object with this name already exists.", "ErrorItemSave");
                }
                store.SaveSetting(area, name, userConfiguration);
                return new Response();
            });
        }

        public OutOfOfficeResponse GetOutOfOffice(string emailAddress)
        {
            var store = Store();
            var area = MailboxArea(emailAddress);
            return store.Locked(() =>
            {
                store.EnsureArea(area);
                return new OutOfOfficeResponse { OutOfOffice = store.Setting<OutOfOffice>(area, "oof") ?? new OutOfOffice() };
            });
        }

        public Response SetOutOfOffice(OutOfOffice outOfOffice, string emailAddress)
        {
            var store = Store();
            var area = MailboxArea(emailAddress);
            return store.Locked(() =>
            {
                store.EnsureArea(area);
                store.SaveSetting(area, "oof", outOfOffice);
                return new Response();
            });
        }

        public DelegateResponse GetDelegate(Mailbox mailbox, bool includePermissions)
        {
            var store = Store();
            var area = MailboxArea(mailbox?.EmailAddress);
            return store.Locked(() =>
            {
                store.EnsureArea(area);
                return new DelegateResponse { DelegateUsers = store.Setting<List<DelegateUser>>(area, "delegates") ?? new List<DelegateUser>() };
            });
        }

        public DelegateUserResponse AddDelegate(Mailbox mailbox, DelegateUser delegateUser)
        {
            var store = Store();
            var area = MailboxArea(mailbox?.EmailAddress);
            return store.Locked(() =>
            {
                store.EnsureArea(area);
                var delegates = store.Setting<List<DelegateUser>>(area, "delegates") ?? new List<DelegateUser>();
                if (delegates.Any(d => string.Equals(d.UserId?.PrimarySmtpAddress, delegateUser.UserId?.PrimarySmtpAddress, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new ServiceRequestException("The delegate already exists.", "ErrorDelegateAlreadyExists");
                }
                delegates.Add(delegateUser);
                store.SaveSetting(area, "delegates", delegates);
                return new DelegateUserResponse();
            });
        }

        public GetRulesResponse GetRules()
        {
            var store = Store();
            var area = MailboxArea(null);
            return store.Locked(() =>
            {
                store.EnsureArea(area);
                return new GetRulesResponse { Rules = store.Setting<List<Rule>>(area, "rules") ?? new List<Rule>() };
            });
        }

        public RuleOperationResponse CreateRule(Rule rule)
        {
            var store = Store();
            var area = MailboxArea(null);
            return store.Locked(() =>
            {
                store.EnsureArea(area);
                var rules = store.Setting<List<Rule>>(area, "rules") ?? new List<Rule>();
                var stored = LocalStore.Clone(rule);
                stored.Id = Guid.NewGuid().ToString("N");
                rules.Add(stored);
                store.SaveSetting(area, "rules", rules);
                return new RuleOperationResponse();
            });
        }

        // ---------------------------------------------------------------- directory

        public GetServerTimeZonesResponse GetServerTimeZones(string timeZoneId)
        {
            // The zone is looked up among this machine's time zones and only its id and display
            // name are filled. Exchange returns the server's own definitions with their transition
            // rules.
            var response = new GetServerTimeZonesResponse();
            if (TimeZoneInfo.TryFindSystemTimeZoneById(timeZoneId, out var zone))
            {
                response.TimeZoneDefinitions.Add(new TimeZoneDefinition { Id = timeZoneId, Name = zone.DisplayName });
            }
            return response;
        }

        public ResolveNamesResponse ResolveNames(string name, bool returnFullContactData, View view) => ResolveNames(name, returnFullContactData, ResolveNamesSearchScope.ActiveDirectoryContacts);

        /// <summary>
        /// Finds the mailboxes of the store whose address starts with the name and, unless only the directory is
        /// searched, the contacts of the current mailbox whose name or address does.
        /// </summary>
        public ResolveNamesResponse ResolveNames(string name, bool returnFullContactData, ResolveNamesSearchScope searchScope)
        {
            var store = Store();
            var text = (name ?? string.Empty).Trim();
            if (text.StartsWith("smtp:", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(5);
            }
            return store.Locked(() =>
            {
                var response = new ResolveNamesResponse();
                foreach (var mailbox in store.Mailboxes().Where(m => m.StartsWith(text, StringComparison.OrdinalIgnoreCase)))
                {
                    response.Resolutions.Add(new Resolution { Mailbox = new Mailbox(mailbox, mailbox) { Type = MailboxType.Mailbox } });
                }
                if (searchScope == ResolveNamesSearchScope.ActiveDirectoryContacts)
                {
                    var area = MailboxArea(null);
                    var contactsFolder = store.AreaExists(area) ? store.WellKnown(area, StandardFolder.Contacts) : null;
                    foreach (var record in contactsFolder == null ? Enumerable.Empty<LocalStore.ItemRecord>() : store.Items(area).Where(r => r.FolderKey == contactsFolder.Key))
                    {
                        if (record.Item is Contact contact)
                        {
                            var address = new[] { contact.Email1Address, contact.Email2Address, contact.Email3Address }
                                .FirstOrDefault(a => a != null && a.StartsWith(text, StringComparison.OrdinalIgnoreCase));
                            if (address != null || (contact.DisplayName ?? string.Empty).StartsWith(text, StringComparison.OrdinalIgnoreCase))
                            {
                                response.Resolutions.Add(new Resolution
                                {
                                    Mailbox = new Mailbox(address ?? contact.Email1Address, contact.DisplayName) { Type = MailboxType.Contact },
                                    Contact = returnFullContactData ? contact : null,
                                });
                            }
                        }
                    }
                }
                if (response.Resolutions.Count == 0)
                {
                    throw new ServiceRequestException("No results were found.", "ErrorNameResolutionNoResults");
                }
                return response;
            });
        }

        public GetRoomListsResponse GetRoomLists()
        {
            var store = Store();
            return new GetRoomListsResponse { RoomLists = store.RoomLists().Keys.Select(k => new Mailbox(k, k)).ToList() };
        }

        public GetRoomsResponse GetRooms(Mailbox roomList)
        {
            var store = Store();
            var lists = store.RoomLists();
            if (roomList?.EmailAddress == null || !lists.TryGetValue(roomList.EmailAddress, out var rooms))
            {
                throw new ServiceRequestException("The room list was not found.", "ErrorNameResolutionNoResults");
            }
            return new GetRoomsResponse { Rooms = rooms.Select(r => new Mailbox(r, r)).ToList() };
        }

        /// <summary>The contacts of a folder whose name or address contains the query, a page at a time.</summary>
        public FindPeopleResponse FindPeople(StandardFolder standardFolder, PersonaShape shape, IndexedPageView view, string query)
        {
            var found = Find(new StandardFolderId(standardFolder), null, null, null, null).Items.OfType<Contact>()
                .Where(c => string.IsNullOrEmpty(query)
                    || (c.DisplayName ?? string.Empty).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0
                    || new[] { c.Email1Address, c.Email2Address, c.Email3Address }.Any(a => a != null && a.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0))
                .Select(c => new Persona { DisplayName = c.DisplayName, GivenName = c.GivenName, Surname = c.Surname, EmailAddress = new Mailbox(c.Email1Address, c.DisplayName) })
                .ToList();
            return new FindPeopleResponse { Personas = Page(found, view, out _, out _) };
        }

        // ---------------------------------------------------------------- internals

        private LocalStore Store() => new LocalStore(Url);

        private static ServiceRequestException NotFound() => new ServiceRequestException("The specified object was not found in the store.", "ErrorItemNotFound");

        /// <summary>The store area of a mailbox: the one named, else the impersonated user, else the user of the credentials.</summary>
        private string MailboxArea(string emailAddress)
        {
            var address = emailAddress ?? ExchangeImpersonation?.PrimarySmtpAddress ?? CredentialUser();
            return LocalStore.AreaOf(address) ?? throw new ServiceRequestException("No mailbox was named and the request acts as no user.", "ErrorMissingEmailAddress");
        }

        private string CredentialUser()
        {
            switch (Credentials)
            {
                case NetworkCredential credential:
                    return credential.UserName;
                case CredentialCache cache:
                    return cache.Cast<NetworkCredential>().Select(c => c.UserName).FirstOrDefault(u => !string.IsNullOrEmpty(u));
                default:
                    return null;
            }
        }

        private (string Area, LocalStore.FolderRecord Record) FolderRecordOf(LocalStore store, FolderId folderId)
        {
            if (folderId is StandardFolderId standard && string.IsNullOrEmpty(standard.Id))
            {
                var area = standard.Folder == StandardFolder.PublicFoldersRoot ? LocalStore.PublicArea : MailboxArea(standard.Mailbox?.EmailAddress);
                store.EnsureArea(area);
                return (area, store.WellKnown(area, standard.Folder) ?? throw new ServiceRequestException("The specified folder could not be found in the store.", "ErrorFolderNotFound"));
            }
            if (folderId != null && LocalStore.TryParseId(folderId.Id, out var folderArea, out var key, out _))
            {
                var record = store.Folder(folderArea, key);
                if (record != null)
                {
                    return (folderArea, record);
                }
            }
            throw new ServiceRequestException("The specified folder could not be found in the store.", "ErrorFolderNotFound");
        }

        private static (string Area, LocalStore.ItemRecord Record, int Index) ItemRecordOf(LocalStore store, ItemId itemId)
        {
            if (itemId != null && LocalStore.TryParseId(itemId.Id, out var area, out var key, out var index))
            {
                var record = store.Item(area, key);
                if (record != null)
                {
                    var occurrence = itemId is OccurrenceItemId occurrenceId ? occurrenceId.Index : index;
                    if (occurrence > 0 && !(record.Item is Appointment))
                    {
                        throw NotFound();
                    }
                    return (area, record, occurrence);
                }
            }
            throw NotFound();
        }

        private Folder ToFolder(LocalStore store, string area, LocalStore.FolderRecord record)
        {
            var folder = record.Folder;
            folder.FolderId = new FolderId(LocalStore.MakeId(area, record.Key));
            folder.ParentFolderId = record.ParentKey == null ? null : new FolderId(LocalStore.MakeId(area, record.ParentKey));
            folder.TotalCount = store.Items(area).Count(i => i.FolderKey == record.Key);
            folder.ChildFolderCount = store.Folders(area).Count(f => f.ParentKey == record.Key);
            return folder;
        }

        private static ItemId Insert(LocalStore store, string area, LocalStore.FolderRecord folder, Item item)
        {
            var stored = LocalStore.Clone(item);
            var key = Guid.NewGuid().ToString("N");
            MimeConverter.Complete(stored);
            if (stored.CreatedTime == default)
            {
                stored.CreatedTime = DateTime.UtcNow;
            }
            stored.LastModifiedTime = DateTime.UtcNow;
            stored.ItemId = null;
            stored.ParentFolderId = null;
            stored.MimeContent = stored is Message ? stored.MimeContent : null;
            store.Save(area, new LocalStore.ItemRecord { Key = key, FolderKey = folder.Key, Version = 1, Item = stored });
            // The change key is the record's version counter as text, starting at "1", which
            // UpdateItem, DeleteItem on an occurrence and CreateAttachment raise by one. Exchange
            // hands out opaque change keys instead.
            return new ItemId(LocalStore.MakeId(area, key), "1");
        }

        private Item Load(ItemId itemId, IList<PropertyPath> propertyPaths)
        {
            var store = Store();
            return store.Locked(() =>
            {
                var (area, record, index) = ItemRecordOf(store, itemId);
                var item = Project(area, record, propertyPaths, true);
                if (index > 0)
                {
                    var series = (Appointment)item;
                    var occurrence = Recurrences.Occurrence(series, index) ?? throw NotFound();
                    if (series.DeletedOccurrences.Any(o => o.OriginalStartTime == occurrence.OriginalStartTime))
                    {
                        throw new ServiceRequestException("The occurrence was deleted from the recurrence.", "ErrorCalendarOccurrenceIsDeletedFromRecurrence");
                    }
                    var modified = series.ModifiedOccurrences.FirstOrDefault(o => o.OriginalStartTime == occurrence.OriginalStartTime) ?? occurrence;
                    series.ItemId = new ItemId(LocalStore.MakeId(area, record.Key, index), record.Version.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    series.StartTime = modified.StartTime;
                    series.EndTime = modified.EndTime;
                    series.Recurrence = null;
                    series.InstanceType = InstanceType.Occurrence;
                    series.ModifiedOccurrences.Clear();
                    series.DeletedOccurrences.Clear();
                }
                return item;
            });
        }

        /// <summary>The item as a response carries it: its id, and of its extended properties only those asked for.</summary>
        private static Item Project(string area, LocalStore.ItemRecord record, IList<PropertyPath> propertyPaths, bool withMime)
        {
            var item = record.Item;
            item.ItemId = new ItemId(LocalStore.MakeId(area, record.Key), record.Version.ToString(System.Globalization.CultureInfo.InvariantCulture));
            item.ParentFolderId = new FolderId(LocalStore.MakeId(area, record.FolderKey));
            item.MimeContent = withMime ? new MimeContent(MimeConverter.ToMime(item)) : null;
            item.Size = item.MimeContent?.Bytes?.Length ?? MimeConverter.ToMime(item).Length;
            var requested = new ExtendedPropertyList();
            foreach (var path in (propertyPaths ?? Array.Empty<PropertyPath>()).OfType<ExtendedPropertyPath>())
            {
                var stored = item.ExtendedProperties[path];
                if (stored != null)
                {
                    requested.Add(stored);
                }
                else if (path.Field != null && ValueOf(item, path) is object value)
                {
                    requested.Add(new ExtendedProperty { PropertyPath = path, RawValue = value is Enum || value is IEnumerable<MessageFlag> ? Convert.ToInt64(MimeConverter.FlagsOf(value), System.Globalization.CultureInfo.InvariantCulture) : value });
                }
            }
            item.ExtendedProperties = requested;
            item.StoredAttachments = new List<Attachment>();
            return item;
        }

        private FindItemResponse Find(FolderId folderId, IList<PropertyPath> propertyPaths, Restriction restriction, View view, QueryString queryString)
        {
            var store = Store();
            return store.Locked(() =>
            {
                var (area, folder) = FolderRecordOf(store, folderId);
                // The query string is split on spaces, and each word must occur, ignoring case, in
                // the subject or body text. Exchange reads the query as Advanced Query Syntax
                // against its search index, so phrases, property filters and operators do not work
                // here.
                var words = (queryString?.Query ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var items = store.Items(area).Where(r => r.FolderKey == folder.Key)
                    .Where(r => restriction == null || restriction.Matches(p => ValueOf(r.Item, p)))
                    .Where(r => words.All(w => (r.Item.Subject ?? string.Empty).IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0
                        || (r.Item.Body?.Text ?? string.Empty).IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                    .Select(r => Project(area, r, propertyPaths, false))
                    .ToList();
                var response = new FindItemResponse { Items = Page(items, view, out var next, out var last) };
                response.IndexedPagingOffset = next;
                response.IncludesLastItemInRange = last;
                return response;
            });
        }

        private static List<T> Page<T>(List<T> all, View view, out int next, out bool last)
        {
            var offset = Math.Max(0, (view as PageView)?.Offset ?? 0);
            var max = view?.MaxEntriesReturned ?? 0;
            var page = all.Skip(offset).Take(max > 0 ? max : int.MaxValue).ToList();
            next = offset + page.Count;
            last = next >= all.Count;
            return page;
        }

        /// <summary>The value a path names on an item or folder: a field, or an extended property.</summary>
        internal static object ValueOf(object target, PropertyPath path)
        {
            if (path == null || target == null)
            {
                return null;
            }
            if (path is ExtendedPropertyPath extended && target is Item item)
            {
                var stored = item.ExtendedProperties[extended];
                if (stored != null)
                {
                    return stored.RawValue ?? (stored.Values.Count > 0 ? stored.Values : null);
                }
            }
            if (path.Field == null)
            {
                return null;
            }
            var property = target.GetType().GetProperty(path.Field, BindingFlags.Public | BindingFlags.Instance);
            var value = property?.GetValue(target);
            return value is DateTime date && date == default ? null : value;
        }

        private static void SetValue(object target, Property change)
        {
            var path = change.PropertyPath;
            var property = path?.Field == null ? null : target.GetType().GetProperty(path.Field, BindingFlags.Public | BindingFlags.Instance);
            if (property != null && property.CanWrite)
            {
                property.SetValue(target, ConvertTo(change.RawValue, property.PropertyType));
                return;
            }
            if (path is ExtendedPropertyPath extended && target is Item item)
            {
                item.ExtendedProperties.RemoveAll(p => extended.Equals(p.PropertyPath));
                item.ExtendedProperties.Add(change as ExtendedProperty ?? new ExtendedProperty { PropertyPath = extended, RawValue = change.RawValue });
                return;
            }
            throw new ServiceRequestException("The property " + path + " cannot be set on this object.", "ErrorInvalidPropertySet");
        }

        private static object ConvertTo(object value, System.Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
            {
                return value is string text ? Enum.Parse(target, text, true) : Enum.ToObject(target, Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture));
            }
            if (target == typeof(DateTime) && value is string date)
            {
                return DateTime.Parse(date, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal);
            }
            return Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
