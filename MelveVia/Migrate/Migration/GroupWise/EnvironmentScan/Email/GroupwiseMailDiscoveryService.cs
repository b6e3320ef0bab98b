/*
 * Lazily lists one user's GroupWise mail as EmailScanItem records for an environment scan. Find
 * logs in through a trusted connection. Depending on the archive setting, it then walks the live
 * account, the archive account or both. Each account walk visits every folder, drops folders by
 * type and configuration, and reads messages through either quick-message collections or filter
 * queries. Each message must pass ID, type, processability, date-range and duplicate checks before
 * it is yielded. The message-ID set lives on the instance, so a message already yielded from any
 * folder or account is not yielded again. COM objects are released in finally blocks as
 * enumeration ends, throws or is disposed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;
using NLog;

using MigrationPlatform = MelveVia.Migrate.Migration.Core.MigrationPlatformExport;
namespace MelveVia.Migrate.Migration.GroupWise.EnvironmentScan.Email
{
    public partial class GroupwiseMailDiscoveryService : IGroupwiseMailDiscoveryService
    {
        private static readonly Logger _logger = LogManager.GetLogger("GroupwiseMailDiscoveryService");

        private readonly ItemToScan _user;
        private readonly string _archivePath;
        private readonly Core.Configuration _configuration;
        private readonly IUserErrorTracker _errorTracker;
        /// <summary>
        /// Built once from the configured trusted application name and key, and reused for each
        /// login made by Find.
        /// </summary>
        private readonly GroupWiseTrustedConnection _connection;
        /// <summary>
        /// IDs of messages already yielded by this instance. Add returning false marks a duplicate,
        /// so a second Find on the same instance skips every message the first one yielded.
        /// </summary>
        private readonly HybridSet<string> _messageIds = new HybridSet<string>(true);

        /// <summary>
        /// All four arguments are required and null throws ArgumentNullException. No GroupWise call
        /// happens here beyond creating the trusted connection object.
        /// </summary>
        public GroupwiseMailDiscoveryService(ItemToScan user, string archivePath, Core.Configuration configuration, IUserErrorTracker errorTracker)
        {
            _user = user ?? throw new ArgumentNullException(nameof(user));
            _archivePath = archivePath ?? throw new ArgumentNullException(nameof(archivePath));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _errorTracker = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));
            _connection = new GroupWiseTrustedConnection(_configuration.GroupWiseTrustedAppName, _configuration.GroupWiseTrustedAppKey);
        }

        /// <summary>
        /// Same sequence as the cancellable overload, with no way to cancel.
        /// </summary>
        public IEnumerable<EmailScanItem> Find()
        {
            return Find(CancellationToken.None);
        }

        /// <summary>
        /// As an iterator, nothing here runs, not even the log or the cancellation check, until the
        /// first MoveNext. A login failure is not thrown to the caller. It is logged, tracked as an
        /// error with the flag set to true, and yields an empty sequence.
        /// </summary>
        public IEnumerable<EmailScanItem> Find(CancellationToken cancellationToken)
        {
            _logger.Debug("Retrieving GroupWise emails for '{UserExportUserName}'", _user.ExportUserName);

            cancellationToken.ThrowIfCancellationRequested();
            var serverAddress = _configuration.GroupWiseServerAddress;
            var serverPort = _configuration.GroupWiseServerPort;

            Interop.GroupwareTypeLibrary.Account8? account = null;
            try
            {
                // Server address and port from configuration are passed to the trusted login as
                // switches.
                var impersonateString = $"/ipa-{serverAddress} /ipp-{serverPort}";
                account = _connection.LoginTrusted(_user.ExportUserName, impersonateString);
                // A null account is turned into an exception so the catch below handles it the
                // same way as a failed login.
                if (account == null) throw new Exception("Account could not be resolved from trusted login (returned as null).");
            }
            catch (Exception e)
            {
                var message = $"Unable to connect log in to GroupWise server: {serverAddress}:{serverPort}";
                // The connection's login error code is appended only when the platform value is at
                // or above Groupwise6x in the enum's order.
                if (_configuration.MigrationPlatform >= MigrationPlatform.Groupwise6x) message += $". Code: {_connection.GetLoginError()}";

                _logger.Error(e, message);
                _errorTracker.TrackError(_user, message, true);
                if (account != null) Marshal.FinalReleaseComObject(account);
                yield break;
            }

            try
            {
                // All scans the live mailbox and then the archive, Skip scans only the live
                // mailbox, and ArchiveOnly scans only the archive. Any other value yields nothing.
                if (_configuration.ArchiveMigration == ArchiveMigration.All || _configuration.ArchiveMigration == ArchiveMigration.Skip)
                {
                    foreach (var item in ProcessAccount(account, cancellationToken)) yield return item;
                }
                if (_configuration.ArchiveMigration == ArchiveMigration.ArchiveOnly || _configuration.ArchiveMigration == ArchiveMigration.All)
                {
                    foreach (var item in ScanArchive(account, cancellationToken)) yield return item;
                }
            }
            finally
            {
                // Runs when enumeration finishes, when it throws (including on cancellation), or
                // when the consumer disposes the enumerator early.
                if (account != null) Marshal.FinalReleaseComObject(account);
            }
        }

        /// <summary>
        /// Opens the archive stored at the constructor's path. Failure by exception or by a null
        /// result is tracked as an error and ends only this archive pass. Items already yielded
        /// from the live mailbox stand.
        /// </summary>
        private IEnumerable<EmailScanItem> ScanArchive(Interop.GroupwareTypeLibrary.Account8 account, CancellationToken cancellationToken)
        {
            _logger.Debug("Account has archive path, attempting to process archive");
            _logger.Debug("Checking archive path: {ArchivePath}", _archivePath);
            Interop.GroupwareTypeLibrary.Account8? archiveAccount;
            try
            {
                archiveAccount = (Interop.GroupwareTypeLibrary.Account8)account.GetArchiveAccount(_archivePath);
            }
            catch (Exception e)
            {
                var message = $"Error retrieving archive account for user '{_user}' at path '{_archivePath}'.";
                _logger.Error(e, message);
                _errorTracker.TrackError(_user, message, true);
                yield break;
            }

            if (archiveAccount == null)
            {
                var message = $"Unable to retrieve archive account for user '{_user}' at path '{_archivePath}'.";
                _logger.Warn(message);
                _errorTracker.TrackError(_user, message, true);
                yield break;
            }

            try
            {
                foreach (var item in ProcessAccount(archiveAccount, cancellationToken)) yield return item;
            }
            finally
            {
                // Only the archive account is released here; Find releases the live account it was
                // opened from.
                Marshal.FinalReleaseComObject(archiveAccount);
            }
        }

        /// <summary>
        /// The mailbox folder's name serves as the root passed to GetFullName and as the fallback
        /// name when that returns null.
        /// </summary>
        private IEnumerable<EmailScanItem> ProcessAccount(Interop.GroupwareTypeLibrary.Account8 account, CancellationToken cancellationToken)
        {
            var mailboxFolderName = ((Interop.GroupwareTypeLibrary.DIGWFolder)account.MailBox).Name;

            var folders = account.AllFolders;
            if (folders == null)
            {
                _logger.Warn("Unable to retrieve mailbox folders for {UserExportUserName}", _user.ExportUserName);
                // No folders collection was obtained, so nothing needs releasing on this path.
                yield break;
            }

            try
            {
                // GroupWise collections are indexed from 1, so with Count 3 the loop visits 1, 2
                // and 3. Count is read again on each pass.
                for (var i = 1; i < folders.Count + 1; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    Interop.GroupwareTypeLibrary.Folder6? folder = null;
                    try
                    {
                        try
                        {
                            // `as` gives null for an item that is not a Folder6. That case and a
                            // throwing Item call both skip only this folder, with a warning.
                            folder = folders.Item(i) as Interop.GroupwareTypeLibrary.Folder6;
                        }
                        catch (Exception exception)
                        {
                            _logger.Warn("Unable to retrieve folder at index {I}; message is {ExMessage}", i, exception.Message);
                            // continue inside the outer try still runs its finally; folder is null
                            // here, so nothing is released.
                            continue;
                        }

                        if (folder == null)
                        {
                            _logger.Warn("Unable to retrieve folder at index {I}. Skipping...", i);
                            continue;
                        }

                        // GetFullName sets these through ref. Only ignoreMatchesbySubFolders is
                        // used afterwards, and it is passed as ProcessFolder's insideMailbox
                        // argument.
                        var ignoreWildcardSpecificMatches = false;
                        var ignoreMatchesbySubFolders = false;
                        var ignoreWildcardMatches = false;

                        var folderName = GroupWiseFolder.GetFullName(_configuration, folder, mailboxFolderName, ref ignoreMatchesbySubFolders, ref ignoreWildcardMatches, ref ignoreWildcardSpecificMatches)
                                        ?? mailboxFolderName;

                        // isArchived comes from the account's own Archived property, so items from
                        // the archive pass carry that account's value. The yield sits inside the
                        // try, so the folder stays alive until all of its items have been
                        // consumed.
                        foreach (var item in ProcessFolder(folder, folderName, ignoreMatchesbySubFolders, account.Archived, cancellationToken)) yield return item;
                    }
                    finally
                    {
                        if (folder != null) Marshal.FinalReleaseComObject(folder);
                    }
                }
            }
            finally
            {
                // The folders collection is released after every folder, or when the walk is cut
                // short.
                Marshal.FinalReleaseComObject(folders);
            }
        }

        /// <summary>
        /// The checks run in a fixed order: mail folder type, configuration rules (with a flag for
        /// tracking folders), shared incoming folders, then outbox-type folders. The first check
        /// that fails ends the folder with no items.
        /// </summary>
        private IEnumerable<EmailScanItem> ProcessFolder(Interop.GroupwareTypeLibrary.Folder6 folder, string folderName, bool insideMailbox, bool isArchived, CancellationToken cancellationToken)
        {
            if (!GroupWiseFolder.IsMailFolder(folder.ObjType)) yield break;

            var isTrack = folder.ObjType == Interop.GroupwareTypeLibrary.FolderTypeConstants.TrackingFolder;
            if (!GroupWiseUserExporter.AllowFolderMigration(_configuration, folderName, insideMailbox, isTrack))
            {
                _logger.Debug("Folder '{FolderName}' ignored due to configuration. Skipping.", folderName);
                yield break;
            }

            if (GroupWiseFolder.IsSharedIncomingFolder(folder))
            {
                _logger.Debug("Ignoring folder '{FolderName}' as incoming shared folders are not configured for migration.", folderName);
                yield break;
            }

            if (folder.ObjType == Interop.GroupwareTypeLibrary.FolderTypeConstants.OutContainer || folder.ObjType == Interop.GroupwareTypeLibrary.FolderTypeConstants.OutWork)
            {
                _logger.Debug("Ignoring folder '{FolderName}' due to incorrect object type ({FolderObjType}).", folderName, folder.ObjType);
                yield break;
            }

            cancellationToken.ThrowIfCancellationRequested();

            IEnumerable<EmailScanItem> items;
            // The configured export method decides how messages are read, and an unrecognised
            // method skips the folder with a warning. The chosen method is itself an iterator, so
            // the assignment does no work until the foreach below.
            switch (_configuration.AlternateMessageExport)
            {
                case MessageExportMethod.QuickMessage:
                    items = ProcessFolderViaQuickMessages(folder, folderName, insideMailbox, isArchived, cancellationToken);
                    break;

                case MessageExportMethod.Filters:
                    items = ProcessFolderViaFilters(folder, folderName, insideMailbox, isArchived, cancellationToken);
                    break;

                default:
                    _logger.Warn("Unexpected configuration of message export format: {ConfigurationAlternateMessageExport}. Skipping...", _configuration.AlternateMessageExport);
                    yield break;
            }

            foreach (var item in items) yield return item;
        }

        /// <summary>
        /// Reads the folder's quick-message collection from the configured start date, with deleted
        /// and non-deleted messages both included.
        /// </summary>
        private IEnumerable<EmailScanItem> ProcessFolderViaQuickMessages(Interop.GroupwareTypeLibrary.Folder6 folder, string folderName, bool insideMailbox, bool isArchived, CancellationToken cancellationToken)
        {
            Interop.GroupwareTypeLibrary.QuickMessages? messages = null;
            try
            {
                messages = folder.GetQuickMessagesCollection(_configuration.EmailFromDate, Interop.GroupwareTypeLibrary.QuickMessagesCreationConstants.Non_Deleted | Interop.GroupwareTypeLibrary.QuickMessagesCreationConstants.Deleted);
                _logger.Debug("Processing {MessagesCount} messages from folder", messages.Count);
                // Indexed from 1, like the folders collection.
                for (var i = 1; i < messages.Count + 1; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    EmailScanItem? item = null;
                    Interop.GroupwareTypeLibrary.QuickMessage2? quickMessage = null;
                    Interop.GroupwareTypeLibrary.Message2? email = null;
                    try
                    {
                        // A failed cast or Item call, or an exception from ProcessItem, is tracked
                        // as a non-fatal error (false). Only that message is skipped and the loop
                        // goes on.
                        quickMessage = (Interop.GroupwareTypeLibrary.QuickMessage2)messages.Item(i);
                        email = (Interop.GroupwareTypeLibrary.Message2)quickMessage.Message;
                        item = ProcessItem(email, folder, folderName, insideMailbox, isArchived);
                    }
                    catch (Exception e)
                    {
                        var message = $"Unable to get message at position {i}, message is: {e.Message}";
                        _logger.Warn(message);
                        _errorTracker.TrackError(_user, message, false);
                        continue;
                    }
                    finally
                    {
                        // The item is fully built before these releases, so the yield below
                        // happens after the message COM objects are freed.
                        if (quickMessage != null) Marshal.FinalReleaseComObject(quickMessage);
                        if (email != null) Marshal.FinalReleaseComObject(email);
                    }

                    // The yield stays outside the try because C# forbids yield return inside a try
                    // block that has a catch clause.
                    if (item != null) yield return item;
                }
            }
            finally
            {
                if (messages != null) Marshal.FinalReleaseComObject(messages);
            }
        }

        /// <summary>
        /// Same loop as the quick-message path, but the messages come from a FindMessages query
        /// using a filter string built from configuration.
        /// </summary>
        private IEnumerable<EmailScanItem> ProcessFolderViaFilters(Interop.GroupwareTypeLibrary.Folder6 folder, string folderName, bool insideMailbox, bool isArchived, CancellationToken cancellationToken)
        {
            var filterString = GroupWiseFolder.GetFindMessagesFilter(_configuration);
            _logger.Debug("Using filtered message export. Getting messages with filter: {FilterString}", filterString);
            Interop.GroupwareTypeLibrary.MessageList? messages = null;
            try
            {
                // The filter string replaces the quick-message date and deleted-state options as
                // the way messages are selected.
                messages = folder.FindMessages(filterString);
                _logger.Debug("Processing {MessagesCount} messages from folder", messages.Count);
                for (var i = 1; i < messages.Count + 1; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    EmailScanItem? item = null;
                    Interop.GroupwareTypeLibrary.Message2? email = null;
                    try
                    {
                        email = (Interop.GroupwareTypeLibrary.Message2)messages.Item(i);
                        item = ProcessItem(email, folder, folderName, insideMailbox, isArchived);
                    }
                    catch (Exception e)
                    {
                        var message = $"Unable to get message at position {i}, message is: {e.Message}";
                        _logger.Warn(message);
                        _errorTracker.TrackError(_user, message, false);
                        continue;
                    }
                    finally
                    {
                        if (email != null) Marshal.FinalReleaseComObject(email);
                    }

                    if (item != null) yield return item;
                }
            }
            finally
            {
                // The message list is released even when cancellation or a consumer's early
                // dispose ends the loop.
                if (messages != null) Marshal.FinalReleaseComObject(messages);
            }
        }

        /// <summary>
        /// Returns null to skip a message. The checks run in order: a known ID, the Mail7 type,
        /// processability, date range, and last the duplicate check. Because Add comes last, a
        /// message rejected by an earlier check is never recorded and does not block a later copy.
        /// </summary>
        private EmailScanItem? ProcessItem(Interop.GroupwareTypeLibrary.Message2 email, Interop.GroupwareTypeLibrary.Folder6 folder, string folderName, bool insideMailbox, bool isArchived)
        {
            var messageId = GroupWiseItemExporter.GetMessageID(email);
            // GetMessageID reports a missing ID with the literal "Unknown", and such messages
            // cannot be deduplicated.
            if (messageId.Equals("Unknown"))
            {
                _logger.Warn("Unable to obtain message ID, cannot process item ");
                return null;
            }

            // The type test checks whether the COM object also exposes Mail7. That interface
            // supplies the creation date, size, attachments and deleted flag read below.
            if (!((object?)email is Interop.GroupwareTypeLibrary.Mail7 mailMessage))
            {
                _logger.Warn("Email '{MessageId}' is not of expected type {MethodName}. Skipping...", messageId, nameof(Interop.GroupwareTypeLibrary.Mail7));
                return null;
            }

            if (!GroupwiseHelper.CanProcessMailMessage(_configuration, folder, email, _logger)) return null;

            // The date-range test uses the Mail7 creation date, the same value stored as the
            // item's Date.
            if (!MailFilter.CheckMailDateIsInRange(_configuration, email.MessageID, email.Subject?.PlainText, mailMessage.CreationDate)) return null;

            if (!_messageIds.Add(messageId))
            {
                _logger.Debug("Message already processed, skipping: {MessageId}", messageId);
                return null;
            }

            // IsSubFolderOfInbox is true only when insideMailbox is set and the folder is not of
            // MailFolder type.
            var emailFolder = new EmailScanFolder
            {
                Key = folder.FolderID,
                Name = folderName,
                IsSubFolderOfInbox = insideMailbox && folder.ObjType != Interop.GroupwareTypeLibrary.FolderTypeConstants.MailFolder,
                IsReserved = false,
                IsShared = GroupWiseFolder.IsSharedIncomingFolder(folder)
            };

            // Each item names exactly one folder, because a message met again in another folder is
            // dropped as a duplicate.
            return new EmailScanItem
            {
                Date = mailMessage.CreationDate,
                HasAttachments = mailMessage.Attachments.Count > 0,
                IsDeleted = mailMessage.Deleted,
                IsArchived = isArchived,
                Size = mailMessage.Size,
                FoldersOrLabels = new HashSet<EmailScanFolder> { emailFolder }
            };
        }

        /// <summary>
        /// Always returns an empty string.
        /// </summary>
        public string GetMailboxType()
        {
            //The Admin API does not have any methods on the Account objects.  There's no way to check if a mailbox is resource.
            //No point debugging in whether something is a resource mailbox unless something can be implemented 
            //to determine this.
            return string.Empty;
        }

        /// <summary>
        /// Always false, so callers never see an archive mailbox reported by this method.
        /// </summary>
        public bool HasArchiveMailbox()
        {
            // At the momemnt there is no detection of an archive mailbox for GroupWise.
            return false;
        }

        /// <summary>
        /// Returns 0 for any itemId, including null or an unknown ID.
        /// </summary>
        public long GetAttachmentSize(string itemId)
        {
            // At the moment there is no implimentation of calculating item attachment.
            return 0L;
        }
    }
}
