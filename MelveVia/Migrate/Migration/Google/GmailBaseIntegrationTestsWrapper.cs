/*
 * Lets outside callers run GmailBaseIntegrationTests' MakeQuery through a nested subclass that
 * forwards to it. The outer class builds that subclass once in its constructor from the
 * configuration and service. It then passes each query straight through and returns the resulting
 * feed.
 */
using Google.GData.Client;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google
{
    public class GmailBaseIntegrationTestsWrapper
    {
        private GmailBaseIntegrationTestsWrapperI _wrapper;

        public GmailBaseIntegrationTestsWrapper(Configuration configuration, IGMailService service)
        {
            _wrapper = new GmailBaseIntegrationTestsWrapperI(configuration, service);
        }

        public AbstractFeed MakeQueryPublic(FeedQuery query)
        {
            return _wrapper.MakeQueryPublic(query);
        }

        internal sealed class GmailBaseIntegrationTestsWrapperI : GmailBaseIntegrationTests
        {
            public GmailBaseIntegrationTestsWrapperI(Configuration configuration, IGMailService service) : base(configuration)
            {
                // The service is attached during construction, before any MakeQueryPublic call can
                // reach MakeQuery.
                AttachService(service);
            }

            public AbstractFeed MakeQueryPublic(FeedQuery query)
            {
                return MakeQuery(query);
            }
        }
    }
}
