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

        // Values that callers name and that had no member of their own.
        ReadWrite = 3,

        // Other spellings that callers use for the values above.
        None = NONE,
        Undefined = NONE,
        NotRequired = NONE,
        Default = NONE,
        NonAdministrator = NONE,
        UserService = NONE,
        AccessAs = DIRECTORY_SERVICE,
    }
}
