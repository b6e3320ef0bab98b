/*
 * Tells the client whether a newer release exists by downloading a plain-text version string and
 * comparing it with the running application's version. Any failure in fetching or parsing that
 * string is logged, recorded through the audit manager and surfaced as a BadRequestException, so
 * the info call fails rather than reporting that no update exists.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;

using Microsoft.Extensions.Logging;

using ObbeNo.Domain.Interfaces;

using RestSharp;

namespace MelveVia.Web.API.Helpers.ControllerHelpers;

public class ApplicationHelper : IApplicationHelper
{
    private readonly ILogger<ApplicationHelper> _logger;
    private readonly IAuditManager _auditManager;

    public ApplicationHelper(ILogger<ApplicationHelper> logger, IAuditManager auditManager)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _auditManager = auditManager ?? throw new ArgumentNullException(nameof(auditManager));
    }

    public ApplicationInfoResponse GetApplicationInfoModel()
    {
        ApplicationInfoResponse appInformation = new();

        var latestVersion = GetLatestReleasedVersion();

        // System.Version compares component by component as numbers, so a running 2.3 against a
        // published 2.10 gives true because 3 < 10.
        appInformation.IsNewVersionAvailable = VersionHelper.GetAppVersion() < latestVersion;

        return appInformation;
    }

    private Version GetLatestReleasedVersion()
    {
        try
        {
            RestClientOptions options = new("http://download.obbeno.tools/MelveVia/version.txt")
            {
                UserAgent = VersionHelper.GetUserAgent()
            };
            var restClient = RestClientFactory.CreateRestClient(options);

            // No resource is appended, so the base URL given in the options is requested as is.
            var request = new RestRequest(string.Empty, Method.Get);

            var response = restClient.Execute(request);

            _logger.LogDebug("LatestReleasedVersionResponse: StatusCode [{responseStatusCode}], Content [{responseContent}]", response.StatusCode, response.Content);

            // Success hinges on the body parsing as a Version, and the status code is only logged.
            // A null, empty or malformed body throws into the catch below.
            return new Version(response.Content);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error GetVersionInfo Message [{exceptionMessage}]", ex.Message);
            _auditManager.AuditError("AppInfo - Release", ex);
            throw new BadRequestException("App.Error.SomethingWentWrongMigrationDetails");
        }
    }
}
