namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Takes a lock shared by every process that works on the same document or resource.
    /// </summary>
    public interface IGlobalLockManager
    {
        GlobalLock AquireLock(InternalDocument document, string userEmail, MigrationPlatformExport platformExport,
            string providedLockId = null, bool forceDistributedLock = false);
    }
}
