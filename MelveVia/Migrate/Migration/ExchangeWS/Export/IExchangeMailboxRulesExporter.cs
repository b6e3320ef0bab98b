/*
 * Contract for processing mailbox rules against a user's IUserStatistics object.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.ExchangeWS.Export
{
    public interface IExchangeMailboxRulesExporter
    {
        void ProcessMailboxRules(IUserStatistics statistics);
    }
}
