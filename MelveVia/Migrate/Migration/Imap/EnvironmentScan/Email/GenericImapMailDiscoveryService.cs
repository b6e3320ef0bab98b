/*
 * Counts a user's IMAP mail for an environment scan. Find logs in with the user's export name and
 * password, lists the mailboxes, and turns each message in selectable, allowed mailboxes into an
 * EmailScanItem in a SQLite-backed dictionary. A login failure or a folder error is recorded with
 * the error tracker instead of thrown, so a scan returns whatever it gathered. The special-folder
 * mappings given at construction decide which folders are included and whether items count as
 * inbox subfolders, archived or deleted.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;
using NLog;
using MelveVia.Grpc.Common.Models;
using System.Threading;

namespace MelveVia.Migrate.Migration.Imap.EnvironmentScan.Email
{
    public class GenericImapMailDiscoveryService : IImapMailDiscoveryService
    {
        private static readonly Logger Logger = LogManager.GetLogger("GenericImapMailDiscoveryService");
        private readonly string hostname;
        private readonly ItemToScan user;
        private readonly Configuration configuration;
        private readonly Dictionary<ImapSpecialFolderType, string> specialFolderMappings;
        private readonly Core.EnvironmentScan.MailScan.IUserErrorTracker errorTracker;
        private readonly bool useConfig;

        /// <summary>
        /// One set for the whole instance, handed to every EnumerateEmails call, so it carries over
        /// between folders and between repeated Find calls on the same object.
        /// </summary>
        private readonly HashSet<string> _processedMessageIds = new HashSet<string>();

        /// <summary>
        /// Every argument except useConfig is required; a null one throws ArgumentNullException
        /// here rather than failing later inside Find.
        /// </summary>
        public GenericImapMailDiscoveryService(string hostname, ItemToScan user, Configuration configuration, Dictionary<ImapSpecialFolderType, string> specialFolderMappings, Core.EnvironmentScan.MailScan.IUserErrorTracker errorTracker, bool useConfig = true)
        {
            this.hostname = hostname ?? throw new ArgumentNullException(nameof(hostname));
            this.user = user ?? throw new ArgumentNullException(nameof(user));
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.specialFolderMappings = specialFolderMappings ?? throw new ArgumentNullException(nameof(specialFolderMappings));
            this.errorTracker = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));
            this.useConfig = useConfig;
        }

        public IGenericSqliteBackedDictionary<EmailScanItem> Find()
        {
            return Find(CancellationToken.None);
        }

        public virtual IGenericSqliteBackedDictionary<EmailScanItem> Find(CancellationToken cancellationToken)
        {
            Chilkat.Imap imap = null;
            // The result dictionary is created before any network work, so the early returns
            // (failed login, no mailbox list) still hand back an empty dictionary tied to this
            // user's ItemKey.
            IGenericSqliteBackedDictionary<EmailScanItem> items = EnvironmentScanUtils.BuildBackedDictionary<EmailScanItem>(configuration, user.ItemKey.ToString());
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                imap = new Chilkat.Imap();

                string result;
                // A failed login is not thrown: it is logged, tracked against the user, and the
                // empty dictionary is returned.
                if (!ImapExtensions.TryLogin(imap, configuration, hostname, user.ExportUserName, user.Password, useConfig))
                {
                    result = "Unable to connect to email account. Account will not be processed.";
                    Logger.Error(result);
                    errorTracker.TrackError(user, result);
                    return items;
                }

                var mailboxes = imap.ListMailboxes(string.Empty, ImapBaseExporter.MailboxWildcard);
                if (mailboxes == null)
                {
                    Logger.Warn(@"Could not retrieve mailbox list for user {user}", this.user);
                    return items;
                }

                // Running counter across all folders, used as the dictionary key, so keys run "0",
                // "1", "2" and on in enumeration order whichever folder an item came from.
                var count = 0;
                for (int i = 0; i < mailboxes.Count; i++)
                {
                    // Checked once per mailbox; the thrown OperationCanceledException leaves the
                    // loop, and the finally block still disconnects.
                    cancellationToken.ThrowIfCancellationRequested();

                    IEnumerable<EmailWrapper> _emails = null;
                    string folderName;

                    // A failure while reading one folder's name or fetching its messages is
                    // tracked and skips only that folder, so the scan goes on with the next
                    // mailbox.
                    try
                    {
                        folderName = mailboxes.GetName(i);

                        if (!mailboxes.IsSelectable(i))
                        {
                            Logger.Debug(@"Skipping not selectable mailbox for user {user}: {mailbox}", user, folderName);
                            continue;
                        }

                        if (!ImapFolderHelper.AllowFolderMigration(configuration, folderName, specialFolderMappings))
                        {
                            Logger.Debug($"Not including mailbox {folderName} for processing");
                            continue;
                        }

                        _emails = ImapExtensions.EnumerateEmails(imap, user.ExportUserName, folderName, configuration, _processedMessageIds);
                        if (_emails == null)
                            continue;
                    }
                    catch (Exception ex)
                    {
                        var message = $"Failed to get emails, error: {ex.Message}";
                        Logger.Error(ex, message);
                        errorTracker.TrackError(user, message);
                        continue;
                    }

                    // The folder key is the mailbox's index in this server listing.
                    var folder = new EmailScanFolder
                    {
                        Key = i.ToString(),
                        Name = folderName,
                        IsSubFolderOfInbox = IsSubFolderOfInbox(folderName),
                        IsReserved = false
                    };

                    foreach (var email in _emails)
                    {
                        var item = new EmailScanItem
                        {
                            Date = EmailUtils.GetEmailDateTimeFromChilkat(email.Email, true),
                            Size = (long)email.Email.Size,
                            HasAttachments = email.Email.NumAttachments > 0,
                            FoldersOrLabels = string.IsNullOrEmpty(folderName) ? new HashSet<EmailScanFolder>() : new HashSet<EmailScanFolder> { folder },
                            IsArchived = IsArchived(folder.Name),
                            IsDeleted = IsDeleted(folder.Name)
                        };

                        items.Add(count.ToString(), item);
                        count++;
                    }
                }
            }
            finally
            {
                if (imap != null)
                {
                    bool disconnected = imap.Disconnect();
                    if (!disconnected)
                    {
                        Logger.Warn(@"Could not disconnect from IMAP, user: {user}, result: {result}", user, imap.LastErrorText);
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// True only for folders below the mapped inbox; with inbox "INBOX", "inbox/Receipts"
        /// matches case-insensitively, while "INBOX" itself and "INBOXES" do not, because the
        /// pattern needs the trailing slash.
        /// </summary>
        private bool IsSubFolderOfInbox(string folderName)
        {
            if (string.IsNullOrEmpty(folderName))
                return false;

            if (!specialFolderMappings.ContainsKey(ImapSpecialFolderType.Inbox))
            {
                return false;
            }

            // Regex.Escape keeps characters such as "." or "[" in the mapped name from acting as
            // pattern syntax.
            return Regex.IsMatch(folderName, ($@"^{Regex.Escape(specialFolderMappings[ImapSpecialFolderType.Inbox] ?? string.Empty)}/"), RegexOptions.IgnoreCase);
        }

        private bool IsArchived(string folderName)
        {
            return CaptureSpecialFolderType(folderName, ImapSpecialFolderType.Archive, true);
        }

        private bool IsDeleted(string folderName)
        {
            return CaptureSpecialFolderType(folderName, ImapSpecialFolderType.Trash, true);
        }

        /// <summary>
        /// An exact case-insensitive match with the mapped name gives true, and with
        /// checkIsSubFolder any path starting with that name plus "/" does too; with Trash mapped
        /// to "Deleted Items", "deleted items" and "Deleted Items/Old" are true but "Deleted Items
        /// Old" is false. An unmapped type or empty name gives false.
        /// </summary>
        private bool CaptureSpecialFolderType(string folderName, ImapSpecialFolderType type, bool checkIsSubFolder = false)
        {
            if (string.IsNullOrEmpty(folderName))
                return false;

            if (!specialFolderMappings.ContainsKey(type))
            {
                return false;
            }

            if (string.Equals(folderName, specialFolderMappings[type], StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            if (checkIsSubFolder && Regex.IsMatch(folderName, (@"^" + Regex.Escape(specialFolderMappings[type] ?? string.Empty) + @"/"), RegexOptions.IgnoreCase))
            {
                return true;
            }

            return false;
        }

        public string GetMailboxType()
        {
            return String.Empty;
        }

        public bool HasArchiveMailbox()
        {
            return false;
        }

        public long GetAttachmentSize(string itemId)
        {
            return 0;
        }

    }
}
