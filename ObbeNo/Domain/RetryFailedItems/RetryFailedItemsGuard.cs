using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.RetryFailedItems;

/// <summary>
/// Says whether the failed items of a batch's last migration may be retried: the feature must be
/// on and the source platform must record failed items; a whole migration also needs failed
/// statistics, and a user (or one parallel part of it) must itself have failed.
/// </summary>
public class RetryFailedItemsGuard
{
    public enum MigrationRetryDenialReason
    {
        None,
        FeatureDisabled,
        PlatformNotSupported,
        NoFailedItems
    }

    private readonly MigrationRetryDenialReason _supportDenialReason;
    private readonly int _failedItemsCount;

    public RetryFailedItemsGuard(MigrationRetryDenialReason supportDenialReason, int failedItemsCount)
    {
        _supportDenialReason = supportDenialReason;
        _failedItemsCount = failedItemsCount;
    }

    public bool CanRetryMigration(out MigrationRetryDenialReason denialReason)
    {
        denialReason = _supportDenialReason != MigrationRetryDenialReason.None
            ? _supportDenialReason
            : _failedItemsCount > 0 ? MigrationRetryDenialReason.None : MigrationRetryDenialReason.NoFailedItems;
        return denialReason == MigrationRetryDenialReason.None;
    }

    public bool CanRetryUser(string userId, MigrationState state, ParallelMigrationType parallelMigrationType)
    {
        return _supportDenialReason == MigrationRetryDenialReason.None && !string.IsNullOrEmpty(userId) && state == MigrationState.Failed;
    }
}
