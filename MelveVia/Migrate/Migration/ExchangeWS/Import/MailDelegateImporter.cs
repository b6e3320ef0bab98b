/*
 * Merges a user's stored mailbox delegate permissions into one InternalMailDelegateSettings and
 * records import results for each delegate. ProcessDelegates loads every stored settings entry for
 * the user. AddDelegates rewrites each delegate address for the target domain, drops duplicates by
 * type and address, and appends the rest to the matching list of the merged object. The dictionary
 * filled there maps each rewritten type:address key back to the address as exported, and
 * RecordMailDelegateImportItemResult relies on it, so that method must be called after
 * ProcessDelegates on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using NLog;

namespace MelveVia.Migrate.Migration.ExchangeWS.Import
{
    public class MailDelegateImporter
    {
        private readonly Configuration configuration;
        private readonly string userId;
        private readonly IUserStatistics statistics;
        private readonly IMigrationHistoryWorkerManager historyManager;
        private InternalMailDelegateSettings delegatesToFlow;
        /// <summary>
        /// Keys have the form type + ":" + rewritten address, and the same dictionary is the
        /// duplicate check in AddDelegates.
        /// </summary>
        private Dictionary<string, string> TypeAndUserDictionary = new Dictionary<string, string>(); // resolve domain => original email

        public MailDelegateImporter(Configuration configuration, string userId)
        {
            ThrowIf.Argument.IsNull(configuration, StringResolver.GetString(1588518338));
            ThrowIf.Argument.IsEmpty(userId, StringResolver.GetString(1588518326));
            this.configuration = configuration;
            this.userId = userId;
            // If no statistics manager can be resolved, construction fails with
            // InvalidOperationException.
            IStatisticsManager statisticsManager = DIProvider.Resolve<IStatisticsManager>() ?? throw new InvalidOperationException(StringResolver.GetString(1588469321));
            this.statistics = statisticsManager.GetUserStatistics(configuration, userId);
            this.historyManager = DIProvider.Resolve<IMigrationHistoryWorkerManager>();
            // Merged result that ProcessDelegates fills and returns; it lives as long as the
            // instance, so a second call keeps earlier delegates and skips addresses already seen.
            delegatesToFlow = new InternalMailDelegateSettings(configuration, userId);
        }

        private static readonly Logger Logger = LogManager.GetLogger(StringResolver.GetString(1588510646));

        public InternalMailDelegateSettings ProcessDelegates()
        {
            Logger.Debug(StringResolver.GetString(1588510614));

            try
            {
                // An empty entry list leaves the merged settings with their initial values.
                TableEntry[] permissionEntries = DbAccessFactory.Create(this.configuration, typeof(InternalMailDelegateSettings), userId, true, false, false).GetEntries(string.Empty, userId);
                Logger.Debug(StringResolver.GetString(1588508790), permissionEntries.Length);
                foreach (TableEntry tableEntry in permissionEntries)
                {
                    InternalMailDelegateSettings source = new InternalMailDelegateSettings(configuration, userId);
                    // Entries that fail to load are logged and skipped without recording any item
                    // result.
                    if (!source.Load(tableEntry.Id))
                    {
                        Logger.Error(StringResolver.GetString(1588508863), tableEntry.Id);
                        continue;
                    }
                    Logger.Debug(StringResolver.GetString(1588508725), tableEntry.Id);

                    try
                    {
                        // Each list is paired with its own resolved type string, the same string
                        // AddDelegates compares against to choose the target list.
                        AddDelegates(StringResolver.GetString(1588518443), source.SendAsDelegates);
                        AddDelegates(StringResolver.GetString(1588518438), source.SendOnBehalfDelegates);
                        AddDelegates(StringResolver.GetString(1588518411), source.FullAccessDelegates);

                        string mailboxIdentity = source.MailboxIdentity;
                        // The mailbox identity is domain-rewritten and overwritten for each entry,
                        // so with several entries the last one processed successfully wins.
                        DomainReplacer.ReplaceDomainAddreses(ref mailboxIdentity, DomainReplacementType.Email, configuration, null);
                        delegatesToFlow.MailboxIdentity = mailboxIdentity;

                        continue;
                    }
                    catch (Exception ex)
                    {
                        // Joins the outer and inner messages for the warning, e.g. "A" and "B"
                        // become "A. B".
                        string fullEx = ex.Message;
                        if (ex.InnerException != null)
                        {
                            fullEx = $"{fullEx}. {ex.InnerException.Message}";
                        }
                        Logger.Warn(ex, StringResolver.GetString(1588508896), fullEx);
                        // Failure is recorded for every delegate of this entry under its exported
                        // address, while delegates added before the exception stay in the merged
                        // lists.
                        RecordMailDelegateImportItemFailedResults(source);
                    }
                    continue;
                }
            }
            catch (Exception ex)
            {
                // Failures outside a single entry, such as the database read, are logged, and the
                // partly filled result is still returned.
                Logger.Warn(ex, StringResolver.GetString(1588509019), ex.Message);
            }

            return delegatesToFlow;
        }

        public void RecordMailDelegateImportItemFailedResults(InternalMailDelegateSettings delegates)
        {
            ThrowIf.Argument.IsNull(delegates, StringResolver.GetString(1588518639));
            // Item ids here use the addresses as exported, matching the ids
            // RecordMailDelegateImportItemResult builds from its dictionary lookup.
            foreach (string delegateUser in delegates.SendAsDelegates)
            {
                SaveFailedItemResult(StringResolver.GetString(1588518443), delegateUser);
            }

            foreach (string delegateUser in delegates.SendOnBehalfDelegates)
            {
                SaveFailedItemResult(StringResolver.GetString(1588518438), delegateUser);
            }

            foreach (string delegateUser in delegates.FullAccessDelegates)
            {
                SaveFailedItemResult(StringResolver.GetString(1588518411), delegateUser);
            }
        }

        public void RecordMailDelegateImportItemResult(string delegateType, string delegateUser, int itemResult, Exception ex = null)
        {
            ThrowIf.Argument.IsEmpty(delegateType, StringResolver.GetString(1588518650));
            ThrowIf.Argument.IsEmpty(delegateUser, StringResolver.GetString(1588508977));
            ThrowIf.Argument.IsNull(itemResult, StringResolver.GetString(1588518623));
            // delegateUser must be the rewritten address AddDelegates stored under this type; an
            // unknown key makes the dictionary indexer throw KeyNotFoundException.
            string email = TypeAndUserDictionary[delegateType + ":" + delegateUser];
            string id = MailDelegateHelper.BuildItemId(delegateType, email);
            // The label is a resolved prefix followed by the delegate type, and the exception,
            // when given, is saved with the result.
            ItemResult.SaveOtherImportResult(configuration, statistics, id, userId, StringResolver.GetString(1588518606) + delegateType, ex, itemResult);
            if (itemResult != ItemResult.RESULT_SUCCESS)
                return;
            #region history record
            // Only successful results reach this point; the history entry stores the item id with
            // an empty second value, type Other and size 0.
            historyManager.SaveHistoryResult(configuration, userId, id, string.Empty, MessageType.Other, 0L, ItemResult.RESULT_SUCCESS);
            #endregion history record
        }

        private void SaveFailedItemResult(string delegateType, string delegateUser)
        {
            string itemId = MailDelegateHelper.BuildItemId(delegateType, delegateUser);
            ItemResult.SaveOtherImportResult(configuration, statistics, itemId, userId, StringResolver.GetString(1588518606) + delegateType, null, ItemResult.RESULT_FAILURE);
        }

        private void AddDelegates(string delegateType, List<string> delegateUsers)
        {
            foreach (string userEmailAddress in delegateUsers)
            {
                // Converts the exported address using the export domain and then applies the
                // configured domain replacement; for an exported address a that becomes b, the key
                // is type:b and the stored value is a.
                string email = AsUserEmailHelper.ImportExportAsEmailAddress(userEmailAddress, configuration.ExportDomain, false);
                DomainReplacer.ReplaceDomainAddreses(ref email, DomainReplacementType.Email, configuration, null);
                string key = delegateType + ":" + email;
                if (!TypeAndUserDictionary.ContainsKey(key)) // necessary, avoid to import duplicated delegates
                    TypeAndUserDictionary.Add(key, userEmailAddress);
                else
                {
                    Logger.Debug(StringResolver.GetString(1588508966), key);
                    continue;
                }

                // A type string that matches none of the three lists is still registered in the
                // dictionary but is added to no list.
                if (delegateType == StringResolver.GetString(1588518443))
                    delegatesToFlow.SendAsDelegates.Add(email);
                else if (delegateType == StringResolver.GetString(1588518438))
                    delegatesToFlow.SendOnBehalfDelegates.Add(email);
                else if (delegateType == StringResolver.GetString(1588518411))
                    delegatesToFlow.FullAccessDelegates.Add(email);
            }
        }
    }
}
