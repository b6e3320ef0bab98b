/*
 * Runs the mail scan for the one user named in the options. It gets a discovery service from the
 * factory, finds that user's email store and, when asked, adds mailbox details and attachment
 * sizes. It then hands the store to the aggregator. Failures in this work are logged and recorded
 * as user-level errors through the aggregator. Anything that escapes that handling is only logged
 * by RunScan.
 */
using System;
using System.Diagnostics;
using System.Threading;
using MelveVia.Migrate.Common;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;
using NLog;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Orchestration
{
    public class MailScanOrchestrator : IMailScanOrchestrator
    {
        private readonly Configuration _configuration;
        private readonly IEmailStatsAggregator _emailStats;
        private readonly IMailDiscoveryServiceFactory _emailDiscoveryFactory;



        public MailScanOrchestrator(Configuration configuration, IEmailStatsAggregator emailStats, IMailDiscoveryServiceFactory emailDiscoveryFactory)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _emailStats = emailStats ?? throw new ArgumentNullException(nameof(emailStats));
            _emailDiscoveryFactory = emailDiscoveryFactory ?? throw new ArgumentNullException(nameof(emailDiscoveryFactory));
        }

        /// <summary>
        /// One static logger is shared by every orchestrator instance.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetLogger(nameof(MailScanOrchestrator));

        public void RunScan(EnvironmentScanProcessOptions options)
        {
            ThrowIf.Argument.IsNull(options, nameof(options));

            // The user name is read before the try block so the catch can log it. A null
            // ItemToScan would throw here, outside the try.
            var userId = options.ItemToScan.ExportUserName;
            _logger.Info("Please wait, the {platform} Environment Scan process is running...", _configuration.MigrationPlatform);

            try
            {
                RunScanInternal(options);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error scanning user {UserId}", userId);
            }
        }

        private void RunScanInternal(EnvironmentScanProcessOptions options)
        {
            var user = options.ItemToScan;
            _logger.Info("Scanning user {UserId}...", user.ExportUserName);

            var stopwatch = Stopwatch.StartNew();

            SingleUserCallback(user, options.ShowAdditionalInformation);

            stopwatch.Stop();
            _logger.Info("Completed scanning user {UserId} in {ElapsedTime}", user.ExportUserName, stopwatch.Elapsed);
        }

        private void SingleUserCallback(ItemToScan user, bool showAdditionalInformation)
        {
            try
            {
                // CancellationToken.None means neither service creation nor Find can be cancelled
                // from here.
                var service = _emailDiscoveryFactory.GetEmailDiscoveryService(_configuration, user, _emailStats, CancellationToken.None);
                // A null service skips the user silently: no statistics, no error row, no log
                // entry.
                if (service is null)
                {
                    return;
                }
                var store = service.Find(CancellationToken.None);

                if (showAdditionalInformation)
                {
                    // These must be set before Append, because Append copies them from the user
                    // into the saved statistics.
                    user.MailboxType = service.GetMailboxType();
                    user.HasArchiveMailbox = service.HasArchiveMailbox();

                    // Each email with attachments needs one extra service call to set
                    // AttachmentsSize on its Value before Append adds it up.
                    foreach (var email in store)
                    {
                        if (email.Value.HasAttachments)
                        {
                            email.Value.AttachmentsSize = service.GetAttachmentSize(email.Value.ItemID);
                        }
                    }
                }

                // Append also disposes the store, so nothing after this line may use it.
                _emailStats.Append(user, store);
            }
            catch (Exception ex)
            {
                // Errors from discovery, enrichment or Append land here. The stored error keeps
                // only the fixed message, while the exception detail goes to the log. If
                // TrackError itself throws, the catch in RunScan logs it.
                _logger.Error(ex, "Failed to process user: {UserId}.", user.ExportUserName);
                _emailStats.TrackError(user, "Error processing user.", true);
            }
        }
    }
}
