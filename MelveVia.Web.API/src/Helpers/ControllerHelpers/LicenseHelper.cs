/*
 * Builds license status responses for the web API and runs a plain yes/no license check for
 * environment scans. GetLicense and UpdateProjectLicense use the current customer's first project
 * connection overview to find the destination connection's domain and platform. Those values and
 * the license go to CreateLicenseInfoResponse, which asks the validator for status and message,
 * flags trial or demo licenses and copies domain and platform data. CheckLicense does the same
 * with domain and platform taken from the request. Request-facing methods turn unexpected errors
 * into BadRequestException("FileInvalid"), while EnvironmentScanLicenseCheck catches errors inside
 * its try block and returns false.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.LicenseV2;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using Microsoft.Extensions.Logging;
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.License;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Common.User;
using IConfigurationProvider = ObbeNo.Domain.Interfaces.IConfigurationProvider;

namespace MelveVia.Web.API.Helpers.ControllerHelpers
{
    public class LicenseHelper : ILicenseHelper
    {
        private readonly ILogger<LicenseHelper> _logger;
        private readonly IConfigurationProvider _configProvider;
        private readonly ILicenseManager _licenseManager;
        private readonly ILicenseValidator _licenseValidator;
        private readonly IProjectConnectionRepository _projectConnRepo;
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly IPlatformConnectionRepository _platformConnRepo;
        private readonly IWebEventsToBrowser _eventsToBrowser;

        public LicenseHelper(ILogger<LicenseHelper> logger, IConfigurationProvider configProvider, ILicenseManager licenseManager, ILicenseValidator licenseValidator, IProjectConnectionRepository projectConnRepo, IUserInfoProvider userInfoProvider, IPlatformConnectionRepository platformConnRepo, IWebEventsToBrowser eventsToBrowser)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _configProvider = configProvider ?? throw new ArgumentNullException(nameof(configProvider));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
            _licenseValidator = licenseValidator ?? throw new ArgumentNullException(nameof(licenseValidator));
            _projectConnRepo = projectConnRepo ?? throw new ArgumentNullException(nameof(projectConnRepo));
            _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
            _platformConnRepo = platformConnRepo ?? throw new ArgumentNullException(nameof(platformConnRepo));
            _eventsToBrowser = eventsToBrowser ?? throw new ArgumentNullException(nameof(eventsToBrowser));
        }

        /// <summary>
        /// Reports the stored license of a project, checked against the domain and platform of the
        /// project's destination connection.
        /// </summary>
        public LicenseInfoResponse GetLicense(Guid projectId)
        {
            ThrowIf.Argument.IsEmpty(projectId, nameof(projectId));

            try
            {
                // Get license info
                var license = _licenseManager.GetLicenseInfo(projectId, false).Value;

                // Use basic project overview data since we don't care about batch data here
                var userId = _userInfoProvider.CurrentUser.UserContext.CustomerId;
                var projConnOverview = _projectConnRepo.GetProjectConnectionOverviewData(projectId, userId);

                if (projConnOverview != null && projConnOverview.Count() > 0)
                {
                    // Only the first overview entry is used. If GetById returns null, reading
                    // Domain throws, and the general catch below reports "FileInvalid".
                    var destConn = _platformConnRepo.GetById(projConnOverview.First().DestinationConnectionId);

                    // The source platform is passed as null, so trial detection in
                    // SetIfTrialLicense matches on destination alone.
                    var licenseResponse = CreateLicenseInfoResponse(destConn.Domain, null, (MigrationPlatformImport)destConn.Platform, license);

                    return licenseResponse;
                }
                else
                {
                    _logger.LogError("ConnectionOverviewNotFound");

                    throw new BadRequestException("ConnectionOverviewNotFound");
                }
            }
            catch (BadRequestException)
            {
                // Rethrowing as-is keeps the "ConnectionOverviewNotFound" message; otherwise the
                // general catch would replace it with "FileInvalid".
                throw;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, exception.Message);

                throw new BadRequestException("FileInvalid");
            }
        }

        /// <summary>
        /// Checks a key that is not yet stored against the domain and destination platform supplied
        /// in the request.
        /// </summary>
        public LicenseInfoResponse CheckLicense(LicenseCheckRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));

            LicenseInfoResponse licRes;

            // CheckRequestFields returns true when the request is incomplete, which yields an
            // Undefined response instead of an exception.
            if (CheckRequestFields(request))
            {
                licRes = new LicenseInfoResponse()
                {
                    State = LicenseStatus.Undefined,
                    LicenseMessage = "Invalid License Info Request"
                };

                return licRes;
            }

            ActionResult<LicenseInfo> licenseResult;
            try
            {
                licenseResult = _licenseManager.CheckLicense(request.Key);

                // DestinationPlatform.Value cannot throw here, because requests without a value
                // were already rejected above.
                licRes = CreateLicenseInfoResponse(request.Domain, null, request.DestinationPlatform.Value, licenseResult.Value);

                // For a key valid on another domain, the response keeps state and message but
                // drops that license's domain and platform details.
                if (licRes.State == LicenseStatus.WrongDomain)
                {
                    licRes.Data = null;
                    licRes.DomainInfo = null;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Invalid License Info request");

                throw new BadRequestException("FileInvalid");
            }

            return licRes;
        }

        /// <summary>
        /// Applies a new key to a project, then builds the response from the destination connection
        /// and notifies the browser of the outcome.
        /// </summary>
        public LicenseUpdateResponse UpdateProjectLicense(ProjectLicenseUpdateRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));

            try
            {
                LicenseUpdateResponse result;

                // The update call runs before the overview lookup, so a missing overview still
                // produces an error after UpdateLicense has been invoked.
                var licenseResult = _licenseManager.UpdateLicense(request.ProjectId, request.Key);

                // Use basic project overview data since we don't care about batch data here
                var userId = _userInfoProvider.CurrentUser.UserContext.CustomerId;
                var projConnOverview = _projectConnRepo.GetProjectConnectionOverviewData(request.ProjectId, userId);

                if (projConnOverview != null && projConnOverview.Count() > 0)
                {
                    var destConn = _platformConnRepo.GetById(projConnOverview.First().DestinationConnectionId);

                    var licenseInfoResponse = CreateLicenseInfoResponse(destConn.Domain, null, (MigrationPlatformImport)destConn.Platform, licenseResult.LicenseInfo);

                    result = new LicenseUpdateResponse()
                    {
                        Message = licenseResult.Message,
                        LicenseInfo = licenseInfoResponse
                    };

                    // Only state Out sends true with the license message; every other state,
                    // including a null LicenseInfo, sends false with an empty message.
                    if (result.LicenseInfo != null && result.LicenseInfo.State == LicenseStatus.Out)
                    {
                        _eventsToBrowser.OnLicenseApplied(true, licenseInfoResponse.LicenseMessage);
                    }
                    else
                    {
                        _eventsToBrowser.OnLicenseApplied(false, string.Empty);
                    }

                    // Remove the data for WrongDomain state license
                    if (licenseInfoResponse.State == LicenseStatus.WrongDomain && result.LicenseInfo != null)
                    {
                        result.LicenseInfo.Data = null;
                        result.LicenseInfo.DomainInfo = null;
                    }
                    
                    return result;
                }
                else
                {
                    // The browser gets a false notification before the error, matching the non-Out
                    // path above.
                    _eventsToBrowser.OnLicenseApplied(false, string.Empty);

                    throw new BadRequestException("ConnectionOverviewNotFound");
                }
            }
            catch (BadRequestException)
            {
                throw;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Invalid License Info request");

                throw new BadRequestException("FileInvalid");
            }
        }

        /// <summary>
        /// Used for basic license check from the main flow. All exceptions are handled inside this method.
        /// Thus this method is 'quite' safe to be called in the main flow.
        /// </summary>
        public bool EnvironmentScanLicenseCheck(Guid projectId, Guid configurationId, out bool isTrial)
        {
            ThrowIf.Argument.IsEmpty(projectId, nameof(projectId));
            ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));

            // Set before the try block so the out value is false on every early return and on any
            // caught exception.
            isTrial = false;

            try
            {
                var findLicResult = _licenseManager.GetLicenseInfo(projectId, false);

                if (!findLicResult.Success)
                {
                    return false;
                }

                var config = _configProvider.GetConfiguration(configurationId, false);
                // The map indexers throw KeyNotFoundException for unmapped platforms; the catch
                // below turns that into a false result.
                var source = PlatformDataConstants.ExportPlatformMap[config.MigrationPlatform];
                var destination = PlatformDataConstants.ImportPlatformMap[config.MigrationPlatformImport];

                var currLic = findLicResult.Value;

                // The comparison ignores case, e.g. "Example.org" matches "example.org". A missing
                // DomainLicense compares as null and later yields no platform data.
                if (!string.Equals(currLic.DomainLicense?.Domain, config.ImportDomain, StringComparison.InvariantCultureIgnoreCase))
                {
                    _logger.LogDebug("Domain from project [{projDomain}] does not match the destination domaint [{destDomain}]", currLic.DomainLicense?.Domain, config.ImportDomain);

                    return false;
                }

                // Only the first entry with this exact source and destination pair is checked.
                var platformLicenseData = currLic.DomainLicense?.Platforms?.Find(x => x.Source == source && x.Destination == destination);

                if (platformLicenseData == null)
                {
                    _logger.LogDebug("There is no platform license data to check");

                    return false;
                }

                // Controller needs to know the type of license
                isTrial = platformLicenseData.LicenseType == LicenseType.Trial || platformLicenseData.LicenseType == LicenseType.Demo;

                // Perform straightforward time check - if expiry time is still valid license is ok
                var expiryDate = new DateTime(platformLicenseData.ExpiryTicks, DateTimeKind.Utc);

                // The comparison is strict, so a check at exactly the expiry instant fails,
                // consistent with IsExpired in CreatePlatformInfo.
                return DateTime.UtcNow < expiryDate;
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "License check - unexpected server error");

                return false;
            }
        }

        /// <summary>
        /// Builds the API response for a license: state and message come from the validator, the
        /// trial flag from the platform entries, and Data/DomainInfo from DomainLicense when
        /// present.
        /// </summary>
        private LicenseInfoResponse CreateLicenseInfoResponse(string destinationPlatformDomain, MigrationPlatformExport? sourcePlatform, MigrationPlatformImport destinationPlatform, LicenseInfo license)
        {
            var licRes = new LicenseInfoResponse()
            {
                DomainName = destinationPlatformDomain,
                DestinationPlatform = destinationPlatform
            };

            // A missing license or empty key skips validation entirely, leaving Key, Data,
            // DomainInfo and Trial unset.
            if (license == null || string.IsNullOrEmpty(license.Key))
            {
                licRes.LicenseMessage = "No license present";
                licRes.State = LicenseStatus.Undefined;
            }
            else
            {
                licRes.Key = license.Key;

                var result = _licenseValidator.CheckLicense(destinationPlatformDomain, sourcePlatform, destinationPlatform, license);

                licRes.State = result.Status;
                licRes.LicenseMessage = result.Message;

                SetIfTrialLicense(ref licRes, license, sourcePlatform, destinationPlatform);

                if (license.DomainLicense != null)
                {
                    // Platform entries are listed latest expiry first.
                    licRes.Data = new LicenseDomainInfoDto()
                    {
                        Domain = license.DomainLicense.Domain,
                        MaxCount = license.DomainLicense.MaxCount,
                        UsedCount = license.DomainLicense.UsedCount,
                        Platforms = license.DomainLicense.Platforms.Select(x => CreatePlatformInfo(x)).OrderByDescending(x => x.Expiry).ToList()
                    };

                    // For domain "example.org" with 3 of 10 used, this gives "License Domain
                    // example.org(3/10)".
                    licRes.DomainInfo = $"License Domain {license.DomainLicense.Domain}({license.DomainLicense.UsedCount}/{license.DomainLicense.MaxCount})";
                }
            }

            return licRes;
        }

        /// <summary>
        /// Sets Trial when the matched platform entry is of type Trial or Demo; with no match the
        /// type is Undefined and Trial is false.
        /// </summary>
        private void SetIfTrialLicense(ref LicenseInfoResponse licRes, LicenseInfo licInfo, MigrationPlatformExport? sourcePlatform, MigrationPlatformImport destPlatform)
        {
            // For explicit platform check if it is trial one.
            LicenseType licenseType;

            // A null or UNKNOWN source falls through to the destination-only search in the else
            // branch.
            if (sourcePlatform.HasValue && sourcePlatform.Value != MigrationPlatformExport.UNKNOWN)
            {
                var currSourcePlatform = PlatformDataConstants.ExportPlatformMap[sourcePlatform.Value];
                var currDestPlatform = PlatformDataConstants.ImportPlatformMap[destPlatform];

                licenseType = licInfo.DomainLicense?.Platforms?.FirstOrDefault(x => x.Source == currSourcePlatform && x.Destination == currDestPlatform)?.LicenseType ?? LicenseType.Undefined;
                
                licRes.Trial = (licenseType == LicenseType.Trial || licenseType == LicenseType.Demo);
            }
            else
            {
                // For undefined source platform check for any active trial license to the same destination
                // Just search if we have a trial license to the same destination...
                var currDestPlatform = PlatformDataConstants.ImportPlatformMap[destPlatform];

                // The first entry with the same destination decides, regardless of its source
                // platform or expiry.
                licenseType = licInfo.DomainLicense?.Platforms?.FirstOrDefault(x => x.Destination == currDestPlatform)?.LicenseType ?? LicenseType.Undefined;

                licRes.Trial = (licenseType == LicenseType.Trial || licenseType == LicenseType.Demo);
            }
        }

        /// <summary>
        /// Translates a stored platform key for display, falling back to "ashtml" for any key not
        /// in the map.
        /// </summary>
        private string GetServerPlatform(string platform)
        {
            if (!PlatformDataConstants.ServerPlatformMap.ContainsKey(platform))
            {
                return "ashtml";
            }

            return PlatformDataConstants.ServerPlatformMap[platform];
        }

        private bool CheckRequestFields(LicenseCheckRequest request)
        {
            // Key and Domain count as missing when null, empty or whitespace only.
            if (request == null || string.IsNullOrWhiteSpace(request.Key) || string.IsNullOrWhiteSpace(request.Domain) || !request.DestinationPlatform.HasValue)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Converts a stored platform entry into its display form; Expiry comes from UTC ticks, and
        /// IsExpired is true at or after that instant.
        /// </summary>
        private LicensePlatformInfoDto CreatePlatformInfo(PlatformData platform)
        {
            var expiryDate = new DateTime(platform.ExpiryTicks, DateTimeKind.Utc);

            var platformInfo = new LicensePlatformInfoDto()
            {
                Destination = GetServerPlatform(platform.Destination),
                Source = GetServerPlatform(platform.Source),
                Expiry = expiryDate,
                IsExpired = expiryDate <= DateTime.UtcNow,
                LicenseType = platform.LicenseType
            };

            // Append details if required
            if ("Other".Equals(platform.DetailSource))
            {
                // The match is case-sensitive, e.g. a source shown as "ashtml" with DetailSource
                // "Other" becomes "ashtml/Other".
                platformInfo.Source += "/Other";
            }

            if ("Other".Equals(platform.DetailDestination))
            {
                platformInfo.Destination += "/Other";
            }

            return platformInfo;
        }
    }
}
