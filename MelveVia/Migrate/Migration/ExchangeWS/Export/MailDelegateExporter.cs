/*
 * Merges a source mailbox's Send As, Send on Behalf and Full Access delegates into one
 * InternalMailDelegateSettings held by the instance, saves it, and records an item result per
 * delegate. The constructor resolves the migration history manager and the user's statistics
 * through DI. ProcessDelegates then fills the lists, saves, and records results, in that order.
 * Delegates already in migration history, or already in the merged list, are not added. Because
 * the merged object lives as long as the exporter, repeated calls accumulate delegates, and each
 * call records all of them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using DI = MelveVia.Migrate.Common.DI;

namespace MelveVia.Migrate.Migration.ExchangeWS.Export
{
    public class MailDelegateExporter
    {
        private readonly Configuration _configuration;

        private readonly string _userEmail;

        private readonly IMigrationHistoryWorkerManager _migrationHistoryWorkerManager;

        private readonly IUserStatistics _statistics;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created once per exporter and never replaced, so its lists keep delegates from earlier
        /// ProcessDelegates calls. The Contains checks keep those lists free of duplicates.
        /// </summary>
        private InternalMailDelegateSettings _internalDelegate;

        public MailDelegateExporter(Configuration configuration, string userId)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            _configuration = configuration;
            _userEmail = userId;

            _migrationHistoryWorkerManager = DI.DIProvider.Resolve<IMigrationHistoryWorkerManager>();
            // A missing IStatisticsManager registration makes construction fail with
            // InvalidOperationException.
            var statisticsManager = DI.DIProvider.Resolve<IStatisticsManager>() ?? throw new InvalidOperationException("StatisticsManager not found");
            _statistics = statisticsManager.GetUserStatistics(configuration, userId);
            _statistics.SlaveId = Environment.MachineName;
            _internalDelegate = new InternalMailDelegateSettings(configuration, userId);
        }

        public void ProcessDelegates(InternalMailDelegateSettings srcDelegates, string email)
        {
            ThrowIf.Argument.IsNull(srcDelegates, nameof(srcDelegates));
            ThrowIf.Argument.IsEmpty(email, nameof(email));

            ProcessSrcDelegates(srcDelegates, email);
            try
            {
                // The boolean returned by Save is discarded; only an exception switches the
                // recorded result to RESULT_FAILURE.
                _ = _internalDelegate.Save();
                RecordMailDelegateItemResult(ItemResult.RESULT_SUCCESS);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to save migrated delelegate from: {0}", email);
                RecordMailDelegateItemResult(ItemResult.RESULT_FAILURE);
            }

        }

        /// <summary>
        /// Records the merged lists, not the source lists, so delegates merged by earlier calls are
        /// recorded again.
        /// </summary>
        private void RecordMailDelegateItemResult(int itemResult)
        {
            RecordMailDelegateItemExportResult(MailDelegateType.SendAs, _internalDelegate.SendAsDelegates, itemResult);
            RecordMailDelegateItemExportResult(MailDelegateType.SendOnBehalf, _internalDelegate.SendOnBehalfDelegates, itemResult);
            RecordMailDelegateItemExportResult(MailDelegateType.FullAccess, _internalDelegate.FullAccessDelegates, itemResult);
        }
        /// <summary>
        /// With RESULT_FAILURE, every delegate gets a record. Otherwise, a delegate found in
        /// history gets only the already-migrated record that HadNoHistoryTypeForDelegate saves,
        /// and every other delegate gets a record with the given result.
        /// </summary>
        public void RecordMailDelegateItemExportResult(string delegateType, List<string> delegates, int itemResult)
        {
            ThrowIf.Argument.IsEmpty(delegateType, nameof(delegateType));
            ThrowIf.Argument.IsNull(delegates, nameof(delegates));
            ThrowIf.Argument.IsNull(itemResult, nameof(itemResult));

            foreach (var @delegate in delegates)
            {
                // Built with the same helper as the history id, so the record and the history
                // lookup share one key per type and delegate.
                var recordString = MailDelegateHelper.BuildItemId(delegateType, @delegate);

                if (itemResult == ItemResult.RESULT_FAILURE)
                {
                    ItemResult.SaveOtherExportResult(_configuration, _statistics, recordString, _userEmail, $"Mail delegate record exported successfully: {delegateType}", null, itemResult, null);
                }
                else if (!HadNoHistoryTypeForDelegate(delegateType, @delegate))
                {
                    ItemResult.SaveOtherExportResult(_configuration, _statistics, recordString, _userEmail, $"Mail delegate record exported successfully: {delegateType}", null, itemResult, null);
                }
            }
        }

        private void ProcessSrcDelegates(InternalMailDelegateSettings srcDelegate, string email)
        {
            // Overwritten on every call, so the saved settings carry the most recent email.
            _internalDelegate.MailboxIdentity = email;

            foreach (var @delegate in srcDelegate.SendAsDelegates)
            {
                // The history check runs first and saves an already-migrated result as a side
                // effect. The debug message is logged both for history hits and for delegates
                // already in the list.
                if (!HadNoHistoryTypeForDelegate(MailDelegateType.SendAs, @delegate) && !_internalDelegate.SendAsDelegates.Contains(@delegate))
                    _internalDelegate.SendAsDelegates.Add(@delegate);
                else
                    Logger.Debug($"Delegate: {@delegate} for mailbox {email} was already migrated");
            }

            foreach (var @delegate in srcDelegate.SendOnBehalfDelegates)
            {
                // Entries are split on Constants.Common.EqualSymbols with empty parts dropped. An
                // entry yielding one part is handled like the other lists; one yielding several
                // parts is not exported, and only a warning is logged. Entries for which
                // HasElements is false are skipped silently.
                var delegateArray = @delegate.Split(Constants.Common.EqualSymbols, StringSplitOptions.RemoveEmptyEntries);

                if (ArrayHelper.HasElements(delegateArray))
                {
                    if (delegateArray.Count() == 1)
                    {
                        if (!HadNoHistoryTypeForDelegate(MailDelegateType.SendOnBehalf, @delegate) && !_internalDelegate.SendOnBehalfDelegates.Contains(@delegate))
                            _internalDelegate.SendOnBehalfDelegates.Add(@delegate);
                        else
                            Logger.Debug($"Delegate: {@delegate} for mailbox {email} was already migrated");
                    }
                    else
                    {
                        var log = delegateArray.First();
                        Logger.Warn($"Unable to export delegate on behalf of with property type {log.Substring(0, log.IndexOf(Constants.Common.Del))}");
                    }
                }
            }

            foreach (var @delegate in srcDelegate.FullAccessDelegates)
            {
                if (!HadNoHistoryTypeForDelegate(MailDelegateType.FullAccess, @delegate) && !_internalDelegate.FullAccessDelegates.Contains(@delegate))
                    _internalDelegate.FullAccessDelegates.Add(@delegate);
                else
                    Logger.Debug($"Delegate: {@delegate} for mailbox {email} was already migrated");
            }
        }

        /// <summary>
        /// Returns true when migration history already holds the id built from type and id, and in
        /// that case also saves an already-migrated result under MessageType.StorageProperty.
        /// Otherwise it returns false and saves nothing.
        /// </summary>
        private bool HadNoHistoryTypeForDelegate(string type, string id)
        {
            var isSet = false;
            var migrationHistoryId = MailDelegateHelper.BuildItemId(type, id);

            if (_migrationHistoryWorkerManager.HadHistoryResult(_configuration, _userEmail, migrationHistoryId))
            {
                Logger.Debug($"Item: {migrationHistoryId} was already migrated");
                ItemResult.SaveAlreadyMigratedResult(_configuration, _statistics, migrationHistoryId, _userEmail, MessageType.StorageProperty, true, true, $"Item was already migrated");
                isSet = true;
            }
            return isSet;
        }

    }
}
