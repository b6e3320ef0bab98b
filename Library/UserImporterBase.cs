using System;
using System.Collections.Generic;
using System.Linq;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google;
using NLog;

/// <summary>
/// Base of the Google Drive readers and importers: the configuration, the user and the side
/// (export or import) they work for, the Drive clients they share, and the helpers that find who
/// may act for a shared drive and which lock manager guards the destination.
/// </summary>
internal abstract class UserImporterBase : IDisposable
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(UserImporterBase));

    /// <summary>The format a Google editor file is exported to.</summary>
    internal static readonly Dictionary<string, string> ExportMimeTypes = new()
    {
        { "application/vnd.google-apps.document", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
        { "application/vnd.google-apps.spreadsheet", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
        { "application/vnd.google-apps.presentation", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
        { "application/vnd.google-apps.drawing", "image/png" },
        { "application/vnd.google-apps.script", "application/vnd.google-apps.script+json" },
    };

    protected Configuration _configuration;
    protected UserConfiguration _user;
    protected string _userId;

    /// <summary>True when the Drive is read for export, false when written to.</summary>
    protected readonly bool _isExport;

    /// <summary>The address the Drive is accessed as.</summary>
    protected string _email;

    protected GoogleServiceFactory _serviceFactory;
    protected GoogleDriveAclReader _googleDriveAclReader;

    protected UserImporterBase(Configuration configuration, UserConfiguration user, bool export)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        _configuration = configuration;
        _user = user;
        _userId = user?.ImportName;
        _isExport = export;
    }

    /// <summary>
    /// The lock manager of the destination: Redis when several servers migrate, else locks kept in
    /// Google Drive itself (GoogleDriveLockManager), which take a local mutex where no Drive lock is
    /// needed.
    /// </summary>
    protected IGlobalLockManager GetLockManager()
    {
        if (_configuration.MultiServerMigration)
        {
            return new RedisLockManager(_configuration);
        }

        var addresses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (!string.IsNullOrEmpty(_configuration.GMailAdminName))
        {
            addresses.Add(_configuration.GMailAdminName);
        }

        if (!string.IsNullOrEmpty(_email))
        {
            addresses.Add(_email);
        }

        return new GoogleDriveLockManager(_configuration, _serviceFactory ?? new GoogleServiceFactory(_configuration), addresses,
            _userId, _user?.ObjectType == UserType.SharedDrive, new GoogleUserDriveChecker(_configuration, _isExport));
    }

    /// <summary>
    /// Finds the account to act as for a shared drive: its first organizer that is an active user of
    /// the domain (else the configured administrator). The drive's permissions are given back.
    /// </summary>
    internal static string GetSharedDriveAuthorizationInfoLocal(Configuration configuration, DriveService adminDrive, Drive sharedDrive,
        Dictionary<string, string> userIdsPerName, Dictionary<string, string> userNamesPerId, bool export, out IList<Permission> permissions)
    {
        ThrowIf.Argument.IsNull(sharedDrive, nameof(sharedDrive));
        var request = adminDrive.Permissions.List(sharedDrive.Id);
        request.SupportsAllDrives = true;
        request.UseDomainAdminAccess = true;
        permissions = request.ExecuteWithRetry(configuration).Items ?? new List<Permission>();

        foreach (var permission in permissions.Where(p => p.Role == "organizer" && p.Type == "user"))
        {
            var email = permission.EmailAddress;
            if (string.IsNullOrEmpty(email) && userNamesPerId != null && permission.Id != null)
            {
                userNamesPerId.TryGetValue(permission.Id, out email);
            }

            if (!string.IsNullOrEmpty(email) && (userIdsPerName == null || userIdsPerName.ContainsKey(email)))
            {
                Logger.Debug("Shared Drive {DriveName} is accessed as its organizer {Email}", sharedDrive.Name, email);
                return email;
            }
        }

        var admin = export ? configuration.GoogleExportAdminName : configuration.GMailAdminName;
        Logger.Debug("Shared Drive {DriveName} has no active organizer, it is accessed as {Email}", sharedDrive.Name, admin);
        return admin;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
}
