/*
 * Resolves an Exchange service endpoint from a URL, a mode and arguments; the longer overload also
 * passes four ref strings, such as authMethods and userLegacyDn, that an implementation may read
 * and overwrite.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver
{
    public interface IEndpointResolver
    {
        string ResolveEndpoint(string url, ExchangeServiceResolverMode mode, ExchangeServiceResolverArgs args);
        string ResolveEndpoint(string url, ExchangeServiceResolverMode mode, ExchangeServiceResolverArgs args, ref string authMethods, ref string userLegacyDn, ref string userDisplayName, ref string internalMailboxServer);
    }
}
