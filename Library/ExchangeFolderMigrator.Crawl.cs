using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS;
using Independentsoft.Exchange;

internal sealed partial class ExchangeFolderMigrator
{
	/// <summary>
	/// Full path of each folder met in the crawl, by folder id, so a deep listing can put each
	/// folder under its parent's path.
	/// </summary>
	private readonly Dictionary<string, string> FCrawlPaths = new Dictionary<string, string>();

	/// <summary>
	/// Registers a top folder of the tree under its type (the well-known folder it is, else its
	/// class; the recoverable items tree is typed as such), caches its items when importing, and
	/// then crawls every folder below it.
	/// </summary>
	private void CrawlFolders(Independentsoft.Exchange.Folder f, bool isImport, bool recoverableItems)
	{
		var folder = LoadCrawledFolder(f);
		var folderType = recoverableItems ? BasicFolderType.RecoverableItems : GetCrawledFolderType(folder, BasicFolderType.Root);
		var name = folder.DisplayName ?? string.Empty;
		FCrawlPaths[folder.FolderId.Id] = name;
		RegisterFolder(folder.FolderId, folderType, name);
		NormalizeFolders(name, folder.FolderId, name);
		if (isImport)
		{
			CacheCrawledFolder(folder, folderType, name);
		}

		CrawlChildFolders(folder.FolderId, name, folderType, isImport, GetCurrentStandardFolder() == StandardFolder.ArchiveMailboxRoot);
	}

	/// <summary>
	/// Registers one folder of a deep listing under its parent's path (joined with the folder
	/// delimiter). A folder of the well-known kind or class of its own keeps that type; a plain
	/// mail folder under Inbox, Sent Items or Deleted Items is marked as their subfolder, and any
	/// other takes the type of the crawled tree.
	/// </summary>
	private void CrawlChildFolder(Independentsoft.Exchange.Folder f, string parentPath, BasicFolderType folderType, bool caching, bool archiveFolder)
	{
		var folder = LoadCrawledFolder(f);
		var name = folder.DisplayName ?? string.Empty;
		var parentId = folder.ParentFolderId?.Id;
		var basePath = parentId != null && FCrawlPaths.TryGetValue(parentId, out var known) ? known : parentPath;
		var fullName = string.IsNullOrEmpty(basePath) ? name : basePath + Core_Resources.constWsFolderDelim + name;
		FCrawlPaths[folder.FolderId.Id] = fullName;

		var parentType = parentId != null ? FExchangeFolders.Find(x => x.FolderId.Id == parentId)?.FolderType ?? folderType : folderType;
		var childType = GetCrawledFolderType(folder, parentType switch
		{
			BasicFolderType.InboxMail or BasicFolderType.SubFolderOfInbox => BasicFolderType.SubFolderOfInbox,
			BasicFolderType.SentItems or BasicFolderType.SubFolderOfSentItems => BasicFolderType.SubFolderOfSentItems,
			BasicFolderType.Deleted or BasicFolderType.SubFolderOfDeletedItems => BasicFolderType.SubFolderOfDeletedItems,
			_ => archiveFolder ? BasicFolderType.Archive : folderType
		});

		RegisterFolder(folder.FolderId, childType, fullName);
		NormalizeFolders(fullName, folder.FolderId, name);
		if (caching)
		{
			CacheCrawledFolder(folder, childType, fullName);
		}
	}

	/// <summary>
	/// Listings ask for ids only; the folder's name, class and parent are read when missing.
	/// </summary>
	private Independentsoft.Exchange.Folder LoadCrawledFolder(Independentsoft.Exchange.Folder f)
	{
		return f.DisplayName == null
			? FExchangeService.GetFolder(f.FolderId, 0, new FolderShape(ItemPropertyPathCatalog.GetFolderPaths()))
			: f;
	}

	private BasicFolderType GetCrawledFolderType(Independentsoft.Exchange.Folder f, BasicFolderType fallback)
	{
		if (IsSystemFolder(f, GetRootFolderId()?.Id, GetInboxFolderName())) return BasicFolderType.InboxMail;
		if (IsSystemFolder(f, GetSentItemsFolderId(), GetSentItemsFolderName())) return BasicFolderType.SentItems;
		if (IsSystemFolder(f, GetDeletedItemsFolderId(), GetDeletedItemsFolderName())) return BasicFolderType.Deleted;
		if (IsSystemFolder(f, GetDraftsFolderId(), GetDraftsFolderName())) return BasicFolderType.Drafts;
		if (IsSystemFolder(f, GetJunkFolderId(), GetJunkFolderName())) return BasicFolderType.Junk;
		if (IsSystemFolder(f, GetCalendarFolderId(), GetCalendarFolderName())) return BasicFolderType.Calendar;
		if (IsSystemFolder(f, GetContactsFolderId(), GetContactsFolderName())) return BasicFolderType.Contacts;
		if (IsSystemFolder(f, GetTasksFolderId(), GetTasksFolderName())) return BasicFolderType.Tasks;
		if (IsSystemFolder(f, GetNotesFolderId(), GetNotesFolderName())) return BasicFolderType.StickyNotes;

		var folderClass = f.FolderClass ?? string.Empty;
		if (folderClass.StartsWith("IPF.Appointment", StringComparison.OrdinalIgnoreCase)) return BasicFolderType.UserCalendar;
		if (folderClass.StartsWith("IPF.Contact", StringComparison.OrdinalIgnoreCase)) return BasicFolderType.Contacts;
		if (folderClass.StartsWith("IPF.Task", StringComparison.OrdinalIgnoreCase)) return BasicFolderType.Tasks;
		if (folderClass.StartsWith("IPF.StickyNote", StringComparison.OrdinalIgnoreCase)) return BasicFolderType.StickyNotes;
		return fallback == BasicFolderType.Root ? BasicFolderType.Email : fallback;
	}

	private void CacheCrawledFolder(Independentsoft.Exchange.Folder folder, BasicFolderType folderType, string fullName)
	{
		switch (folderType)
		{
			case BasicFolderType.Calendar:
			case BasicFolderType.UserCalendar:
				CacheCalendar(folder);
				break;
			case BasicFolderType.Contacts:
				CacheContacts(folder);
				break;
			case BasicFolderType.Tasks:
				CacheTasks(folder);
				break;
			case BasicFolderType.StickyNotes:
				CacheNotes(folder);
				break;
			default:
				CacheAllMessages(folder, fullName);
				break;
		}
	}
}
