/*
 * Keeps one statistics record for a user and a parallel migration type, and writes each change to
 * it through a data-access object. Initialize must run before any update method, because it
 * creates the data access and loads the record whose type matches this controller. Each Update
 * method sets the in-memory record first and then saves that column, or for size adds to it.
 * SetMigrationStatusSuccess uses the type to choose which export and import failure counters of
 * the user statistics to check, and writes the outcome to those statistics rather than to this
 * record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using NLog;

namespace MelveVia.Migrate.Migration.Core.ParallelMigration
{
    /// <inheritdoc />
    public class ParallelMigrationController : IParallelMigrationController
    {
        private static readonly Logger logger = LogManager.GetLogger("ParallelMigrationController");

        /// <summary>
        /// Both stay null until Initialize runs; parallelStatistics can also stay null afterwards
        /// when no stored record matches both the user and this controller's type.
        /// </summary>
        private IDbAccess dbAccess = null!;
        private ParallelStatistics parallelStatistics = null!;

        /// <param name="parallelMigrationType">parallel migration type.</param>
        public ParallelMigrationController(ParallelMigrationType parallelMigrationType)
        {
            SetParallelMigrationType(parallelMigrationType);
        }

        /// <inheritdoc />
        public ParallelMigrationType ParallelMigrationType { get; private set; }

        private void SetParallelMigrationType(ParallelMigrationType parallelMigrationType)
        {
            ParallelMigrationType = parallelMigrationType;
        }

        /// <inheritdoc />
        public bool MigrateItemsInParallel
        {
            // True for Documents, PIM, LinkParser or any other value except None.
            get => ParallelMigrationType != ParallelMigrationType.None;
        }

        /// <inheritdoc />
        public void Initialize(Configuration configuration, string userId)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            // A second call returns here and keeps the first configuration and user, even when it
            // is given different arguments.
            if (dbAccess != null)
            {
                // we have already initialized this property. DB Access has already been configured with configuration and userId.
                return;
            }

            // The data access is created for the ParallelStatistics record type, so GetObjects,
            // SaveSingleObject and Increment below all act on that record.
            dbAccess = DbAccessFactory.Create(configuration, typeof(ParallelStatistics));

            // The store is filtered by user only; the type is matched in memory by
            // FilterByParallelMigrationType, and the first matching record is kept.
            Dictionary<string, object> filterProperties = new Dictionary<string, object>()
            {
                { nameof(ParallelStatistics.UserId), userId }
            };

            parallelStatistics = dbAccess.GetObjects<ParallelStatistics>(filterProperties)
                .FirstOrDefault(FilterByParallelMigrationType);
        }

        /// <inheritdoc />
        public void UpdateCompletedOnUtc(DateTime completedOnUtc)
        {
            // The time is stored as text in DATE_TIME_FORMAT, so fractions of a second and the
            // DateTime kind are dropped.
            parallelStatistics.CompletedOnUtc = completedOnUtc.ToString(ParallelStatistics.DATE_TIME_FORMAT);
            dbAccess.SaveSingleObject(parallelStatistics, nameof(ParallelStatistics.CompletedOnUtc), parallelStatistics.CompletedOnUtc);
        }

        /// <inheritdoc />
        public void UpdateResultStatus(ResultStatus resultStatus)
        {
            parallelStatistics.ResultStatus = resultStatus;
            dbAccess.SaveSingleObject(parallelStatistics, nameof(ParallelStatistics.ResultStatus), resultStatus);
        }

        /// <inheritdoc />
        public void UpdateSizeImported(long amount)
        {
            // The store is incremented by the delta rather than overwritten with the total: with
            // 100 recorded and amount 50, the local value becomes 150 and the store is told to add
            // 50.
            parallelStatistics.SizeImported += amount;
            dbAccess.Increment(parallelStatistics, new Dictionary<string, long>
            {
                { nameof(ParallelStatistics.SizeImported), amount }
            });
        }

        /// <inheritdoc />
        public void UpdateStartedOnUtc(DateTime startedOnUtc)
        {
            parallelStatistics.StartedOnUtc = startedOnUtc.ToString(ParallelStatistics.DATE_TIME_FORMAT);
            dbAccess.SaveSingleObject(parallelStatistics, nameof(ParallelStatistics.StartedOnUtc), parallelStatistics.StartedOnUtc);
        }

        /// <inheritdoc />
        public void UpdateState(MigrationState state)
        {
            parallelStatistics.State = state;
            dbAccess.SaveSingleObject(parallelStatistics, nameof(ParallelStatistics.State), state);
        }

        /// <inheritdoc />
        public MigrationState GetState()
        {
            // Returns None when Initialize has not run or no matching record was found, instead of
            // throwing.
            return parallelStatistics?.State ?? MigrationState.None;
        }

        /// <inheritdoc />
        public void UpdateStatus(string status, MigrationState state = MigrationState.InProgress)
        {
            // In memory, each Environment.NewLine becomes a backslash followed by n; a null status
            // stays null.
            parallelStatistics.Status = status?.Replace(Environment.NewLine, "\\n");
            parallelStatistics.State = state;

            if (dbAccess != null)
            {
                // Status and State are saved together in one call.
                dbAccess.SaveSingleObject(parallelStatistics, new Dictionary<string, object>
                {
                    { nameof(ParallelStatistics.Status), status },
                    { nameof(ParallelStatistics.State), state }
                });
            }
        }

        /// <inheritdoc />
        public ResultStatus SetMigrationStatusSuccess(IUserStatistics userStats)
        {
            ThrowIf.Argument.IsNull(userStats, nameof(userStats));

            // If any counter on either side is above zero, the result is SucceededWithErrors and
            // the user's state becomes Warning; otherwise it is Succeeded with state Success.
            ResultStatus resultStatus = ResultStatus.None;
            if (HasExportErrors(userStats) || HasImportErrors(userStats))
            {
                logger.Info(TraceResources.ThereWereWarningsDuringMigration);
                resultStatus = ResultStatus.SucceededWithErrors;
                userStats.UpdateStatus(TraceResources.ThereWereWarningsDuringMigration, MigrationState.Warning);
            }
            else
            {
                // there were no errors!
                resultStatus = ResultStatus.Succeeded;
                userStats.UpdateStatus(TraceResources.TheMigrationHasCompletedSuccessfully, MigrationState.Success);
            }

            return resultStatus;
        }

        /// <inheritdoc />
        public bool HasExportErrors(IUserStatistics userStats)
        {
            ThrowIf.Argument.IsNull(userStats, nameof(userStats));

            // The type decides which counters are summed: one for LinkParser, two for Documents
            // and eight for PIM. For example, PIM with EmailExportFailure 2 and every other
            // counter 0 sums to 2, so the result is true.
            if (ParallelMigrationType == ParallelMigrationType.LinkParser)
            {
                return userStats.LinkParserExportFailure > 0;
            }
            else if (ParallelMigrationType == ParallelMigrationType.Documents)
            {
                return userStats.DocumentExportFailure + userStats.DocumentFolderExportFailure > 0;
            }
            else if (ParallelMigrationType == ParallelMigrationType.PIM)
            {
                return userStats.AppointmentExportFailure +
                        userStats.ContactExportFailure +
                        userStats.EmailExportFailure +
                        userStats.GroupExportFailure +
                        userStats.FolderExportFailure +
                        userStats.OtherExportFailure +
                        userStats.TaskExportFailure +
                        userStats.GroupMemberExportFailure > 0;
            }
            else
            {
                // None and any other value not handled above end up here, so callers must not pass
                // statistics for a non-parallel controller.
                throw new NotSupportedException($"{TraceResources.ParallelMigrationTypeNotSupported} {ParallelMigrationType}. {TraceResources.SupportRequestInformation}");
            }
        }

        private bool HasImportErrors(IUserStatistics userStats)
        {
            ThrowIf.Argument.IsNull(userStats, nameof(userStats));

            // Mirrors HasExportErrors with the import counters; the PIM branch sums seven of them.
            if (ParallelMigrationType == ParallelMigrationType.LinkParser)
            {
                return userStats.LinkParserImportFailure > 0;
            }
            else if (ParallelMigrationType == ParallelMigrationType.Documents)
            {
                return userStats.DocumentImportFailure + userStats.DocumentFolderImportFailure > 0;
            }
            else if (ParallelMigrationType == ParallelMigrationType.PIM)
            {
                return userStats.AppointmentImportFailure +
                        userStats.ContactImportFailure +
                        userStats.EmailImportFailure +
                        userStats.GroupImportFailure +
                        userStats.OtherImportFailure +
                        userStats.TaskImportFailure +
                        userStats.GroupMemberImportFailure > 0;
            }
            else
            {
                throw new NotSupportedException($"{TraceResources.ParallelMigrationTypeNotSupported} {ParallelMigrationType}. {TraceResources.SupportRequestInformation}");
            }
        }

        /// <summary>
        /// The predicate Initialize uses to pick this controller's record out of the user's
        /// records.
        /// </summary>
        private bool FilterByParallelMigrationType(ParallelStatistics ps)
        {
            return ps.ParallelMigrationType == ParallelMigrationType;
        }
    }
}
