using System.Diagnostics.CodeAnalysis;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Enums;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps API MigrationMode enum to Domain MigrationMode enum.
///     Transforms API-specific migration modes to domain migration validation modes for service layer.
/// </summary>
[ExcludeFromCodeCoverage]
public class ApiMigrationModeToDomainMigrationModeMapper : IMappingService<MigrationMode, ObbeNo.Domain.MigrationValidation.MigrationMode>
{
    /// <summary>
    ///     Maps API MigrationMode enum to Domain MigrationMode enum.
    ///     Transforms API migration modes to domain validation modes.
    /// </summary>
    /// <param name="source">Source API MigrationMode enum</param>
    /// <returns>Mapped Domain MigrationMode enum</returns>
    public ObbeNo.Domain.MigrationValidation.MigrationMode Map(MigrationMode source)
    {
        // Each API mode is mapped by name to the domain mode, not cast by number, so the two enums
        // may hold different underlying values. Any API value without an arm here, including one
        // added later or an undefined integer, throws ArgumentOutOfRangeException instead of
        // passing on a wrong mode.
        return source switch
        {
            MigrationMode.StartMigration => ObbeNo.Domain.MigrationValidation.MigrationMode.StartMigration,
            MigrationMode.CheckUsersOnly => ObbeNo.Domain.MigrationValidation.MigrationMode.CheckUsersOnly,
            MigrationMode.RestartFailedUsers => ObbeNo.Domain.MigrationValidation.MigrationMode.RestartFailedUsers,
            MigrationMode.RestartFailedItems => ObbeNo.Domain.MigrationValidation.MigrationMode.RestartFailedItems,
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}
