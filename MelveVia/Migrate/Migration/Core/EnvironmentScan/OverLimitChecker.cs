using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan;

/// <summary>
/// Checks if project people or files count are over the allowed limit of migrating system.
/// </summary>
public static class OverLimitChecker
{
    /// <summary>
    /// The permitted limit of 5000 items for an Office 365 target.
    /// </summary>
    public const int OFFICE_365_OVER_LIMIT = 5000;

    /// <summary>
    /// The permitted limit of 400,000 items for a Team Drive target.
    /// </summary>
    public const int SHARED_DRIVE_OVER_LIMIT = 400000;


    /// <summary>
    /// Tells if the number of folders and files is over O365 5000 limit.
    /// </summary>
    /// <param name="destination">Migration destination.</param>
    /// <param name="itemContext">Object holding uploaded User data information.</param>
    /// <returns>True if the project people or files count are over the allowed limit for O365 of 5000 items; false otherwise.</returns>
    public static bool CheckOffice365Limit(MigrationPlatformImport destination, ScanProcessUserContextBase itemContext)
    {
        // A null destination check is not needed because the parameter is an enum.
        ThrowIf.Argument.IsNull(itemContext, nameof(itemContext));

        // Files and folders are summed. Example: 4,000 files and 1,001 folders give 5,001, which
        // is over the limit; exactly 5,000 is not.
        return destination == MigrationPlatformImport.Office365 &&
               itemContext.UserFilesCount + itemContext.UserFoldersCount > OFFICE_365_OVER_LIMIT;
    }


    /// <summary>
    /// Tells if the number of folders and files is over Shared Drive 400,000 limit.
    /// </summary>
    /// <param name="destination">Migration destination.</param>
    /// <param name="itemContext">Object holding uploaded User data information.</param>
    /// <returns>True if the project people or files count are over the allowed limit for Shared Drive target of 400,000 items; false otherwise.</returns>
    public static bool CheckSharedDriveLimit(MigrationPlatformImport destination, ScanProcessUserContextBase itemContext)
    {
        ThrowIf.Argument.IsNull(itemContext, nameof(itemContext));

        // Applies only to Google imports whose ImportType string equals the TeamDrive enum name
        // exactly, with case-sensitive ordinal comparison.
        return PlatformHelper.IsGoogleImport(destination)
               && itemContext.ImportType == UserType.TeamDrive.ToString()
               && itemContext.UserFilesCount + itemContext.UserFoldersCount > SHARED_DRIVE_OVER_LIMIT;
    }


    /// <summary>
    /// Tells if the number of folders and files is over O365 5000 or Shared Drive 400,000 limit, per intended destination.
    /// </summary>
    /// <param name="destination">Migration destination.</param>
    /// <param name="itemContext">Object holding uploaded User data information.</param>
    /// <remarks>We don't want compounded ActivityStream error, thus CheckOffice365Limit and CheckSharedDriveLimit, are invoked with Short Circuit.</remarks>
    public static bool CheckLimits(MigrationPlatformImport destination, ScanProcessUserContextBase itemContext)
    {
        // The two checks target different destinations, so at most one can be true for a given
        // destination. The short circuit only skips the second evaluation.
        ThrowIf.Argument.IsNull(itemContext, nameof(itemContext));

        // Perform the checks using Short Circuit. Thus, we don't want compounded ActivityStream error.
        // Return if the number of files and folders to scan goes over limit, any check return value is True indicating we are over the allowed limit.
        var noItemsToScan = CheckOffice365Limit(destination, itemContext) ||
                            CheckSharedDriveLimit(destination, itemContext);

        // True means over a limit, despite the variable name.
        return noItemsToScan;
    }
}
