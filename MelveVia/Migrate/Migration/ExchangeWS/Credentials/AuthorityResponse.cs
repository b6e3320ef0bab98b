/*
 * Plain holder for a token endpoint URI, exposed under the lowercase, underscored property name
 * token_endpoint.
 */
namespace MelveVia.Migrate.Migration.ExchangeWS.Credentials
{
    public class AuthorityResponse
    {
        private string _endpointUri;

        public AuthorityResponse()
        {

        }

        public string token_endpoint
        {
            get { return _endpointUri; }
            set { _endpointUri = value; }
        }

    }
}
