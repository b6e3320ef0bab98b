/*
 * Adds mail and drive support flags to a migration item type. Both are set in the constructor and
 * are read-only afterwards.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Web.API.DTO;

public class EntityTypeToScanDto : MigrationItemTypeDto
{
    public EntityTypeToScanDto(UserType userType, bool isMailSupported, bool isDriveSupported) : base(userType)
    {
        IsMailSupported = isMailSupported;
        IsDriveSupported = isDriveSupported;
    }

    public bool IsMailSupported { get; }

    public bool IsDriveSupported { get; }
}
