/*
 * Refuses a batch whose source or destination connection is in use by another active run. It asks
 * the primary migration service for its running overall migrations and resolves each id to a
 * stored configuration. It then compares connection ids, returning at the first clash; Success
 * comes only after every run has been checked.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Migrate.Common.Extensions;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.MigrationValidation.Interfaces;

namespace ObbeNo.Domain.MigrationValidation.Validators;

/// <summary>
/// No other batch that the primary migration service runs may use the batch's source connection
/// (SourceConnectionIsLocked) or its destination connection (DestinationConnectionIsLocked).
/// </summary>
public class MigrationStateValidator<TParameters>(
    IConfigurationRepository configurationRepository,
    IGrpcClientsFactory grpcClientsFactory) : IMigrationStateValidator<TParameters>
    where TParameters : MigrationValidationParameters
{
    public async Task<MigrationValidationResult> Validate(TParameters parameters)
    {
        var entry = configurationRepository.GetById(parameters.ConfigurationId);
        if (entry == null)
        {
            return MigrationValidationResult.Failure(MigrationValidationErrorCode.ConfigurationIsInvalid);
        }

        // Each running entry pairs a migration id string with its state.
        var running = await grpcClientsFactory.BuildPrimaryMigrationServiceClient(false).GetRunningOverallMigrations();
        foreach (var (migrationId, state) in running)
        {
            // Runs are skipped when they are inactive, when their id is not a GUID, when they are
            // this batch itself, or when they have no stored configuration.
            if (!state.IsMigrationActive() || !Guid.TryParse(migrationId, out var otherId) || otherId == entry.Id
                || configurationRepository.GetById(otherId) is not { } other)
            {
                continue;
            }

            // The HasValue guard keeps an unset id from matching another unset id, since null ==
            // null is true for nullable Guids. Source is checked before destination, so a run
            // sharing both connections reports SourceConnectionIsLocked.
            if (entry.SourceConnectionId.HasValue && other.SourceConnectionId == entry.SourceConnectionId)
            {
                return MigrationValidationResult.Failure(MigrationValidationErrorCode.SourceConnectionIsLocked);
            }

            if (entry.DestinationConnectionId.HasValue && other.DestinationConnectionId == entry.DestinationConnectionId)
            {
                return MigrationValidationResult.Failure(MigrationValidationErrorCode.DestinationConnectionIsLocked);
            }
        }

        return MigrationValidationResult.Success;
    }
}
