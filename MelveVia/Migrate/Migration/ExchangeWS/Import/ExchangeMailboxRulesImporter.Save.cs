/*
 * Imports one stored mailbox rule, skipping it when a rule with the same hash is already known,
 * and hands a single result to ItemResultsHelper with the statistics.
 */
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects.MailboxRules;

namespace MelveVia.Migrate.Migration.ExchangeWS.Import
{
    public partial class ExchangeMailboxRulesImporter
    {
        /// <summary>
        /// Creates one stored rule in the mailbox and records its result: 201 when a rule with the
        /// same content is already there (compared by the rule hash), 200 when created, 500 when it
        /// cannot be converted or created.
        /// </summary>
        private void GetAndMarkAsItemResult(InternalMailRule mailRule, IUserStatistics statistics, IDbAccess db)
        {
            BatchResult result;
            try
            {
                var hash = mailRule.GenerateHash();
                // Hashes in existedMailRuleHashKeys count as present; since each created rule adds
                // its hash, two stored rules with equal hashes give 200 then 201.
                if (this.existedMailRuleHashKeys.Contains(hash))
                {
                    result = new BatchResult(mailRule.Id, ItemResult.RESULT_SUCCESS_EXISTS, "Mail rule already exists");
                }
                else
                {
                    var rule = this.mailRulesBuilder.CreateMailRule(mailRule);
                    if (rule == null)
                    {
                        result = new BatchResult(mailRule.Id, ItemResult.RESULT_FAILURE, "Mail rule could not be converted");
                    }
                    else
                    {
                        this.service.CreateRule(rule);
                        // The hash is added only after CreateRule returns, so a rule whose
                        // creation throws is not recorded as present.
                        this.existedMailRuleHashKeys.Add(hash);
                        result = new BatchResult(mailRule.Id, ItemResult.RESULT_SUCCESS, "Mail rule imported");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Mail rule {0} not imported", mailRule.Id);
                // Any exception, whether from hashing, conversion or creation, becomes a 500
                // carrying the exception's message.
                result = new BatchResult(mailRule.Id, ItemResult.RESULT_FAILURE, ex.Message);
            }

            // Runs for every outcome, so each rule passes exactly one result on.
            ItemResultsHelper.ProcessResults(this.configuration, db, statistics, new[] { result }, MessageType.MailRule, this.userId);
        }
    }
}
