/*
 * Builds the Graph reader and writer services from a configuration resolver, but only when it
 * reports modern authentication. Otherwise each method returns null, so callers must check the
 * result before using it.
 */
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Common.Interfaces;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group.Service
{
    public class GraphServiceFactory : IGraphServiceFactory
    {
        public GraphServiceFactory() { }

        public IGraphServiceReader CreateServiceReader(IConfigurationResolver configurationResolver)
        {
            if (!configurationResolver.IsModernAuthentication)
            {
                return null;
            }
            // Each call constructs a new instance. The factory holds no fields, so repeated calls
            // never share a reader or writer.
            return new SPMGraphServiceReader(configurationResolver);
        }
        public IGraphServiceWriter CreateServiceWriter(IConfigurationResolver configurationResolver)
        {
            if (!configurationResolver.IsModernAuthentication)
            {
                return null;
            }
            return new SPMGraphServiceWriter(configurationResolver);
        }
    }
}
