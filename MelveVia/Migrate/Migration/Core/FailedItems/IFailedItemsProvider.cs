/*
 * Contract for SQLite storage of failed items: ToSqlite takes one user's statistics, and
 * FromSqlite takes a list of retry items.
 */
using MelveVia.Migrate.Migration.Core.Interfaces;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.FailedItems
{
    public interface IFailedItemsProvider
    {
        void ToSqlite(Configuration configuration, string userId, IUserStatistics statistics);
        void FromSqlite(Configuration configuration, List<FailedItemRetry> failedItems);
    }
}
