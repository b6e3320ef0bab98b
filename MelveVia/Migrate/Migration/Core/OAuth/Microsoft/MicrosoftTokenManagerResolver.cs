/*
 * Builds a token manager for a configuration by resolving the factory and the Graph token provider
 * from the DI container and passing both to CreateTokenManager.
 */
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core.OAuth.MicrosoftGraph;

namespace MelveVia.Migrate.Migration.Core.OAuth.Microsoft
{
    public static class MicrosoftTokenManagerResolver
    {
        public static IMicrosoftTokenManager ResolveMicrosoftTokenManager(Configuration configuration)
        {
            var tokenManagerFactory = DIProvider.Resolve<IMicrosoftTokenManagerFactory>();
            var microsoftGraphTokenProvider = DIProvider.Resolve<IMicrosoftGraphTokenProvider>();
            return tokenManagerFactory.CreateTokenManager(configuration, microsoftGraphTokenProvider);
        }
    }
}
