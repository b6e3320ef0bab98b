using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Stats;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Contacts
{
    /// <summary>
    /// Aggregates the discovered contact items of each user, and their errors.
    /// </summary>
    public interface IContactStatsAggregator : IMailItemStatsAggregator<ContactScanItem, ContactStats, UserContactStats>, IUserErrorTracker
    {
    }
}
