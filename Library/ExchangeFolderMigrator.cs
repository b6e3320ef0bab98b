/*
 * Keeps an in-memory picture of one Exchange mailbox, archive or public folder tree, and resolves
 * or creates target folders by delimited path. StartImport or StartExport must run first: each
 * sets the current standard folder, assigns the shared logger and calls
 * InitializeCacheFolderHierarchy, which reads well-known folder ids and names, fills the
 * reserved-name table and crawls folders page by page. The GetOrCreate methods then look up
 * lowercased path keys in the folder caches and create folders through FExchangeService only on a
 * miss, caching each result. The Hashtables hold keys of items already present in the target,
 * filled by CacheObject and AddCachedItem and queried by the Contains methods.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS;
using Independentsoft.Exchange;
using UserConfiguration = MelveVia.Migrate.Migration.Core.UserConfiguration;

#endregion

internal sealed partial class ExchangeFolderMigrator
{
	/// <summary>
	/// Static, so it is shared by every instance; each StartImport or StartExport call replaces it.
	/// The other methods log through it, so calling them before a Start method dereferences null.
	/// </summary>
	private static NLog.Logger sLogger;

	/// <summary>
	/// Used for every folder lookup, folder creation and item search. Its Service.Timeout is raised
	/// only while the hierarchy is initialized and is then restored.
	/// </summary>
	private readonly ExchangeService FExchangeService;

	private readonly UserConfiguration FUserConfiguration;

	/// <summary>
	/// Set from the Inbox lookup during initialization, so it holds the Inbox folder id rather than
	/// the mailbox root id.
	/// </summary>
	private FolderId FRootFolderId;

	private string FInboxFolderName;

	/// <summary>
	/// The id and name pairs below are filled by GetFolder calls on the matching well-known folders
	/// during initialization. The names feed the reserved-name table and the archive prefixes in
	/// GetOrCreateStandardFolderChild. All of them stay null when the recoverable-items mode skips
	/// that block.
	/// </summary>
	private string FSentItemsFolderId;

	private string FSentItemsFolderName;

	private string FDeletedItemsFolderId;

	private string FDeletedItemsFolderName;

	private string FDraftsFolderId;

	private string FDraftsFolderName;

	private string FOutboxFolderId;

	private string FOutboxFolderName;

	private string FJunkFolderId;

	private string FJunkFolderName;

	private string FCalendarFolderId;

	private string FCalendarFolderName;

	private string FContactsFolderId;

	private string FContactsFolderName;

	private string FTasksFolderId;

	private string FTasksFolderName;

	private string FNotesFolderId;

	private string FNotesFolderName;

	/// <summary>
	/// Filled only when HandleRecoverableItemsOnlyBySkipPrimary returns true and the current root
	/// is not the public folder root.
	/// </summary>
	private string FRecoverableItemsFolderId;

	private string FRecoverableItemsFolderName;

	/// <summary>
	/// Read for public nesting, the recoverable-items mode, the calendar scope, the channel export
	/// type and the import platform check.
	/// </summary>
	private Configuration FExchangeConfiguration;

	/// <summary>
	/// Flat list of every folder registered while crawling, each with a type and a name. GetFolders
	/// and SelectFoldersByNameAndType filter it, and MailboxCacheClear empties it.
	/// </summary>
	private readonly List<ExchangeFolder> FExchangeFolders = new List<ExchangeFolder>();

	/// <summary>
	/// Keys are the lowercased display names of the contacts, calendar, notes, tasks and outbox
	/// folders. The values are empty FolderId placeholders and only the keys are consulted. A mail
	/// path that matches a key gets a fixed suffix appended, so it cannot resolve to one of those
	/// folders.
	/// </summary>
	private readonly Dictionary<string, FolderId> FReservedFolderNames = new Dictionary<string, FolderId>();

	/// <summary>
	/// Defaults to MailboxRoot until a Start method sets it. It decides public versus mailbox
	/// addressing, name prefixes and archive parenting.
	/// </summary>
	private StandardFolder FCurrentStandardFolder = StandardFolder.MailboxRoot;

	/// <summary>
	/// Keys are full folder paths and display names, always lowercased with ToLowerInvariant, so
	/// lookups ignore case. For example, "Inbox" and "INBOX" share one entry.
	/// </summary>
	private Dictionary<string, FolderId> FFolderCache = new Dictionary<string, FolderId>();

	/// <summary>
	/// The per-type caches are keyed by ToLower of the requested name plus one fixed key for the
	/// main folder of that type.
	/// </summary>
	private Dictionary<string, FolderId> FMainCalendarCache = new Dictionary<string, FolderId>();

	private Dictionary<string, FolderId> FContactsFolderCache = new Dictionary<string, FolderId>();

	private Dictionary<string, FolderId> FTasksFolderCache = new Dictionary<string, FolderId>();

	private Dictionary<string, FolderId> FNotesFolderCache = new Dictionary<string, FolderId>();

	/// <summary>
	/// The item tables are keyed by item tag. The values are item id strings, or full contact and
	/// distribution list objects when resolved in full. A Contains check succeeds only when a
	/// stored key equals StringUtil.GetTagOrMd5 of the id being checked.
	/// </summary>
	private Hashtable FMailItems = new Hashtable();

	private Hashtable FCalendarItems = new Hashtable();

	private Hashtable FTaskItems = new Hashtable();

	private Hashtable FNoteItems = new Hashtable();

	private Hashtable FDistributionListItems = new Hashtable();

	private Hashtable FContactItems = new Hashtable();

	/// <summary>
	/// Only stores references; no server call happens until StartImport or StartExport.
	/// </summary>
	public ExchangeFolderMigrator(Configuration config, ExchangeService service,
		UserConfiguration userConfig)
	{
		FExchangeConfiguration = config;
		FExchangeService = service;
		FUserConfiguration = userConfig;
	}

	/// <summary>
	/// Resolved once at type initialization. Each property is passed as the second path to
	/// CacheObject, where its presence is the FindItem restriction and its value becomes the item
	/// key.
	/// </summary>
	public static PropertyName AppointmentMessageClass =
		new PropertyName(StringResolver.GetString(1588463692));

	public static PropertyName ContactMessageClass =
		new PropertyName(StringResolver.GetString(1588523842));

	public static PropertyName DistributionListMessageClass =
		new PropertyName(StringResolver.GetString(1588523779));

	public static PropertyName TaskMessageClass =
		new PropertyName(StringResolver.GetString(1588525522));

	public static PropertyName NoteMessageClass =
		new PropertyName(StringResolver.GetString(1588525421));

	public static PropertyName SourceFolderPathProperty =
		new PropertyName(StringResolver.GetString(1588525522));

	public static PropertyName SourceItemIdProperty =
		new PropertyName(StringResolver.GetString(1588525060));

	public static PropertyId ImportTagPropertyId =
		new PropertyId(33046, StandardPropertySet.Task, MapiPropertyType.Binary);

	public StandardFolder GetCurrentStandardFolder()
	{
		return FCurrentStandardFolder;
	}

	public void SetCurrentStandardFolder(StandardFolder value)
	{
		FCurrentStandardFolder = value;
	}

	public FolderId GetRootFolderId()
	{
		return FRootFolderId;
	}

	public void SetRootFolderId(FolderId value)
	{
		FRootFolderId = value;
	}

	public string GetInboxFolderName()
	{
		return FInboxFolderName;
	}

	public void SetInboxFolderName(string value)
	{
		FInboxFolderName = value;
	}

	public string GetSentItemsFolderId()
	{
		return FSentItemsFolderId;
	}

	public void SetSentItemsFolderId(string value)
	{
		FSentItemsFolderId = value;
	}

	public string GetSentItemsFolderName()
	{
		return FSentItemsFolderName;
	}

	public void SetSentItemsFolderName(string value)
	{
		FSentItemsFolderName = value;
	}

	public string GetDeletedItemsFolderId()
	{
		return FDeletedItemsFolderId;
	}

	public void SetDeletedItemsFolderId(string value)
	{
		FDeletedItemsFolderId = value;
	}

	public string GetDeletedItemsFolderName()
	{
		return FDeletedItemsFolderName;
	}

	public void SetDeletedItemsFolderName(string value)
	{
		FDeletedItemsFolderName = value;
	}

	public string GetDraftsFolderId()
	{
		return FDraftsFolderId;
	}

	public void SetDraftsFolderId(string value)
	{
		FDraftsFolderId = value;
	}

	public string GetDraftsFolderName()
	{
		return FDraftsFolderName;
	}

	public void SetDraftsFolderName(string value)
	{
		FDraftsFolderName = value;
	}

	public string GetOutboxFolderId()
	{
		return FOutboxFolderId;
	}

	public void SetOutboxFolderId(string value)
	{
		FOutboxFolderId = value;
	}

	public string GetOutboxFolderName()
	{
		return FOutboxFolderName;
	}

	public void SetOutboxFolderName(string value)
	{
		FOutboxFolderName = value;
	}

	public string GetJunkFolderId()
	{
		return FJunkFolderId;
	}

	public void SetJunkFolderId(string value)
	{
		FJunkFolderId = value;
	}

	public string GetJunkFolderName()
	{
		return FJunkFolderName;
	}

	public void SetJunkFolderName(string value)
	{
		FJunkFolderName = value;
	}

	public string GetCalendarFolderId()
	{
		return FCalendarFolderId;
	}

	public void SetCalendarFolderId(string value)
	{
		FCalendarFolderId = value;
	}

	public string GetCalendarFolderName()
	{
		return FCalendarFolderName;
	}

	public void SetCalendarFolderName(string value)
	{
		FCalendarFolderName = value;
	}

	public string GetContactsFolderId()
	{
		return FContactsFolderId;
	}

	public void SetContactsFolderId(string value)
	{
		FContactsFolderId = value;
	}

	public string GetContactsFolderName()
	{
		return FContactsFolderName;
	}

	public void SetContactsFolderName(string value)
	{
		FContactsFolderName = value;
	}

	public string GetTasksFolderId()
	{
		return FTasksFolderId;
	}

	public void SetTasksFolderId(string value)
	{
		FTasksFolderId = value;
	}

	public string GetTasksFolderName()
	{
		return FTasksFolderName;
	}

	public void SetTasksFolderName(string value)
	{
		FTasksFolderName = value;
	}

	public string GetNotesFolderId()
	{
		return FNotesFolderId;
	}

	public void SetNotesFolderId(string value)
	{
		FNotesFolderId = value;
	}

	public string GetNotesFolderName()
	{
		return FNotesFolderName;
	}

	public void SetNotesFolderName(string value)
	{
		FNotesFolderName = value;
	}

	public string GetRecoverableItemsFolderId()
	{
		return FRecoverableItemsFolderId;
	}

	public void SetRecoverableItemsFolderId(string value)
	{
		FRecoverableItemsFolderId = value;
	}

	public string GetRecoverableItemsFolderName()
	{
		return FRecoverableItemsFolderName;
	}

	public void SetRecoverableItemsFolderName(string value)
	{
		FRecoverableItemsFolderName = value;
	}

	/// <summary>
	/// The setters replace whole collection instances. MailboxCacheClear later clears whichever
	/// instance is current at that time.
	/// </summary>
	public Dictionary<string, FolderId> GetFolderCache()
	{
		return FFolderCache;
	}

	public void SetFolderCache(Dictionary<string, FolderId> value)
	{
		FFolderCache = value;
	}

	public Dictionary<string, FolderId> GetMainCalendarCache()
	{
		return FMainCalendarCache;
	}

	public void SetMainCalendarCache(Dictionary<string, FolderId> value)
	{
		FMainCalendarCache = value;
	}

	public Dictionary<string, FolderId> GetContactsFolderCache()
	{
		return FContactsFolderCache;
	}

	public void SetContactsFolderCache(Dictionary<string, FolderId> value)
	{
		FContactsFolderCache = value;
	}

	public Dictionary<string, FolderId> GetTasksFolderCache()
	{
		return FTasksFolderCache;
	}

	public void SetTasksFolderCache(Dictionary<string, FolderId> value)
	{
		FTasksFolderCache = value;
	}

	public Dictionary<string, FolderId> GetNotesFolderCache()
	{
		return FNotesFolderCache;
	}

	public void SetNotesFolderCache(Dictionary<string, FolderId> value)
	{
		FNotesFolderCache = value;
	}

	public Hashtable GetMailItems()
	{
		return FMailItems;
	}

	public void SetMailItems(Hashtable value)
	{
		FMailItems = value;
	}

	public Hashtable GetCalendarItems()
	{
		return FCalendarItems;
	}

	public void SetCalendarItems(Hashtable value)
	{
		FCalendarItems = value;
	}

	public Hashtable GetTaskItems()
	{
		return FTaskItems;
	}

	public void SetTaskItems(Hashtable value)
	{
		FTaskItems = value;
	}

	public Hashtable GetNoteItems()
	{
		return FNoteItems;
	}

	public void SetNoteItems(Hashtable value)
	{
		FNoteItems = value;
	}

	public Hashtable GetDistributionListItems()
	{
		return FDistributionListItems;
	}

	public void SetDistributionListItems(Hashtable value)
	{
		FDistributionListItems = value;
	}

	public Hashtable GetContactItems()
	{
		return FContactItems;
	}

	public void SetContactItems(Hashtable value)
	{
		FContactItems = value;
	}

	/// <summary>
	/// Hashtable keys compare with default string equality, so the id is converted by
	/// StringUtil.GetTagOrMd5 into the same form the stored keys are expected to have.
	/// </summary>
	public bool ContainsMailItem(string id)
	{
		return GetMailItems().ContainsKey(StringUtil.GetTagOrMd5(id));
	}

	public bool ContainsCalendarItem(string id)
	{
		return GetCalendarItems().ContainsKey(StringUtil.GetTagOrMd5(id));
	}

	public bool ContainsTaskItem(string id)
	{
		return GetTaskItems().ContainsKey(StringUtil.GetTagOrMd5(id));
	}

	public bool ContainsNoteItem(string id)
	{
		return GetNoteItems().ContainsKey(StringUtil.GetTagOrMd5(id));
	}

	public bool ContainsContactItem(string id)
	{
		return GetContactItems().ContainsKey(StringUtil.GetTagOrMd5(id));
	}

	public bool ContainsDistributionListItem(string id)
	{
		return GetDistributionListItems().ContainsKey(StringUtil.GetTagOrMd5(id));
	}

	/// <summary>
	/// Empties every item table, the crawled folder list, the path and per-type folder caches and
	/// the reserved names, so InitializeCacheFolderHierarchy can rebuild them from the server. The
	/// well-known id and name fields are not reset; the next initialization overwrites them when it
	/// reads the folders again.
	/// </summary>
	private void MailboxCacheClear()
	{
		GetMailItems().Clear();
		GetCalendarItems().Clear();
		GetNoteItems().Clear();
		GetTaskItems().Clear();
		GetContactItems().Clear();
		GetDistributionListItems().Clear();
		FExchangeFolders.Clear();
		GetFolderCache().Clear();
		FReservedFolderNames.Clear();
		GetMainCalendarCache().Clear();
		GetContactsFolderCache().Clear();
		GetTasksFolderCache().Clear();
		GetNotesFolderCache().Clear();
	}

	/// <summary>
	/// True for exactly eight types: Inbox, SentItems, MailItems, ArchiveRoot, Purges, Archive,
	/// DeletedItems and PublicFolderRoot. RecoverableItems, which GetMailFolders also returns,
	/// yields false here.
	/// </summary>
	public static bool IsPrimaryFolderType(BasicFolderType folderType)
	{
		return folderType == BasicFolderType.Inbox || folderType == BasicFolderType.SentItems ||
		       folderType == BasicFolderType.MailItems || folderType == BasicFolderType.ArchiveRoot ||
		       folderType == BasicFolderType.Purges || folderType == BasicFolderType.Archive ||
		       folderType == BasicFolderType.DeletedItems ||
		       folderType == BasicFolderType.PublicFolderRoot;
	}

	public List<ExchangeFolder> GetMailFolders()
	{
		// Results are grouped by type in this fixed sequence, and within one type they keep crawl
		// order.
		var mailboxFolders = new List<ExchangeFolder>();
		mailboxFolders.AddRange(GetFolders(BasicFolderType.PublicFolderRoot));
		mailboxFolders.AddRange(GetFolders(BasicFolderType.MailItems));
		mailboxFolders.AddRange(GetFolders(BasicFolderType.ArchiveRoot));
		mailboxFolders.AddRange(GetFolders(BasicFolderType.Inbox));
		mailboxFolders.AddRange(GetFolders(BasicFolderType.SentItems));
		mailboxFolders.AddRange(GetFolders(BasicFolderType.DeletedItems));
		mailboxFolders.AddRange(GetFolders(BasicFolderType.Archive));
		mailboxFolders.AddRange(GetFolders(BasicFolderType.RecoverableItems));
		mailboxFolders.AddRange(GetFolders(BasicFolderType.Purges));
		return mailboxFolders;
	}

	public List<ExchangeFolder> GetCalendarFolders()
	{
		var personalFolders = new List<ExchangeFolder>();
		personalFolders.AddRange(GetFolders(BasicFolderType.Calendar));
		// UserCalendar folders are added only when MigrateAllCalendars is set; otherwise only the
		// Calendar type is returned.
		if (FExchangeConfiguration.MigrateAllCalendars)
		{
			personalFolders.AddRange(GetFolders(BasicFolderType.UserCalendar));
		}

		return personalFolders;
	}

	public List<ExchangeFolder> GetContactFolders()
	{
		var personalFolders = new List<ExchangeFolder>();
		personalFolders.AddRange(GetFolders(BasicFolderType.Contacts));
		personalFolders.AddRange(GetFolders(BasicFolderType.DistributionList));
		return personalFolders;
	}

	public List<ExchangeFolder> GetTaskFolders()
	{
		var personalFolders = new List<ExchangeFolder>();
		personalFolders.AddRange(GetFolders(BasicFolderType.Tasks));
		personalFolders.AddRange(GetFolders(BasicFolderType.Journal));
		return personalFolders;
	}

	public List<ExchangeFolder> GetNoteFolders()
	{
		var personalFolders = new List<ExchangeFolder>();
		personalFolders.AddRange(GetFolders(BasicFolderType.StickyNotes));
		personalFolders.AddRange(GetFolders(BasicFolderType.Stickies));
		return personalFolders;
	}

	/// <summary>
	/// Linear scan over the crawled list that returns a new list, which is empty when no folder has
	/// the type.
	/// </summary>
	private List<ExchangeFolder> GetFolders(BasicFolderType folderType)
	{
		var exchangeFolders = new List<ExchangeFolder>();
		foreach (var F in FExchangeFolders)
		{
			if (F.FolderType == folderType)
			{
				exchangeFolders.Add(F);
			}
		}

		return exchangeFolders;
	}

	public void StartImport(StandardFolder standardFolder)
	{
		// The current standard folder must be set before initialization, because the crawl, the
		// folder addressing and the prefixes all branch on it.
		SetCurrentStandardFolder(standardFolder);
		sLogger = NLog.LogManager.GetLogger(StringResolver.GetString(1588511759));
		sLogger.Debug(StringResolver.GetString(1588511988), standardFolder);
		// Import mode makes InvokeWithRetry throw importer exceptions and binds an archive crawl
		// explicitly to the user mailbox.
		InitializeCacheFolderHierarchy(true);
	}

	public void StartExport(StandardFolder standardFolder)
	{
		SetCurrentStandardFolder(standardFolder);
		sLogger = NLog.LogManager.GetLogger(StringResolver.GetString(1588511949));
		sLogger.Debug(StringResolver.GetString(1588511914), standardFolder);
		// Export mode additionally registers the archive root itself as a mail folder when the
		// current root is the archive.
		InitializeCacheFolderHierarchy(false);
	}

	/// <summary>
	/// Resolves a delimited path to a folder id and creates missing levels from the top down. Each
	/// level is cached, so sibling paths reuse parents already created.
	/// </summary>
	public FolderId GetOrCreateMailFolder(string folderName, BasicFolderType folderType)
	{
		sLogger.Debug(StringResolver.GetString(1588511875), folderName);
		var nestedPublicFolderName = string.Empty;
		var folderClass = Core_Resources.constWsFolderTypeMail;
		// A nesting prefix is used only for public-folder runs with nesting enabled, a non-empty
		// nested name, and a path that does not already begin with that name.
		if (GetCurrentStandardFolder() == StandardFolder.PublicFoldersRoot &&
		    FExchangeConfiguration.ExchangeWsNestPublic &&
		    !string.IsNullOrEmpty(FExchangeConfiguration.ExchangeWsNestedPublicName) &&
		    !folderName.StartsWith(FExchangeConfiguration.ExchangeWsNestedPublicName))
		{
			nestedPublicFolderName = FExchangeConfiguration.ExchangeWsNestedPublicName;
		}

		// The delimiter is added only when a prefix was chosen and folderName is non-empty. For
		// example, prefix "Nest" and folder "A" become "Nest" + delimiter + "A", while an empty
		// folderName yields just "Nest".
		if (!string.IsNullOrEmpty(folderName) && !folderName.StartsWith(nestedPublicFolderName) &&
		    !string.IsNullOrEmpty(nestedPublicFolderName))
		{
			nestedPublicFolderName += Core_Resources.constWsFolderDelim;
		}

		nestedPublicFolderName += folderName;
		Dictionary<string, FolderId> folders;
		// Only MailItems is accepted. Any other type throws before any cache lookup or server
		// call.
		if (folderType.Equals(BasicFolderType.MailItems))
		{
			// If the whole path equals a reserved name, the fixed suffix is appended, so the
			// lookup and creation below use the renamed path.
			if (FReservedFolderNames.ContainsKey(nestedPublicFolderName.ToLowerInvariant()))
			{
				nestedPublicFolderName += StringResolver.GetString(1588512088);
			}

			folders = GetFolderCache();
		}
		else
		{
			throw new ExchangeWSImporterException(Core_Resources.constErrWsNestExNotSupplied +
			                                      folderType.ToString());
		}

		// A cache hit returns without a server call. The same lowercased key is used for every
		// later Add on this path.
		if (folders.ContainsKey(nestedPublicFolderName.ToLowerInvariant()))
		{
			sLogger.Debug(StringResolver.GetString(1588512032), nestedPublicFolderName);
			return folders[nestedPublicFolderName.ToLowerInvariant()];
		}

		if (nestedPublicFolderName.Contains(Core_Resources.constWsFolderDelim))
		{
			// Splits at the last delimiter. For example, "Nest·A·B" (with · as the delimiter)
			// gives parent "Nest·A" and child "B". A trailing delimiter leaves the child empty, so
			// the parent id is returned below.
			var parentName =
				nestedPublicFolderName.Substring(0, nestedPublicFolderName.LastIndexOf(Core_Resources.constWsFolderDelim));
			var childName = nestedPublicFolderName.Substring(
				nestedPublicFolderName.LastIndexOf(Core_Resources.constWsFolderDelim) + 1);
			sLogger.Debug("GetCustomFolderId parent folder:'{0}'", parentName);
			sLogger.Debug("GetCustomFolderId child folder:'{0}'", childName);
			// The recursion ends at a path without a delimiter, which is created under the public
			// folder root. For "Nest·A·B", "Nest" is created first, then "A" inside it, then "B".
			var parentFolder = GetOrCreateMailFolder(parentName, BasicFolderType.MailItems);
			if (parentFolder == null)
			{
				throw new ExchangeWSImporterException(
					string.Format(Core_Resources.constErrWsGetCustomFolderId, folderName));
			}

			if (string.IsNullOrEmpty(childName))
			{
				sLogger.Debug("GetCustomFolderId child folder is NULL");
				return parentFolder;
			}

			sLogger.Debug("GetCustomFolderId create child:'{0}' in parentId:'{1}'", childName, parentFolder.Id);
			// GetOrCreateFolder may, on one specific server error, clear the caches, re-crawl and
			// resolve the same path again recursively.
			var createdChildFolderId = GetOrCreateFolder(
				new Independentsoft.Exchange.Folder(childName, folderClass), nestedPublicFolderName,
				parentFolder, folderType);
			// This guard is needed because the retry path inside GetOrCreateFolder may already
			// have cached this key, and Dictionary.Add throws on a duplicate key.
			if (!folders.ContainsKey(nestedPublicFolderName.ToLowerInvariant()))
			{
				folders.Add(nestedPublicFolderName.ToLowerInvariant(), createdChildFolderId);
			}

			return createdChildFolderId;
		}

		sLogger.Debug(StringResolver.GetString(1588512467), nestedPublicFolderName);
		// A top-level name is always created under the public folder root without a mailbox,
		// whatever the current standard folder is.
		var createdFolderId = GetOrCreateFolder(
			new Independentsoft.Exchange.Folder(nestedPublicFolderName, folderClass), nestedPublicFolderName,
			new StandardFolderId(StandardFolder.PublicFoldersRoot), folderType);
		if (!folders.ContainsKey(nestedPublicFolderName.ToLowerInvariant()))
		{
			folders.Add(nestedPublicFolderName.ToLowerInvariant(), createdFolderId);
		}

		return createdFolderId;
	}

	/// <summary>
	/// Uses the current standard folder as the owner in which top-level folders are created.
	/// </summary>
	public FolderId GetOrCreateStandardFolderChild(string folderName, bool folderIsInbox, bool folderIsSent,
		bool folderIsDeleted, bool folderIsDrafts)
	{
		return GetOrCreateStandardFolderChild(folderName, folderIsInbox, folderIsSent, folderIsDeleted,
			folderIsDrafts, GetCurrentStandardFolder());
	}

	/// <summary>
	/// Prefixes the path with the matching well-known folder and then resolves it like
	/// GetOrCreateMailFolder. The flags are tested in the order sent, inbox, drafts, deleted, and
	/// the first true flag wins. Public nesting takes priority over the owner.
	/// </summary>
	public FolderId GetOrCreateStandardFolderChild(string folderName, bool folderIsInbox, bool folderIsSent,
		bool folderIsDeleted, bool folderIsDrafts, StandardFolder eOwner)
	{
		sLogger.Debug(StringResolver.GetString(1588512419), folderName);
		var publicFolderName = string.Empty;
		if (GetCurrentStandardFolder() == StandardFolder.PublicFoldersRoot &&
		    FExchangeConfiguration.ExchangeWsNestPublic &&
		    !string.IsNullOrEmpty(FExchangeConfiguration.ExchangeWsNestedPublicName))
		{
			if (!folderName.StartsWith(FExchangeConfiguration.ExchangeWsNestedPublicName))
			{
				publicFolderName = FExchangeConfiguration.ExchangeWsNestedPublicName;
			}
		}
		else
		{
			// Under MailboxRoot the prefixes are fixed resource strings, under ArchiveMailboxRoot
			// they are the display names read during initialization, and under
			// RecoverableItemsRoot one fixed prefix applies whatever the flags. Any other owner
			// gets no prefix.
			switch (eOwner)
			{
				case StandardFolder.MailboxRoot:
					if (folderIsSent)
					{
						if (!folderName.StartsWith(StringResolver.GetString(1588512596)))
						{
							publicFolderName = StringResolver.GetString(1588512596);
						}
					}
					else if (folderIsInbox)
					{
						if (!folderName.StartsWith(StringResolver.GetString(1588512545)))
						{
							publicFolderName = StringResolver.GetString(1588512545);
						}
					}
					else if (folderIsDrafts)
					{
						if (!folderName.StartsWith(StringResolver.GetString(1588512766)))
						{
							publicFolderName = StringResolver.GetString(1588512766);
						}
					}
					else if (folderIsDeleted)
					{
						if (!folderName.StartsWith(StringResolver.GetString(1588512715)))
						{
							publicFolderName = StringResolver.GetString(1588512715);
						}
					}

					break;
				case StandardFolder.ArchiveMailboxRoot:
					if (folderIsSent)
					{
						if (!folderName.StartsWith(GetSentItemsFolderName()))
						{
							publicFolderName = GetSentItemsFolderName();
						}
					}
					else if (folderIsInbox)
					{
						if (!folderName.StartsWith(GetInboxFolderName()))
						{
							publicFolderName = GetInboxFolderName();
						}
					}
					else if (folderIsDrafts)
					{
						if (!folderName.StartsWith(GetDraftsFolderName()))
						{
							publicFolderName = GetDraftsFolderName();
						}
					}
					else if (folderIsDeleted)
					{
						if (!folderName.StartsWith(GetDeletedItemsFolderName()))
						{
							publicFolderName = GetDeletedItemsFolderName();
						}
					}

					break;
				case StandardFolder.RecoverableItemsRoot:
					if (!folderName.StartsWith(StringResolver.GetString(1588512639)))
					{
						publicFolderName = StringResolver.GetString(1588512639);
					}

					break;
			}
		}

		// The same joining rule as in GetOrCreateMailFolder: the delimiter is added only with a
		// non-empty prefix and a non-empty folderName.
		if (!string.IsNullOrEmpty(folderName) && !folderName.StartsWith(publicFolderName) &&
		    !string.IsNullOrEmpty(publicFolderName))
		{
			publicFolderName += Core_Resources.constWsFolderDelim;
		}

		publicFolderName += folderName;
		// The check uses the whole joined path, so in practice only a path without a prefix, or a
		// top-level name, can equal a reserved name.
		if (FReservedFolderNames.ContainsKey(publicFolderName.ToLowerInvariant()))
		{
			publicFolderName += StringResolver.GetString(1588512088);
		}

		if (GetFolderCache().ContainsKey(publicFolderName.ToLowerInvariant()))
		{
			sLogger.Debug(StringResolver.GetString(1588512672), publicFolderName);
			return GetFolderCache()[publicFolderName.ToLowerInvariant()];
		}

		// For example, with owner ArchiveMailboxRoot, the inbox flag set and inbox display name
		// "Inbox", folder "Projects·Alpha" becomes "Inbox·Projects·Alpha". The recursion then
		// creates "Inbox" in the owner folder, "Projects" inside it, and finally "Alpha".
		if (publicFolderName.Contains(Core_Resources.constWsFolderDelim))
		{
			var parentName = publicFolderName.Substring(0,
				publicFolderName.LastIndexOf(Core_Resources.constWsFolderDelim));
			var childName = publicFolderName.Substring(publicFolderName.LastIndexOf(Core_Resources.constWsFolderDelim) +
			                                           1);
			sLogger.Debug("GetCustomFolderId parent folder:'{0}'", parentName);
			sLogger.Debug("GetCustomFolderId child folder:'{0}'", childName);
			// A reserved parent is renamed with the suffix, and the full path is rebuilt so the
			// child's cache key follows the renamed parent.
			if (FReservedFolderNames.ContainsKey(parentName.ToLowerInvariant()))
			{
				parentName += StringResolver.GetString(1588512088);
				publicFolderName = parentName + Core_Resources.constWsFolderDelim + childName;
				sLogger.Debug("GetCustomFolderId corrected duplicate parent folder:'{0}", publicFolderName);
			}

			// The same flags and owner are passed on. The parent path already starts with the
			// prefix, so the prefix is not added twice.
			var parentFolder = GetOrCreateStandardFolderChild(parentName, folderIsInbox, folderIsSent,
				folderIsDeleted, folderIsDrafts, eOwner);
			if (parentFolder == null)
			{
				throw new ExchangeWSImporterException(
					string.Format(Core_Resources.constErrWsGetCustomFolderId, folderName));
			}

			if (string.IsNullOrEmpty(childName))
			{
				sLogger.Debug("GetCustomFolderId child folder is NULL");
				return parentFolder;
			}

			// Rewrites any reserved segment of the path before the second cache check, so that the
			// key carries the same suffixed segment names as the parent lookups.
			publicFolderName = CorrectFolderCrawlerUris(publicFolderName);
			if (GetFolderCache().ContainsKey(publicFolderName.ToLowerInvariant()))
			{
				sLogger.Debug(StringResolver.GetString(1588512672), publicFolderName);
				return GetFolderCache()[publicFolderName.ToLowerInvariant()];
			}

			sLogger.Debug("GetCustomFolderId create child:'{0}' in parentId:'{1}'", childName, parentFolder.Id);
			// The child is created directly through the service, without the error handling that
			// GetOrCreateFolder applies on the mail-folder path.
			var createdChildFolderId = FExchangeService.CreateFolder(
				new Independentsoft.Exchange.Folder(childName, Core_Resources.constWsFolderTypeMail), parentFolder);
			if (!GetFolderCache().ContainsKey(publicFolderName.ToLowerInvariant()))
			{
				GetFolderCache().Add(publicFolderName.ToLowerInvariant(), createdChildFolderId);
			}

			return createdChildFolderId;
		}

		sLogger.Debug(StringResolver.GetString(1588510974), publicFolderName);
		// A path without a delimiter is created directly inside the owner's well-known folder.
		var createdFolderId = FExchangeService.CreateFolderInStandardFolder(
			new Independentsoft.Exchange.Folder(publicFolderName, Core_Resources.constWsFolderTypeMail), eOwner);
		if (!GetFolderCache().ContainsKey(publicFolderName.ToLowerInvariant()))
		{
			GetFolderCache().Add(publicFolderName.ToLowerInvariant(), createdFolderId);
		}

		return createdFolderId;
	}

	/// <summary>
	/// Splits the path on the delimiter, dropping empty segments. For each segment whose lowercased
	/// form is reserved, it appends the suffix using string Replace on the whole path, which
	/// changes every occurrence of that text. For example, "Contacts·Old" with "contacts" reserved
	/// becomes "Contacts" + suffix + "·Old".
	/// </summary>
	private string CorrectFolderCrawlerUris(string publicFolderName)
	{
		try
		{
			foreach (var name in publicFolderName.Split(new[] { Core_Resources.constWsFolderDelim },
				         StringSplitOptions.RemoveEmptyEntries))
			{
				if (FReservedFolderNames.ContainsKey(name.ToLowerInvariant()))
				{
					var correctedName = name + StringResolver.GetString(1588512088);

					// replace name => correctedName
					publicFolderName = publicFolderName.Replace(name, correctedName);
				}
			}
		}
		catch (Exception exc)
		{
			// A failure is only logged, and the path as rewritten up to that point is returned.
			sLogger.Error(exc, Core_Resources.constErrWsCorrectProblematicFolderUris, publicFolderName);
		}

		return publicFolderName;
	}

	/// <summary>
	/// Always attempts creation; the name notwithstanding, there is no lookup first. The error text
	/// comes from XmlMessage for request exceptions and from Message otherwise. One recognized text
	/// triggers a full cache rebuild and a fresh resolution of fullName, which finds a folder the
	/// new crawl cached and otherwise tries to create it again.
	/// </summary>
	private FolderId GetOrCreateFolder(Independentsoft.Exchange.Folder folder, string fullName, FolderId parentFolderId,
		BasicFolderType bft)
	{
		try
		{
			return FExchangeService.CreateFolder(folder, parentFolderId);
		}
		catch (Exception exc)
		{
			var excReasonMsg = string.Empty;
			if (exc is ServiceRequestException exception)
			{
				excReasonMsg = exception.XmlMessage;
			}
			else
			{
				excReasonMsg = exc.Message;
			}

			if (excReasonMsg.Contains(StringResolver.GetString(1588510858)))
			{
				MailboxCacheClear();
				// The rebuild always runs in import mode, whether the current run is an import or
				// an export.
				InitializeCacheFolderHierarchy(true);
				return GetOrCreateMailFolder(fullName, bft);
			}

			if (excReasonMsg.Contains(Core_Resources.constWsOnlyPublic))
			{
				throw new ExchangeWSImporterException(Core_Resources.constErrWsExceptionOnlyPublic);
			}

			// Any other error is rethrown unchanged, keeping its original stack trace.
			throw;
		}
	}

	/// <summary>
	/// The MAIN_CALENDAR value selects the calendar display name read during initialization and
	/// caches the result under both its own lowercased key and the fixed main key. Any other name
	/// is created once per cache key. There is no server-side existence check, so a cache miss
	/// always creates a folder.
	/// </summary>
	public FolderId GetMainCalendarFolder(string folderName)
	{
		sLogger.Debug("GetCalendarFolder - folderName:'{0}'", folderName);
		// The key is computed before folderName may be replaced, so the main calendar is cached
		// under the lowercased sentinel, not under its display name.
		var cacheKey = folderName.ToLower();
		var isMainCalendar = false;
		if (folderName.Equals(InternalCalendar.MAIN_CALENDAR))
		{
			if (GetMainCalendarCache().ContainsKey(Core_Resources.constWsFolderNameCalendarMain))
			{
				return GetMainCalendarCache()[Core_Resources.constWsFolderNameCalendarMain];
			}

			folderName = GetCalendarFolderName();
			isMainCalendar = true;
		}
		else if (GetMainCalendarCache().ContainsKey(cacheKey))
		{
			return GetMainCalendarCache()[cacheKey];
		}

		FolderId parentFolderId = GetStandardFolderId(StandardFolder.Calendar);
		// In an archive, the main calendar goes directly under the archive root and every other
		// calendar under the main calendar, which is resolved or created first by recursion.
		if (GetCurrentStandardFolder() == StandardFolder.ArchiveMailboxRoot)
		{
			parentFolderId = isMainCalendar
				? GetStandardFolderId(StandardFolder.ArchiveMailboxRoot)
				: GetMainCalendarFolder(InternalCalendar.MAIN_CALENDAR);
		}

		var dataFolderId = GetOrCreateFolder(folderName, Core_Resources.constWsFolderTypeAppointments, parentFolderId);
		GetMainCalendarCache()[cacheKey] = dataFolderId;
		if (isMainCalendar)
		{
			GetMainCalendarCache()[Core_Resources.constWsFolderNameCalendarMain] = dataFolderId;
		}

		return dataFolderId;
	}

	/// <summary>
	/// Follows the same pattern as GetMainCalendarFolder, with a resource string as the sentinel
	/// for the main contacts folder. The sentinel is compared by exact, case-sensitive Equals.
	/// </summary>
	public FolderId GetContactsFolder(string folderName)
	{
		sLogger.Debug("GetContactFolder - folderName:'{0}'", folderName);
		var cacheKey = folderName.ToLower();
		var isMainContactsFolder = false;
		if (folderName.Equals(StringResolver.GetString(1588479287)))
		{
			if (GetContactsFolderCache().ContainsKey(Core_Resources.constWsFolderNameContactMain))
			{
				return GetContactsFolderCache()[Core_Resources.constWsFolderNameContactMain];
			}

			folderName = GetContactsFolderName();
			isMainContactsFolder = true;
		}
		else if (GetContactsFolderCache().ContainsKey(cacheKey))
		{
			return GetContactsFolderCache()[cacheKey];
		}

		FolderId parentFolderId = GetStandardFolderId(StandardFolder.Contacts);
		if (GetCurrentStandardFolder() == StandardFolder.ArchiveMailboxRoot)
		{
			parentFolderId = isMainContactsFolder
				? GetStandardFolderId(StandardFolder.ArchiveMailboxRoot)
				: GetContactsFolder(StringResolver.GetString(1588479287));
		}

		var dataFolderId =
			GetOrCreateFolder(folderName, Core_Resources.constWsFolderTypeContacts, parentFolderId);
		GetContactsFolderCache()[cacheKey] = dataFolderId;
		if (isMainContactsFolder)
		{
			GetContactsFolderCache()[Core_Resources.constWsFolderNameContactMain] = dataFolderId;
		}

		return dataFolderId;
	}

	/// <summary>
	/// An empty name selects the main tasks folder. folderName must not be null, because it is
	/// lowercased before the empty check; callers pass string.Empty instead.
	/// </summary>
	public FolderId GetTasksFolder(string folderName)
	{
		sLogger.Debug("GetTaskFolder - folderName:'{0}'", folderName);
		var cacheKey = folderName.ToLower();
		var isMainTasksFolder = false;
		if (string.IsNullOrEmpty(folderName))
		{
			if (GetTasksFolderCache().ContainsKey(Core_Resources.constWsFolderNameTaskMain))
			{
				return GetTasksFolderCache()[Core_Resources.constWsFolderNameTaskMain];
			}

			folderName = GetTasksFolderName();
			isMainTasksFolder = true;
		}
		else if (GetTasksFolderCache().ContainsKey(cacheKey))
		{
			return GetTasksFolderCache()[cacheKey];
		}

		FolderId parentFolderId = GetStandardFolderId(StandardFolder.Tasks);
		if (GetCurrentStandardFolder() == StandardFolder.ArchiveMailboxRoot)
		{
			parentFolderId = isMainTasksFolder
				? GetStandardFolderId(StandardFolder.ArchiveMailboxRoot)
				: GetTasksFolder(string.Empty);
		}

		var dataFolderId = GetOrCreateFolder(folderName, Core_Resources.constWsFolderTypeTasks, parentFolderId);
		GetTasksFolderCache()[cacheKey] = dataFolderId;
		if (isMainTasksFolder)
		{
			GetTasksFolderCache()[Core_Resources.constWsFolderNameTaskMain] = dataFolderId;
		}

		return dataFolderId;
	}

	public FolderId GetNotesFolder(string folderName)
	{
		sLogger.Debug("GetNoteFolder - folderName:'{0}'", folderName);
		var cacheKey = folderName.ToLower();
		var isMainNotesFolder = false;
		if (string.IsNullOrEmpty(folderName))
		{
			if (GetNotesFolderCache().ContainsKey(Core_Resources.constWsFolderNameStickNotesMain))
			{
				return GetNotesFolderCache()[Core_Resources.constWsFolderNameStickNotesMain];
			}

			// The default name applies when initialization never set a notes name, for example for
			// public-folder runs, which skip the well-known folder block.
			folderName = GetNotesFolderName() ?? StringResolver.GetString(1588516870);
			isMainNotesFolder = true;
		}
		else if (GetNotesFolderCache().ContainsKey(cacheKey))
		{
			return GetNotesFolderCache()[cacheKey];
		}

		FolderId parentFolderId = GetStandardFolderId(StandardFolder.Notes);
		if (GetCurrentStandardFolder() == StandardFolder.ArchiveMailboxRoot)
		{
			parentFolderId = isMainNotesFolder
				? GetStandardFolderId(StandardFolder.ArchiveMailboxRoot)
				: GetNotesFolder(string.Empty);
		}

		var dataFolderId = GetOrCreateFolder(folderName, Core_Resources.constWsFolderTypeNotes, parentFolderId);
		GetNotesFolderCache()[cacheKey] = dataFolderId;
		if (isMainNotesFolder)
		{
			GetNotesFolderCache()[Core_Resources.constWsFolderNameStickNotesMain] = dataFolderId;
		}

		return dataFolderId;
	}

	/// <summary>
	/// Public-folder runs address the well-known folder without a mailbox; every other run binds it
	/// to FExchangeService.UserEmail.
	/// </summary>
	public StandardFolderId GetStandardFolderId(StandardFolder standardFolder)
	{
		if (GetCurrentStandardFolder() == StandardFolder.PublicFoldersRoot)
		{
			return new StandardFolderId(standardFolder);
		}

		return new StandardFolderId(standardFolder, new Mailbox(FExchangeService.UserEmail));
	}

	private StandardFolderId GetStandardFolderId(StandardFolder standardFolder, string mailbox)
	{
		return new StandardFolderId(standardFolder, new Mailbox(mailbox));
	}

	/// <summary>
	/// Always creates the folder under the given parent, with the given folder class.
	/// </summary>
	private FolderId GetOrCreateFolder(string folderName, string folderTypeId, FolderId parentFolderId)
	{
		return FExchangeService.CreateFolder(new Independentsoft.Exchange.Folder(folderName, folderTypeId), parentFolderId);
	}

	/// <summary>
	/// Runs in this order: read the well-known folders, reserve their names, crawl the
	/// recoverable-items root, then deep-crawl the current root in pages of 1000. Which steps run
	/// depends on the recoverable-items mode and on whether the current root is the public folder
	/// root.
	/// </summary>
	private void InitializeCacheFolderHierarchy(bool isImport)
	{
		var previousTimeout = FExchangeService.Service.Timeout;
		try
		{
			// The longer timeout covers the deep folder searches and is restored in the finally
			// block even when a step throws.
			FExchangeService.Service.Timeout = 100000;
			sLogger.Debug("InitializeCacheFolderHierarchy");
			var folderShape = new FolderShape(ItemPropertyPathCatalog.GetFolderPaths());
			if (GetCurrentStandardFolder() != StandardFolder.PublicFoldersRoot)
			{
				if (HandleRecoverableItems())
				{
					sLogger.Debug("InitializeCacheFolderHierarchy - Top level folders");
					InvokeWithRetry(() =>
					{
						// The root id is taken from the Inbox, so later code that reads the root
						// id gets the Inbox folder.
						var folder = FExchangeService.GetFolder(StandardFolder.Inbox, folderShape);
						SetRootFolderId(folder.FolderId);
						SetInboxFolderName(folder.DisplayName);
						sLogger.Debug(Core_Resources.constDbgWsDetermineInboxFolder, folder.FolderId.Id,
							folder.DisplayName);
					}, false, null);
					InvokeWithRetry(() =>
					{
						var folder = FExchangeService.GetFolder(StandardFolder.SentItems, folderShape);
						SetSentItemsFolderId(folder.FolderId.Id);
						SetSentItemsFolderName(folder.DisplayName);
						sLogger.Debug(Core_Resources.constDbgWsDetermineSentFolder, folder.FolderId.Id,
							folder.DisplayName);
					}, false, null);
					InvokeWithRetry(() =>
					{
						var folder = FExchangeService.GetFolder(StandardFolder.DeletedItems, folderShape);
						SetDeletedItemsFolderId(folder.FolderId.Id);
						SetDeletedItemsFolderName(folder.DisplayName);
						sLogger.Debug(Core_Resources.constDbgWsDetermineDeletedItemsFolder,
							folder.FolderId.Id, folder.DisplayName);
					}, false, null);
					InvokeWithRetry(() =>
					{
						var folder = FExchangeService.GetFolder(StandardFolder.Drafts, folderShape);
						SetDraftsFolderId(folder.FolderId.Id);
						SetDraftsFolderName(folder.DisplayName);
						sLogger.Debug(StringResolver.GetString(1588517313), folder.FolderId.Id,
							folder.DisplayName);
					}, false, null);
					InvokeWithRetry(() =>
					{
						var folder = FExchangeService.GetFolder(StandardFolder.Outbox, folderShape);
						SetOutboxFolderId(folder.FolderId.Id);
						SetOutboxFolderName(folder.DisplayName);
						sLogger.Debug(StringResolver.GetString(1588517478), folder.FolderId.Id,
							folder.DisplayName);
					}, false, null);
					InvokeWithRetry(() =>
					{
						var folder = FExchangeService.GetFolder(StandardFolder.JunkEmail, folderShape);
						SetJunkFolderId(folder.FolderId.Id);
						SetJunkFolderName(folder.DisplayName);
						sLogger.Debug(StringResolver.GetString(1588517627), folder.FolderId.Id,
							folder.DisplayName);
					}, false, null);
					InvokeWithRetry(() =>
					{
						var folder = FExchangeService.GetFolder(StandardFolder.Calendar, folderShape);
						SetCalendarFolderId(folder.FolderId.Id);
						SetCalendarFolderName(folder.DisplayName);
						sLogger.Debug(Core_Resources.constDbgWsDetermineCalendarFolder, folder.FolderId.Id,
							folder.DisplayName);
					}, false, null);
					InvokeWithRetry(() =>
					{
						var folder = FExchangeService.GetFolder(StandardFolder.Contacts, folderShape);
						SetContactsFolderId(folder.FolderId.Id);
						SetContactsFolderName(folder.DisplayName);
						sLogger.Debug(Core_Resources.constDbgWsDetermineContactFolder, folder.FolderId.Id,
							folder.DisplayName);
					}, false, null);
					InvokeWithRetry(() =>
					{
						var folder = FExchangeService.GetFolder(StandardFolder.Tasks, folderShape);
						SetTasksFolderId(folder.FolderId.Id);
						SetTasksFolderName(folder.DisplayName);
						sLogger.Debug(Core_Resources.constDbgWsDetermineTasksFolder, folder.FolderId.Id,
							folder.DisplayName);
					}, false, null);
					// Only the notes lookup tolerates a missing folder. On the matching response
					// code the fallback name is set, and the step is otherwise skipped instead of
					// failing initialization.
					InvokeWithRetry(() =>
					{
						var folder = FExchangeService.GetFolder(StandardFolder.Notes, folderShape);
						SetNotesFolderId(folder.FolderId.Id);
						SetNotesFolderName(folder.DisplayName);
						sLogger.Debug(Core_Resources.constDbgWsDetermineStickyNotesFolder, folder.FolderId.Id,
							folder.DisplayName);
					}, true, ApplyDefaultNotesFolderName);
					// These run after the notes fallback, so the notes name is set whenever its
					// lookup threw only that response code. Duplicate display names simply
					// overwrite the same key.
					FReservedFolderNames[GetContactsFolderName().ToLowerInvariant()] = new FolderId();
					FReservedFolderNames[GetCalendarFolderName().ToLowerInvariant()] = new FolderId();
					FReservedFolderNames[GetNotesFolderName().ToLowerInvariant()] = new FolderId();
					FReservedFolderNames[GetTasksFolderName().ToLowerInvariant()] = new FolderId();
					FReservedFolderNames[GetOutboxFolderName().ToLowerInvariant()] = new FolderId();
				}

				// This call is not wrapped in InvokeWithRetry, so its service exceptions propagate
				// without being converted to importer or exporter exceptions.
				if (HandleRecoverableItemsOnlyBySkipPrimary())
				{
					var folder = FExchangeService.GetFolder(StandardFolder.RecoverableItemsRoot, folderShape);
					SetRecoverableItemsFolderId(folder.FolderId.Id);
					SetRecoverableItemsFolderName(folder.DisplayName);
					sLogger.Debug(Core_Resources.constDbgWsDetermineRecoverableItemsRootFolder,
						folder.FolderId.Id, folder.DisplayName);
				}
			}
			else
			{
				sLogger.Debug(Core_Resources.constDbgWsforeignFolder);
			}

			// This check sits outside the public-folder branch, so the recoverable-items crawl
			// also runs for public roots when the mode asks for it. GetRootFolderType then returns
			// the archive recoverable root.
			if (HandleRecoverableItemsOnlyBySkipPrimary())
			{
				CrawlFolders(FExchangeService.GetFolder(GetRootFolderType(), false), isImport, true);
			}

			if (HandleRecoverableItems())
			{
				PageView view = new IndexedPageView();
				view.MaxEntriesReturned = 1000;
				var folderShapeBasic = new FolderShape(ShapeType.IdOnly);
				// FindFolder returns only descendants, so an archive export registers the archive
				// root itself as a MailItems folder with an empty name. A failure here is only
				// logged.
				if (GetCurrentStandardFolder() == StandardFolder.ArchiveMailboxRoot && !isImport)
				{
					try
					{
						var pf = FExchangeService.GetFolder(GetCurrentStandardFolder(), folderShapeBasic);
						sLogger.Debug("GetFolderWithShape: {0}", pf.FolderId);
						FExchangeFolders.Add(new ExchangeFolder
						{
							FolderId = pf.FolderId,
							FolderType = BasicFolderType.MailItems,
							Name = string.Empty
						});
					}
					catch (Exception exc)
					{
						sLogger.Warn(exc, Core_Resources.constErrWsIgnoreException, FUserConfiguration);
					}
				}

				StandardFolderId mailbox;
				// Import into an archive binds the folder id explicitly to UserEmail; otherwise
				// GetStandardFolderId chooses between public and mailbox addressing.
				if (GetCurrentStandardFolder() == StandardFolder.ArchiveMailboxRoot & isImport)
				{
					mailbox = GetStandardFolderId(GetCurrentStandardFolder(), FExchangeService.UserEmail);
				}
				else
				{
					mailbox = GetStandardFolderId(GetCurrentStandardFolder());
				}

				// Pages are requested 1000 at a time until IncludesLastItemInRange. For example,
				// 2500 folders need three requests, at offsets 0, 1000 and 2000, with each next
				// offset taken from IndexedPagingOffset.
				var findFolders =
					FExchangeService.FindFolder(mailbox, folderShapeBasic, view, FolderQueryTraversal.Deep);
				sLogger.Debug("PublicFolders - RootFolder:{0}", findFolders.Folders.Count, GetCurrentStandardFolder());
				for (var i = 0; i < findFolders.Folders.Count; i++)
				{
					var f = findFolders.Folders[i];
					sLogger.Debug(StringResolver.GetString(1588514011), f.FolderId.Id, f.DisplayName);
					CrawlFolders(f, isImport, false);
				}

				while (!findFolders.IncludesLastItemInRange)
				{
					sLogger.Debug("PublicFolders - Next page...");
					view = new IndexedPageView(findFolders.IndexedPagingOffset);
					view.MaxEntriesReturned = 1000;
					findFolders =
						FExchangeService.FindFolder(mailbox, folderShapeBasic, view, FolderQueryTraversal.Deep);
					sLogger.Debug("PublicFolders - rootFolder:{0}", findFolders.Folders.Count);
					for (var i = 0; i < findFolders.Folders.Count; i++)
					{
						var f = findFolders.Folders[i];
						sLogger.Debug(StringResolver.GetString(1588514290), f.FolderId.Id, f.DisplayName);
						CrawlFolders(f, isImport, false);
					}
				}
			}

			sLogger.Trace(StringResolver.GetString(1588514202),
				isImport ? StringResolver.GetString(1588461784) : StringResolver.GetString(1588461771));
			// Trace output listing every registered folder with its name, type and id.
			foreach (var eFolder in FExchangeFolders)
			{
				sLogger.Trace(StringResolver.GetString(1588514425), eFolder.Name, eFolder.FolderType,
					eFolder.FolderId);
			}
		}
		finally
		{
			FExchangeService.Service.Timeout = previousTimeout;
		}

		// Sets the fallback notes name when the server reports the notes folder as missing.
		void ApplyDefaultNotesFolderName()
		{
			sLogger.Debug(StringResolver.GetString(1588516916));
			SetNotesFolderName(StringResolver.GetString(1588516870));
		}

		// Runs the action once; despite the name, there is no repeat attempt. With
		// ignoreMissingFolder set and an inner request exception carrying the matching response
		// code, it runs onMissingFolder and returns. Every other ExchangeServerException becomes
		// an importer or exporter exception, chosen by isImport, carrying only the message.
		void InvokeWithRetry(Action action, bool ignoreMissingFolder, Action onMissingFolder)
		{
			try
			{
				action();
			}
			catch (ExchangeServerException exc)
			{
				if (ignoreMissingFolder && exc.InnerException != null)
				{
					if (exc.InnerException is ServiceRequestException requestException &&
					    StringResolver.GetString(1588463220).Equals(requestException.ResponseCode))
					{
						onMissingFolder?.Invoke();
						return;
					}
				}

				if (isImport)
				{
					throw new ExchangeWSImporterException(exc.Message);
				}

				throw new ExchangeWSExporterException(exc.Message);
			}
		}
	}

	/// <summary>
	/// False only in SecondStageOnly mode, which skips the well-known folders and the deep crawl of
	/// the current root.
	/// </summary>
	private bool HandleRecoverableItems()
	{
		return FExchangeConfiguration.ExchangeWsIncludeRecoverableMailItems != RecoverableItemsMigration.SecondStageOnly;
	}

	/// <summary>
	/// True for Primary, for SecondStageOnly, or when deleted items go to litigation hold. Primary
	/// mode therefore enables both this method and HandleRecoverableItems.
	/// </summary>
	private bool HandleRecoverableItemsOnlyBySkipPrimary()
	{
		return FExchangeConfiguration.ExchangeWsIncludeRecoverableMailItems ==
		       RecoverableItemsMigration.Primary ||
		       FExchangeConfiguration.ExchangeWsIncludeRecoverableMailItems ==
		       RecoverableItemsMigration.SecondStageOnly ||
		       FExchangeConfiguration.MigrateDeletedItemsToLitigationHold;
	}

	/// <summary>
	/// MailboxRoot maps to the mailbox recoverable-items root; every other current root, including
	/// the public root, maps to the archive recoverable-items root.
	/// </summary>
	public StandardFolder GetRootFolderType()
	{
		if (GetCurrentStandardFolder() == StandardFolder.MailboxRoot)
		{
			return StandardFolder.RecoverableItemsRoot;
		}

		return StandardFolder.ArchiveRecoverableItemsRoot;
	}

	/// <summary>
	/// Registers a folder under both its lowercased full path and its lowercased display name, and
	/// the first registration of each key wins. With two folders named "Reports" in different
	/// parents, "reports" keeps pointing to the first one crawled.
	/// </summary>
	private void NormalizeFolders(string fullName, FolderId folderId, string displayName)
	{
		if (!GetFolderCache().ContainsKey(fullName.ToLowerInvariant()))
		{
			GetFolderCache().Add(fullName.ToLowerInvariant(), folderId);
		}

		if (!GetFolderCache().ContainsKey(displayName.ToLowerInvariant()))
		{
			GetFolderCache()[displayName.ToLowerInvariant()] = folderId;
		}
	}

	/// <summary>
	/// Skips the add when an entry already matches on FolderId, on its Id string, on type and on
	/// name; otherwise it appends a new entry.
	/// </summary>
	private void RegisterFolder(FolderId fID, BasicFolderType folderType, string fName)
	{
		if (!FExchangeFolders.Exists(filterFolder =>
			    filterFolder.FolderId == fID && filterFolder.FolderId.Id == fID.Id &&
			    filterFolder.FolderType == folderType && filterFolder.Name == fName))
		{
			FExchangeFolders.Add(new ExchangeFolder
			{
				FolderId = fID,
				FolderType = folderType,
				Name = fName
			});
		}
	}

	/// <summary>
	/// Item keys go into the mail table when mail is processed, or when channels are processed with
	/// the Original or Formatted export type.
	/// </summary>
	private bool UseLegacyCache()
	{
		return FUserConfiguration.ProcessMail || (FUserConfiguration.ProcessChannels &&
		                                          (FExchangeConfiguration.ExportChannelMessageType ==
		                                           ExportChatMessage.Original ||
		                                           FExchangeConfiguration.ExportChannelMessageType ==
		                                           ExportChatMessage.Formatted));
	}

	/// <summary>
	/// Never true for public-folder runs. Without an id, the display name must equal
	/// fullFolderName, and a null name gives false. With an id, the id must match, or, in an
	/// archive only, the display name must match.
	/// </summary>
	private bool IsSystemFolder(Independentsoft.Exchange.Folder f, string folderId, string fullFolderName)
	{
		if (GetCurrentStandardFolder() == StandardFolder.PublicFoldersRoot)
		{
			return false;
		}

		if (folderId == null)
		{
			return fullFolderName != null && fullFolderName.Equals(f.DisplayName);
		}

		return folderId.Equals(f.FolderId.Id) ||
		       GetCurrentStandardFolder() == StandardFolder.ArchiveMailboxRoot && fullFolderName.Equals(f.DisplayName);
	}

	/// <summary>
	/// The traversal is deep, so one call receives every descendant of the parent and passes each
	/// of them with the same parent path, type and flags. The paging works as in the hierarchy
	/// crawl.
	/// </summary>
	private void CrawlChildFolders(FolderId parentFolderId, string parentPath, BasicFolderType folderType,
		bool caching, bool archiveFolder)
	{
		FindFolderResponse findFolders;
		PageView view = new IndexedPageView();
		view.MaxEntriesReturned = 1000;
		var folderShape = new FolderShape(ShapeType.IdOnly);
		sLogger.Debug(StringResolver.GetString(1588508026));
		findFolders = FExchangeService.FindFolder(parentFolderId, folderShape, view, FolderQueryTraversal.Deep);
		sLogger.Debug(StringResolver.GetString(1588508005), findFolders.Folders.Count);
		for (var i = 0; i < findFolders.Folders.Count; i++)
		{
			var f = findFolders.Folders[i];
			CrawlChildFolder(f, parentPath, folderType, caching, archiveFolder);
		}

		while (!findFolders.IncludesLastItemInRange)
		{
			view = new IndexedPageView(findFolders.IndexedPagingOffset);
			view.MaxEntriesReturned = 1000;
			sLogger.Debug(StringResolver.GetString(1588507928));
			findFolders = FExchangeService.FindFolder(parentFolderId, folderShape, view, FolderQueryTraversal.Deep);
			sLogger.Debug(StringResolver.GetString(1588508139), findFolders.Folders.Count);
			for (var i = 0; i < findFolders.Folders.Count; i++)
			{
				var f = findFolders.Folders[i];
				CrawlChildFolder(f, parentPath, folderType, caching, archiveFolder);
			}
		}
	}

	/// <summary>
	/// Keeps folders whose type and name are both listed. The number of matches must equal the
	/// number of names; otherwise the names that were found are removed from the caller's list and
	/// the rest are reported in the exception.
	/// </summary>
	public List<ExchangeFolder> SelectFoldersByNameAndType(List<string> names, List<BasicFolderType> types)
	{
		var exchangeFolders = FExchangeFolders.Where(f => types.Contains(f.FolderType) && names.Contains(f.Name)).ToList();
		if (names.Count != exchangeFolders.Count)
		{
			// failure!
			names.RemoveAll(p => exchangeFolders.Select(x => x.Name).ToList().Contains(p));
			throw new ExchangeWSExporterException(string.Format(Core_Resources.constErrWsRemainingNames,
				StringUtil.GetListString(names)));
		}

		return exchangeFolders;
	}

	/// <summary>
	/// Only when PlatformHelper reports that the configured import platform qualifies: a folder
	/// whose class is one of seven listed classes, or whose name is one of two listed names, counts
	/// as a system folder. Everything else returns false.
	/// </summary>
	private bool IsGoogleSystemFolder(Independentsoft.Exchange.Folder folder)
	{
		if (PlatformHelper.IsGoogleImport(FExchangeConfiguration.MigrationPlatformImport))
		{
			var folderPublicclass = folder.FolderClass;
			var folderName = folder.DisplayName;
			if (folderPublicclass == Core_Resources.constPublicFolderClassNormal ||
			    folderPublicclass == Core_Resources.constPublicFolderClassStorage ||
			    folderPublicclass == Core_Resources.constPublicFolderClassForms ||
			    folderPublicclass == Core_Resources.constPublicFolderClassContacts ||
			    folderPublicclass == Core_Resources.constPublicFolderClassTasks ||
			    folderPublicclass == Core_Resources.constPublicFolderClassAppointment ||
			    folderPublicclass == Core_Resources.constPublicFolderClassGAL ||
			    folderName == Core_Resources.constPublicFolderNameSearchFolders ||
			    folderName == Core_Resources.constPublicFolderNameNonIpmSubtree)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Mailbox folders are queried only when they hold items, while public folders are always
	/// queried. Four properties are passed, so the third and fourth can override the item key in
	/// AddCachedItem.
	/// </summary>
	private void CacheAllMessages(Independentsoft.Exchange.Folder folder, string suffix)
	{
		if (UseLegacyCache())
		{
			if (GetCurrentStandardFolder() == StandardFolder.PublicFoldersRoot || folder.TotalCount > 0)
			{
				sLogger.Debug(Core_Resources.constDbgWsCacheAllMsg);
				CacheObject<Independentsoft.Exchange.Message>(folder, new ExtendedPropertyPath[]
					{
						MapiPropertyTag.PR_MESSAGE_CLASS, MapiPropertyTag.PR_INTERNET_MESSAGE_ID, SourceFolderPathProperty,
						SourceItemIdProperty
					}, Core_Resources.constExchangePropValueCalendarMessage, GetMailItems(), suffix,
					false);
			}
		}
	}

	/// <summary>
	/// Contacts and distribution lists are resolved in full, which costs one extra service call per
	/// matching item and stores the returned object instead of an id.
	/// </summary>
	private void CacheContacts(Independentsoft.Exchange.Folder folder)
	{
		if (FUserConfiguration.ProcessContacts)
		{
			if (GetCurrentStandardFolder() == StandardFolder.PublicFoldersRoot || folder.TotalCount > 0)
			{
				sLogger.Debug(Core_Resources.constDbgWsCacheContacts);
				CacheObject<Contact>(folder, new ExtendedPropertyPath[] { MapiPropertyTag.PR_MESSAGE_CLASS, ContactMessageClass },
					Core_Resources.constExchangePropValueContactMessage, GetContactItems(), string.Empty,
					true);
				CacheObject<DistributionList>(folder, new ExtendedPropertyPath[] { MapiPropertyTag.PR_MESSAGE_CLASS, DistributionListMessageClass },
					Core_Resources.constExchangePropValueDistListMessage, GetDistributionListItems(),
					string.Empty, true);
			}
		}
	}

	private void CacheCalendar(Independentsoft.Exchange.Folder folder)
	{
		if (FUserConfiguration.ProcessCalendar)
		{
			if (GetCurrentStandardFolder() == StandardFolder.PublicFoldersRoot || folder.TotalCount > 0)
			{
				sLogger.Debug(Core_Resources.constDbgWsCacheCalendar);
				CacheObject<Appointment>(folder, new ExtendedPropertyPath[] { MapiPropertyTag.PR_MESSAGE_CLASS, AppointmentMessageClass },
					Core_Resources.constExchangePropValueAppointmentMessage, GetCalendarItems(),
					string.Empty, false);
				sLogger.Debug("Cached {0} appointments", GetCalendarItems().Keys.Count);
			}
		}
	}

	private void CacheTasks(Independentsoft.Exchange.Folder folder)
	{
		if (FUserConfiguration.ProcessTasks)
		{
			if (GetCurrentStandardFolder() == StandardFolder.PublicFoldersRoot || folder.TotalCount > 0)
			{
				sLogger.Debug(Core_Resources.constDbgWsCacheTasks);
				CacheObject<Appointment>(folder, new ExtendedPropertyPath[] { MapiPropertyTag.PR_MESSAGE_CLASS, TaskMessageClass },
					Core_Resources.constExchangePropValueTaskMessage, GetTaskItems(), string.Empty, false);
				sLogger.Debug("Cached {0} Tasks", GetTaskItems().Keys.Count);
			}
		}
	}

	private void CacheNotes(Independentsoft.Exchange.Folder folder)
	{
		if (FUserConfiguration.ProcessNotes)
		{
			if (GetCurrentStandardFolder() == StandardFolder.PublicFoldersRoot || folder.TotalCount > 0)
			{
				sLogger.Debug(Core_Resources.constDbgWsCacheNotes);
				CacheObject<Appointment>(folder, new ExtendedPropertyPath[] { MapiPropertyTag.PR_MESSAGE_CLASS, NoteMessageClass },
					Core_Resources.constExchangePropValueNoteMessage, GetNoteItems(), string.Empty, false);
				sLogger.Debug("Cached {0} Notes", GetNoteItems().Keys.Count);
			}
		}
	}

	/// <summary>
	/// Requests only the given properties and restricts FindItem to items on which the second
	/// property exists, so propArr needs at least two entries. Items are fetched 1000 per page
	/// until IncludesLastItemInRange.
	/// </summary>
	private void CacheObject<T>(Independentsoft.Exchange.Folder folder, ExtendedPropertyPath[] propArr, string type,
		Hashtable myHash, string suffix, bool resolveFull)
	{
		sLogger.Debug("{0} FindItem for {1}", typeof(T), type);
		PageView view = new IndexedPageView();
		view.MaxEntriesReturned = 1000;
		PageView pageView = view;
		sLogger.Debug(StringResolver.GetString(1588507601));
		var response = FExchangeService.FindItem(folder.FolderId,
			new List<PropertyPath>(propArr), new Exists(propArr[1]), pageView);
		sLogger.Debug(StringResolver.GetString(1588507576), response.Items.Count);
		for (var i = 0; i < response.Items.Count; i++)
		{
			var item = response.Items[i];
			AddCachedItem<T>(propArr, type, myHash, resolveFull, suffix, item);
		}

		while (!response.IncludesLastItemInRange)
		{
			pageView = new IndexedPageView(response.IndexedPagingOffset);
			pageView.MaxEntriesReturned = 1000;
			sLogger.Debug(StringResolver.GetString(1588509802));
			response = FExchangeService.FindItem(folder.FolderId,
				new List<PropertyPath>(propArr), new Exists(propArr[1]), pageView);
			sLogger.Debug(StringResolver.GetString(1588509761), response.Items.Count);
			for (var i = 0; i < response.Items.Count; i++)
			{
				var item = response.Items[i];
				AddCachedItem<T>(propArr, type, myHash, resolveFull, suffix, item);
			}
		}
	}

	/// <summary>
	/// Items with fewer than two extended properties are skipped. The first property must equal
	/// type or start with type followed by ":"; with type "X", "X" and "X:y" match but "XY" does
	/// not. The second property is the base key.
	/// </summary>
	private void AddCachedItem<T>(ExtendedPropertyPath[] propArr, string type, Hashtable myHash, bool resolveFull,
		string suffix, Independentsoft.Exchange.Item item)
	{
		if (item == null || item.ExtendedProperties == null || item.ExtendedProperties.Count < 2)
		{
			sLogger.Debug("WS no extended properties");
			return;
		}

		var cachedExtendedTag = item.ExtendedProperties[propArr[0]];
		var cachedExtendedUid = item.ExtendedProperties[propArr[1]];
		ExtendedProperty cachedExtendedAttachId = null;
		ExtendedProperty cachedExtendedNonPrimaryGuid = null;
		if (propArr.Length > 2)
		{
			cachedExtendedAttachId = item.ExtendedProperties[propArr[2]];
		}

		if (propArr.Length > 3)
		{
			cachedExtendedNonPrimaryGuid = item.ExtendedProperties[propArr[3]];
		}

		if (cachedExtendedTag != null && cachedExtendedTag.Value != null)
		{
			if (cachedExtendedTag.Value.Equals(type) || cachedExtendedTag.Value.StartsWith(type + ":"))
			{
				if (cachedExtendedUid != null && cachedExtendedUid.Value != null)
				{
					// Full resolution stores a service object under the base key only for Contact
					// and DistributionList. For any other type nothing is stored, but the method
					// still returns.
					if (resolveFull)
					{
						if (typeof(T) == typeof(Contact))
						{
							myHash[cachedExtendedUid.Value] = FExchangeService.GetContact(item.ItemId);
						}
						else if (typeof(T) == typeof(DistributionList))
						{
							myHash[cachedExtendedUid.Value] =
								FExchangeService.GetDistributionList(item.ItemId);
						}

						return;
					}

					// The key precedence is: the third property's value, then the fourth, then,
					// for public folders only, the base key plus suffix. For example, base "u1"
					// with suffix "-p" and neither extra value gives "u1-p".
					var tag = cachedExtendedUid.Value;
					if (cachedExtendedAttachId?.Value != null)
					{
						tag = cachedExtendedAttachId.Value;
					}
					else if (cachedExtendedNonPrimaryGuid?.Value != null)
					{
						tag = cachedExtendedNonPrimaryGuid.Value;
					}
					else if (GetCurrentStandardFolder() == StandardFolder.PublicFoldersRoot)
					{
						tag += suffix;
					}

					// The value is the item id string; a later item with the same key overwrites
					// it.
					myHash[tag] = item.ItemId.Id;
					return;
				}
			}
		}

		sLogger.Debug("No valid item, continue...");
	}
}
