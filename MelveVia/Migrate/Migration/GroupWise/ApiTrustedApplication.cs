/*
 * Request body that names a trusted application to create over REST.
 */
namespace MelveVia.Migrate.Migration.GroupWise
{
    public class ApiTrustedApplication
    {
        public string? Name { get; set; }
    }
}
