/*
 * Creates Graph readers and writers, each built from the configuration resolver that is passed in;
 * the two methods are independent.
 */
namespace MelveVia.Migrate.Migration.SharePoint.Common.Interfaces
{
    using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;


    public interface IGraphServiceFactory
    {
        IGraphServiceReader CreateServiceReader(IConfigurationResolver configurationResolver);

        IGraphServiceWriter CreateServiceWriter(IConfigurationResolver configurationResolver);
    }
}
