using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Box.Interface;
using MelveVia.Migrate.Migration.Box.Models;
using MelveVia.Migrate.Migration.Core;
using NLog;

namespace MelveVia.Migrate.Migration.Box.Export
{
	/// <summary>
	/// Caches permission information for all folders being exported to avoid N+1 query problem
	/// Stores it in a dedicated per-user dictionary table
	/// </summary>
	public partial class BoxPermissionCache : IBoxPermissionCache, IDisposable
	{
		private readonly SqliteBackedDictionary<BoxFolderPermissionSummary> _permissionDictionary;
		private static readonly Logger _log = LogManager.GetLogger(nameof(BoxPermissionCache));

		public BoxPermissionCache(Configuration configuration, string userName, Migration.Core.Interfaces.IDbAccessCreator dbAccessCreator = null)
		{
			ThrowIf.Argument.IsNull(configuration, nameof(configuration));
			ThrowIf.Argument.IsEmpty(userName, nameof(userName));

			// Each user gets a separate table, so two users' exports never share entries; this is
			// why userName must be non-empty.
			var cacheTable = "cachebbp_" + userName;
			var dict = new SqliteBackedDictionary<BoxFolderPermissionSummary>(
				configuration,
				userName,
				cacheTable,
				true,
				dbAccessCreator);

			// Disable in-memory caching
			dict.CacheSize = 0;
			_permissionDictionary = dict;
			_log.Debug("Initialized BoxPermissionCache for user {UserName}", userName);
		}

		/// <summary>
		/// Store permission summary for a folder (called during parent folder export)
		/// Extracts collaborator emails from the given collaboration collection
		/// </summary>
		public void StoreFolderSummary(string folderId, BoxCollection<BoxCollaboration> collaborations)
		{
			if (string.IsNullOrEmpty(folderId))
			{
				throw new ArgumentException("Folder ID cannot be null or empty", nameof(folderId));
			}

			var summary = new BoxFolderPermissionSummary
			{
				FolderId = folderId,
				CollaboratorEmails = ExtractCollaboratorEmails(collaborations).ToList(),
				CollaboratorRoles = ExtractCollaboratorRoles(collaborations),
			};

			// This lookup only chooses the log message. The assignment below overwrites the entry
			// either way.
			var existed = _permissionDictionary.TryGetValue(folderId, out _);
			_permissionDictionary[folderId] = summary;
			if (existed)
			{
				_log.Trace("Updated permission summary for folder {FolderId} with {Count} collaborators (overwrote existing)", folderId, summary.CollaboratorEmails.Count);
			}
			else
			{
				_log.Trace("Stored permission summary for folder {FolderId} with {Count} collaborators", folderId, summary.CollaboratorEmails.Count);
			}
		}

		/// <summary>
		/// Store the root folder's permission summary in cache so child folders can discover inherited permissions.
		/// </summary>
		public void InitializeRootFolderInCache(BoxCollection<BoxCollaboration> rootCollaborations)
		{
			// Respect any existing cache entry (e.g. marked with InheritedPermissionsDisabled)
			if (_permissionDictionary.TryGetValue(BoxApiConstants.ROOT_FOLDER, out var existing))
			{
				// An existing root entry is kept as it is, so the collaborations passed in this
				// call are ignored.
				_log.Debug("Root folder already in cache");
				return;
			}
			var summary = new BoxFolderPermissionSummary
			{
				FolderId = BoxApiConstants.ROOT_FOLDER,
				CollaboratorEmails = ExtractCollaboratorEmails(rootCollaborations).ToList(),
				CollaboratorRoles = ExtractCollaboratorRoles(rootCollaborations),
			};
			// Add is reached only when the key is absent, as checked above.
			_permissionDictionary.Add(BoxApiConstants.ROOT_FOLDER, summary);
			_log.Debug("Initialized root folder in cache with {Count} collaborators", summary.CollaboratorEmails.Count);
		}

		/// <summary>
		/// Check if permission summary exists for a folder
		/// </summary>
		public bool ContainsFolderSummary(string folderId)
		{
			// Unlike Store and Get, an empty ID here returns false instead of throwing.
			if (string.IsNullOrEmpty(folderId))
			{
				return false;
			}

			return _permissionDictionary.ContainsKey(folderId);
		}

		/// <summary>
		/// Get stored permission summary for a folder (called during child/file export)
		/// </summary>
		public BoxFolderPermissionSummary GetFolderSummary(string folderId)
		{
			if (string.IsNullOrEmpty(folderId))
			{
				throw new ArgumentException("Folder ID cannot be null or empty", nameof(folderId));
			}

			if (_permissionDictionary.TryGetValue(folderId, out var summary))
			{
				return summary;
			}

			// Null means no summary was stored for this folder. Callers must handle it.
			return null;
		}

		/// <summary>
		/// Mark a folder as exported with inherited permissions disabled
		/// </summary>
		public void MarkExportedWithInheritedPermissionsDisabled(string folderId)
		{
			// An empty ID is ignored silently.
			if (string.IsNullOrEmpty(folderId))
			{
				return;
			}

			// The flag is set on the fetched summary and then stored again under the same key, so
			// the persisted entry carries it. A folder with no summary yet is left unmarked.
			if (_permissionDictionary.TryGetValue(folderId, out var summary))
			{
				summary.ExportedWithInheritedPermissionsDisabled = true;
				_permissionDictionary[folderId] = summary;
				_log.Debug("Marked folder {FolderId} as exported with inherited permissions disabled", folderId);
			}
		}

		/// <summary>
		/// Extract collaborator emails from a collaboration collection (Box direction - only enabled collaborations)
		/// </summary>
		private HashSet<string> ExtractCollaboratorEmails(BoxCollection<BoxCollaboration> collaborations)
		{
			// The set drops duplicate logins case-insensitively before it is turned into a list.
			var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			if (collaborations?.Entries == null)
			{
				return result;
			}

			foreach (var collaboration in collaborations.Entries)
			{
				// Only include collaborations that are enabled (not pending or declined)
				if (collaboration.Status != BoxCollaborationStatus.Accepted)
				{
					continue;
				}

				// Extract the accessible_by object (BoxUser) from the collaboration
				// and add the login email or login name or user name to the set of collaborator emails
				var loginOrName = collaboration.AccessibleBy?.Login ?? collaboration.AccessibleBy?.Name;
				if (!string.IsNullOrEmpty(loginOrName))
				{
					result.Add(loginOrName);
				}
			}

			return result;
		}

		/// <summary>
		/// Extract collaborator role per email from a collaboration collection (only enabled collaborations).
		/// Mirrors the email-dedupe pattern: when the same principal appears multiple times, the highest-tier role wins.
		/// </summary>
		private Dictionary<string, int> ExtractCollaboratorRoles(BoxCollection<BoxCollaboration> collaborations)
		{
			var result = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			if (collaborations?.Entries == null)
			{
				return result;
			}

			foreach (var collaboration in collaborations.Entries)
			{
				if (collaboration.Status != BoxCollaborationStatus.Accepted)
				{
					continue;
				}

				var loginOrName = collaboration.AccessibleBy?.Login ?? collaboration.AccessibleBy?.Name;
				if (string.IsNullOrEmpty(loginOrName))
				{
					continue;
				}

				var rank = BoxRoleRank(collaboration.Role);
				// When a principal appears more than once, the highest rank wins. For example,
				// viewer (1) and then editor (2) for the same login stores 2.
				if (!result.TryGetValue(loginOrName, out var existingRank) || rank > existingRank)
				{
					result[loginOrName] = rank;
				}
			}

			return result;
		}

		/// <summary>
		/// Convert a Box collaboration role string to a comparable rank
		/// (3 = co-owner, 2 = editor, 1 = viewing/uploading roles, 0 = unknown).
		/// </summary>
		private static int BoxRoleRank(string role)
		{
			// A missing role ranks 0 without a warning. An unrecognised non-empty role also ranks
			// 0 but is logged.
			if (string.IsNullOrEmpty(role))
			{
				return 0;
			}

			// Matching is case-insensitive, so "Editor" ranks the same as "editor".
			switch (role.ToLowerInvariant())
			{
				case "co-owner":
					return 3;
				case "editor":
					return 2;
				case "viewer":
				case "previewer":
				case "uploader":
				case "viewer uploader":
				case "previewer uploader":
					return 1;
				default:
					_log.Warn("Unknown Box collaboration role: {Role}", role);
					return 0;
			}
		}

		public void Dispose()
		{
			// Releases the backing dictionary; the cache is unusable afterwards.
			_permissionDictionary?.Dispose();
		}
	}
}
