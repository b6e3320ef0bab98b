/*
 * Joins the generic mail item aggregator, specialised for email items and stats, with user error
 * tracking.
 */
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Stats;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email
{
    public interface IEmailStatsAggregator : IMailItemStatsAggregator<EmailScanItem, EmailStats, UserEmailStats>, IUserErrorTracker
    {
    }
}
