namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The kind of distributed lock the migration takes. No caller names a value yet.
    /// </summary>
    public enum DistributedLockType
    {
    }
}
