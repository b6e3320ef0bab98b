/*
 * Calls the Google Licensing API for one domain, with a client built once in the constructor by
 * GoogleServiceFactory for the given user email and direction flag. It lists the users holding a
 * Google-Vault license, page by page through the retrying ExecuteWithRetry extension. It also
 * checks or assigns a product/SKU license for one user. Those single get and insert calls run once
 * without retry and report failure as false after logging.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Http;
using Google.Apis.Licensing.v1;
using Google.Apis.Licensing.v1.Data;
using NLog;

namespace MelveVia.Migrate.Migration.Google;

public class GoogleLicensingService : ServiceBase
{
    private readonly LicensingService _licensingService;
    private readonly string _domain;
    private readonly string _userEmail;
    private static Logger _logger = LogManager.GetLogger("GoogleLicensingService");
    private static readonly object missingLicensesLock = new object();

    public GoogleLicensingService(Configuration configuration, string domain, string userEmail, bool export) : base(configuration)
    {
        _domain = domain;
        _userEmail = userEmail;
        var factory = new GoogleServiceFactory(_configuration);
        _licensingService = factory.Licensing(userEmail, export);
    }

    public List<string> GetVaultLicensedUserList() => GetVaultLicensedUserList(CancellationToken.None);

    public List<string> GetVaultLicensedUserList(CancellationToken token)
    {
        var resultList = new List<string>();
        _logger.Debug("Retrieving License Assignments for Domain: {Domain}, Product: {ProductId}", _domain, "Google-Vault");

        var req = _licensingService.LicenseAssignments.ListForProduct("Google-Vault", _domain);

        // Up to 500 assignments per page keeps the number of paged calls low for large domains.
        req.MaxResults = 500;

        do
        {
            // Cancellation is checked only between pages; when it is requested, the users gathered
            // so far are returned instead of throwing.
            if (token.IsCancellationRequested) return resultList;
            // Uses the generic retrying extension with the configured retry count.
            var result = req.ExecuteWithRetry(_configuration, callerMemberName: nameof(GetVaultLicensedUserList));

            if (result != null)
            {
                req.PageToken = result.NextPageToken;
                if (result.Items != null && result.Items.Any())
                    foreach (var item in result.Items)
                    {
                        // Entries with no user id are skipped; duplicate ids are not removed.
                        if (item == null || String.IsNullOrEmpty(item.UserId)) continue;
                        // Values are lower-cased with the invariant culture, so later plain string
                        // comparisons against this list ignore case.
                        resultList.Add(StringUtil.GetEmailNamePart(item.UserId).ToLowerInvariant());
                    }
            }
            else
            {
                // A null page clears the token, which ends the loop.
                req.PageToken = null;
            }
        } while (!String.IsNullOrEmpty(req.PageToken));

        return resultList;
    }

    /// <summary>
    /// Any exception from the get call counts as "no license", so permission or transient errors
    /// also return false, and nothing is retried.
    /// </summary>
    public bool HasLicense(string productId, string skuId, string email)
    {
        try
        {
            var request = _licensingService.LicenseAssignments.Get(productId, skuId, email);
            request.Execute();
            return true;
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, "Error while trying to check for license");
            return false;
        }

    }

    public bool SetLicense(string productId, string skuId, string email)
    {
        try
        {
            _logger.Trace("Setting license for user: {Email}, {ProductId}/{SkuId}", email, productId, skuId);

            // The body carries only the user's email; product and SKU are passed as request
            // arguments.
            var body = new LicenseAssignmentInsert() { UserId = email };
            var request = _licensingService.LicenseAssignments.Insert(body, productId, skuId);
            request.Execute();

            _logger.Trace("License set for user: {Email}, {ProductId}/{SkuId}", email, productId, skuId);
            return true;
        }
        catch (Exception e)
        {
            // hack, in this particular case who cares... might have already been set!
            if (e.Message.Contains("User already has a license for the specified product and SKU"))
                return true;

            // Other failures are logged and reported as false rather than rethrown.
            _logger.Error(e, "Error while trying to set license");
            return false;
        }
    }


}
