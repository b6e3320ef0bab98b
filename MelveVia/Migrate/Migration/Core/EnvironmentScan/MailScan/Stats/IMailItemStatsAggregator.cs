/*
 * Adds one user's discovered items into statistics and records errors through IUserErrorTracker.
 * The out modifier makes TStatsType covariant.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Stats
{
    public interface IMailItemStatsAggregator<TItemType, out TStatsType, TUserStatsType> : IUserErrorTracker
    {
        void Append(ItemToScan user, IGenericSqliteBackedDictionary<TItemType> items);
    }
}
