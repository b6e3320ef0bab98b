/*
 * Checks and consumes migration licenses against a remote license tracker. GetLicenseData reads
 * the license data for a key, and CheckLicenseStateAndThrow and GetLicenseState turn it into a
 * LicenseState from the export/import platform pair and the expiration status.
 * UserMigrationStarting consumes a user license. PostDataToDispatcher sends a user license request
 * over REST and maps failures to exceptions. One static lock serializes the public entry points
 * across all instances; because C# locks are reentrant, the nested GetLicenseData call inside
 * CheckLicenseStateAndThrow does not deadlock.
 */
using System.Net;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core.LicenseV2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using NLog;
using RestSharp;

namespace MelveVia.Migrate.Migration.Core;

public partial class ServerLicenseVerifier(ICacheProvider cacheProvider) : IServerLicenseVerifier
{
    /// <summary>
    /// These are paths relative to the tracker base address. PostDataToDispatcher posts to the same
    /// path as TrackerUserEndpoint, but as a literal string.
    /// </summary>
    public const string TrackerStatsEndpoint = "v2/stat";
    public const string TrackerUserEndpoint = "v2/userlic";
    public const string DataEndpoint = "v2/data";
    public const string StartDataEndpoint = "v2/startdata";
    private static readonly Logger Logger = LogManager.GetLogger("Vault::ServerLicenseVerifier");
    /// <summary>
    /// Static, so this lock is shared by every instance of the verifier, not held per object.
    /// </summary>
    private static readonly object Sync = new();
    /// <summary>
    /// A null provider fails at construction rather than on first use.
    /// </summary>
    private readonly ICacheProvider _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));

    public DomainLicenseData? GetLicenseData(string key)
    {
        lock (Sync)
        {
            return GetLicenseDataFromDispatcher(key);
        }
    }

    public void CheckLicenseStateAndThrow(Configuration configuration, string key)
    {
        lock (Sync)
        {
            // Fills the cache first so the lookup below can find data. If the lookup still returns
            // null, the job fails without retry.
            EnsureLicenseDataCached(configuration, key);
            DomainLicenseData? licenseData = GetLicenseData(key);
            if (licenseData == null)
            {
                var message = $"Missing data from migration server for license domain {configuration.SubscriberDomain}.";
                // Keys ending in "le" get a setup-in-progress message instead of the missing-data
                // one. Both cases throw NonRetryableException.
                if (key.EndsWith("le"))
                {
                    message = "Your license is still being set up. Please try again in a few minutes.";
                }
                throw new NonRetryableException(message);
            }

            // Reads the license data a second time through GetLicenseData, which re-enters Sync on
            // the same thread.
            LicenseState state = GetLicenseState(key, configuration.SubscriberDomain, configuration.MigrationPlatformExport, configuration.MigrationPlatformImport);

            switch (state)
            {
                case LicenseState.UNLICENSED_PLATFORM:
                    throw new LicenseException($"Your license does not allow migrations to and from {configuration.MigrationPlatformExport} and {configuration.MigrationPlatformImport}.");
                case LicenseState.LICENSE_EXPIRED:
                    throw new LicenseException("Your MigrationWiz license has expired and overage usage is not enabled.");
                // VALID and any other state let the migration continue.
                default:
                    return;
            }
        }
    }

    public LicenseState GetLicenseState(string key, string domain, MigrationPlatformExport exportPlatform, MigrationPlatformImport importPlatform)
    {
        // Missing data is treated as VALID here. Only CheckLicenseStateAndThrow turns missing data
        // into an error.
        DomainLicenseData? licenseData = GetLicenseData(key);
        if (licenseData != null)
        {
            // Compares the enum names with the stored Source and Destination strings using
            // ordinal, case-sensitive equality, so a spelling or casing difference means no match.
            PlatformData? migrationData = licenseData.Platforms.Find(f => f.Source == exportPlatform.ToString() && f.Destination == importPlatform.ToString());
            if (migrationData == null)
            {
                return LicenseState.UNLICENSED_PLATFORM;
            }

            // The platform check runs first, so an expired license with an unlisted platform pair
            // reports UNLICENSED_PLATFORM.
            if (licenseData.ExpirationStatus == AccountBalance.Expired || licenseData.ExpirationStatus == AccountBalance.ExpiredTrial)
            {
                return LicenseState.LICENSE_EXPIRED;
            }
        }

        return LicenseState.VALID;
    }

    public void UserMigrationStarting(Configuration configuration, string userId, string stableId, UserType exportType, UserType importType)
    {
        lock (Sync)
        {
            // Runs under Sync, so concurrent user starts consume licenses one at a time.
            ConsumeUserLicense(configuration, userId, stableId);
        }
    }

    private void PostDataToDispatcher(UserLicArg userLicArg)
    {
        // The base address comes from CommonGlobals.LICENSE_TRACKER, and the 60000 ms timeout
        // bounds each call.
        IRestClient tracker = RestClientFactory.CreateRestClient(new RestClientOptions(CommonGlobals.LICENSE_TRACKER!)
        {
            UserAgent = VersionHelper.GetUserAgent(),
            Timeout = TimeSpan.FromMilliseconds(60000)
        });
        RestRequest request = new("v2/userlic", Method.Post);
        // The body is the argument serialized with camelCase property names and sent as text/json.
        request.AddParameter("text/json",
            JsonConvert.SerializeObject(
                userLicArg,
                new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                }),
            ParameterType.RequestBody);
        RestResponse response = tracker.Execute(request);
        if (response.StatusCode == HttpStatusCode.OK)
        {
            try
            {
                // A 200 response whose body does not parse as a JSON object becomes a
                // NonRetryableException carrying the parse error message.
                ReadConsumeUserResponse(response.Content);
            }
            catch (Exception ex)
            {
                throw new NonRetryableException(ex.Message);
            }

            return;
        }

        // Other statuses throw ApplicationException with the HTTP status description. When that
        // description is empty, the client's error message is used instead.
        var failureMessage = response.StatusDescription;
        if (string.IsNullOrEmpty(failureMessage))
        {
            failureMessage = response.ErrorMessage;
        }

        throw new ApplicationException(failureMessage);
    }

    /// <summary>
    /// Only checks that the content parses as a JSON object; the parsed value is discarded.
    /// </summary>
    private void ReadConsumeUserResponse(string jsonResponse) => _ = JObject.Parse(jsonResponse);

    /// <summary>
    /// Maps a tracker error code to a CommonStrings message and throws LicenseException. Codes not
    /// listed pass the server's own errorMessage through as the exception text.
    /// </summary>
    private void ThrowApplicableException(string code, string errorMessage)
    {
        var shouldThrowLicException = false;
        var message = string.Empty;
        switch (code)
        {
            case LicenseConsumptionErrors.InvalidLicense:
                shouldThrowLicException = true;
                message = CommonStrings.LicenseActivationErrorWarning;
                break;
            case LicenseConsumptionErrors.ExpiredLicense:
                shouldThrowLicException = true;
                message = CommonStrings.LicenseExpiredErrorWarning;
                break;
            case LicenseConsumptionErrors.InvalidPlatform:
                shouldThrowLicException = true;
                message = CommonStrings.LicenseInvalidPlatformError;
                break;
            case LicenseConsumptionErrors.MigrationQuotaReached:
                shouldThrowLicException = true;
                message = CommonStrings.UsageLimitReached;
                break;
            case LicenseConsumptionErrors.ExceededLicense:
                shouldThrowLicException = true;
                message = CommonStrings.LicenseExceededLicense;
                break;
            case LicenseConsumptionErrors.DeleteNotAllowed:
                shouldThrowLicException = true;
                message = CommonStrings.DeleteMigrationsNotAllowed;
                break;
            case LicenseConsumptionErrors.ConfigurationNotForShare:
                shouldThrowLicException = true;
                message = CommonStrings.LicenseInvalidMigrationTypeError;
                break;
            case LicenseConsumptionErrors.QueryMaxDurationReached:
                shouldThrowLicException = true;
                message = CommonStrings.QueryMaxDurationReached;
                break;
            case LicenseConsumptionErrors.DuplicateTransfer:
                shouldThrowLicException = true;
                message = CommonStrings.DUPLICATE_TRANSFER_DETECTION;
                break;
            default:
                shouldThrowLicException = true;
                message = errorMessage;
                break;
        }

        if (!shouldThrowLicException)
        {
            return;
        }

        throw new LicenseException(message);
    }

    /// <summary>
    /// Decides from the object types whether a user migration consumes a license. For example,
    /// OneDrive to Individual gives true, OneDrive to User gives false, Group to Group gives false,
    /// and any export type not listed gives true.
    /// </summary>
    public static bool ShouldConsumeLicenseForUserMigration(UserType exportObjectType, UserType importObjectType)
    {
        return exportObjectType switch
        {
            UserType.User or UserType.TeamSite or UserType.TeamDrive => true,
            UserType.OneDrive => importObjectType == UserType.OneDrive || importObjectType == UserType.Individual,
            UserType.GoogleSpace => importObjectType == UserType.GoogleSpace,
            UserType.UnifiedGroup or UserType.MicrosoftTeam => importObjectType is UserType.GoogleSpace or UserType.UnifiedGroup or UserType.MicrosoftTeam,
            UserType.Group => importObjectType != UserType.Group,
            _ => true
        };
    }

    /// <summary>
    /// User, TeamSite and TeamDrive imports always qualify. GoogleSpace imports qualify only from
    /// GoogleSpace or MicrosoftTeam. UnifiedGroup, MicrosoftTeam and Group imports qualify unless
    /// the export is a Group.
    /// </summary>
    private static bool IsLicensableUserTypeCombination(UserType exportObjectType, UserType importObjectType)
    {
        if (importObjectType is UserType.User or UserType.TeamSite or UserType.TeamDrive)
        {
            return true;
        }

        if (exportObjectType == UserType.GoogleSpace && importObjectType == UserType.GoogleSpace)
        {
            return true;
        }

        if (exportObjectType == UserType.MicrosoftTeam && importObjectType == UserType.GoogleSpace)
        {
            return true;
        }

        if (importObjectType is UserType.UnifiedGroup or UserType.MicrosoftTeam && exportObjectType != UserType.Group)
        {
            return true;
        }

        return importObjectType == UserType.Group && exportObjectType != UserType.Group;
    }

    /// <summary>
    /// Writes the response status code, description and any error message at Trace level, tagged
    /// with the completion percentage.
    /// </summary>
    private static void LogRestResponse(RestResponse<DomainLicenseData>? response, int completionPercent)
    {
        if (response == null)
        {
            Logger.Trace($"Dispatcher rest response for \"{completionPercent}\" percent completion is null.");
            return;
        }

        Logger.Trace($"Dispatcher rest response for \"{completionPercent}\" percent completion had status code: {response.StatusCode}");
        Logger.Trace($"Description of dispatcher rest response: {response.StatusDescription}");
        if (!string.IsNullOrEmpty(response.ErrorMessage))
        {
            Logger.Trace($"Dispatcher rest response error message: {response.ErrorMessage}");
        }
    }
}
