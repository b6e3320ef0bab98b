/*
 * Builds a groups exporter helper for a given configuration.
 */
namespace MelveVia.Migrate.Migration.Core.Groups
{
    public interface IGroupExporterHelperFactory
    {
        IGroupsExporterHelper BuildGroupsExporterHelper(Configuration configuration);
    }
}
