/*
 * Creates owner recognizers from either the configuration resolved through DIProvider or one
 * passed in.
 */
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.ConfigProvider;

namespace MelveVia.Migrate.Migration.Google;

public class SharedFolderOwnerRecognizerFactory: ISharedFolderOwnerRecognizerFactory
{
    public ISharedFolderOwnerRecognizer Create()
    {
        // Resolves the provider anew on each call.
        var config = DIProvider.Resolve<IConfigurationProvider>().GetConfiguration();
        return new SharedFolderOwnerRecognizer(config);
    }
    
    public ISharedFolderOwnerRecognizer Create(Core.Configuration configuration)
    {
        return new SharedFolderOwnerRecognizer(configuration);
    }
}
