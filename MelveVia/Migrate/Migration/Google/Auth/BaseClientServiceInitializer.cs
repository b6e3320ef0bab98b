/*
 * Builds the settings for a Google API client service. Both arguments are checked first. The
 * service-account arguments then become the credential that initializes HTTP calls, with the given
 * application name, exponential back-off applied only to exceptions, and gzip turned off.
 */
using Google.Apis.Http;
using Google.Apis.Services;
using NLog;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Google.Auth;

namespace MelveVia.Migrate.Migration.Google.Auth;

public class BaseClientServiceInitializer : MelveVia.Migrate.Migration.Google.Auth.IBaseClientServiceInitializer {
    private static Logger logger = LogManager.GetLogger("BaseClientServiceInitializer");

    public BaseClientService.Initializer GetInitializer(ServiceAccountCredentialArguments arguments, string applicationName)
    {
        // The empty application name is checked before the null arguments, so a call with both
        // problems reports the name.
        ThrowIf.Argument.IsEmpty(applicationName, nameof(applicationName));
        ThrowIf.Argument.IsNull(arguments, nameof(arguments));

        return new BaseClientService.Initializer {
                   HttpClientInitializer = new ServiceAccountCredential2(arguments),
                   ApplicationName = applicationName,
                   DefaultExponentialBackOffPolicy = ExponentialBackOffPolicy.Exception,
                   GZipEnabled = false
               };
    }
}
