/*
 * Resolves a user's configured documents destination path into one folder document, then rewrites
 * each migrated document's parent folder and folder path so it sits beneath that folder. The
 * constructor precomputes the SharePoint top-level folder ID and name when one is configured, and
 * notes whether a destination path exists. Without a destination path, ProcessFolderPath and
 * SetParentFolder return without doing anything. ProcessFolderPath must run before
 * SetParentFolder; otherwise SetParentFolder leaves documents as they are and warns once. Both
 * ProcessFolderPath overloads share one static lock across all instances.
 */
using System;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Core.DestinationFolderProcessor
{
	/// <summary>
	/// Processes the destination folder path for documents and mapping
	/// </summary>
	public class DestinationFolderProcessor : IDestinationFolderProcessor
	{
		private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("MelveVia.Migrate.Migration.Core.Processors");
		/// <summary>
		/// Static, so folder path processing is serialized across every processor instance, not
		/// only within one.
		/// </summary>
		private static readonly object _lockObject = new();
		private readonly Configuration _configuration;
		private readonly IImportMonitor _monitor;
		private readonly IUserStatistics _statistics;
		private readonly UserConfiguration _user;
		/// <summary>
		/// Set after the first SharePoint library is processed. From then on, unless the platform
		/// import is Office365, calls for any other library return early.
		/// </summary>
		private bool _parentPathError;
		private bool _missingFolderWarningLogged;
		/// <summary>
		/// Folder document returned by FolderUtils. It is null until a ProcessFolderPath call
		/// completes, and SetParentFolder reads its OriginalLocation, FolderNames and Title.
		/// </summary>
		private InternalDocument? _doc;
		private string _lastListId = string.Empty;
		private bool _skipProcess;
		/// <summary>
		/// Both stay null when SharePointTopLevelFolder is empty, since the constructor assigns
		/// them only in that case.
		/// </summary>
		private readonly string _topLevelFolderId;
		private readonly string _topLevelFolderChild;
		private readonly bool _isConfigured;

		public DestinationFolderProcessor(
			Configuration configuration,
			UserConfiguration user,
			IImportMonitor monitor,
			IUserStatistics statistics)
		{
			ThrowIf.Argument.IsNull(configuration, nameof(configuration));
			ThrowIf.Argument.IsNull(user, nameof(user));
			ThrowIf.Argument.IsNull(monitor, nameof(monitor));
			ThrowIf.Argument.IsNull(statistics, nameof(statistics));
			_configuration = configuration;
			_monitor = monitor;
			_statistics = statistics;
			_user = user;
			// Only generate the top-level folder ID when a SharePoint top-level folder is configured.
			if (!string.IsNullOrEmpty(_configuration.SharePointTopLevelFolder))
			{
				_topLevelFolderId = FolderUtils.GenerateTopLevelFolderId(_configuration, _user);
			}

			// Compute the replaced SharePoint top-level folder name only when configured.
			if (!string.IsNullOrEmpty(_configuration.SharePointTopLevelFolder))
			{
				_topLevelFolderChild = MessageLabelHelper.GetReplacedTopLevelFolder(_configuration, _user);
			}

			// A null or empty DocumentsDestinationPath turns both ProcessFolderPath overloads and
			// SetParentFolder into no-ops.
			_isConfigured = !string.IsNullOrEmpty(user.DocumentsDestinationPath);
		}

		/// <summary>
		/// The value is passed to FolderUtils on the next processing call, so it must be set before
		/// ProcessFolderPath to have any effect.
		/// </summary>
		public void SetSkipDocumentsPathFolderExport(
			bool skipDocumentsPathFolderExport)
		{
			_skipProcess = skipDocumentsPathFolderExport;
		}

		public void ProcessFolderPath(DocumentLocationType streamType, bool importFoldersOnCreation)
		{
			ThrowIf.Argument.IsNull(streamType, nameof(streamType));
			lock (_lockObject)
			{
				if (!_isConfigured)
				{
					return;
				}

				// Processes only once per instance: once _doc is set, by this overload or the
				// library one, later calls return.
				if (_doc != null)
				{
					return;
				}

				_doc = FolderUtils.ProcessDestinationFolderPath(
					_configuration,
					_monitor,
					_statistics,
					_user,
					streamType,
					_user.DocumentsDestinationPath,
					_topLevelFolderId,
					_topLevelFolderChild,
					null, _skipProcess);
				if (importFoldersOnCreation)
				{
					// Hands the stored DocumentFolder IDs to the monitor right after the folder is
					// created.
					_monitor.ProcessStoredIds(
						_statistics,
						MessageType.DocumentFolder,
						null);
				}

				_logger.Trace("Documents Destination Path Folder Processed.");
			}
		}

		/// <summary>
		/// Processes the destination folder path for the given SharePoint document library and document stream.
		/// </summary>
		/// <param name="streamType">The type of document stream to process.</param>
		/// <param name="listDetail">The SharePoint document library details.</param>
		/// <param name="importFoldersOnCreation">Indicates whether folders should be imported upon creation.</param>
		/// <exception cref="ArgumentNullException">Thrown when the streamType or listDetail parameter is null.</exception>
		public void ProcessFolderPath(DocumentLocationType streamType, SharePointDocumentLibrary listDetail, bool importFoldersOnCreation)
		{
			ThrowIf.Argument.IsNull(streamType, nameof(streamType));
			ThrowIf.Argument.IsNull(listDetail, nameof(listDetail));
			lock (_lockObject)
			{
				if (!_isConfigured)
				{
					return;
				}

				// A repeated call for the library just processed returns early; a different
				// library Id replaces _doc.
				if (_lastListId == listDetail.Id)
				{
					return;
				}

				if (_parentPathError && _configuration.MigrationPlatformImport != MigrationPlatformImport.Office365)
				{
					return;
				}

				_doc = FolderUtils.ProcessDestinationFolderPath(
					_configuration,
					_monitor,
					_statistics,
					_user,
					streamType,
					_user.DocumentsDestinationPath,
					_topLevelFolderId,
					_topLevelFolderChild,
					listDetail, _skipProcess);
				if (importFoldersOnCreation)
				{
					_monitor.ProcessStoredIds(
						_statistics,
						MessageType.DocumentFolder,
						null);
				}

				// Both fields are set only after FolderUtils returns, so a thrown exception leaves
				// the state unchanged and the next call for this library tries again.
				_lastListId = listDetail.Id;
				_parentPathError = true;
				_logger.Trace("Documents Destination Path Folder Id {Name} Processed {Id}.", listDetail.Name, listDetail.Id);
			}
		}

		public void SetParentFolder(InternalDocument internalDocument)
		{
			ThrowIf.Argument.IsNull(internalDocument, nameof(internalDocument));
			if (!_isConfigured)
			{
				return;
			}

			if (HasInvalidFolderOrDoc())
			{
				return;
			}

			// Counts the non-empty segments of the first folder name, e.g. "A/B/" gives 2 and null
			// gives 0.
			var docPathCount = GetPathCount(internalDocument.FolderNames.FirstOrDefault());
			// Documents with no folder path, or whose parents include the generated top-level
			// folder, are reparented to the destination folder's OriginalLocation.
			if (docPathCount == 0 || internalDocument.ParentFolders.Contains(_topLevelFolderId))
			{
				if (internalDocument.ParentFolders.Contains(_topLevelFolderId))
				{
					// Children of the top-level folder also lose their folder names, so their
					// final path is just the destination folder name and title.
					internalDocument.ParentFolders = [_doc!.OriginalLocation];
					internalDocument.FolderNames.Clear();
				}
				else
				{
					if (docPathCount == 0 || docPathCount == 1)
					{
						internalDocument.ParentFolders = [_doc!.OriginalLocation];
					}
				}
			}

			// With a SharePoint top-level folder configured and neither user type MicrosoftTeam,
			// the first path segment is dropped, e.g. "Top/A/B" becomes "A/B". A single segment,
			// no names or null FolderNames all give one empty name.
			if (!string.IsNullOrEmpty(_configuration.SharePointTopLevelFolder) &&
			    _user.ObjectType != UserType.MicrosoftTeam && _user.ExportObjectType != UserType.MicrosoftTeam)
			{
				var pathSegments = internalDocument.FolderNames?.FirstOrDefault()?.Split('/', StringSplitOptions.RemoveEmptyEntries).Skip(1) ?? [];
				var leftOverPath = string.Join("/", pathSegments);
				internalDocument.FolderNames = [leftOverPath];
			}
			// Joins the destination folder's first folder name, its title and the document's path,
			// then trims outer slashes. For example, "Root", "Docs" and "A/B" give
			// "Root/Docs/A/B", and an empty document path gives "Root/Docs".
			var innerPath = $"{_doc!.FolderNames.FirstOrDefault()}/{_doc.Title}/{internalDocument.FolderNames.FirstOrDefault()}".Trim('/');
			internalDocument.FolderNames = [innerPath];
		}

		/// <summary>
		/// Determines whether the destination folder context is missing and logs a warning if needed.
		/// </summary>
		/// <returns><c>true</c> when processing should be skipped; otherwise <c>false</c>.</returns>
		/// <remarks>
		/// The warning about a missing destination folder context is emitted only once.
		/// </remarks>
		private bool HasInvalidFolderOrDoc()
		{
			if (_doc != null)
			{
				return false;
			}

			if (_missingFolderWarningLogged)
			{
				return true;
			}

			_logger.Warn("No destination folder configured, but documents are mapped. Documents may fail to upload or will use a default path.");
			_missingFolderWarningLogged = true;

			return true;
		}

		/// <summary>
		/// Counts the segments between '/' separators, skipping empty ones, so "/A//B/" gives 2;
		/// null or empty gives 0.
		/// </summary>
		private static int GetPathCount(string? path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return 0;
			}
			var docPath = path.Split(['/'], StringSplitOptions.RemoveEmptyEntries);
			return docPath.Length;
		}
	}
}
