namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// A stored Google authentication record of the auth cache database; DbContext registers its
    /// table beside CachedGoogleToken.
    /// </summary>
    public class GoogleAuthCache : InternalBase
    {
    }
}
