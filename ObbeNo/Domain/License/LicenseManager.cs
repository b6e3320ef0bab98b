/*
 * All three public methods get licence data through GetLicenseData. That method returns a cached
 * entry only when refresh is false; otherwise it asks the tracker's data endpoint with the key as
 * a query parameter. Any non-null answer is cached for ten minutes, even on a refresh, so a later
 * call with refresh set to false reuses it. Each result's success flag means only that data came
 * back. UpdateLicense runs CheckLicense first and writes the key to the project's row only when
 * that succeeds.
 */
using System.Net;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.LicenseV2;
using Newtonsoft.Json;
using NLog;
using ObbeNo.DataAccess.Repositories.Interfaces;
using RestSharp;

namespace ObbeNo.Domain.License;

/// <summary>
/// Keeps each project's licence key in the project's row and reads the licence data of a key from
/// the licence tracker (<see cref="CommonGlobals.LICENSE_TRACKER"/>), as the engine does. Without
/// a tracker, or when it gives no data for a key, the key is refused.
/// </summary>
public class LicenseManager : ILicenseManager
{
    /// <summary>
    /// This path is relative to the tracker's base address.
    /// </summary>
    private const string DataEndpoint = "v2/data";
    /// <summary>
    /// Data fetched once serves calls with refresh set to false for the next ten minutes.
    /// </summary>
    private static readonly TimeSpan LicenseDataLifetime = TimeSpan.FromMinutes(10);
    private static readonly Logger Logger = LogManager.GetLogger(nameof(LicenseManager));

    private readonly IProjectRepository _projectRepository;
    private readonly ICacheProvider _cacheProvider;

    public LicenseManager(IProjectRepository projectRepository, ICacheProvider cacheProvider)
    {
        _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
        _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
    }

    public ActionResult<LicenseInfo> GetLicenseInfo(Guid projectId, bool refresh = true)
    {
        var license = _projectRepository.GetLicense(projectId);
        // A project with no row or an empty key fails without asking the tracker. Its LicenseInfo
        // keeps an empty ProjectId.
        if (license == null || string.IsNullOrEmpty(license.LicenseKey))
        {
            return Result(new LicenseInfo(), false, "The project has no licence.");
        }

        var info = new LicenseInfo { ProjectId = projectId, Key = license.LicenseKey, DomainLicense = GetLicenseData(license.LicenseKey, refresh) };
        // On failure the key is still returned in the info, with DomainLicense null.
        return Result(info, info.DomainLicense != null, info.DomainLicense == null ? "The licence server gave no data for the licence." : null);
    }

    public ActionResult<LicenseInfo> CheckLicense(string key)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);

        // CheckLicense always asks the tracker again and leaves ProjectId empty.
        var info = new LicenseInfo { Key = key, DomainLicense = GetLicenseData(key, true) };
        return Result(info, info.DomainLicense != null, info.DomainLicense == null ? "The licence server gave no data for the licence." : null);
    }

    public LicenseUpdateResult UpdateLicense(Guid projectId, string key)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);

        // An unknown project throws before the tracker is asked, rather than returning a result.
        var project = _projectRepository.GetById(projectId) ?? throw new ArgumentException($"Project {projectId} not found.", nameof(projectId));
        var check = CheckLicense(key);
        if (!check.Success)
        {
            // A key the licence server does not know is not applied.
            return new LicenseUpdateResult { Message = check.Status.Message, LicenseInfo = check.Value };
        }

        project.LicenseKey = key;
        _projectRepository.Update(project);
        // ProjectId is filled in only here, because CheckLicense leaves it empty.
        check.Value.ProjectId = projectId;
        return new LicenseUpdateResult { Message = "The licence is applied.", LicenseInfo = check.Value };
    }

    private DomainLicenseData? GetLicenseData(string key, bool refresh)
    {
        // The cache key depends on the licence key alone, so projects that share a key share the
        // entry.
        var cacheKey = "LicenseData_" + key;
        if (!refresh && _cacheProvider.Get<DomainLicenseData>(cacheKey) is { } cached)
        {
            return cached;
        }

        // With no tracker configured, every key gets null and nothing is cached.
        if (string.IsNullOrEmpty(CommonGlobals.LICENSE_TRACKER))
        {
            return null;
        }

        try
        {
            // A new client is built on each call, and the tracker has up to sixty seconds to
            // answer.
            IRestClient tracker = RestClientFactory.CreateRestClient(new RestClientOptions(CommonGlobals.LICENSE_TRACKER!) { Timeout = TimeSpan.FromSeconds(60) });
            var request = new RestRequest(DataEndpoint, Method.Get);
            request.AddQueryParameter("key", key);
            var response = tracker.Execute(request);
            // A status other than 200 or an empty body gives null. Nothing is cached, so the next
            // call asks again.
            if (response.StatusCode != HttpStatusCode.OK || string.IsNullOrEmpty(response.Content))
            {
                Logger.Warn("The licence tracker gave no licence data: {0}", response.StatusDescription ?? response.ErrorMessage);
                return null;
            }

            // Malformed JSON throws and is caught below. A body that deserializes to null is
            // returned but not cached.
            var data = JsonConvert.DeserializeObject<DomainLicenseData>(response.Content);
            if (data != null)
            {
                _cacheProvider.Add(cacheKey, data, LicenseDataLifetime);
            }

            return data;
        }
        catch (Exception ex)
        {
            // Any failure, network errors included, becomes null, which callers report as the
            // tracker giving no data.
            Logger.Warn(ex, "The licence tracker could not be asked for licence data.");
            return null;
        }
    }

    private static ActionResult<LicenseInfo> Result(LicenseInfo info, bool success, string? message)
        => new() { Value = info, Status = new Status(success, message) };
}
