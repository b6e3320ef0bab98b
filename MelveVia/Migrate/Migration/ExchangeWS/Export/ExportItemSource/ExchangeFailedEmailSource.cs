/*
 * Looks up mail items recorded as failed for this user, finds each one's parent folder and message
 * again in the mailbox, and yields them paired for resending. EnumerateEmail is an iterator, so
 * the failed-item query, folder export and message fetches all run only once the caller starts
 * iterating. The folder list is built once before the loop, and items are then matched against it
 * one by one. ExchangeMail only carries a message together with the folder it came from.
 */
using MelveVia.Migrate.Migration.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Independentsoft.Exchange;
using NLog;
using UserConfiguration = MelveVia.Migrate.Migration.Core.UserConfiguration;

namespace MelveVia.Migrate.Migration.ExchangeWS.Export.ExportItemSource
{
    /// <summary>
    /// Yields previously failed emails that can still be located in the mailbox, so they can be
    /// sent again.
    /// </summary>
    public class ExchangeFailedEmailSource
    {
        private readonly IFailedItemManager _failedItemManager;
        private readonly Configuration _configuration;
        private readonly UserConfiguration _user;
        private readonly Logger logger;
        private readonly ExchangeService _exchangeService;

        /// <summary>
        /// Every argument is checked for null up front, so the iterator can later use these fields
        /// without checks.
        /// </summary>
        public ExchangeFailedEmailSource(IFailedItemManager failedItemManager, Configuration configuration, UserConfiguration user, ExchangeService exchangeService)
        {
            _failedItemManager = failedItemManager ?? throw new ArgumentNullException(nameof(failedItemManager));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _user = user ?? throw new ArgumentNullException(nameof(user));
            _exchangeService = exchangeService ?? throw new ArgumentNullException(nameof(exchangeService));
            logger = LogManager.GetCurrentClassLogger();
        }

        public IEnumerable<ExchangeMail> EnumerateEmail()
        {
            // Failed items are selected by import name, the MailMessage type and export name, so
            // other item types and other users' failures never appear here.
            var failedEmails = _failedItemManager.GetFailedItems(_configuration, _user.ImportName, MessageType.MailMessage, _user.ExportName);

            var exchangeFolderMigrator = new ExchangeFolderMigrator(_configuration, _exchangeService, _user);

            // Archive mailboxes are enumerated from the archive inbox; otherwise the root is
            // chosen by migration platform.
            if (_user.ExportObjectType.Equals(UserType.ArchiveMailbox))
            {
                exchangeFolderMigrator.StartExport(StandardFolder.ArchiveInbox);
            }
            else
            {
                exchangeFolderMigrator.StartExport(_configuration.MigrationPlatform == MigrationPlatformExport.DemoToOffice365 ? StandardFolder.RecoverableItemsDeletions : StandardFolder.MailboxRoot);
            }
            // The folder list is read once, after StartExport has run on the chosen root, and the
            // same list is reused to match every failed item.
            var exchangeFolders = exchangeFolderMigrator.GetMailFolders();
            foreach (var failedEmail in failedEmails)
            {
                // GetValueOrDefault yields null when the key is missing, and such items are
                // skipped before any server call is made.
                var sourceIdString = failedEmail.SourceIds.GetValueOrDefault(Properties.InternalMail.ItemId);
                if (sourceIdString == null)
                {
                    logger.Debug($@"{failedEmail.Id} has no source id {Properties.InternalMail.ItemId}");
                    continue;
                }
                var parentFolderIdString = failedEmail.SourceIds.GetValueOrDefault(Properties.Mail.ParentFolderId);
                // A missing parent folder id is only logged; the folder lookup below then fails
                // and the email is skipped.
                if (parentFolderIdString == null)
                {
                    logger.Debug($@"{failedEmail.Id} has no source id {Properties.Mail.ParentFolderId}");
                }
                // Folders are matched by exact string equality on FolderId.Id; a failed item whose
                // folder is not in the exported list is skipped.
                var exchangeFolder = exchangeFolders.FirstOrDefault(v => v.FolderId.Id == parentFolderIdString);
                if (exchangeFolder == null)
                {
                    logger.Debug($@"unable to find folder {parentFolderIdString} for: {failedEmail.Id}");
                    continue;
                }
                // Each email is fetched lazily as the caller iterates, one server request per
                // failed item.
                var exchangeEmail = _exchangeService.GetMessage(new ItemId(sourceIdString));
                if (exchangeEmail == null)
                {
                    logger.Debug($@"{sourceIdString} not found for: {failedEmail.Id}");   
                    continue;
                }
                
                logger.Debug($@"Sending {sourceIdString} for: {failedEmail.Id}");
                yield return new ExchangeMail { Mail = exchangeEmail, MailFolder = exchangeFolder };
            }
        }
    }

    /// <summary>
    /// EnumerateEmail always fills both properties with non-null values, though the setters
    /// themselves accept null.
    /// </summary>
    public class ExchangeMail
    {
        private Message? _mail;
        private ExchangeFolder? _mailFolder;

        public ExchangeMail() { }

        public Message? Mail
        {
            get { return _mail; }
            set { _mail = value; }
        }

        public ExchangeFolder? MailFolder
        {
            get { return _mailFolder; }
            set { _mailFolder = value; }
        }
    }
}
