/*
 * Turns a batch id into a retry guard. The support check runs first, on the batch's configuration.
 * Only when it allows retrying are the last migration's failed users and failed parallel parts
 * counted, and the guard then answers from the denial reason and that count.
 */
using MelveVia.Migrate.Migration.Core;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Interfaces;

namespace ObbeNo.Domain.RetryFailedItems;

public interface IRetryFailedItemsGuardFactory
{
    Task<RetryFailedItemsGuard> CreateAsync(Guid configurationId);
}

/// <summary>
/// Builds a batch's guard from its configuration and the failed statistics of its last migration
/// (failed items and failed parallel parts).
/// </summary>
public class RetryFailedItemsGuardFactory(
    IConfigurationProvider configurationProvider,
    IRetryFailedItemsSupportService retryFailedItemsSupportService,
    IStatisticMigrationRepository statisticMigrationRepository) : IRetryFailedItemsGuardFactory
{
    public Task<RetryFailedItemsGuard> CreateAsync(Guid configurationId)
    {
        var denialReason = retryFailedItemsSupportService.GetSupportDenialReason(configurationProvider.GetConfiguration(configurationId));
        // Stays 0 when support is denied. The guard then reports the support reason, never
        // NoFailedItems, so skipping the statistics queries changes no answer.
        var failedCount = 0;
        if (denialReason == RetryFailedItemsGuard.MigrationRetryDenialReason.None)
        {
            var mpId = configurationId.ToString();
            // Failed users and failed parallel parts are summed, e.g. 2 failed users plus 1 failed
            // part gives 3.
            failedCount = statisticMigrationRepository.GetFailedUsersCount(mpId)
                          + statisticMigrationRepository.GetParallelStatisticsByStates(mpId, [MigrationState.Failed]).Count();
        }

        return Task.FromResult(new RetryFailedItemsGuard(denialReason, failedCount));
    }
}
