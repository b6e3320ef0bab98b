/*
 * Lists Gmail message ids from the user's failed-item records so those messages can be exported
 * again. Records are read with MessageType.Unknown. The source ids of each record are unpacked
 * into a mail id and a processing mode, and only records marked for export are yielded.
 * Enumeration is lazy, and the record list is copied once when it starts.
 */
using MelveVia.Migrate.Migration.Core;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.Google.Export.ExportItemSource
{
    public class GoogleFailedEmailsSource
    {
        private readonly IFailedItemManager _failedItemManager;
        private readonly Configuration _configuration;
        private readonly UserConfiguration _user;
        private readonly Logger _logger;

        public GoogleFailedEmailsSource(IFailedItemManager failedItemManager, Configuration configuration, UserConfiguration user)
        {
            _failedItemManager = failedItemManager ?? throw new ArgumentNullException("failedItemManager");
            _configuration = configuration ?? throw new ArgumentNullException("configuration");
            _user = user ?? throw new ArgumentNullException("user");
            _logger = LogManager.GetLogger("GMailApiExporter");
        }

        public IEnumerable<string> EnumerateEmailIds()
        {
            List<FailedItemRetry> failedEmails = _failedItemManager.GetFailedItems(_configuration, _user.ImportName, MessageType.Unknown, _user.ExportName).ToList();

            foreach (FailedItemRetry failedEmail in failedEmails)
            {
                string emailId = null;
                MailProcessingMode? emailProcessingMode = null;
                if (!GoogleFailedItemHelper.GetMail(failedEmail.SourceIds, ref emailId, ref emailProcessingMode))
                {
                    // The literal GMAIL_ID is passed as the Key log value, so the log line names
                    // the id it could not find.
                    _logger.Error("{Key} key could not be located for: {FailedEmailId}", "GMAIL_ID", failedEmail.Id);
                    continue;
                }

                // A null mode also fails this check, so records with no stored mode are dropped
                // without logging, unlike the unpackable ones above.
                if (emailProcessingMode != MailProcessingMode.Export)
                    continue;

                yield return emailId;
            }
        }
    }
}
