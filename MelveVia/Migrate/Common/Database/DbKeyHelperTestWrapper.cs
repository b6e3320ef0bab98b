/*
 * Exposes DbKeyHelper.GetDbContextKey through a public static method and returns its key
 * unchanged.
 */
namespace MelveVia.Migrate.Common.Database
{
    public class DbKeyHelperTestWrapper
    {
        public DbKeyHelperTestWrapper()
        {
        }

        public static string GetKey()
        {
            return DbKeyHelper.GetDbContextKey();
        }
    }
}
