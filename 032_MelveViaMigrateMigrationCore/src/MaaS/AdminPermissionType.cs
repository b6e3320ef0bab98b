namespace MelveVia.Migrate.Migration.Core.MaaS
{
    /// <summary>
    /// The value 0 means no permission.
    /// </summary>
    public enum AdminPermissionType
    {
        NONE = 0,
        DIRECTORY_SERVICE = 1,
        DRIVE_READONLY = 2,
    }
}
