/*
 * Sensitivity levels. None is 4, so an unset value is Normal.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public enum Sensitivity
    {
        Normal,
        Personal,
        Private,
        Confidential,
        None
    }
}
