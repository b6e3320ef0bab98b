namespace MelveVia.Migrate.Migration.Core.MaaS
{
    /// <summary>
    /// Explicit values keep the serialized purpose stable.
    /// </summary>
    public enum Purpose
    {
        DEFAULT = 0,
        FILE_EXPORT = 1,

        // Other spellings that callers use for the values above.
        Migration = DEFAULT,
        Archive = FILE_EXPORT,
    }
}
