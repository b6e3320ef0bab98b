/*
 * Maps permission levels to integer ids; NotFound is zero, so an unset RoleDefId reads as
 * NotFound, but an unlisted integer cast to it does not.
 */
namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    public enum RoleDefId
    {
        Contribute = 1073741827,
        Read = 1073741826,
        NotFound = 0,
        FullControl = 1073741829,
        LimitedAccess = 1073741825,
        Design = 1073741828,
        Edit = 1073741830,
        Viewer = 1073741924
    }
}
