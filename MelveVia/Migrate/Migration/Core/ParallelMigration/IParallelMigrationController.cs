/*
 * Per-user parallel migration state. Initialize binds it to a configuration and a user id. Update
 * calls then record the size imported, the state, the status, the result status and the start and
 * completion times. UpdateStatus defaults its state to InProgress. SetMigrationStatusSuccess takes
 * the user statistics and returns a result status.
 */
using System;

#nullable enable

namespace MelveVia.Migrate.Migration.Core.ParallelMigration
{
    public interface IParallelMigrationController
    {
        MelveVia.Grpc.Common.Models.Enums.ParallelMigrationType ParallelMigrationType { get; }
        bool MigrateItemsInParallel { get;  }
        void Initialize(Configuration configuration, string userId);
        void UpdateSizeImported(long amount);
        void UpdateState(MigrationState state);
        MigrationState GetState();
        void UpdateStatus(string status, MigrationState state = MigrationState.InProgress);
        void UpdateResultStatus(MelveVia.Grpc.Common.Models.Enums.ResultStatus resultStatus);
        void UpdateCompletedOnUtc(DateTime completedOnUtc);
        void UpdateStartedOnUtc(DateTime startedOnUtc);
        MelveVia.Grpc.Common.Models.Enums.ResultStatus SetMigrationStatusSuccess(IUserStatistics userStats);
    }
}
