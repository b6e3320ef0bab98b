/*
 * Contract for importing mailbox rules that are identified by a list of string ids.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.ExchangeWS.Import
{
    public interface IExchangeMailboxRulesImporter
    {
        void ImportMailboxRules(List<string> mailboxRulesIds);
    }
}
