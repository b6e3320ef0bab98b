/*
 * Exports a mailbox's rules as read through the Exchange service. Each rule passes a chain of
 * checks: null, empty Id, in error, unsupported, disabled, and already in migration history. A
 * rule not yet stored is then converted by the injected IMailRulesBuilder and saved, and the
 * outcome is written to an ItemResultExport and counted in the user statistics. Per-rule
 * exceptions are caught and recorded as failures, so one bad rule does not stop the rest. The
 * import monitor processes the stored mailbox-rule ids once, after the loop.
 */
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.ExchangeWS.MailRules;
using Independentsoft.Exchange;
using NLog;
using DI = MelveVia.Migrate.Common.DI;

namespace MelveVia.Migrate.Migration.ExchangeWS.Export
{
    public class ExchangeMailboxRulesExporter : IExchangeMailboxRulesExporter
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly string _importUserEmail;
        private readonly Configuration _configuration;
        private readonly ExchangeService _exchangeService;
        private readonly IImportMonitor importMonitor;
        private readonly IMailRulesBuilder mailRulesBuilder;

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException naming that
        /// argument.
        /// </summary>
        public ExchangeMailboxRulesExporter(string userId, Configuration configuration, ExchangeService service, IMailRulesBuilder mailRulesBuilder,
           IImportMonitor importMonitor)
        {
            this._exchangeService = service ?? throw new ArgumentNullException(nameof(service));
            this._importUserEmail = userId ?? throw new ArgumentNullException(nameof(userId));
            this._configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.importMonitor = importMonitor ?? throw new ArgumentNullException(nameof(importMonitor));
            this.mailRulesBuilder = mailRulesBuilder ?? throw new ArgumentNullException(nameof(mailRulesBuilder));
        }

        /// <summary>
        /// An exception from GetRules itself is not caught here, and in that case ProcessStoredIds
        /// does not run.
        /// </summary>
        public void ProcessMailboxRules(IUserStatistics statistics)
        {
            foreach (var mailRule in this._exchangeService.GetRules())
            {
                ProcessMailRules(mailRule, statistics);
            }

            importMonitor.ProcessStoredIds(statistics, MessageType.MailboxRule, null);
        }

        /// <summary>
        /// Rules dropped by the early checks leave no ItemResultExport and do not change the
        /// statistics counters in this method. Only the history path and the try block below
        /// produce results.
        /// </summary>
        private void ProcessMailRules(Rule mailRule, IUserStatistics statistics)
        {
            if (mailRule is null) return;

            var mailRuleId = mailRule.Id;

            if (string.IsNullOrEmpty(mailRuleId))
            {
                Logger.Warn(LoggerMessages.NullMailboxRuleId);
                return;
            }

            Logger.Debug(LoggerMessages.ProcessingMailboxRules, mailRuleId);

            ItemResultExport? itemResult;

            var mailRuleName = mailRule.DisplayName;

            if (mailRule.IsInError)
            {
                Logger.Warn(LoggerMessages.ExchangeWSExporter_ProcessMailboxRules_RuleInError, mailRuleName);
                return;
            }

            if (mailRule.IsNotSupported)
            {
                Logger.Warn(LoggerMessages.ExchangeWSExporter_ProcessMailboxRules_NotSupportedType, mailRuleName);
                return;
            }

            if (!mailRule.IsEnabled)
            {
                Logger.Warn(LoggerMessages.ExchangeWSExporter_ProcessMailboxRules_Disabled, mailRuleName);
                return;
            }

            // A rule found in migration history is saved as already migrated, with a success text,
            // and the method returns before any export work.
            if (DI.DIProvider.Resolve<IMigrationHistoryWorkerManager>()
                .HadHistoryResult(_configuration, _importUserEmail, mailRuleId))
            {
                Logger.Debug(LoggerMessages.ExchangeWSExporter_ProcessMailboxRules_AlreadyMigrated, mailRuleId);
                ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, mailRuleId, _importUserEmail,
                    MessageType.MailboxRule, true, true, $"Mail rule: {mailRuleName} exported successfully");
                return;
            }
            
            var success = false;

            // Created before the try so that the catch can record a failure on the same result
            // object.
            itemResult = ItemExporterBase.GetItemResultExport(_configuration, mailRuleId, _importUserEmail, MessageType.MailboxRule);
            try
            {
                // Check if mail rule exists
                if (!ExistsMailboxRule(mailRuleId, _importUserEmail))
                {
                    var internalMailboxRule = this.mailRulesBuilder.CreateInternalMailRule(mailRule);
                    
                    if (internalMailboxRule == null)
                    {
                        // A null rule from the builder is raised as an exception so that the catch
                        // below records it as a failure.
                        throw new ArgumentNullException(LoggerMessages.ExchangeWSExporter_ProcessMailboxRules_NullInternalMailbox);
                    }
                    
                    itemResult.Details = $"Mail rule: {mailRuleName} exported successfully";
                    success = internalMailboxRule.Save();
                    if (!success)
                    {
                        throw new InvalidOperationException($"Mail rule: {mailRuleName} could not be saved");
                    }
                }
                else
                {
                    // On this path success stays false, so the result is not saved, no counter
                    // changes and CheckImport is not called.
                    itemResult.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                    itemResult.Reason = "Already exists";
                }

                // True only when a newly built rule was saved successfully.
                if (success)
                {
                    itemResult.Save(true);
                    statistics.OtherExportSuccess++;
                    importMonitor?.CheckImport(mailRuleId, 0, statistics, MessageType.MailboxRule, null);
                }
            }
            catch (Exception ex)
            {
                // Any exception in the try, including a failed Save, counts as one export failure
                // and stores the exception message as the reason.
                statistics.OtherExportFailure++;

                itemResult.Code = ItemResult.RESULT_FAILURE;
                itemResult.Reason = ex.Message;
                itemResult.Save(true);

                Logger.Error(ex, LoggerMessages.ExchangeWSExporter_ProcessMailboxRules_Error, mailRuleId);
            }
        }

        /// <summary>
        /// Function will check for existence of mailbox rule in DB
        /// </summary>
        /// <param name="mailboxRuleId"></param>
        /// <param name="importUserEmail"></param>
        /// <returns>true if mailbox rule item exists, else false</returns>
        private bool ExistsMailboxRule(string mailboxRuleId, string importUserEmail)
        {
            // A throwaway InternalMailRule, scoped to the configuration and user and with only Id
            // set, performs the existence lookup.
            var internalMailboxRule = new Core.InternalObjects.MailboxRules.InternalMailRule(_configuration, importUserEmail);
            internalMailboxRule.Id = mailboxRuleId;
            return internalMailboxRule.Exists();
        }
    }
}
