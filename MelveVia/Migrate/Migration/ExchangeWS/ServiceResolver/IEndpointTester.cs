/*
 * Checks whether an authenticated service connects with the given resolver arguments.
 */
namespace MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver
{
    public interface IEndpointTester
    {
        bool TestConnection(IAuthenticatedService service, ExchangeServiceResolverArgs args);
    }
}
