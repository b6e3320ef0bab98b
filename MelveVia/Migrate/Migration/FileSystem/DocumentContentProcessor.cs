/*
 * Builds one import document for a file or folder below a user's documents path.
 * ProcessDocumentContent first reads the item's NTFS ACL through ReadAcl, which turns identities
 * into addresses with the directory cache via Resolve. It then fills an InternalDocument with the
 * item's place, dates, size, owner and ACL, and records folder summaries in the permission cache.
 * The destination folder processor may then move the parent, and the document filter rules decide
 * whether Save is reached. No content bytes are loaded; the document points at the path as a
 * file-system stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.Models;
using MelveVia.Migrate.Migration.FileSystem.Interfaces;
using NLog;

namespace MelveVia.Migrate.Migration.FileSystem
{
    /// <summary>
    /// Turns one file or folder of a user's documents path into a document for the import: its
    /// place below the documents path, its dates and size, and its ACL with the identities the
    /// directory cache resolves to addresses. The import reads the content from the path itself.
    /// </summary>
    public class DocumentContentProcessor : ItemExporterBase, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetLogger("MelveVia.Migrate.Migration.FileSystem.DocumentContentProcessor");
        /// <summary>
        /// Resolve looks identities up lower-cased, so the keys must be lower-case for any entry to
        /// match.
        /// </summary>
        private readonly Dictionary<string, ActiveDirectoryPrincipal> _adCache;
        private readonly IDestinationFolderProcessor _destinationFolderProcessor;
        /// <summary>
        /// May be null; then no folder summaries are recorded.
        /// </summary>
        private readonly IFileSystemPermissionCache _permissionCache;

        public DocumentContentProcessor(Configuration configuration,
            UserConfiguration userConfiguration,
            string messageId,
            Dictionary<string, ActiveDirectoryPrincipal> adCache,
            MessageType messageType,
            IDestinationFolderProcessor destinationFolderProcessor,
            IFileSystemPermissionCache permissionCache) : base(configuration, userConfiguration.ImportName)
        {
            _messageId = messageId;
            _messageType = messageType;
            _user = userConfiguration;
            _userId = _user.ImportName;
            // With no cache nothing resolves, so every ACL entry is dropped and the owner becomes
            // an empty string.
            _adCache = adCache ?? new Dictionary<string, ActiveDirectoryPrincipal>();
            _destinationFolderProcessor = destinationFolderProcessor;
            _permissionCache = permissionCache;
        }

        /// <summary>
        /// The folder the destination folder processor put the document in, when one is used; the
        /// exporter has the import check it first.
        /// </summary>
        public string DestinationLocation { get; private set; }

        public new void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Saves the document of fileInfo, found below the documents path rootInfo. False when the
        /// document filter rules reject it (nothing is saved).
        /// </summary>
        public bool ProcessDocumentContent(FileSystemInfo fileInfo, IUserStatistics statistics, FileSystemInfo rootInfo,
            bool isFolder, string hash, bool forceRemigration)
        {
            _userStatistics = statistics;
            // Folders get no extension, and so no MIME type below.
            var extension = isFolder ? string.Empty : StringUtil.GetExtensionSafe(fileInfo.Name);
            // The trailing separator is trimmed first so that a folder "D:\Docs\Sub\" gives the
            // parent "D:\Docs" rather than "D:\Docs\Sub".
            var parentPath = Path.GetDirectoryName(fileInfo.FullName.TrimEnd(Path.DirectorySeparatorChar));
            // The comparison ignores case and trailing separators: with root "D:\Users\ann", the
            // file "D:\Users\ann\a.txt" has parent "D:\Users\ann" and counts as at the root.
            var atRoot = string.Equals(parentPath?.TrimEnd(Path.DirectorySeparatorChar), rootInfo.FullName.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
            // The ACL is read before the document is built because it supplies the owner and
            // entries, and the two flags feed the folder summary.
            var acl = ReadAcl(fileInfo, out var owner, out var inheritanceDisabled, out var hasDenyAces);

            // A parent below the root gets an id made of its path and the import name, so the same
            // path yields a different id for each user. FolderNames holds the path relative to the
            // root with forward slashes, e.g. parent "D:\Users\ann\Work\Q1" gives "Work/Q1".
            // Folders have size 0.
            _document = new InternalDocument(_configuration, _user.ImportName)
            {
                Id = _messageId,
                Title = fileInfo.Name,
                Hash = hash,
                IsFolder = isFolder,
                Extension = extension,
                MimeType = isFolder ? string.Empty : StringUtil.GetMimeTypeFromExtension(extension),
                FileName = fileInfo.Name,
                FileSize = fileInfo is FileInfo file ? file.Length : 0,
                OriginalLocation = fileInfo.FullName,
                ParentFolders = new List<string> { atRoot ? Defaults.TOP_LEVEL_PARENT_FOLDER_ID_STRING : parentPath + Messages.aci(-1610700511) + _user.ImportName },
                IsGoogleDocument = false,
                StreamLocation = fileInfo.FullName,
                StreamType = DocumentLocationType.FileSystem,
                LastModified = fileInfo.LastWriteTimeUtc,
                Created = fileInfo.CreationTimeUtc,
                FileBytes = [],
                OwnerEmail = owner ?? string.Empty,
                AclList = acl,
                ForceRemigration = forceRemigration,
                SourceContentHash = string.Empty,
                FolderNames = InternalDocument.SetFolderNames(_configuration, [atRoot ? string.Empty : Path.GetRelativePath(rootInfo.FullName, parentPath).Replace('\\', '/')], _user),
            };

            if (isFolder && _permissionCache != null)
            {
                // The summary keeps only the addresses, not their roles, keyed by the folder's
                // full path for the later comparison of items below it.
                _permissionCache.StoreFolderSummary(fileInfo.FullName, acl.Select(a => a.User).ToList(), inheritanceDisabled, hasDenyAces);
            }

            // The destination processor runs after the top-level parent ids are set and may
            // replace the parent. DestinationLocation is the first parent after that.
            InternalDocument.SetParentFolderIdsIfTopLevelFolder(_configuration, _document.ParentFolders, _user);
            if (_destinationFolderProcessor != null)
            {
                _destinationFolderProcessor.ProcessFolderPath(_document.StreamType, !_document.IsFolder);
                _destinationFolderProcessor.SetParentFolder(_document);
                DestinationLocation = _document.ParentFolders.FirstOrDefault();
            }

            // The filter runs only after the folder summary is stored, so a folder the rules
            // reject still leaves its summary.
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
            if (!DocumentFilter.CheckDocumentRules(_configuration, documentFilter))
            {
                return false;
            }

            Save();
            Logger.Debug("Migration results {Document}", _document);
            return true;
        }

        /// <summary>
        /// The allow rules of the item's ACL whose identity the directory cache knows, one entry per
        /// address with the highest role (write for write, modify or full control, else read). The
        /// ACL can only be read on Windows; elsewhere the document has no ACL.
        /// </summary>
        private List<AclItem> ReadAcl(FileSystemInfo info, out string owner, out bool inheritanceDisabled, out bool hasDenyAces)
        {
            owner = null;
            inheritanceDisabled = false;
            hasDenyAces = false;
            // Keyed by address ignoring case, so several rules naming the same principal merge
            // into one entry.
            var acl = new Dictionary<string, AclItem>(StringComparer.OrdinalIgnoreCase);
            try
            {
                // GetAccessControl is Windows-only and throws PlatformNotSupportedException
                // elsewhere, which is caught below. Any other exception, such as a denied read,
                // reaches the caller.
                FileSystemSecurity security = info is DirectoryInfo directory ? directory.GetAccessControl() : ((FileInfo)info).GetAccessControl();
                inheritanceDisabled = security.AreAccessRulesProtected;
                // An owner the cache doesn't know gives null, which the document stores as an
                // empty string.
                owner = Resolve(security.GetOwner(typeof(NTAccount))?.Value)?.Address;
                foreach (FileSystemAccessRule rule in security.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    // Deny rules are not resolved; they only set the flag the folder summary
                    // keeps.
                    if (rule.AccessControlType == AccessControlType.Deny)
                    {
                        hasDenyAces = true;
                        continue;
                    }
                    var principal = Resolve(rule.IdentityReference.Value);
                    // Identities without a cached address are skipped, for example local or
                    // built-in accounts.
                    if (string.IsNullOrEmpty(principal?.Address))
                    {
                        continue;
                    }
                    // Any write, modify or full-control bit means write: Modify gives write, while
                    // ReadAndExecute gives read.
                    var canWrite = (rule.FileSystemRights & (FileSystemRights.Write | FileSystemRights.Modify | FileSystemRights.FullControl)) != 0;
                    // Write is never lowered. An earlier read entry is replaced when a later rule
                    // grants write, and the entry then takes that rule's inheritance flag.
                    if (acl.TryGetValue(principal.Address, out var existing) && existing.Role == AclItem.ACE_ROLE_CAN_WRITE)
                    {
                        continue;
                    }
                    acl[principal.Address] = new AclItem
                    {
                        User = principal.Address,
                        Role = canWrite ? AclItem.ACE_ROLE_CAN_WRITE : AclItem.ACE_ROLE_READ,
                        Scope = principal.PrincipalType == PrincipalType.Group ? AclItem.TypeGroup : AclItem.TypeUser,
                        IsInheritedFromParent = rule.IsInherited,
                    };
                }
            }
            catch (System.PlatformNotSupportedException)
            {
                Logger.Debug("ACLs can't be read on this platform; {0} has none", info.FullName);
            }
            return acl.Values.ToList();
        }

        private ActiveDirectoryPrincipal Resolve(string identity)
        {
            if (string.IsNullOrEmpty(identity))
            {
                return null;
            }
            // "CONTOSO\Ann" is looked up as "contoso\ann"; a miss returns null instead of
            // throwing.
            return _adCache.TryGetValue(identity.ToLowerInvariant(), out var principal) ? principal : null;
        }
    }
}
