namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Defines the <see cref="Configuration" />
    /// </summary>
    public partial class Configuration
    {
    }
}
