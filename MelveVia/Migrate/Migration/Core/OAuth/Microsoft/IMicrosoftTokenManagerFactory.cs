/*
 * Creates a Microsoft token manager for a configuration, backed by the given Graph token provider.
 */
using MelveVia.Migrate.Migration.Core.OAuth.MicrosoftGraph;

#nullable enable

namespace MelveVia.Migrate.Migration.Core.OAuth.Microsoft
{
    public interface IMicrosoftTokenManagerFactory
    {
        IMicrosoftTokenManager CreateTokenManager(Configuration configuration, IMicrosoftGraphTokenProvider microsoftGraphTokenProvider);
    }
}
