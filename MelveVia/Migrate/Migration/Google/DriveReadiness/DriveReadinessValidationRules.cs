/*
 * Runs readiness checks for a Google-to-Google Drive migration. Each check returns a
 * BaseValidateResult with Success, Status, Message and, on trouble, Warnings, and most write
 * flagged items to a results CSV through WriteResultsFile. The sharing-policy comparison reads
 * external_sharing policies from the Cloud Identity Policy API for the source (export = true) and
 * the destination (export = false). For a side where the API returns nothing, it falls back to the
 * Drive v2 About.DomainSharingPolicy, sorts failures into PolicyFetchState outcomes and passes
 * usable records to DriveSharingPolicyComparer. Customer IDs come from the Admin Directory user
 * record, are cached per side, and are shared by the policy fetch and the gap diagnostic. The user
 * and group checks compare configured user list entries with tenant address sets, mapping
 * addresses through AsUserEmailHelper or DomainReplacer.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.MigrationReadiness;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.MaaS;
using MelveVia.Migrate.Migration.Core.MigrationReadiness;
using MelveVia.Migrate.Migration.Google.DriveReadiness;
using MelveVia.Migrate.Migration.Google;
using Google;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.CloudIdentity.v1.Data;
using Google.Apis.Drive.v2.Data;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using ObbeNo.Localization;
using SysException = System.Exception;
using AggregateException = System.AggregateException;

namespace MelveVia.Migrate.Migration.Google.DriveReadiness;

public partial class DriveReadinessValidationRules : BaseReadinessRules
{
    private static readonly Logger _logger = LogManager.GetLogger("DriveReadinessValidationRules");

    /// <summary>
    /// Builds the Drive, Cloud Identity and Directory services used below; every call passes an
    /// admin account and the same export flag that selects the side.
    /// </summary>
    private readonly GoogleServiceFactory _googleServiceFactory;
    /// <summary>
    /// Keyed by the side flag: true for the source, false for the destination. Only non-empty IDs
    /// are stored, so a failed or empty lookup is tried again on the next call.
    /// </summary>
    private readonly Dictionary<bool, string> _customerIdCache = new Dictionary<bool, string>();

    public DriveReadinessValidationRules(Configuration configuration, string resultsPath) : base(configuration, resultsPath)
    {
        _googleServiceFactory = new GoogleServiceFactory(configuration);
    }

    /// <summary>
    /// Validates that Drive external sharing is allowed for the source or destination Google domain.
    /// </summary>
    /// <param name="export">True if checking the export (source) domain, false for import (destination) domain</param>
    /// <returns>
    /// TestStatus.Success if domain sharing policies are properly configured for migration,
    /// TestStatus.Failed if sharing is disallowed and Shared Drive content may not be accessible
    /// </returns>
    /// <remarks>
    /// The check evaluates DomainSharingPolicy which can be 'allowed', 'allowedWithWarning', or 'disallowed'.
    /// </remarks>
    public BaseValidateResult CheckDriveSharing(bool export)
    {
        var validateResult = new BaseValidateResult();
        // The destination side uses GMailAdminName as its admin; the flag is also handed to the
        // factory with that account.
        var adminAccount = export ? _configuration.GoogleExportAdminName : _configuration.GMailAdminName;
        var aboutRequest = _googleServiceFactory.Drive(adminAccount, export).About.Get();
        var about = aboutRequest.ExecuteWithRetry(_configuration);

        // Only the exact, case-sensitive strings "allowed" and "allowedWithWarning" count as
        // success, so "allowedWithWarning" passes here although the normalizer below treats the
        // same values case-insensitively.
        var domainSharingPolicy = about.DomainSharingPolicy;

        // If sharing is disallowed, users will not be able to access migrated Shared Drive contents
        validateResult.Success = domainSharingPolicy.Equals("allowed") ||
                                 domainSharingPolicy.Equals("allowedWithWarning");

        validateResult.Message = validateResult.Success
            ? MigrationReadinessTests.ExternalSharing_Success
            : MigrationReadinessTests.ExternalSharing_Warning;
        // Disallowed sharing gives Failed with the ExternalSharing warning, not Error.
        validateResult.Status = validateResult.Success ? TestStatus.Success : TestStatus.Failed;

        if (!validateResult.Success)
            validateResult.Warnings = MigrationReadinessWarning.ExternalSharing;

        return validateResult;
    }

    /// <summary>
    /// Compares the Drive external sharing policies of the source and destination tenants.
    /// Falls back to the Drive v2 DomainSharingPolicy per side when the Policy API returns no external sharing policy.
    /// </summary>
    public BaseValidateResult CheckDriveSharingPolicyMismatch()
    {
        // Everything runs inside one try, so any exception the Try helpers do not absorb turns
        // into a TestStatus.Error result with the base exception message.
        try
        {
            // Each side is fetched on its own. The tuple carries the records, an error message and
            // an outcome: Data when records exist, NoData when the API sent no policies,
            // InvalidData for InvalidOperationException and PermanentFailure for any other
            // exception.
            var export = TryGetDriveSharingPolicyRecords(true);
            var import = TryGetDriveSharingPolicyRecords(false);

            // These flags record which side's records were synthesized from Drive v2; they go to
            // the comparer and decide the coarse-comparison suffix on the message.
            var exportUsedFallback = false;
            var importUsedFallback = false;

            // Only NoData triggers the fallback; a side that ended in InvalidData or
            // PermanentFailure keeps its outcome and is reported below.
            if (export.Outcome == PolicyFetchState.NoData)
            {
                _logger.Debug("Drive sharing: source Cloud Identity Policy API returned no external_sharing policy; attempting Drive v2 DomainSharingPolicy fallback (coarse, mode-only).");
                var coarse = TryGetDriveSharingFallbackRecords(true);
                if (coarse != null)
                {
                    // The fallback list always holds exactly one record, so coarse[0] is its
                    // normalized mode; the side is promoted to Data with no message.
                    export = (coarse, null, PolicyFetchState.Data);
                    exportUsedFallback = true;
                    _logger.Debug("Drive sharing: source using Drive v2 fallback, mode={Mode}.", coarse[0].ExternalSharingMode);
                }
                else
                {
                    // The outcome stays NoData with its empty record list, which is neither
                    // invalid nor usable, so it still reaches the comparer.
                    _logger.Debug("Drive sharing: source Drive v2 fallback yielded no usable value; source remains unassessable.");
                }
            }

            if (import.Outcome == PolicyFetchState.NoData)
            {
                _logger.Debug("Drive sharing: destination Cloud Identity Policy API returned no external_sharing policy; attempting Drive v2 DomainSharingPolicy fallback (coarse, mode-only).");
                var coarse = TryGetDriveSharingFallbackRecords(false);
                if (coarse != null)
                {
                    import = (coarse, null, PolicyFetchState.Data);
                    importUsedFallback = true;
                    _logger.Debug("Drive sharing: destination using Drive v2 fallback, mode={Mode}.", coarse[0].ExternalSharingMode);
                }
                else
                {
                    _logger.Debug("Drive sharing: destination Drive v2 fallback yielded no usable value; destination remains unassessable.");
                }
            }

            // InvalidData and PermanentFailure both mean the side has no usable data; NoData
            // deliberately does not, so an empty side is left for the comparer to classify.
            var exportInvalid = export.Outcome == PolicyFetchState.InvalidData || export.Outcome == PolicyFetchState.PermanentFailure;
            var importInvalid = import.Outcome == PolicyFetchState.InvalidData || import.Outcome == PolicyFetchState.PermanentFailure;

            // With both sides unusable, any PermanentFailure wins. For example, source InvalidData
            // plus destination PermanentFailure gives the API-unavailable result (Unknown status);
            // only InvalidData on both sides gives the data-error result. Both side messages are
            // joined in either case.
            if (exportInvalid && importInvalid)
            {
                if (export.Outcome == PolicyFetchState.PermanentFailure || import.Outcome == PolicyFetchState.PermanentFailure)
                {
                    return BuildApiUnavailableResult(BuildCombinedErrorDetail(export, import));
                }
                return BuildInvalidDataResult(BuildCombinedErrorDetail(export, import));
            }
            // Exactly one side is unusable. InvalidData on that side gives Error status, while
            // PermanentFailure gives Failed with the SharingPolicy warning, each naming "Source"
            // or "Destination".
            if (exportInvalid || importInvalid)
            {
                // Exactly one side has no usable data; report that side's problem.
                var badOutcome = exportInvalid ? export.Outcome : import.Outcome;
                var badSide = exportInvalid ? "Source" : "Destination";
                var badMessage = exportInvalid ? export.Message : import.Message;
                return badOutcome == PolicyFetchState.InvalidData
                    ? BuildInvalidDataResult(badSide, badMessage)
                    : BuildComparisonIncompleteResult(badSide, badMessage);
            }

            // The records here come from the Policy API or the single fallback record per side; a
            // side still at NoData contributes an empty list.
            var comparison = DriveSharingPolicyComparer.Compare(export.Records, import.Records, exportUsedFallback, importUsedFallback);
            // The no-data outcomes map to the no-policy result. The export argument picks which
            // tenant the gap diagnostic probes, and the both-sides case probes the source.
            switch (comparison.Outcome)
            {
                case PolicyComparisonOutcome.NoData:
                    return BuildNoPolicyDataResult("source and destination", export: true);
                case PolicyComparisonOutcome.NoSourceData:
                    return BuildNoPolicyDataResult("source", export: true);
                case PolicyComparisonOutcome.NoDestinationData:
                    return BuildNoPolicyDataResult("destination", export: false);
                default:
                    // Empty unless a fallback was used; it is appended to both the mismatch and
                    // the success messages.
                    var coarseSuffix = BuildCoarseComparisonSuffix(exportUsedFallback, importUsedFallback);
                    if (comparison.Mismatches.Count > 0)
                    {
                        // The mismatch CSV is written before the failed result is returned, and
                        // the mismatch count is formatted into the summary.
                        WriteDriveSharingMismatchesFile(comparison.Mismatches);
                        return new BaseValidateResult
                        {
                            Success = false,
                            Status = TestStatus.Failed,
                            Warnings = MigrationReadinessWarning.SharingPolicy,
                            Message = string.Format(MigrationReadinessTests.SharingPolicy_MismatchSummary, comparison.Mismatches.Count) + coarseSuffix,
                        };
                    }
                    return new BaseValidateResult
                    {
                        Success = true,
                        Status = TestStatus.Success,
                        Message = MigrationReadinessTests.SharingPolicy_Success + coarseSuffix,
                    };
            }
        }
        catch (SysException ex)
        {
            _logger.Error(ex, "Unexpected error during Drive sharing policy comparison");
            return new BaseValidateResult
            {
                Success = false,
                Status = TestStatus.Error,
                Message = $"Drive sharing policy check failed unexpectedly: {ex.GetBaseException().Message}"
            };
        }
    }

    /// <summary>
    /// Example: fallback on the source only gives "source", on both sides "source and destination",
    /// and on neither an empty string with no lookup of the localized format.
    /// </summary>
    private static string BuildCoarseComparisonSuffix(bool exportUsedFallback, bool importUsedFallback)
    {
        if (!exportUsedFallback && !importUsedFallback)
            return string.Empty;
        var side = exportUsedFallback && importUsedFallback
            ? "source and destination"
            : exportUsedFallback ? "source" : "destination";
        return string.Format(MigrationReadinessTests.SharingPolicy_CoarseComparisonSuffix, side);
    }

    /// <summary>
    /// Per-side fallback to Drive v2 Drive.About.DomainSharingPolicy when the Cloud Identity
    /// Policy API returns no external_sharing records. Returns a synthesized fallback record
    /// when DomainSharingPolicy is present, otherwise null.
    /// </summary>
    private List<DriveSharingPolicyRecord>? TryGetDriveSharingFallbackRecords(bool export)
    {
        // A null mode means the About call failed or reported no policy, and the caller then
        // leaves the side at NoData.
        var mode = TryGetDriveSharingFallbackMode(export);
        if (mode == null)
        {
            return null;
        }
        // Org unit and query are placeholder labels rather than real policy keys. The two booleans
        // are fixed to false because only the sharing mode is read on this path.
        return [new DriveSharingPolicyRecord("(tenant-wide)", "(license-limited fallback)", mode, false, false)];
    }

    /// <summary>
    /// Any exception is logged at Debug level and becomes null, so a failed fallback simply leaves
    /// the side unassessable instead of failing the check.
    /// </summary>
    private string? TryGetDriveSharingFallbackMode(bool export)
    {
        try
        {
            var adminAccount = export ? _configuration.GoogleExportAdminName : _configuration.GMailAdminName;
            var aboutRequest = _googleServiceFactory.Drive(adminAccount, export).About.Get();
            var about = aboutRequest.ExecuteWithRetry(_configuration);
            // A null About response or a null policy yields a null mode.
            return NormalizeDomainSharingPolicy(about?.DomainSharingPolicy);
        }
        catch (SysException ex)
        {
            var sideName = export ? "source" : "destination";
            _logger.Debug(ex, $"Drive v2 DomainSharingPolicy fallback failed on {sideName}");
            return null;
        }
    }

    /// <summary>
    /// Maps Drive v2 values case-insensitively onto the Policy API mode words: "disallowed" becomes
    /// DISALLOWED, and "allowed" and "allowedWithWarning" both become ALLOWED, so the warning
    /// distinction is dropped. Any other value passes through unchanged, and null stays null.
    /// </summary>
    private static string? NormalizeDomainSharingPolicy(string? domainSharingPolicy)
    {
        if (string.Equals(domainSharingPolicy, "disallowed", StringComparison.OrdinalIgnoreCase))
        {
            return "DISALLOWED";
        }
        if (string.Equals(domainSharingPolicy, "allowedWithWarning", StringComparison.OrdinalIgnoreCase)
            || string.Equals(domainSharingPolicy, "allowed", StringComparison.OrdinalIgnoreCase))
        {
            return "ALLOWED";
        }
        return domainSharingPolicy;
    }

    /// <summary>
    /// Result for a comparison that lacks external sharing policy data on one or both sides.
    /// </summary>
    private BaseValidateResult BuildNoPolicyDataResult(string side, bool export)
    {
        // Probes the chosen side to explain the gap; when the probe is inconclusive and returns
        // null, the generic localized detail is used.
        var detail = DescribeDriveSharingApiGap(export) ?? MigrationReadinessTests.SharingPolicy_NoPolicyFallbackDetail;
        return new BaseValidateResult
        {
            Success = false,
            Status = TestStatus.Failed,
            Warnings = MigrationReadinessWarning.SharingPolicy,
            Message = string.Format(MigrationReadinessTests.SharingPolicy_NoPolicy, side, detail),
        };
    }

    /// <summary>
    /// Describes what the Policy API returned for the customer when no external sharing
    /// policy was found. Null when the probe is inconclusive.
    /// </summary>
    private string? DescribeDriveSharingApiGap(bool export)
    {
        // A diagnostic only: any failure returns null so the caller falls back to the generic
        // detail rather than erroring.
        try
        {
            var customerId = GetCustomerId(export);
            if (string.IsNullOrEmpty(customerId))
            {
                return null;
            }

            var adminAccount = export ? _configuration.GoogleExportAdminName : _configuration.GMailAdminName;
            var policiesRequest = _googleServiceFactory.CloudIdentity(adminAccount, export).Policies.List();
            // Unlike the main fetch, the filter has only the customer, so every policy type is
            // listed to explain why external_sharing is absent.
            policiesRequest.Filter = $"customer == 'customers/{customerId}'";
            policiesRequest.PageSize = 100;

            // Case-insensitive and sorted, so repeated types collapse and the joined list in the
            // message has a stable order.
            var drivePolicyTypes = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            var totalPolicies = 0;
            ListPoliciesResponse? response;
            // Pages of up to 100 policies are read until NextPageToken is empty; a null response
            // also ends the loop because PageToken becomes null.
            do
            {
                response = policiesRequest.ExecuteWithRetry(_configuration);
                if (response?.Policies != null)
                {
                    foreach (var policy in response.Policies)
                    {
                        totalPolicies++;
                        var type = policy.Setting?.Type;
                        if (!string.IsNullOrEmpty(type)
                            && type.StartsWith("settings/drive_and_docs.", StringComparison.OrdinalIgnoreCase))
                        {
                            // Stores the type without its drive_and_docs prefix, so
                            // "settings/drive_and_docs.X" adds "X" to the list.
                            drivePolicyTypes.Add(type.Substring("settings/drive_and_docs.".Length));
                        }
                    }
                }
                policiesRequest.PageToken = response?.NextPageToken;
            } while (!string.IsNullOrEmpty(policiesRequest.PageToken));

            // Three outcomes: no policies at all, other Drive and Docs policies listed by name, or
            // only non-Drive policies with their total count.
            if (totalPolicies == 0)
            {
                return "the API returned no policies at all for this customer";
            }
            if (drivePolicyTypes.Count > 0)
            {
                return "the API returned other Drive policies for this customer ("
                       + string.Join(", ", drivePolicyTypes)
                       + ") but no external-sharing policy specifically";
            }
            return $"the API returned {totalPolicies} policy(ies) for this customer but none of the Drive and Docs sharing type";
        }
        catch (SysException ex)
        {
            _logger.Debug(ex, $"Drive sharing API gap diagnostic probe failed for export={export}");
            return null;
        }
    }

    private void WriteDriveSharingMismatchesFile(IReadOnlyList<DriveSharingMismatch> mismatches)
    {
        // One Error-severity row per mismatch. The Id joins source org unit, license condition and
        // dimension with pipes, so rows are keyed by that triple.
        var entries = mismatches
            .Select(mismatch => new ReadinessEntry()
            {
                Id = $"{mismatch.SourceOrgUnit}|{mismatch.SourceLicenseCondition}|{mismatch.Dimension}",
                IssueType = ReadinessIssueType.SharingPolicyMismatch,
                ItemType = ReadinessItemType.Policy,
                Severity = ReadinessSeverity.Error,
                Description = $"OU {mismatch.SourceOrgUnit} (license {mismatch.SourceLicenseCondition}): {mismatch.Dimension} source={mismatch.SourceValue} destinationFloor={mismatch.DestinationFloorValue}"
            })
            .ToList();

        WriteResultsFile("DriveSharingPolicyMismatches.csv", entries);
    }

    /// <summary>
    /// Throws InvalidOperationException when the customer ID cannot be resolved or when policies
    /// arrive without values, which the Try wrapper maps to InvalidData. API exceptions propagate
    /// and become PermanentFailure.
    /// </summary>
    private List<DriveSharingPolicyRecord> GetDriveSharingPolicyRecords(bool export)
    {
        var customerId = GetCustomerId(export);
        if (string.IsNullOrEmpty(customerId))
        {
            var sideName = export ? "source" : "destination";
            throw new InvalidOperationException($"Unable to resolve the Google customer ID for the {sideName} tenant. Verify the configured admin account has access.");
        }

        var adminAccount = export ? _configuration.GoogleExportAdminName : _configuration.GMailAdminName;
        var policiesRequest = _googleServiceFactory.CloudIdentity(adminAccount, export).Policies.List();
        // Restricts the listing to the external_sharing setting of this customer, so every
        // returned policy is a candidate record.
        policiesRequest.Filter = $"setting.type == 'settings/drive_and_docs.external_sharing' && customer == 'customers/{customerId}'";
        policiesRequest.PageSize = 100;

        var records = new List<DriveSharingPolicyRecord>();
        // Separates "no policies returned", which yields an empty list and so NoData, from
        // "policies returned but none usable", which throws below.
        var receivedPolicies = false;
        do
        {
            var response = policiesRequest.ExecuteWithRetry(_configuration);
            if (response?.Policies != null)
            {
                foreach (var policy in response.Policies)
                {
                    receivedPolicies = true;
                    var value = policy.Setting?.Value;
                    // A policy with no setting value is counted as received but yields no record.
                    if (value == null)
                    {
                        continue;
                    }

                    // A missing org unit or query becomes an empty string, the mode may be null,
                    // and a missing boolean member defaults to false.
                    records.Add(new DriveSharingPolicyRecord(
                        policy.PolicyQuery?.OrgUnit ?? string.Empty,
                        policy.PolicyQuery?.Query ?? string.Empty,
                        GetValueMember(value, "externalSharingMode"),
                        GetValueMemberBool(value, "allowPublishingFiles").GetValueOrDefault(),
                        GetValueMemberBool(value, "allowNonGoogleInvites").GetValueOrDefault()));
                }
            }
            policiesRequest.PageToken = response?.NextPageToken;
        } while (!string.IsNullOrEmpty(policiesRequest.PageToken));

        if (receivedPolicies && records.Count == 0)
        {
            var sideName = export ? "source" : "destination";
            throw new InvalidOperationException($"The Cloud Identity Policy API returned {sideName} policies with no usable setting value.");
        }

        return records;
    }

    private (List<DriveSharingPolicyRecord> Records, string Message, PolicyFetchState Outcome) TryGetDriveSharingPolicyRecords(bool export)
    {
        try
        {
            var records = GetDriveSharingPolicyRecords(export);
            // A successful call with an empty list is NoData; the message is null whenever records
            // are returned.
            return (records, null, records.Count > 0 ? PolicyFetchState.Data : PolicyFetchState.NoData);
        }
        catch (InvalidOperationException ex)
        {
            var sideName = export ? "source" : "destination";
            _logger.Warn(ex, $"Drive sharing policy data error on {sideName}");
            // Records are null on both failure outcomes; only the message and outcome are used
            // later.
            return (null, ex.Message, PolicyFetchState.InvalidData);
        }
        catch (SysException ex)
        {
            var sideName = export ? "source" : "destination";
            _logger.Warn(ex, $"Cloud Identity Policy API check failed on {sideName}");
            // The message for API failures is built from the exception chain so it can name the
            // token or API error and the side's service account.
            return (null, BuildCloudIdentityApiFailureDetail(ex, export), PolicyFetchState.PermanentFailure);
        }
    }

    /// <summary>
    /// Result when the Policy API is unavailable on both sides.
    /// </summary>
    private static BaseValidateResult BuildApiUnavailableResult(string detail)
    {
        // Both sides being unreachable is reported with Success true and Unknown status, not as a
        // failure; the combined detail is appended in parentheses.
        return new BaseValidateResult
        {
            Success = true,
            Status = TestStatus.Unknown,
            Message = string.Format(MigrationReadinessTests.SharingPolicy_ApiUnavailable, "Source and destination") + " (" + detail + ")",
        };
    }

    /// <summary>
    /// Result for unusable policy data on one side.
    /// </summary>
    private static BaseValidateResult BuildInvalidDataResult(string side, string detail)
    {
        return new BaseValidateResult
        {
            Success = false,
            Status = TestStatus.Error,
            Message = string.Format(MigrationReadinessTests.SharingPolicy_DataError, side, detail),
        };
    }

    /// <summary>
    /// Result for unusable policy data on both sides.
    /// </summary>
    private static BaseValidateResult BuildInvalidDataResult(string bothSides)
    {
        return new BaseValidateResult
        {
            Success = false,
            Status = TestStatus.Error,
            Message = string.Format(MigrationReadinessTests.SharingPolicy_DataError, "Source and destination", bothSides),
        };
    }

    /// <summary>
    /// Result when the Policy API could not be reached on one side.
    /// </summary>
    private static BaseValidateResult BuildComparisonIncompleteResult(string side, string detail)
    {
        // One side unreachable gives Failed with the SharingPolicy warning, unlike unusable data,
        // which gives Error.
        return new BaseValidateResult
        {
            Success = false,
            Status = TestStatus.Failed,
            Warnings = MigrationReadinessWarning.SharingPolicy,
            Message = string.Format(MigrationReadinessTests.SharingPolicy_ComparisonIncomplete, side, detail),
        };
    }

    private static string BuildCombinedErrorDetail(
        (List<DriveSharingPolicyRecord> Records, string Message, PolicyFetchState Outcome) export,
        (List<DriveSharingPolicyRecord> Records, string Message, PolicyFetchState Outcome) import)
    {
        // The source message fills the first placeholder and the destination message the second;
        // either may be null.
        return string.Format(MigrationReadinessTests.SharingPolicy_CombinedError, export.Message, import.Message);
    }

    /// <summary>
    /// Looks first for a token error, then for a GoogleApiException, and otherwise returns the base
    /// exception message. Each is searched in the flattened aggregate, then in the exception
    /// itself, then in its direct inner exception.
    /// </summary>
    private string BuildCloudIdentityApiFailureDetail(SysException exception, bool export)
    {
        _logger.Debug("Policy API exception type: {ExType}, message: {ExMessage}", exception.GetType().FullName, exception.Message);

        if (exception is AggregateException ag)
        {
            foreach (var inner in ag.Flatten().InnerExceptions)
            {
                _logger.Debug("  Inner exception type: {InnerType}, message: {InnerMessage}",
                    inner.GetType().FullName, inner.Message);
            }
        }

        var tokenException = (exception as AggregateException)?.Flatten().InnerExceptions.OfType<TokenResponseException>().FirstOrDefault()
                             ?? exception as TokenResponseException
                             ?? exception.InnerException as TokenResponseException;
        if (tokenException?.Error != null)
        {
            _logger.Debug("TokenResponseException — Error: {Error}, Description: {Desc}, Uri: {Uri}",
                tokenException.Error.Error, tokenException.Error.ErrorDescription, tokenException.Error.ErrorUri);
            // Example: Error "e" with description "d." gives "Error: e, d"; an empty description
            // leaves just "Error: e".
            var description = tokenException.Error.ErrorDescription?.TrimEnd('.');
            var detail = string.IsNullOrEmpty(description)
                ? tokenException.Error.Error
                : $"{tokenException.Error.Error}, {description}";
            return WithServiceAccount("Error: " + detail, export);
        }

        var apiException = (exception as AggregateException)?.Flatten().InnerExceptions.OfType<GoogleApiException>().FirstOrDefault()
                           ?? exception as GoogleApiException
                           ?? exception.InnerException as GoogleApiException;
        if (apiException != null)
        {
            return WithServiceAccount("Error: " + GoogleExceptionExtensions.ToDetailedMessage(apiException), export);
        }

        // Other exceptions get only the base message, without the service-account and enable-API
        // hints.
        return exception.GetBaseException().Message;
    }

    private string WithServiceAccount(string detail, bool export)
    {
        // The service account email is the side's configured one and is added only when set; the
        // enable hint is always appended.
        var serviceAccount = export
            ? _configuration.ExportGoogleServiceAccountEmail
            : _configuration.ImportGoogleServiceAccountEmail;
        if (!string.IsNullOrEmpty(serviceAccount))
        {
            detail += $". Service account: {serviceAccount}";
        }

        // The Console enable link is fixed for Cloud Identity.
        detail += ". Enable API: https://console.cloud.google.com/marketplace/product/google/cloudidentity.googleapis.com";
        return detail;
    }

    /// <summary>
    /// Reads a member of the setting.value payload as a string.
    /// </summary>
    private static string? GetValueMember(IDictionary<string, object?> value, string member)
    {
        // Returns null for an absent key or a null value; any other value is returned as its
        // ToString form, so non-string payloads still read.
        if (!value.TryGetValue(member, out var raw) || raw == null)
        {
            return null;
        }
        return raw.ToString();
    }

    /// <summary>
    /// Reads a boolean member from the intentionally loose setting.value payload.
    /// </summary>
    private static bool? GetValueMemberBool(IDictionary<string, object?> value, string member)
    {
        // An absent key gives null, which callers turn into false. A real bool is returned as is;
        // any other value is true only when its string form equals "true" ignoring case, so a null
        // value gives false.
        if (!value.TryGetValue(member, out var raw))
        {
            return null;
        }
        if (raw is bool flag)
        {
            return flag;
        }
        return string.Equals(raw?.ToString(), "true", StringComparison.OrdinalIgnoreCase);
    }

    private string? GetCustomerId(bool export)
    {
        // A cached hit avoids another Directory call; the check before the try keeps cached IDs
        // from depending on the service.
        if (_customerIdCache.TryGetValue(export, out var cached))
        {
            return cached;
        }

        try
        {
            var adminAccount = export ? _configuration.GoogleExportAdminName : _configuration.GMailAdminName;
            // The customer ID is read from the admin account's own Directory user record.
            var user = _googleServiceFactory.Directory(adminAccount, export).Users.Get(adminAccount).ExecuteWithRetry(_configuration);
            var customerId = user?.CustomerId;
            if (!string.IsNullOrEmpty(customerId))
            {
                _customerIdCache[export] = customerId;
            }
            // An empty or null ID is returned to the caller but not cached.
            return customerId;
        }
        catch (SysException ex)
        {
            // Lookup failures become null, which the policy fetch turns into InvalidData and the
            // diagnostic into an inconclusive probe.
            _logger.Warn(ex, "Failed to resolve customer ID for Policy API check");
            return null;
        }
    }

    /// <summary>
    /// Checks that all users in the export (source) tenant are present in the migration user list.
    /// Flags users that are missing from the user list.
    /// </summary>
    /// <param name="exportUsers">List of users in the export (source) tenant</param>
    /// <returns>Result with Success = true if all export users are in the user list, false otherwise</returns>
    public BaseValidateResult CheckUserList(HashSet<string> exportUsers)
    {
        var detectedItems = new List<ReadinessEntry>();
        var validateResult = new BaseValidateResult();

        // Each configured export name is turned into a full source address with ExportDomain, for
        // comparison against the tenant's user set.
        var migratedUsers = _configuration.UserConfigurations
            .Select(user => AsUserEmailHelper.ImportExportAsEmailAddress(user.ExportName, _configuration.ExportDomain, false))
            .ToList();

        // Except uses default string equality, not the HashSet's comparer, so a tenant address
        // differing only in case from its list entry counts as missing; duplicates are collapsed.
        var missingUsers = exportUsers.Except(migratedUsers);

        foreach (var missingUser in missingUsers)
        {
            detectedItems.Add(new ReadinessEntry()
            {
                Id = missingUser,
                IssueType = ReadinessIssueType.MissingUserListEntry,
                ItemType = ReadinessItemType.User,
                Severity = ReadinessSeverity.Error,
                Description = string.Format(MigrationReadinessTests.UserListCheck_Missing, missingUser)
            });
        }

        validateResult.Success = detectedItems.Count == 0;
        // The warning message reports the missing count against the total number of source users.
        validateResult.Message = validateResult.Success
            ? MigrationReadinessTests.UserListCheck_Success
            : string.Format(MigrationReadinessTests.UserListCheck_Warning, detectedItems.Count, exportUsers.Count);
        validateResult.Status = validateResult.Success ? TestStatus.Success : TestStatus.Failed;

        if (!validateResult.Success)
        {
            validateResult.Warnings = MigrationReadinessWarning.UserList;

            // The CSV is written only when something was flagged.
            WriteResultsFile("MissingUserListEntries.csv", detectedItems);
        }

        return validateResult;
    }

    /// <summary>
    /// Checks that the users in the migration are not the same user
    /// </summary>
    public BaseValidateResult CheckSameUserMigration()
    {
        var validateResult = new BaseValidateResult();
        var detectedUsers = new List<ReadinessEntry>();

        // Only entries whose export object type is User are compared; other object types are
        // skipped.
        foreach (var userConfig in _configuration.UserConfigurations.Where(uc => uc.ExportObjectType == UserType.User))
        {
            var sourceAddress = AsUserEmailHelper.ImportExportAsEmailAddress(userConfig.ExportName, _configuration.ExportDomain, false);
            var destinationAddress = AsUserEmailHelper.ImportExportAsEmailAddress(userConfig.ImportName, _configuration.ImportDomain, false);
            // Source and destination addresses are built from the export and import names with
            // their own domains and compared ignoring case; the same name and the same domain on
            // both sides flags the entry.
            if (sourceAddress.Equals(destinationAddress, StringComparison.OrdinalIgnoreCase))
            {
                detectedUsers.Add(new ReadinessEntry()
                {
                    Id = destinationAddress,
                    IssueType = ReadinessIssueType.SameUserMigration,
                    ItemType = ReadinessItemType.User,
                    Severity = ReadinessSeverity.Warning,
                    Description = string.Format(MigrationReadinessTests.UserCheckSameUser_Item, userConfig)
                });
            }
        }

        validateResult.Success = detectedUsers.Count == 0;
        validateResult.Message = validateResult.Success
            ? MigrationReadinessTests.UserCheckSameUser_Success
            : MigrationReadinessTests.UserCheckSameUser_Failed;
        validateResult.Status = validateResult.Success ? TestStatus.Success : TestStatus.Failed;

        if (!validateResult.Success)
        {
            validateResult.Warnings = MigrationReadinessWarning.SameAccount;

            WriteResultsFile("UserCheckSameAccount.csv", detectedUsers);
        }

        return validateResult;
    }

    /// <summary>
    /// Checks that every destination user in the migration user list exists in the import (destination) tenant.
    /// Flags user list entries whose destination user is not among the import users.
    /// </summary>
    /// <param name="importUsers">List of users in the import (destination) tenant</param>
    /// <returns>Result with extra users that should be removed from the user list</returns>
    public BaseValidateResult CheckExtraUserListEntries(HashSet<string> importUsers)
    {
        var detectedItems = new List<ReadinessEntry>();
        var validateResult = new BaseValidateResult();

        // Each configured import name becomes a full destination address with ImportDomain,
        // through the helper at the end of the class.
        var migratedUsers = _configuration.UserConfigurations
            .Select(AsImportUserEmailAddress)
            .ToList();

        // Find user list entries whose destination user isn't among the import users
        var extraUsers = migratedUsers.Except(importUsers);

        // Entries here are destination addresses from the list that the import set does not
        // contain, so they point at users absent from the destination.
        foreach (var extraUser in extraUsers)
        {
            detectedItems.Add(new ReadinessEntry()
            {
                Id = extraUser,
                IssueType = ReadinessIssueType.ExtraUserListEntry,
                ItemType = ReadinessItemType.User,
                Severity = ReadinessSeverity.Error,
                Description = string.Format(MigrationReadinessTests.UserListExtraCheck_Missing, extraUser)
            });
        }

        validateResult.Success = detectedItems.Count == 0;
        validateResult.Message = validateResult.Success
            ? MigrationReadinessTests.UserListExtraCheck_Success
            : string.Format(MigrationReadinessTests.UserListExtraCheck_Warning, detectedItems.Count);
        validateResult.Status = validateResult.Success ? TestStatus.Success : TestStatus.Failed;

        if (!validateResult.Success)
        {
            validateResult.Warnings = MigrationReadinessWarning.UserListExtras;
            WriteResultsFile("ExtraUserListEntries.csv", detectedItems);
        }

        return validateResult;
    }

    /// <summary>
    /// Checks that all users in the export user list exist in Google after domain replacement.
    /// Flags users that cannot be resolved to the destination tenant.
    /// </summary>
    /// <param name="exportUsers">List of users in the export (source) tenant</param>
    /// <returns>ResultEntry with missing users that would not be migrated to the destination tenant</returns>
    public BaseValidateResult CheckUsers(HashSet<string> exportUsers, HashSet<string> importUsers)
    {
        var detectedItems = new List<ReadinessEntry>();
        var validateResult = new BaseValidateResult();

        foreach (var user in exportUsers)
        {
            // The copy is rewritten in place through ref, so the original source address stays
            // available as the Id.
            var destinationUser = user;
            DomainReplacer.ReplaceDomainAddreses(ref destinationUser, DomainReplacementType.Email, _configuration);
            // Contains uses the import set's own comparer.
            if (!importUsers.Contains(destinationUser))
            {
                detectedItems.Add(new ReadinessEntry()
                {
                    Id = user,
                    IssueType = ReadinessIssueType.NoMatchingUser,
                    ItemType = ReadinessItemType.User,
                    Severity = ReadinessSeverity.Warning,
                    Description = string.Format(MigrationReadinessTests.UserCheck_Missing, user, destinationUser)
                });
            }
        }

        // Missing users are Warnings, not Errors; the message reports the missing count against
        // the total number of source users.
        validateResult.Success = detectedItems.Count == 0;
        validateResult.Message = validateResult.Success
            ? MigrationReadinessTests.UserCheck_Success
            : string.Format(MigrationReadinessTests.UserCheck_Warning, detectedItems.Count, exportUsers.Count);
        validateResult.Status = validateResult.Success ? TestStatus.Success : TestStatus.Failed;

        if (!validateResult.Success)
        {
            validateResult.Warnings = MigrationReadinessWarning.Users;

            WriteResultsFile("MissingDomainUserEntries.csv", detectedItems);
        }

        return validateResult;
    }

    /// <summary>
    /// Checks that all groups in the export group list exist in Google after domain replacement.
    /// Flags groups that cannot be resolved to the destination tenant.
    /// </summary>
    /// <param name="exportGroups">List of groups in the export (source) tenant</param>
    /// <returns>ResultEntry with missing groups that would not be migrated to the destination tenant</returns>
    public BaseValidateResult CheckGroups(Dictionary<string, HashSet<string>> exportGroups, Dictionary<string, HashSet<string>> importGroups)
    {
        var detectedItems = new List<ReadinessEntry>();
        var validateResult = new BaseValidateResult();

        // Only group addresses, the dictionary keys, are compared; the member sets are ignored.
        foreach (var group in exportGroups.Keys)
        {
            var destinationGroup = group;
            DomainReplacer.ReplaceDomainAddreses(ref destinationGroup, DomainReplacementType.Email, _configuration);
            // Lookup uses the import dictionary's key comparer after the same domain replacement
            // as for users.
            if (!importGroups.ContainsKey(destinationGroup))
            {
                detectedItems.Add(new ReadinessEntry()
                {
                    Id = group,
                    IssueType = ReadinessIssueType.NoMatchingGroup,
                    ItemType = ReadinessItemType.Group,
                    Severity = ReadinessSeverity.Warning,
                    Description = string.Format(MigrationReadinessTests.GroupCheck_Missing, group, destinationGroup)
                });
            }
        }

        validateResult.Success = detectedItems.Count == 0;
        validateResult.Message = validateResult.Success
            ? MigrationReadinessTests.GroupCheck_Success
            : string.Format(MigrationReadinessTests.GroupCheck_Warning, detectedItems.Count, exportGroups.Count);
        validateResult.Status = validateResult.Success ? TestStatus.Success : TestStatus.Failed;

        if (!validateResult.Success)
        {
            validateResult.Warnings = MigrationReadinessWarning.Groups;

            WriteResultsFile("MissingGroupEntries.csv", detectedItems);
        }

        return validateResult;
    }

    /// <summary>
    /// Checks that the conflicted migration settings are not set.
    /// Flags cases where conflicting settings could cause unexpected behavior during migration.
    /// </summary>
    /// <returns>Result with Success = true if settings are compatible, false if conflicts exist</returns>
    public BaseValidateResult CheckConflictedMigrationSettings()
    {
        var validateResult = new BaseValidateResult();

        // Having both options on is a conflict reported as Error; Success keeps its default false
        // on that path.
        if (_configuration.GoogleMigrateItemsFromListedUsers && _configuration.GoogleMigrateNonOwnedFolderContents)
        {
            validateResult.Status = TestStatus.Error;
            validateResult.Message = MigrationReadinessTests.SettingConflictedItems_Error;
            validateResult.Warnings = MigrationReadinessWarning.ConflictedSettings;
        }
        else
        {
            // Any other combination passes with the informational message.
            validateResult.Success = true;
            validateResult.Status = TestStatus.Success;
            validateResult.Message = MigrationReadinessTests.SettingConflictedItems_Info;
        }

        return validateResult;
    }

    /// <summary>
    /// Used as a method group in CheckExtraUserListEntries so list entries map to destination
    /// addresses the same way everywhere.
    /// </summary>
    private string AsImportUserEmailAddress(UserConfiguration user)
    {
        return AsUserEmailHelper.ImportExportAsEmailAddress(user.ImportName, _configuration.ImportDomain, false);
    }
}
