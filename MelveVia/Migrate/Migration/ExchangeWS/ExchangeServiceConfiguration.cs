/*
 * Groups an authenticated service, the user's email and ID, timeout, retry count, maximum wait and
 * an export flag into one mutable settings object; no property is validated.
 */
using MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver;

namespace MelveVia.Migrate.Migration.ExchangeWS
{
    public class ExchangeServiceConfiguration
    {
        public IAuthenticatedService Service { get; set; }
        public int Timeout { get; set; }
        public string UserEmail { get; set; }
        public string UserId { get; set; }
        public int RetryCount { get; set; }
        public long MaxWait { get; set; }
        public bool Export { get; set; }
    }
}
