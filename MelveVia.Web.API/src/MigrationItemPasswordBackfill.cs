/*
 * Runs a one-time pass at startup that has the migration item repository encrypt stored plaintext
 * passwords, logging how many it changed.
 */
using Microsoft.Extensions.Hosting;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace MelveVia.Web.API
{
    public class MigrationItemPasswordBackfill : BackgroundService
    {
        private readonly ILogger<MigrationItemPasswordBackfill> _logger;
        private readonly IHostApplicationLifetime _lifetime;
        private readonly IMigrationItemRepository _migrationItemRepository;

        public MigrationItemPasswordBackfill(
            ILogger<MigrationItemPasswordBackfill> logger,
            IHostApplicationLifetime lifetime,
            IMigrationItemRepository migrationItemRepository)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _lifetime = lifetime ?? throw new ArgumentNullException(nameof(lifetime));
            _migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // The source completes when the host reports it has started, and if that has already
            // happened, Register runs the callback immediately. Asynchronous continuations keep
            // the rest of this method off the callback's thread.
            var applicationStarted = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            _lifetime.ApplicationStarted.Register(() => applicationStarted.SetResult());

            try
            {
                await applicationStarted.Task.WaitAsync(stoppingToken);
            }
            catch (OperationCanceledException)
            {
                // If shutdown arrives before startup finishes, the work is skipped without
                // logging.
                return;
            }

            try
            {
                var encryptedCount = _migrationItemRepository.EncryptPlaintextPasswords();
                if (encryptedCount > 0)
                {
                    _logger.LogInformation("Encrypted {Count} legacy migration item passwords.", encryptedCount);
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged, not rethrown, so the service simply ends and the host
                // keeps running; a count of zero logs nothing.
                _logger.LogError(ex, "Failed to encrypt legacy migration item passwords.");
            }
        }
    }
}
