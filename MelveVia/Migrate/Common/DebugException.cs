/*
 * Offers a static test hook whose empty body does nothing when called.
 */
namespace MelveVia.Migrate.Common
{
    public static class DebugException
    {
        public static void ThrowTestException()
        {
        }
    }
}
