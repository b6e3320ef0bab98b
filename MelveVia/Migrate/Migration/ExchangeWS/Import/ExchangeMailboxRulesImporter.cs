/*
 * Imports one user's mailbox rules through an Exchange service connection. The constructor first
 * reads the rules already on the server, converts each one through the rules builder and stores a
 * hash of each converted rule, so that set is complete before any import call. ImportMailboxRules
 * then reads every stored rule entry for the user from the database, loads each one into an
 * InternalMailRule and passes it, with the statistics and database object, to
 * GetAndMarkAsItemResult. Errors during import are logged and swallowed, while errors raised while
 * hashing server rules propagate out of the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.InternalObjects.MailboxRules;
using MelveVia.Migrate.Migration.ExchangeWS.MailRules;
using Independentsoft.Exchange;
using NLog;
using System;
using UserConfiguration = MelveVia.Migrate.Migration.Core.UserConfiguration;

namespace MelveVia.Migrate.Migration.ExchangeWS.Import
{
    public partial class ExchangeMailboxRulesImporter : IExchangeMailboxRulesImporter
    {
        private static readonly Logger Logger = LogManager.GetLogger("MelveVia.Migrate.Migration.ExchangeWS.Import.ExchangeMailboxRulesImporter");

        private readonly Configuration configuration;
        private readonly ExchangeService service;
        private readonly IUserStatistics userStatistics;
        private readonly UserConfiguration userConfiguration;
        private readonly IMailRulesBuilder mailRulesBuilder;
        private readonly string userId;
        /// <summary>
        /// Holds hashes of the server's current rules and is filled once by the constructor; rules
        /// the builder cannot convert add no entry.
        /// </summary>
        private HashSet<string> existedMailRuleHashKeys = new HashSet<string>();

        #region Constructor
        public ExchangeMailboxRulesImporter(Configuration configuration, IUserStatistics statistics, UserConfiguration userConfiguration, ExchangeService service, IMailRulesBuilder mailRulesBuilder)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.userStatistics = statistics ?? throw new ArgumentNullException(nameof(statistics));
            this.userConfiguration = userConfiguration ?? throw new ArgumentNullException(nameof(userConfiguration));
            this.service = service ?? throw new ArgumentNullException(nameof(service));
            this.mailRulesBuilder = mailRulesBuilder ?? throw new ArgumentNullException(nameof(mailRulesBuilder));

            // The import name is the user key for the database lookups and for every
            // InternalMailRule created during import.
            userId = this.userConfiguration.ImportName;
            // Runs last so the service and builder fields it reads are already assigned; a failure
            // here aborts construction.
            ComputeHashKeysOfExistMailRules();
        }
        #endregion Constructor

        public void ImportMailboxRules(List<string> mailboxRulesIds)
        {
            try
            {
                Logger.Debug("Method - ImportMailboxRules");

                // Creates a database access object instance.
                var db = DbAccessFactory.Create(this.configuration, typeof(InternalMailRule), userId, true, false, false);

                // Gets all the mail rule entries from the database.
                TableEntry[] entries = db.GetEntries(string.Empty, userId);
                userStatistics.UpdateStatus("Statistics - Importing Rules", MigrationState.Inprogress);
                foreach (TableEntry importrule in entries)
                {
                    var mailrule = new InternalMailRule(this.configuration, userId);
                    // The table entry id is the row key that Load turns back into the full rule.
                    mailrule.Load(importrule.Id);//row key
                    GetAndMarkAsItemResult(mailrule, userStatistics, db);
                }
            }
            catch (Exception ex)
            {
                // A failure on any entry stops the remaining entries and is only logged, so the
                // caller sees no exception.
                Logger.Error(ex, "Fail to import mailbox rules");
            }
        }

        private void ComputeHashKeysOfExistMailRules()
        {
            try
            {
                Logger.Trace("Method - ComputeHashKeysOfExistMailRules");
                var exMailRules = this.service.GetRules();
                // A null result means the server returned no rule list, and the hash set stays
                // empty.
                if (exMailRules == null)
                {
                    Logger.Trace("No rules exist");
                    return;
                }

                foreach (var rule in exMailRules)
                {
                    var internalRule = mailRulesBuilder.CreateInternalMailRule(rule);
                    // Rules the builder returns null for are skipped rather than hashed.
                    if (internalRule == null) continue;
                    var internalRuleHashKey = internalRule.GenerateHash();
                    this.existedMailRuleHashKeys.Add(internalRuleHashKey);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Compute HashKeys Of Exist MailRules fail");
                // Rethrown so a connection or conversion failure is not masked by an empty hash
                // set.
                throw;
            }
        }
    }
}
