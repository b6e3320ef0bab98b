/*
 * Keeps a Drive file's modifiedDate across other metadata patches by reading it before and writing
 * it back afterwards. Capture reads the date through the Drive v2 API, and Restore patches it with
 * explicit modified-date setting. Both methods catch and log their own failures, so a date problem
 * never stops the caller's work. Callers call Capture before their own patch and pass its result
 * to Restore; a null capture makes Restore do nothing.
 */
using System;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google.LinkParser;

/// <summary>
/// Drive modifiedDate helper. Drive auto-bumps a file's modifiedDate on every metadata
/// patch, so the modifiedDate is captured before patching and restored after; the
/// restore patches use <c>setModifiedDate=true</c>.
/// </summary>
public class DriveModifiedDatePreserver : IDriveModifiedDatePreserver
{
    private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger(nameof(DriveModifiedDatePreserver));
    private readonly GoogleServiceFactory _serviceFactory;
    /// <summary>
    /// Applied as SupportsAllDrives on both the read and the patch request.
    /// </summary>
    private readonly bool _supportsTeamDrives;
    private readonly Configuration _configuration;

    public DriveModifiedDatePreserver(
        GoogleServiceFactory serviceFactory,
        bool supportsTeamDrives,
        Configuration configuration)
    {
        _serviceFactory = serviceFactory;
        _supportsTeamDrives = supportsTeamDrives;
        _configuration = configuration;
    }

    public DateTime? Capture(string fileId, string serviceEmail)
    {
        if (string.IsNullOrEmpty(fileId))
        {
            // A null result here makes the matching Restore call skip the file.
            return null;
        }
        try
        {
            return ReadModifiedDate(fileId, serviceEmail);
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, "Unable to capture modifiedDate for file: {FileId}", fileId);
            // Returning null rather than throwing means the later Restore writes nothing instead
            // of a wrong date.
            return null;
        }
    }

    public void Restore(string fileId, string serviceEmail, DateTime? modifiedDate)
    {
        if (string.IsNullOrEmpty(fileId) || !modifiedDate.HasValue)
        {
            return;
        }
        try
        {
            PatchModifiedDate(fileId, serviceEmail, modifiedDate.Value);
            _logger.Debug("Restored modifiedDate for file: {FileId} to {ModifiedDate}",
                fileId, modifiedDate.Value);
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, "Unable to restore modifiedDate for file: {FileId}", fileId);
        }
    }

    /// <summary>Read the current modifiedDate via the Drive v2 API.</summary>
    protected virtual DateTime? ReadModifiedDate(string fileId, string serviceEmail)
    {
        // A Drive service is built on each call for the given account email.
        var service = _serviceFactory.Drive(serviceEmail, false);
        var request = service.Files.Get(fileId);
        request.SupportsAllDrives = _supportsTeamDrives;
        // Limits the response to the one field that is needed.
        request.Fields = "modifiedDate";
        // NotFound is passed with ReturnBehaviour.Null; a null file then yields a null date
        // through the conditional accesses below.
        var file = request.ExecuteWithRetry(_configuration, new System.Collections.Generic.List<System.Net.HttpStatusCode> { System.Net.HttpStatusCode.NotFound }, ReturnBehaviour.Null, fileId);
        // Converts the offset to a UTC DateTime, which Restore later writes back unchanged.
        return file?.ModifiedDateDateTimeOffset?.UtcDateTime;
    }

    /// <summary>
    /// Patch the file's modifiedDate metadata via the Drive v2 API, setting it explicitly
    /// with setModifiedDate=true.
    /// </summary>
    protected virtual void PatchModifiedDate(string fileId, string serviceEmail, DateTime modifiedDate)
    {
        var service = _serviceFactory.Drive(serviceEmail, false);
        // The body holds only the id and the date, so the patch leaves other metadata as it is.
        var body = new global::Google.Apis.Drive.v2.Data.File
        {
            Id = fileId,
            ModifiedDateDateTimeOffset = modifiedDate,
        };
        var request = service.Files.Patch(body, fileId);
        request.SupportsAllDrives = _supportsTeamDrives;
        // Without this flag, Drive would stamp the patch time instead of the supplied date.
        request.SetModifiedDate = true;
        // Ignoring the ETag keeps the patch from depending on the file's current version, which
        // the caller's own patch has just changed.
        request.ETagAction = global::Google.Apis.ETagAction.Ignore;
        // PreconditionFailed is passed with ReturnBehaviour.Throw; any exception that reaches
        // Restore is logged there and not rethrown.
        request.ExecuteWithRetry(_configuration, new System.Collections.Generic.List<System.Net.HttpStatusCode> { System.Net.HttpStatusCode.PreconditionFailed }, ReturnBehaviour.Throw, fileId);
    }
}
