/*
 * Builds an InternalDocument from a Box item and its collaborations, checks it against the
 * configured document rules, and saves it only if it passes. When a permission cache is supplied
 * and the import platform is Google, a file whose permissions need transformation gets a synthetic
 * folder beside it. That folder carries the file's ACL, is saved first, and the file document is
 * then re-parented into it before ProcessDocument saves the file. CreateSyntheticAccessFolder
 * reads the _document and items state that ProcessDocument sets, so it must run only after that
 * document is built.
 */
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Box.Interface;
using MelveVia.Migrate.Migration.Box.Models;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.Models;
using NLog;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.Box;

public partial class BoxItemExporter : ItemExporterBase, IDisposable
{
	private static readonly Logger Logger = LogManager.GetLogger("MelveVia.Migrate.Migration.Box.BoxItemExporter");
	/// <summary>
	/// May be null; in that case no permission analysis is done and no synthetic folder is created.
	/// </summary>
	private readonly IBoxPermissionCache _permissionCache;
	/// <summary>
	/// May be null; the ?. calls in ProcessDocument then skip destination folder processing.
	/// </summary>
	private readonly IDestinationFolderProcessor _destinationFolderProcessor;
	/// <summary>
	/// Statistics from the latest ProcessDocument call, kept so CreateSyntheticAccessFolder can
	/// record its folder's result against the same user.
	/// </summary>
	private IUserStatistics items;

	/// <summary>
	///     Constructor that accepts migration Request Data.
	/// </summary>
	/// <param name="configuration">Migration configuration</param>
	/// <param name="userConfiguration">User configuation information</param>
	/// <param name="messageId">Request message id</param>
	/// <param name="messageType"></param>
	/// <param name="destinationFolderProcessor">The destination folder processing service</param>
	/// <param name="permissionCache">The permission cache service for per-file permission lookups</param>
	public BoxItemExporter(Configuration configuration,
		UserConfiguration userConfiguration,
		string messageId,
		MessageType messageType,
		IDestinationFolderProcessor
			destinationFolderProcessor = null,
		IBoxPermissionCache permissionCache = null) : base(configuration,
		userConfiguration.ImportName)
	{
		_messageId = messageId;
		_messageType = messageType;
		_user = userConfiguration;
		_userId = _user.ImportName;

		_destinationFolderProcessor = destinationFolderProcessor;
		_permissionCache = permissionCache;
	}

	/// <summary>
	///     Synthetic folder document ID produced during ProcessDocument, if one was created.
	/// </summary>
	public string SyntheticFolderDocumentId { get; private set; }

	/// <summary>
	/// Set only when a synthetic folder is created.
	/// </summary>
	private void SetSyntheticFolderDocumentId(string docId)
	{
		SyntheticFolderDocumentId = docId;
	}

	/// <summary>
	///     Dispose
	/// </summary>
	public void Dispose()
	{
		base.Dispose();
	}

	/// <summary>
	///     Saves a document
	/// </summary>
	/// <param name="item">Box item</param>
	/// <param name="statistics">User statistics</param>
	/// <param name="isFolder">If a document is a folder</param>
	/// <param name="fileHash">The hash</param>
	/// <param name="forceRemigration">Whether to force re-migration of documents</param>
	public bool ProcessDocument(
		BoxItem item,
		BoxCollection<BoxCollaboration> collaboration,
		IUserStatistics statistics,
		bool isFolder,
		string fileHash,
		bool forceRemigration)
	{
		// Stored before anything else so the synthetic folder path can report through it.
		items = statistics;

		try
		{
			var extension = StringUtil.GetExtensionSafe(item.Name);

			// Box's root folder id "0" becomes "~" in ParentFolders. For file "123" in folder
			// "45", OriginalUriLocation is "id=45&content=123", and a folder "45" gets "id=45".
			// Folders get size 0 and an empty MIME type.
			_document = new InternalDocument(_configuration, _user.ImportName)
			{
				Id = _messageId,
				Title = item.Name,
				Hash = fileHash,
				IsFolder = isFolder,
				Extension = extension,
				MimeType = isFolder ? string.Empty : StringUtil.GetMimeTypeFromExtension(extension),
				FileName = item.Name,
				FileSize = isFolder ? 0 : item.Size ?? 0,
				IsStarred = item.Favorite,
				OriginalLocation = item.Id,
				OriginalUriLocation = isFolder ? $"id={item.Id}" : $"id={item.Parent.Id}&content={item.Id}",
				ParentFolders = new List<string> { item.Parent.Id == "0" ? "~" : item.Parent.Id },
				IsGoogleDocument = false,
				StreamLocation = BoxEndPoints.FileDownloadEndpoint(item.Id),
				StreamType = DocumentLocationType.Remote,
				LastModified = item.ModifiedAt ?? DateTimeUtility.EpochTime,
				Created = item.CreatedAt ?? DateTimeUtility.EpochTime,
				FileBytes = [],
				OwnerEmail =
					item.OwnedBy is null || string.IsNullOrEmpty(item.OwnedBy.Login)
						? string.Empty :
						item.OwnedBy.Login,
				AclList = BuildAclList(collaboration, item),
				ForceRemigration = forceRemigration,
				SourceContentHash = item.Sha1 ?? string.Empty,
				FolderNames = InternalDocument.SetFolderNames(_configuration, ParseFolderNames(item), _user),
			};

			var documentFilter = new DocumentFilterModel
			{
				MessageId = _messageId,
				UserId = _userId,
				Created = _document.Created,
				Extension = _document.Extension,
				IsFolder = _document.IsFolder,
				LastModified = _document.LastModified,
				MimeType = _document.MimeType,
				Title = _document.Title,
			};
			// The rule result is kept rather than returned at once, because the parent-folder
			// steps below run for rejected documents too.
			var passesRules = DocumentFilter.CheckDocumentRules(_configuration, documentFilter);

			// Analysis runs only for documents that pass the rules. The as-casts yield null on a
			// type mismatch, which AnalyzeFilePermissions treats as nothing to do.
			if (passesRules && _permissionCache is not null &&
			    PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport))
			{
				if (isFolder)
				{
					AnalyzeFolderPermissions(item as BoxFolder, collaboration);
				}
				else
				{
					AnalyzeFilePermissions(item as BoxFile, collaboration);
				}
			}

			// Runs after the analysis, so it sees any ParentFolders already redirected to a
			// synthetic folder.
			InternalDocument.SetParentFolderIdsIfTopLevelFolder(_configuration, _document.ParentFolders, _user);

			_destinationFolderProcessor?.ProcessFolderPath(_document.StreamType, !_document.IsFolder);
			_destinationFolderProcessor?.SetParentFolder(_document);

			// A document rejected by the rules returns false and is not saved; no synthetic
			// folder is made for it.
			if (!passesRules)
			{
				return false;
			}

			// Saves the file after its synthetic folder, which was saved during the analysis, with
			// the redirected parent and folder names.
			Save();
			Logger.Debug("Migration results {Document}", _document);
		}
		catch (Exception e)
		{
			Logger.Warn(e,
				"An item could not be saved: {Message} {0} {1}",
				e.Message);
			// Rethrown after logging so the caller still sees the failure; nothing is recorded as
			// saved.
			throw;
		}

		return true;
	}

	/// <summary>
	///     Parses folder names from Box paths
	/// </summary>
	/// <param name="item">Box item</param>
	/// <returns>A list of folders</returns>
	private List<string> ParseFolderNames(BoxItem item)
	{
		// The root entry "0" is dropped. Entries [0 "All Files", 10 "A", 11 "B"] give "A/B". An
		// item at the root gives an empty join, returned as a one-element list holding an empty
		// string.
		var folderNamesFromBoxPath = string.Join("/",
			item.PathCollection.Entries.Where(boxFolder => !boxFolder.Id.Equals("0")).Select(boxFolder => boxFolder.Name));

		return string.IsNullOrEmpty(folderNamesFromBoxPath) ? [string.Empty] : [folderNamesFromBoxPath];
	}

	private void AnalyzeFilePermissions(BoxFile file, BoxCollection<BoxCollaboration> collaborations)
	{
		if (file is null)
		{
			return;
		}

		var result = _permissionCache.AnalyzeFileOnDemand(file, collaborations);

		// A file needing no transformation keeps its place and sharing, and no folder is made.
		if (!result.RequiresTransformation)
		{
			Logger.Trace("File {FileId}/{FileName} has simple owner-only permissions (no non-owner collaborators), preserving original sharing",
				file.Id,
				file.Name);
			return;
		}

		Logger.Debug("File {FileId}/{FileName} requires permission transformation - {Reason}",
			file.Id,
			file.Name,
			result.Reason);

		CreateSyntheticAccessFolder(file);
	}

	/// <summary>
	///     Creates a synthetic access folder (Retention/Trust) as a sibling of a Box file
	///     and rewrites the file's parent to point to it.
	/// </summary>
	private void CreateSyntheticAccessFolder(BoxFile file)
	{
		// For file "123" the folder id is "123_retention"; the document Id becomes
		// "123_retention|" followed by the import name.
		var folderId = $"{file.Id}_retention";
		// A missing parent is treated as the Box root.
		var actualParentId = file.Parent?.Id ?? "0";

		var folderTimestampsForHash = file.ModifiedAt?.Ticks ?? 0L;
		// Sorting the ACL by user then role makes the hash independent of collaboration order. The
		// same name, modification time, parent and ACL always give the same hash, while any change
		// to them alters it.
		var folderContentForHash = $"{file.Name}|{folderTimestampsForHash}|{actualParentId}|" +
		                            string.Join(",", _document.AclList
			                            .OrderBy(a => a.User)
			                            .ThenBy(a => a.Role)
			                            .Select(a => $"{a.User}:{a.Role}"));
		var folderHash = $"{folderContentForHash}{folderId}";

		// The ACL is copied into a new list, so the folder's list is separate from the file
		// document's list object.
		var folderDoc = new InternalDocument(_configuration, _user.ImportName)
		{
			Id = $"{folderId}|{_user.ImportName}",
			Title = file.Name,
			IsFolder = true,
			Hash = StringUtil.SHA1(folderHash),
			FileName = file.Name,
			FileSize = 0,
			MimeType = string.Empty,
			Extension = string.Empty,
			OriginalLocation = folderId,
			OriginalUriLocation = $"id={actualParentId}",
			ParentFolders = new List<string> { actualParentId == "0" ? "~" : actualParentId },
			IsGoogleDocument = false,
			StreamType = DocumentLocationType.Remote,
			LastModified = file.ModifiedAt ?? DateTimeUtility.EpochTime,
			Created = file.CreatedAt ?? DateTimeUtility.EpochTime,
			FileBytes = [],
			OwnerEmail = file.OwnedBy?.Login ?? string.Empty,
			AclList = new List<AclItem>(_document.AclList),
			SourceContentHash = string.Empty,
			FolderNames = _document.FolderNames,
			InheritedPermissionsDisabled = true,
		};

		InternalDocument.SetParentFolderIdsIfTopLevelFolder(_configuration, folderDoc.ParentFolders, _user);
		// The folder is saved before the file is re-parented, so the file's new parent exists
		// first.
		folderDoc.Save();
		SetSyntheticFolderDocumentId(folderDoc.Id);
		Logger.Debug("Created synthetic access folder: {Folder}", folderDoc);

		// Redirect the file document to live inside the synthetic folder
		_document.ParentFolders = new List<string> { folderDoc.OriginalLocation };
		// FolderNames ["A/B"] with title "report.pdf" becomes "A/B/report.pdf". An empty or blank
		// first entry gives just "report.pdf".
		var newFolderNames = _document.FolderNames.Count > 0 && !string.IsNullOrEmpty(_document.FolderNames[0])
			? $"{_document.FolderNames[0]}/{folderDoc.Title}"
			: folderDoc.Title;
		_document.FolderNames = new List<string> { newFolderNames };

		// Records the synthetic folder as a successful export in the same statistics as the file.
		ItemResult.SaveDocumentExportResult(
			_configuration,
			items,
			folderDoc.Id,
			_user.ImportName,
			$"Item {folderDoc.Title}",
			ex: null,
			code: ItemResult.RESULT_SUCCESS);

		Logger.Debug("Created synthetic folder {FolderId}", folderId);
	}
}
