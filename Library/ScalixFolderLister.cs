/*
 * Fetches a user's folder list from the server as XML, turns each folder element into a
 * MailboxInfo carrying a kind, scope, item count and address values, and keeps only private-scope
 * folders. RequestFolderList must run before the Get methods, which filter the kept list by kind
 * and return empty lists otherwise. Each request appends to the same list, so a second call adds
 * the folders again.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Scalix;
using NLog;

internal sealed class ScalixFolderLister
{
	private string folderListUrl;

	private UserConfiguration user;

	public Configuration exportConfiguration;

	/// <summary>
	/// Filled only by ParseFolder in document order; FindParentFolder can find only folders already
	/// added here.
	/// </summary>
	private List<MailboxInfo> folders = new List<MailboxInfo>();

	private static Logger logger;

	static ScalixFolderLister()
	{
		logger = LogManager.GetLogger(StringTable.GetString(1591310821));
	}

	public ScalixFolderLister(Configuration configuration, string folderListUrl, UserConfiguration user)
	{
		exportConfiguration = configuration;
		this.folderListUrl = folderListUrl;
		this.user = user;
	}

	/// <summary>
	/// Returns personal, inbox, sent and deleted folders, in that order.
	/// </summary>
	public List<MailboxInfo> GetMailFolders()
	{
		List<MailboxInfo> list = new List<MailboxInfo>();
		list.AddRange(GetFoldersOfType(CalendarKind.PersonalMail));
		list.AddRange(GetFoldersOfType(CalendarKind.InboxMail));
		list.AddRange(GetFoldersOfType(CalendarKind.SentItems));
		list.AddRange(GetFoldersOfType(CalendarKind.DeletedItems));
		return list;
	}

	public List<MailboxInfo> GetCalendarFolders()
	{
		List<MailboxInfo> list = new List<MailboxInfo>();
		list.AddRange(GetFoldersOfType(CalendarKind.CalendarMain));
		// Non-main calendars are included only when the configuration asks for all calendars.
		if (exportConfiguration.MigrateAllCalendars)
		{
			list.AddRange(GetFoldersOfType(CalendarKind.Calendar));
		}
		return list;
	}

	public List<MailboxInfo> GetContactFolders()
	{
		return GetFoldersOfType(CalendarKind.Contacts);
	}

	public List<MailboxInfo> GetTaskFolders()
	{
		return GetFoldersOfType(CalendarKind.Tasks);
	}

	public void RequestFolderList()
	{
		// A new GUID is appended so each request URL differs.
		string requestUrl = folderListUrl + StringTable.GetString(1591310808) + Guid.NewGuid();
		logger.Debug<string, string>(StringTable.GetString(1591310645), requestUrl, ScalixUserExporter.BuildApiUsername(exportConfiguration, user));
		string tempResult = null;
		tempResult = new WebRequestHelper(exportConfiguration).MakeGetRequest(requestUrl, StringTable.GetString(1591312159), ScalixUserExporter.BuildApiUsername(exportConfiguration, user), exportConfiguration.ScalixPassword, true, 0);
		ParseFolderList(tempResult);
	}

	private void ParseFolderList(string strResult)
	{
		logger.Debug<string>(StringTable.GetString(1591310707), strResult);
		XmlReader xmlReader = StringUtil.GetReader(strResult);
		xmlReader.MoveToContent();
		while (xmlReader.Read())
		{
			// ParseFolder only reads attributes of the current element and leaves the reader in
			// place, so the scan continues with the next node.
			if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.Equals(StringTable.GetString(1591310687)))
			{
				logger.Debug(StringTable.GetString(1591310656));
				ParseFolder(xmlReader);
			}
		}
	}

	private void ParseFolder(XmlReader reader)
	{
		MailboxInfo folder = new MailboxInfo();
		string sourceId = reader.GetAttribute(StringTable.GetString(1591306263));
		string containerClass = reader.GetAttribute(StringTable.GetString(1591310255));
		string specialFolder = reader.GetAttribute(StringTable.GetString(1591310507));
		string scope = reader.GetAttribute(StringTable.GetString(1591310498));
		string folderUrl = reader.GetAttribute(StringTable.GetString(1591308472));
		string itemCount = reader.GetAttribute(StringTable.GetString(1591310493));
		MailboxInfo parentFolder = null;
		string serverHost = reader.GetAttribute(StringTable.GetString(1591310465));
		string mailboxPath = reader.GetAttribute(StringTable.GetString(1591310580));
		// Throws when the item-count attribute is missing or not an integer, which ends parsing of
		// the whole list.
		int parsedItemCount = int.Parse(itemCount);
		logger.Debug<string>(StringTable.GetString(1591310585), folderUrl);
		if (!string.IsNullOrEmpty(folderUrl))
		{
			folder.SetUserName(folderUrl);
		}
		if (!string.IsNullOrEmpty(serverHost))
		{
			folder.SetServerHost(serverHost);
		}
		if (!string.IsNullOrEmpty(mailboxPath))
		{
			folder.SetMailboxPath(mailboxPath);
		}
		folder.SetItemCount(parsedItemCount);
		logger.Debug<int>(StringTable.GetString(1591310531), parsedItemCount);
		// Kind is chosen by precedence: the special-folder attribute first, the container class
		// only when that is empty, and the parent folder only when both are empty; an unmatched
		// value leaves the kind as MailboxInfo sets it by default.
		if (!string.IsNullOrEmpty(specialFolder))
		{
			// One special-folder value drops the folder outright, before source id and scope are
			// looked at.
			if (specialFolder.Equals(StringTable.GetString(1591310377)))
			{
				logger.Debug(StringTable.GetString(1591310362));
				return;
			}
			if (specialFolder.Equals(StringTable.GetString(1591310444)))
			{
				folder.SetFolderType(CalendarKind.Tasks);
			}
			else if (specialFolder.Equals(StringTable.GetString(1591310416)))
			{
				folder.SetFolderType(CalendarKind.DeletedItems);
			}
			else if (specialFolder.Equals(StringTable.GetString(1591310415)))
			{
				folder.SetFolderType(CalendarKind.SentItems);
			}
			else if (specialFolder.Equals(StringTable.GetString(1591297983)))
			{
				folder.SetFolderType(CalendarKind.CalendarMain);
			}
			else if (specialFolder.Equals(StringTable.GetString(1591297966)))
			{
				folder.SetFolderType(CalendarKind.Contacts);
			}
		}
		else if (!string.IsNullOrEmpty(containerClass))
		{
			if (containerClass.Equals(StringTable.GetString(1591297937)))
			{
				folder.SetFolderType(CalendarKind.Calendar);
			}
			else if (containerClass.Equals(StringTable.GetString(1591297931)))
			{
				folder.SetFolderType(CalendarKind.Contacts);
			}
			else if (containerClass.Equals(StringTable.GetString(1591298041)) || containerClass.Equals(StringTable.GetString(1591298007)) || containerClass.Equals(StringTable.GetString(1591297990)))
			{
				// Three container classes are excluded and never added.
				logger.Debug<string>(StringTable.GetString(1591297843), containerClass);
				return;
			}
		}
		else
		{
			// Untyped folders take deleted or sent from a stored parent matched by mailbox path,
			// and otherwise become personal mail.
			parentFolder = FindParentFolder(folder.GetMailboxPath());
			if (parentFolder != null)
			{
				if (parentFolder.GetFolderType() == CalendarKind.DeletedItems)
				{
					folder.SetFolderType(CalendarKind.DeletedItems);
				}
				else if (parentFolder.GetFolderType() == CalendarKind.SentItems)
				{
					folder.SetFolderType(CalendarKind.SentItems);
				}
				else
				{
					folder.SetFolderType(CalendarKind.PersonalMail);
				}
			}
			else
			{
				folder.SetFolderType(CalendarKind.PersonalMail);
			}
		}
		// The source id can override the kind: the exact inbox value, or an id starting with the
		// inbox prefix, makes the folder an inbox; in the prefix case the first six characters are
		// dropped before the id is stored.
		if (!string.IsNullOrEmpty(sourceId))
		{
			if (sourceId.Equals(StringTable.GetString(1591297795)))
			{
				folder.SetSourceId(sourceId);
				folder.SetFolderType(CalendarKind.InboxMail);
			}
			else
			{
				if (sourceId.StartsWith(StringTable.GetString(1591297911)))
				{
					folder.SetFolderType(CalendarKind.InboxMail);
					sourceId = sourceId.Substring(6);
				}
				folder.SetSourceId(sourceId);
			}
		}
		logger.Debug<string>(StringTable.GetString(1591297912), folder.GetSourceId());
		logger.Debug<CalendarKind>(StringTable.GetString(1591297857), folder.GetFolderType());
		if (!string.IsNullOrEmpty(scope))
		{
			if (scope.Equals(StringTable.GetString(1591297671)))
			{
				folder.SetItemKind(FolderScope.Private);
			}
			else if (scope.Equals(StringTable.GetString(1591297673)))
			{
				folder.SetItemKind(FolderScope.Shared);
			}
			else if (scope.Equals(StringTable.GetString(1591297786)))
			{
				folder.SetItemKind(FolderScope.Other);
			}
		}
		logger.Debug<FolderScope>(StringTable.GetString(1591297775), folder.GetItemKind());
		// Only folders whose scope is Private are stored; shared, other or unrecognised scopes are
		// logged and discarded.
		if (folder.GetItemKind() != FolderScope.Private)
		{
			logger.Debug(StringTable.GetString(1591297569));
		}
		else
		{
			logger.Debug<MailboxInfo>(StringTable.GetString(1591297544), folder);
			folders.Add(folder);
		}
	}

	private List<MailboxInfo> GetFoldersOfType(CalendarKind type)
	{
		List<MailboxInfo> list = new List<MailboxInfo>();
		foreach (MailboxInfo folder in folders)
		{
			if (folder.GetFolderType() == type)
			{
				list.Add(folder);
			}
		}
		return list;
	}

	/// <summary>
	/// Returns the first stored folder whose server-host value equals the given path, or null for
	/// an empty path or no match.
	/// </summary>
	private MailboxInfo FindParentFolder(string parentFolderId)
	{
		if (string.IsNullOrEmpty(parentFolderId))
		{
			return null;
		}
		foreach (MailboxInfo folder in folders)
		{
			if (folder.GetServerHost().Equals(parentFolderId))
			{
				return folder;
			}
		}
		return null;
	}
}
