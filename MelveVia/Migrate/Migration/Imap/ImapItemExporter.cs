using System;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using NLog;

namespace MelveVia.Migrate.Migration.Imap
{
    /// <summary>
    /// Exports one message of an IMAP mailbox: files it under the folder it was found in and hands
    /// it to the common post-processing; the base class checks for an earlier export and saves it.
    /// </summary>
    public class ImapItemExporter : ItemExporterBase, IImapItemExporter
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(ImapItemExporter));

        public ImapItemExporter(Configuration configuration, UserConfiguration userConfiguration, string itemId, MessageType messageType)
            : base(configuration, userConfiguration.ImportName)
        {
            _user = userConfiguration;
            _userId = userConfiguration.ImportName;
            _messageId = itemId;
            _messageType = messageType;
        }

        /// <summary>
        /// A failure is retried up to twice; a message too large, or one that fails for good,
        /// throws to the caller, which records the item error.
        /// </summary>
        public bool ProcessMailMessage(IInternalMailMessage mail, ImapSpecialFolderType specialFolder, string folderName, string messageId, IUserStatistics statistics, int retryCount)
        {
            try
            {
                _emailMessage = mail;
                _folderName = folderName;
                mail.Id = _messageId;
                mail.UserId = _userId;
                if (string.IsNullOrEmpty(mail.MessageId))
                {
                    mail.MessageId = messageId;
                }

                SetFolder(mail, specialFolder, folderName);

                if (!CheckRequiredFields(mail, _configuration.ImportDomain, false))
                {
                    return false;
                }

                PostProcessMessage(statistics, _user);
                return true;
            }
            catch (Exception ex) when (IsNonRetryableException(ex, retryCount))
            {
                _logger.Warn(ex, "Exporting message {0} failed, not retrying", _messageId);
                throw;
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Exporting message {0} failed, retrying", _messageId);
                return ProcessMailMessage(mail, specialFolder, folderName, messageId, statistics, retryCount + 1);
            }
        }

        /// <summary>
        /// A special folder sets its flag (inbox, sent, drafts, trash, junk, archive) and no folder
        /// name. Any other folder loses the configured prefix, gets the configured replacements, and
        /// a folder below a special one (e.g. "INBOX/Work") keeps that flag with the rest of the path
        /// as its name.
        /// </summary>
        private void SetFolder(IInternalMailMessage mail, ImapSpecialFolderType specialFolder, string folderName)
        {
            switch (specialFolder)
            {
                case ImapSpecialFolderType.Inbox:
                    mail.IsInbox = true;
                    return;
                case ImapSpecialFolderType.SentItems:
                    mail.IsSent = true;
                    return;
                case ImapSpecialFolderType.Drafts:
                    mail.IsDraft = true;
                    return;
                case ImapSpecialFolderType.Deleted:
                    mail.IsTrash = true;
                    return;
                case ImapSpecialFolderType.Junk:
                    mail.IsSpam = true;
                    return;
                case ImapSpecialFolderType.Archive:
                case ImapSpecialFolderType.All:
                    mail.IsArchive = true;
                    return;
                case ImapSpecialFolderType.Flagged:
                    mail.IsFlagged = true;
                    return;
            }

            var name = GetFolderName(_configuration, folderName);
            switch (FolderNameUtils.GetFolderLocationFromImapName(new ImapSpecialFolderService(_configuration).GetMappings(), ref name))
            {
                case FolderLocation.Inbox:
                    mail.IsInbox = true;
                    break;
                case FolderLocation.Sent:
                    mail.IsSent = true;
                    break;
                case FolderLocation.Drafts:
                    mail.IsDraft = true;
                    break;
                case FolderLocation.Deleted:
                    mail.IsTrash = true;
                    break;
            }

            mail.FolderName = name;
        }

        /// <summary>
        /// The folder name as the destination gets it: without the configured prefix (e.g.
        /// "INBOX." on servers that keep every folder below the inbox), then with each configured
        /// replacement applied in turn (e.g. "." to "/" for servers that separate levels by dots).
        /// </summary>
        public static string GetFolderName(Configuration configuration, string folderName)
        {
            var name = folderName ?? string.Empty;
            var prefix = configuration.ImapRemovePrefix;
            if (!string.IsNullOrEmpty(prefix) && name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(prefix.Length);
            }

            if (configuration.ImapReplacementStrings != null)
            {
                foreach (var replacement in configuration.ImapReplacementStrings)
                {
                    if (!string.IsNullOrEmpty(replacement.Name))
                    {
                        name = name.Replace(replacement.Name, replacement.Value ?? string.Empty);
                    }
                }
            }

            return name;
        }
    }
}
