/*
 * Turns one exported SharePoint or OneDrive item into a stored document record. ProcessDocument
 * copies the item's fields and overlays version data when a version is given. It decides from the
 * permission cache whether the record keeps its own permissions and lets the optional
 * destination-folder processor adjust the parent folder. It saves only what passes the document
 * rules, and the returned DocumentStatus tells a complete record from one merely processed.
 * ProcessInternalDocument repeats the folder steps and the save for an already built record and
 * counts the outcome in the statistics.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Models;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace MelveVia.Migrate.Migration.SharePoint
{
    public class OneDriveItemExporter : ItemExporterBase
    {
        /// <summary>
        /// Status for a record that was handled but not stored, as opposed to COMPLETE.
        /// </summary>
        public const string DOCUMENT_PROCESSED = "Processed";

        /// <summary>
        /// Both collaborators are optional; without them, destination-folder handling and
        /// permission checks are skipped.
        /// </summary>
        private readonly IDestinationFolderProcessor? _destinationFolderProcessor;
        private readonly ISharePointPermissionCache? _permissionCache;
        public OneDriveItemExporter(Configuration configuration, UserConfiguration userConfiguration, string messageId, MessageType messageType, IDestinationFolderProcessor? destinationFolderProcessor = null, ISharePointPermissionCache? permissionCache = null) : base(configuration, userConfiguration.ImportName)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsEmpty(messageId, nameof(messageId));
            ThrowIf.Argument.IsNull(messageType, nameof(messageType));

            _messageId = messageId;
            _messageType = messageType;
            _user = userConfiguration;
            _userId = _user.ImportName;
            _configuration = configuration;
            _destinationFolderProcessor = destinationFolderProcessor;
            _permissionCache = permissionCache;
        }

        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("OneDriveItemExporter");

        public bool ProcessDocumentSaveUserStatistics(InternalSharePointItem internalSharePointItem, string? id, IUserStatistics userStatistics, string fileHash, bool forceRemigration, FailedItemRetry failedItemRetry, List<string>? previousOriginalLocations = null)
        {
            // True only when the record was stored; no version is passed, so the item itself is
            // recorded.
            return ProcessDocument(internalSharePointItem, id, userStatistics, fileHash, forceRemigration, null, failedItemRetry, previousOriginalLocations, true).Status.Equals(MessageTagConstants.COMPLETE);
        }

        /// <summary>
        /// Stores the item (or, with a version, that version of the file, pointing at the file)
        /// as a document record. A document the document rules reject, or that is not saved,
        /// comes back as processed without being complete. With saveUserStatistics the exported
        /// size counts to the given statistics.
        /// </summary>
        public DocumentStatus ProcessDocument(InternalSharePointItem internalSharePointItem, string? id, IUserStatistics userStatistics, string fileHash, bool forceRemigration, FileVersionExport? version, FailedItemRetry? failedItemRetry, List<string>? previousOriginalLocations, bool saveUserStatistics)
        {
            ThrowIf.Argument.IsNull(internalSharePointItem, nameof(internalSharePointItem));
            // Statistics are replaced only when requested and supplied; otherwise the instance
            // keeps what it held before.
            if (saveUserStatistics && userStatistics != null)
            {
                _userStatistics = userStatistics;
            }

            // A null id reuses the message id from earlier calls or from the constructor.
            _messageId = id ?? _messageId;
            var isFolder = internalSharePointItem.IsFolder;
            // Folders get no extension, MIME type or size; for files the MIME type is derived from
            // the extension taken from the name.
            var extension = isFolder ? string.Empty : StringUtil.GetExtensionSafe(internalSharePointItem.Name);
            _document = new InternalDocument(_configuration, _userId)
            {
                Id = _messageId,
                Title = GetSourceName(internalSharePointItem),
                FileName = internalSharePointItem.Name,
                Description = internalSharePointItem.Description,
                Hash = fileHash,
                IsFolder = isFolder,
                Extension = extension,
                MimeType = isFolder ? string.Empty : StringUtil.GetMimeTypeFromExtension(extension),
                FileSize = isFolder ? 0 : internalSharePointItem.FileSize,
                OriginalLocation = internalSharePointItem.UniqueId,
                OriginalUriLocation = internalSharePointItem.ServerRelativeUrl,
                ParentFolders = new List<string> { internalSharePointItem.ParentId },
                StreamLocation = internalSharePointItem.StreamLocation,
                StreamType = internalSharePointItem.StreamType,
                LastModified = internalSharePointItem.LastModified,
                LastModifiedBy = internalSharePointItem.LastModifiedBy,
                Created = internalSharePointItem.Created,
                CreatedBy = internalSharePointItem.CreatedBy,
                CheckInComment = internalSharePointItem.CheckInComment,
                AclList = internalSharePointItem.AclItems ?? new List<AclItem>(),
                ForceRemigration = forceRemigration,
                SourceContentHash = fileHash,
                FolderNames = InternalDocument.SetFolderNames(_configuration, new List<string> { internalSharePointItem.Folder ?? string.Empty }, _user),
                SharePointDocumentLibraryTitle = internalSharePointItem.LibraryIdTitle == null ? new List<SharePointDocumentLibrary>() : new List<SharePointDocumentLibrary> { internalSharePointItem.LibraryIdTitle },
                IsSharePointLibrary = internalSharePointItem.IsSharePointLibrary,
                IsOneNoteNotebook = internalSharePointItem.IsOneNoteNotebook,
                PreviousOriginalLocations = previousOriginalLocations
            };

            // A version keeps the record id but points ParentFileId at the file's unique id. It
            // takes size, hash, check-in comment, and modified time and author from the version,
            // and the stream location falls back to the file's own when the version has none.
            if (version != null)
            {
                _document.ParentFileId = internalSharePointItem.UniqueId;
                _document.Version = new FileVersion(version.Version, version.VersionLabel);
                _document.FileSize = version.Size;
                _document.StreamLocation = version.StreamLocation ?? _document.StreamLocation;
                _document.SourceContentHash = version.ContentHash;
                _document.LastModified = version.Created;
                _document.LastModifiedBy = version.CreatedBy;
                _document.CheckInComment = version.CheckInComment;
            }

            // A folder marked while its permissions were prepared, or an item under a destination
            // folder that broke inheritance and grants more than the source, keeps its own
            // permissions.
            var summary = isFolder && _permissionCache != null && _permissionCache.ContainsFolderSummary(internalSharePointItem.UniqueId)
                ? _permissionCache.GetFolderSummary(internalSharePointItem.UniqueId) : null;
            // Only folders look up their own summary, and DestinationIsMoreRestrictedThanSource
            // returns false on a null summary. As a result, a file under a parent exported with
            // inheritance disabled is not marked by this check. A folder is marked when its own
            // summary says so, or when the comparison with such a parent returns true.
            var parentSummary = GetDestinationFolderBreakingPermission(internalSharePointItem.ParentId);
            if (summary?.ExportedWithInheritedPermissionsDisabled == true || (parentSummary != null && DestinationIsMoreRestrictedThanSource(parentSummary, summary)))
            {
                _document.InheritedPermissionsDisabled = true;
            }

            // Top-level parent ids are adjusted before the destination processor sets the parent,
            // so it sees the adjusted list.
            InternalDocument.SetParentFolderIdsIfTopLevelFolder(_configuration, _document.ParentFolders, _user);
            _destinationFolderProcessor?.ProcessFolderPath(_document.StreamType, _document.SharePointDocumentLibraryTitle.FirstOrDefault(), true);
            _destinationFolderProcessor?.SetParentFolder(_document);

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

            // Rules are checked first, so a rejected record is never saved; both a rejection and a
            // failed save return the processed status with the record attached.
            if (!DocumentFilter.CheckDocumentRules(_configuration, documentFilter) || !Save())
            {
                return new DocumentStatus(DOCUMENT_PROCESSED, _document);
            }

            logger.Debug("Document stored {document}", _document);
            return new DocumentStatus(MessageTagConstants.COMPLETE, _document);
        }

        private string GetSourceName(InternalSharePointItem item)
        {
            return _configuration.MigrationPlatformImport != MigrationPlatformImport.OneDrive ? item.Name : item.Title ?? string.Empty;
        }

        /// <summary>
        /// Stores an already built record after re-applying top-level parent ids, folder names and
        /// the destination folder. An exception counts one failure and returns false; otherwise one
        /// success is counted.
        /// </summary>
        public bool ProcessInternalDocument(IUserStatistics statistics, InternalDocument internalDocument, UserConfiguration userConfiguration)
        {

            try
            {
                ThrowIf.Argument.IsNull(statistics, nameof(statistics));
                ThrowIf.Argument.IsNull(internalDocument, nameof(internalDocument));
                ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));

                _messageId = internalDocument.Id;
                _messageType = MessageType.DocumentToProcess;

                _document = internalDocument;

                InternalDocument.SetParentFolderIdsIfTopLevelFolder(_configuration, _document.ParentFolders, userConfiguration);
                _document.FolderNames = InternalDocument.SetFolderNames(_configuration, internalDocument.FolderNames, userConfiguration);

                _destinationFolderProcessor?.ProcessFolderPath(_document.StreamType, _document.SharePointDocumentLibraryTitle.FirstOrDefault(), true);  // Allow for copy back errors so they can be corrected
                _destinationFolderProcessor?.SetParentFolder(_document);

                Save();
                statistics.DocumentExportSuccess++;
                logger.Debug("Internal document created, {document}", _document);
            }
            catch (Exception e)
            {
                statistics.DocumentExportFailure++;
                logger.Warn(e, "Error creating internal model for documents {message}", e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pairs a status string with the record it refers to; an empty status throws in the
        /// constructor.
        /// </summary>
        public class DocumentStatus
        {

            private string _status;
            private InternalDocument? _document;

            public DocumentStatus(string status, InternalDocument? internalDocument = null)
            {
                ThrowIf.Argument.IsEmpty(status, nameof(status));
                Status = status;
                Document = internalDocument;
            }

            public string Status { get => _status; set => _status = value; }
            public InternalDocument? Document { get => _document; set => _document = value; }

            public override string ToString()
            {
                // Serialises both public properties, so the text includes the whole record when
                // one is attached.
                return JsonSerializer.Serialize(this);
            }
        }

        /// <summary>
        /// Returns the parent's summary only when the cache holds one and that folder was exported
        /// with inheritance disabled; no cache, an empty parent id or any other case gives null.
        /// </summary>
        private SharePointFolderPermissionSummary? GetDestinationFolderBreakingPermission(string family)
        {
            if (_permissionCache == null || string.IsNullOrEmpty(family))
            {
                return null;
            }

            if (!_permissionCache.ContainsFolderSummary(family))
            {
                return null;
            }

            var parentSummary = _permissionCache.GetFolderSummary(family);
            if (parentSummary != null && parentSummary.ExportedWithInheritedPermissionsDisabled)
            {
                logger.Trace("Skipping as destination folder inheritance broken: {id}", parentSummary.UniqueId);
                return parentSummary;
            }

            return null;
        }

        /// <summary>
        /// Higher role values mean fewer rights. For example, a member with 3 on the parent and 2
        /// on the item makes this true, while a member missing from the item counts only when its
        /// parent value is above 1. Members found only on the item are never checked, and a null
        /// summary gives false.
        /// </summary>
        private bool DestinationIsMoreRestrictedThanSource(SharePointFolderPermissionSummary parentSummary, SharePointFolderPermissionSummary summary)
        {
            if (parentSummary == null || summary == null)
            {
                return false;
            }

            foreach (var item in parentSummary.MemberRoles)
            {
                var user = item.Key;
                var parentRoleValue = item.Value;

                if (summary.MemberRoles.TryGetValue(user, out var roleValue))
                {

                    // Parent (destination folder) permissions with higher number means not as much permissions
                    if (parentRoleValue > roleValue)
                    {
                        logger.Debug("Destination folder has a more restricted permissions: {user}, {parent} {item}", user, parentRoleValue, roleValue);
                        return true;
                    }
                }
                else
                {
                    // Some source permissions are not recorded - like external non guest users and sharing links
                    // Don't want to check for all of these so below logic will let through all non duplicated values
                    if (parentRoleValue > 1)
                    {
                        logger.Debug("Destination folder has extra user permissions: {user}, {parent}", user, parentRoleValue);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A non-empty user counts as external when it does not end with the import domain,
        /// ignoring case; an empty user gives false. With no domain set, the empty suffix matches
        /// every user, so no one is external.
        /// </summary>
        private bool IsExternalUser(string user)
        {
            if (!string.IsNullOrEmpty(user))
            {
                return !user.EndsWith(_configuration.ImportDomain ?? string.Empty, StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }
    }
}
