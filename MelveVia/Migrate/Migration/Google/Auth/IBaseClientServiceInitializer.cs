/*
 * Builds a Google API client initializer from service account arguments and an application name.
 */
using Google.Apis.Services;

namespace MelveVia.Migrate.Migration.Google.Auth;

public interface IBaseClientServiceInitializer
{
    BaseClientService.Initializer GetInitializer(ServiceAccountCredentialArguments arguments, string applicationName);
}
