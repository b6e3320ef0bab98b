/*
 * Answers, per user email, whether Google Drive is enabled and whether Drive sharing outside the
 * domain is allowed. GetStatusTuple checks three sources in order: an in-process LRU cache, then a
 * persisted InternalDriveUserStatus record, then the Drive About API, saving API results to both
 * caches. A named system mutex keyed by domain and email serialises the last two steps. The export
 * flag picks the domain from the export or import settings and also selects the Drive service.
 */
using System;
using System.Net;
using BitFaster.Caching.Lru;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Google;
using Google.Apis.Drive.v2.Data;
using NLog;

namespace MelveVia.Migrate.Migration.Google
{
  public class GoogleUserDriveChecker : IUserDriveChecker
  {
    private readonly Configuration _configuration;
    private readonly bool _export;
    private readonly string _domain;
    private readonly GoogleServiceFactory _googleServiceFactory;

    // Small in-process LRU cache to avoid repeated Drive API calls for the same user within this process
    // Cache stores tuple: (IsEnabled, IsAllowedToShareExternally)
    private readonly ConcurrentLru<string, (bool IsEnabled, bool IsAllowed)> _memoryCache = new(200);

    private static readonly Logger _logger = LogManager.GetLogger("GoogleUserDriveChecker");

    public GoogleUserDriveChecker(Configuration configuration, bool export)
    {
      _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
      _export = export;
      // The domain feeds both the persisted record and the mutex key, so export and import lookups
      // for the same email stay separate.
      _domain = export ? configuration.GoogleExportDomain : configuration.GMailDomain;
      _googleServiceFactory = new GoogleServiceFactory(_configuration);
    }

    public InternalDriveUserStatus GetUserDriveStatus(string userEmail)
    {
      var tuple = GetStatusTuple(userEmail);
      return new InternalDriveUserStatus
      {
        IsEnabled = tuple.IsEnabled,
        IsAllowedToShareExternally = tuple.IsAllowed
      };
    }

    public bool ValidateUserHasDriveEnabled(string userEmail)
    {
      var tuple = GetStatusTuple(userEmail);
      return tuple.IsEnabled;
    }

    public bool ValidateUserIsAllowedToShareExternally(string userEmail)
    {
      var tuple = GetStatusTuple(userEmail);
      return tuple.IsAllowed;
    }

    private (bool IsEnabled, bool IsAllowed) GetStatusTuple(string userEmail)
    {
      // Try in-memory cache first
      if (_memoryCache.TryGet(userEmail, out var cached))
      {
        return cached;
      }

      // Use a mutex to prevent concurrent queries for same user across processes
      using var mutex = MelveVia.Migrate.Common.MutexLocker.GetAndWait(GetUniqueMutexKeyForDriveStatus(userEmail));
      try
      {
        // attempt reading persisted cache first
        if (TryGetFromDatabase(userEmail, out var status))
        {
          return (status.IsEnabled, status.IsAllowedToShareExternally);
        }

        // Query the API
        var about = GetUserDriveInfo(userEmail);
        // A null About means the API reported Drive or third-party Drive apps as disabled, so both
        // flags become false.
        if (about == null)
        {
          status.IsEnabled = false;
          status.IsAllowedToShareExternally = false;
        }
        else
        {
          status.IsEnabled = true;
          status.IsAllowedToShareExternally = IsAllowedToShareExternally(about);
        }

        // A failed save only logs a warning; the result is still put in the memory cache and
        // returned.
        if (!status.Save())
        {
          _logger.Warn("Unable to cache Drive status result ({StatusIsEnabled}) for {UserEmail}", status.IsEnabled, userEmail);
        }

        var tuple = (status.IsEnabled, status.IsAllowedToShareExternally);
        _memoryCache.AddOrUpdate(userEmail, tuple);
        return tuple;
      }
      finally
      {
        mutex.ReleaseMutex();
      }
    }

    private bool TryGetFromDatabase(string userEmail, out InternalDriveUserStatus status)
    {
      // The record is created even when Load fails, so the caller fills in and saves this same
      // object.
      status = new InternalDriveUserStatus(_configuration, _domain, userEmail);
      if (status.Load(userEmail))
      {
        return true;
      }
      return false;
    }

    private About GetUserDriveInfo(string userEmail)
    {
      try
      {
        _logger.Trace("Querying Drive API to check enabled for {UserEmail}", userEmail);
        return _googleServiceFactory.Drive(userEmail, _export).About.Get().ExecuteWithRetry(_configuration);
      }
      catch (GoogleApiException gex)
      {
        _logger.Warn(gex, $"Exception retrieving Drive status for user '{userEmail}'");

        // Only these two errors become a disabled answer; any other API error propagates after the
        // warning.
        if (IsDriveDisabled(gex) || IsThirdPartyAppSharingDisabled(gex))
        {
          _logger.Warn("Drive status error indicated that Drive (or third-party Drive apps) is disabled for the user");
          return null;
        }

        throw;
      }
      catch (Exception ex)
      {
        _logger.Warn(ex, "Exception retrieving Drive status for user '{UserEmail}'", userEmail);
        throw;
      }
    }

    private bool IsDriveDisabled(GoogleApiException gex)
    {
      return gex.HttpStatusCode == HttpStatusCode.Unauthorized;
    }

    private bool IsThirdPartyAppSharingDisabled(GoogleApiException gex)
    {
      // The message is lowered before matching, so the phrase is found regardless of case.
      return gex.HttpStatusCode == HttpStatusCode.Forbidden && !string.IsNullOrEmpty(gex.Message) && gex.Message.ToLower().Contains("domain policy has disabled third-party drive apps");
    }

    private string GetUniqueMutexKeyForDriveStatus(string userEmail)
    {
      return $"Global\\{$"CTS-UserDriveStatus-{_domain}-{userEmail}"}";
    }

    private bool IsAllowedToShareExternally(About about)
    {
      if (about == null || string.IsNullOrEmpty(about.DomainSharingPolicy))
      {
        return false;
      }

      // Only allowed and allowedWithWarning, in any letter case, permit external sharing; any
      // other or empty policy yields false.
      return string.Equals("allowed", about.DomainSharingPolicy, StringComparison.InvariantCultureIgnoreCase) || string.Equals("allowedWithWarning", about.DomainSharingPolicy, StringComparison.InvariantCultureIgnoreCase);
    }
  }
}
