/*
 * Checks that a batch can run on its platforms. The stored entry and the provider's configuration
 * must both exist, and both connection ids must be set. No item marked to migrate may be a
 * resource when the import platform refuses resources. The first three checks return at the first
 * failure; the resource check adds to a list that goes back as the failure's data.
 */
using MelveVia.Migrate.Migration.Core;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.MigrationValidation.Interfaces;

namespace ObbeNo.Domain.MigrationValidation.Validators;

/// <summary>
/// The batch needs both its connections (SourceConnectionIsInvalid, DestinationConnectionIsInvalid),
/// and its destination must take what is marked to migrate: resources go nowhere the platform
/// refuses them (IncompatibleConfiguration, listed under "TargetIncompatibilities").
/// </summary>
public class MigrationPlatformSettingsValidator<TParameters>(
    IConfigurationRepository configurationRepository,
    IConfigurationProvider configurationProvider,
    IMigrationItemRepository migrationItemRepository) : IMigrationPlatformSettingsValidator<TParameters>
    where TParameters : MigrationValidationParameters
{
    public Task<MigrationValidationResult> Validate(TParameters parameters)
    {
        var entry = configurationRepository.GetById(parameters.ConfigurationId);
        var configuration = configurationProvider.GetConfiguration(parameters.ConfigurationId);
        // Both lookups use the same ConfigurationId, and a miss in either one fails before the
        // connections are looked at.
        if (entry == null || configuration == null)
        {
            return Task.FromResult(MigrationValidationResult.Failure(MigrationValidationErrorCode.ConfigurationIsInvalid));
        }

        if (!entry.SourceConnectionId.HasValue)
        {
            return Task.FromResult(MigrationValidationResult.Failure(MigrationValidationErrorCode.SourceConnectionIsInvalid));
        }

        if (!entry.DestinationConnectionId.HasValue)
        {
            return Task.FromResult(MigrationValidationResult.Failure(MigrationValidationErrorCode.DestinationConnectionIsInvalid));
        }

        var incompatibilities = new List<string>();
        // Only items with Migrate set count, so a resource that is not being migrated never blocks
        // the batch.
        var items = migrationItemRepository.GetByConfigurationId(parameters.ConfigurationId).Where(i => i.Migrate).ToList();
        // The platform check is evaluated first, so the items are scanned only when the platform
        // refuses resources. An item counts if either its export type or its import type is
        // Resource.
        if (!PlatformHelper.IsResourceMigrationAllowed(configuration.MigrationPlatformImport)
            && items.Any(i => i.ExportType == UserType.Resource || i.ImportType == UserType.Resource))
        {
            incompatibilities.Add(nameof(UserType.Resource));
        }

        // An empty list gives Success; otherwise the failure carries the list, for example
        // ["Resource"] under TargetIncompatibilities.
        return Task.FromResult(incompatibilities.Count == 0
            ? MigrationValidationResult.Success
            : MigrationValidationResult.Failure(MigrationValidationErrorCode.IncompatibleConfiguration,
                new Dictionary<string, object> { ["TargetIncompatibilities"] = incompatibilities }));
    }
}
