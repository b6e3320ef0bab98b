using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Notes
{
    /// <summary>
    /// Columns of the object cache that its rows are looked up by.
    /// </summary>
    public static class ObjectCacheKeys
    {
        // An InternalObjectCache row's name is kept as its UserId.
        public const string KeyKey = nameof(InternalObjectCache.UserId);
    }
}
