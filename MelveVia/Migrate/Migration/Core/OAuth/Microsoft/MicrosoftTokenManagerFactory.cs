/*
 * Creates MicrosoftTokenManager instances that all share one injected IOAuthTokenGenerator, while
 * each call supplies its own configuration and Graph token provider. Both arguments are checked
 * for null first, and the configuration passed in fixes the new manager's mode.
 */
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.OAuth.MicrosoftGraph;

namespace MelveVia.Migrate.Migration.Core.OAuth.Microsoft
{
    public class MicrosoftTokenManagerFactory : IMicrosoftTokenManagerFactory
    {
        private readonly IOAuthTokenGenerator _oAuthTokenGenerator;

        public MicrosoftTokenManagerFactory(IOAuthTokenGenerator oAuthTokenGenerator)
        {
            _oAuthTokenGenerator = oAuthTokenGenerator ?? throw new ArgumentNullException(nameof(oAuthTokenGenerator));
        }

        public IMicrosoftTokenManager CreateTokenManager(Configuration configuration,
            IMicrosoftGraphTokenProvider microsoftGraphTokenProvider)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(microsoftGraphTokenProvider, nameof(microsoftGraphTokenProvider));
            return new MicrosoftTokenManager(configuration, _oAuthTokenGenerator, microsoftGraphTokenProvider);
        }
    }
}
