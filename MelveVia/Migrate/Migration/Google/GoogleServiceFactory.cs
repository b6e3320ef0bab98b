/*
 * Hands out Google API client objects for a given user and migration side, building each one once
 * and reusing it afterwards. Each public getter forms a lowercase cache key from a service prefix,
 * the user's email address, Export or Import and any option that changes how the client is built.
 * It then either returns the cached object or asks GoogleServices to build one, passing a service
 * account chosen by side and a key file path from GetCertificateToUse. Most getters guard the
 * check-then-add with one lock shared by all instances, while Docs, Sheets and Slides rely on
 * GetOrAdd instead. Dispose only empties the cache, and the getters fill it again on demand.
 */
using System;
using System.Collections.Concurrent;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.MaaS;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Calendar.v3;
using Google.Apis.CloudIdentity.v1;
using Google.Apis.Docs.v1;
using Google.Apis.Drive.v2;
using Google.Apis.Forms.v1;
using Google.Apis.Gmail.v1;
using Google.Apis.HangoutsChat.v1;
using Google.Apis.Licensing.v1;
using Google.Apis.PeopleService.v1;
using Google.Apis.Sheets.v4;
using Google.Apis.Slides.v1;
using Google.Apis.Storage.v1;
using Google.Apis.Tasks.v1;
using Google.Apis.Vault.v1;
using NLog;
using StorageService = Google.Apis.Storage.v1.StorageService;

namespace MelveVia.Migrate.Migration.Google;

public sealed class GoogleServiceFactory : IDisposable
{
    private static Logger _logger = LogManager.GetLogger("GoogleServiceFactory");
    /// <summary>
    /// Holds client objects of different types under string keys, and each getter casts its entry
    /// back to its own type. Each key prefix must therefore only ever store one client type, or the
    /// cast on the return line throws InvalidCastException.
    /// </summary>
    private readonly ConcurrentDictionary<string, object> _serviceCache = new ConcurrentDictionary<string, object>();
    private readonly Configuration _configuration;
    /// <summary>
    /// Static, so a single lock serializes client creation across every factory instance, not just
    /// this one.
    /// </summary>
    private static readonly object Lock = new object();

    public GoogleServiceFactory(Configuration configuration)
    {
        // The configuration is kept and read on every build for service account emails, platforms,
        // authentication methods and key paths.
        _configuration = configuration;
    }
    
    public void Dispose()
    {
        // Only drops the references. Later getter calls on this instance still work and rebuild
        // clients as they are asked for.
        _serviceCache?.Clear();
    }

    #region Service Getters
    public DriveService Drive(string emailAddress, bool export, AdminPermissionType adminPermission = AdminPermissionType.NotRequired)
    {
        // Lowercasing makes the email part case-insensitive, so one address in different casing
        // shares a client. The admin permission value is in the key, so one user gets a separate
        // Drive client per permission type and side, e.g. a key ending in -export-notrequired.
        var key = $"DriveService-{emailAddress}-{(export ? "Export" : "Import")}-{adminPermission}".ToLowerInvariant();
        
        // The existence check and the add both happen under the lock, so concurrent callers for
        // one key build the client only once. The build itself runs inside the lock, so a slow
        // build delays every other locked getter.
        lock (Lock)
        {
            if (!_serviceCache.ContainsKey(key))
            {
                _logger.Debug("Creating DriveService with key: {ServiceName}", key);
                // GetCertificateToUse and the service account choice are evaluated only when the
                // entry is missing. Configuration changes after the first build do not reach a
                // client that is already cached.
                _serviceCache.TryAdd(key, GoogleServices.GetDriveService(
                    _configuration,
                    export ? _configuration.ExportGoogleServiceAccountEmail : _configuration.ImportGoogleServiceAccountEmail,
                    GetCertificateToUse(_configuration, export), emailAddress, export, adminPermission));
            }
        }

        // Indexed outside the lock; the entry exists because it was added under the lock above or
        // by an earlier call.
        return (DriveService)_serviceCache[key];
    }

    public CalendarService Calendar(string emailAddress, bool export)
    {
        var key = $"CalendarService-{emailAddress}-{(export ? "Export" : "Import")}".ToLowerInvariant();
        lock (Lock)
        {
            if (!_serviceCache.ContainsKey(key))
            {
                _logger.Debug("Creating CalendarService with key: {ServiceName}", key);
                _serviceCache.TryAdd(key, GoogleServices.GetCalendarService(
                    _configuration,
                    export ? _configuration.ExportGoogleServiceAccountEmail : _configuration.ImportGoogleServiceAccountEmail,
                    GetCertificateToUse(_configuration, export), emailAddress, export));
            }
        }
        return (CalendarService)_serviceCache[key];
    }

    public TasksService Tasks(string emailAddress, bool export)
    {
        var key = $"TasksService-{emailAddress}-{(export ? "Export" : "Import")}".ToLowerInvariant();
        lock (Lock)
        {
            if (!_serviceCache.ContainsKey(key))
            {
                _logger.Debug("Creating TasksService with key: {ServiceName}", key);
                _serviceCache.TryAdd(key, GoogleServices.GetTasksService(
                    _configuration,
                    export ? _configuration.ExportGoogleServiceAccountEmail : _configuration.ImportGoogleServiceAccountEmail,
                     GetCertificateToUse(_configuration, export), emailAddress, export));
            }
        }
        return (TasksService)_serviceCache[key];
    }

    public DirectoryService Directory(string emailAddress, bool export)
    {
        var key = $"DirectoryService-{emailAddress}-{(export ? "Export" : "Import")}".ToLowerInvariant();
        lock (Lock)
        {
            if (!_serviceCache.ContainsKey(key))
            {
                // Unlike the other getters, this debug message also logs the email as passed, with
                // the casing that the key has lost.
                _logger.Debug("Creating DirectoryService with key: {ServiceName}, EmailAdress: {EmailAdress}", key, emailAddress);
                _serviceCache.TryAdd(key, GoogleServices.GetDirectoryService(
                    _configuration,
                    export ? _configuration.ExportGoogleServiceAccountEmail : _configuration.ImportGoogleServiceAccountEmail,
                    GetCertificateToUse(_configuration, export), emailAddress, export));
            }
        }
        return (DirectoryService)_serviceCache[key];
    }

    public DirectoryService CalendarResource(string emailAddress, bool export)
    {
        // Has its own key prefix, so a user's Calendar Resource client is cached apart from the
        // Directory client, even though both are DirectoryService instances built with different
        // scopes.
        var key = $"CalendarResource-{emailAddress}-{(export ? "Export" : "Import")}".ToLowerInvariant();
        lock (Lock)
        {
            if (!_serviceCache.ContainsKey(key))
            {
                _logger.Debug("Creating Calendar Resource DirectoryService with key: {ServiceName}", key);
                _serviceCache.TryAdd(key, GoogleServices.GetCalendarResourceService(
                    _configuration,
                    export ? _configuration.ExportGoogleServiceAccountEmail : _configuration.ImportGoogleServiceAccountEmail,
                    GetCertificateToUse(_configuration, export), emailAddress, export));
            }
        }
        return (DirectoryService)_serviceCache[key];
    }

    public GmailService Gmail(string emailAddress, bool export)
    {
        var key = $"GmailService-{emailAddress}-{(export ? "Export" : "Import")}".ToLowerInvariant();
        lock (Lock)
        {
            if (!_serviceCache.ContainsKey(key))
            {
                _logger.Debug("Creating GmailService with key: {ServiceName}", key);
                _serviceCache.TryAdd(key, GoogleServices.GetGmailService(
                    _configuration,
                    export ? _configuration.ExportGoogleServiceAccountEmail : _configuration.ImportGoogleServiceAccountEmail,
                     GetCertificateToUse(_configuration, export), emailAddress, export));
            }
        }
        return (GmailService)_serviceCache[key];
    }

    public GmailService GmailSettings(string emailAddress, bool export, bool useGmailSettingsSharingScope = false)
    {
        var exprt = export ? "Export" : "Import";
        // The scope flag is part of the key (the key ends in -true or -false after the side), so
        // basic and sharing settings clients are cached side by side.
        var key = $"GmailSettingsService-{emailAddress}-{exprt}-{useGmailSettingsSharingScope}".ToLowerInvariant();
        lock (Lock)
        {
            if (!_serviceCache.ContainsKey(key))
            {
                _logger.Debug("Creating GmailSettingsService with key: {ServiceName}", key);
                _serviceCache.TryAdd(key, GoogleServices.GetGmailSettingsService(
                    _configuration,
                    export ? _configuration.ExportGoogleServiceAccountEmail : _configuration.ImportGoogleServiceAccountEmail,
                    GetCertificateToUse(_configuration, export), emailAddress, export, useGmailSettingsSharingScope));
            }
        }
        return (GmailService)_serviceCache[key];
    }

    public StorageService Storage(string emailAddress, bool export)
    {
        // Uses the general service account for the side, and the true argument makes the shared
        // helper access storage as the user.
        var serviceAccount = export ? _configuration.ExportGoogleServiceAccountEmail : _configuration.ImportGoogleServiceAccountEmail;
        return StorageService(serviceAccount, emailAddress, export, "StorageService", true);
    }

    public StorageService TakeoutStorage(string emailAddress, bool export)
    {
        // Uses the Cloud Storage service account for the side and does not act as the user. The
        // TakeoutStorageService prefix keeps this entry apart from GoogleCloudStorage's, although
        // both getters pass the same arguments.
        var serviceAccount = export ? _configuration.GoogleCloudStorageServiceAccountEmailExport : _configuration.GoogleCloudStorageServiceAccountEmailImport;
        return StorageService(serviceAccount, emailAddress, export, "TakeoutStorageService", false);
    }
    
    public StorageService GoogleCloudStorage(string emailAddress, bool export)
    {
        var serviceAccount = export ? _configuration.GoogleCloudStorageServiceAccountEmailExport : _configuration.GoogleCloudStorageServiceAccountEmailImport;
        return StorageService(serviceAccount, emailAddress, export, "GoogleCloudStorageService", false);
    }
    
    public VaultService Vault(string emailAddress, bool export)
    {
        var key = $"VaultService-{emailAddress}-{(export ? "Export" : "Import")}".ToLowerInvariant();
        lock (Lock)
        {
            if (!_serviceCache.ContainsKey(key))
            {
                _logger.Debug("Creating VaultService with key: {ServiceName}", key);
                _serviceCache.TryAdd(key, GoogleServices.GetVaultService(
                    _configuration,
                    export ? _configuration.ExportGoogleServiceAccountEmail : _configuration.ImportGoogleServiceAccountEmail,
                    GetCertificateToUse(_configuration, export), emailAddress, export));
            }
        }
        return (VaultService)_serviceCache[key];
    }

    public LicensingService Licensing(string emailAddress, bool export)
    {
        var key = $"LicensingService-{emailAddress}-{(export ? "Export" : "Import")}".ToLowerInvariant();
        lock (Lock)
        {
            if (!_serviceCache.ContainsKey(key))
            {
                _logger.Debug("Creating LicensingService with key: {ServiceName}", key);
                _serviceCache.TryAdd(key, GoogleServices.GetLicensingService(
                    _configuration,
                    export ? _configuration.ExportGoogleServiceAccountEmail : _configuration.ImportGoogleServiceAccountEmail,
                     GetCertificateToUse(_configuration, export), emailAddress, export));
            }
        }
        return (LicensingService)_serviceCache[key];
    }
    
    public PeopleServiceService PeopleService(string emailAddress, bool export)
    {
        var key = $"PeopleService-{emailAddress}-{(export ? "Export" : "Import")}".ToLowerInvariant();
        lock (Lock)
        {
            if (!_serviceCache.ContainsKey(key))
            {
                _logger.Debug("Creating PeopleService with key: {ServiceName}", key);
                _serviceCache.TryAdd(key, GoogleServices.GetPeopleService(
                    _configuration,
                    export ? _configuration.ExportGoogleServiceAccountEmail : _configuration.ImportGoogleServiceAccountEmail,
                     GetCertificateToUse(_configuration, export), emailAddress, export));
            }
        }
        return (PeopleServiceService)_serviceCache[key];
    }
    
    public FormsService FormsService(string emailAddress, bool export)
    {
        // The prefix is Forms rather than FormsService; any prefix works as long as no other
        // client type uses it.
        var key = $"Forms-{emailAddress}-{(export ? "Export" : "Import")}".ToLowerInvariant();
        lock (Lock)
        {
            if (!_serviceCache.ContainsKey(key))
            {
                _logger.Debug("Creating FormsService with key: {ServiceName}", key);
                _serviceCache.TryAdd(key, GoogleServices.GetFormsService(
                    _configuration,
                    export ? _configuration.ExportGoogleServiceAccountEmail : _configuration.ImportGoogleServiceAccountEmail,
                     GetCertificateToUse(_configuration, export), emailAddress, export));
            }
        }
        return (FormsService)_serviceCache[key];
    }

    /// <summary>
    /// Shared by the three storage getters. The name becomes both the key prefix and the log label,
    /// and accessAsUser is passed to GetStorageService, where it picks the scope.
    /// </summary>
    private StorageService StorageService(string serviceAccount, string emailAddress, bool export, string name, bool accessAsUser)
    {
        // E.g. TakeoutStorage on import yields takeoutstorageservice-<email>-import.
        var key = $"{name}-{emailAddress}-{(export ? "Export" : "Import")}".ToLowerInvariant();
        lock (Lock)
        {
            if (!_serviceCache.ContainsKey(key))
            {
                _logger.Debug("Creating {Name} with key: {ServiceName}", name, key);
                _serviceCache.TryAdd(key, GoogleServices.GetStorageService(_configuration, serviceAccount,
                    GetCertificateToUse(_configuration, export), emailAddress, export, accessAsUser));
            }
        }
        return (StorageService)_serviceCache[key];
    }
    
    /// <summary>
    /// isBot, isImportMode and isAdmin change how the client is built and are part of the key.
    /// Each variant for a given user and side gets its own cache entry.
    /// </summary>
    public HangoutsChatService HangoutsService(string emailAddress, bool export, bool isBot, bool isImportMode, bool isAdmin)
    {
        // The booleans render as True or False before lowercasing. A non-bot, import-mode admin on
        // the export side therefore ends in -export-false-true-true.
        var key = $"HangoutsService-{emailAddress}-{(export ? "Export" : "Import")}-{isBot}-{isImportMode}-{isAdmin}".ToLowerInvariant();
        lock (Lock)
        {
            if (!_serviceCache.ContainsKey(key))
            {
                _logger.Debug("Creating HangoutsService with key: {ServiceName}", key);
                _serviceCache.TryAdd(key, GoogleServices.GetHangoutsService(_configuration,
                    export ? _configuration.ExportGoogleServiceAccountEmail : _configuration.ImportGoogleServiceAccountEmail,
                     GetCertificateToUse(_configuration, export), emailAddress, export, isBot, isImportMode, isAdmin));
            }
        }
        return (HangoutsChatService)_serviceCache[key];
    }
    
    public DocsService Docs(string emailAddress, bool export)
    {
        var key = $"DocsService-{emailAddress}-{(export ? "Export" : "Import")}".ToLowerInvariant();
        // GetOrAdd runs without the shared lock. Under contention the delegate may run for more
        // than one caller, but the dictionary keeps and returns a single value for the key.
        return (DocsService)_serviceCache.GetOrAdd(key, _ =>
        {
            _logger.Debug("Creating DocsService with key: {ServiceName}", key);
            return GoogleServices.GetDocsService(_configuration,
                export ? _configuration.ExportGoogleServiceAccountEmail : _configuration.ImportGoogleServiceAccountEmail,
                GetCertificateToUse(_configuration, export), emailAddress, export);
        });
    }
    
    public SheetsService Sheets(string emailAddress, bool export)
    {
        var key = $"SheetsService-{emailAddress}-{(export ? "Export" : "Import")}".ToLowerInvariant();
        return (SheetsService)_serviceCache.GetOrAdd(key, _ =>
        {
            _logger.Debug("Creating SheetsService with key: {ServiceName}", key);
            return GoogleServices.GetSheetsService(_configuration,
                export ? _configuration.ExportGoogleServiceAccountEmail : _configuration.ImportGoogleServiceAccountEmail,
                GetCertificateToUse(_configuration, export), emailAddress, export);
        });
    }
    
    public SlidesService Slides(string emailAddress, bool export)
    {
        var key = $"SlidesService-{emailAddress}-{(export ? "Export" : "Import")}".ToLowerInvariant();
        return (SlidesService)_serviceCache.GetOrAdd(key, _ =>
        {
            _logger.Debug("Creating SlidesService with key: {ServiceName}", key);
            return GoogleServices.GetSlidesService(_configuration,
                export ? _configuration.ExportGoogleServiceAccountEmail : _configuration.ImportGoogleServiceAccountEmail,
                GetCertificateToUse(_configuration, export), emailAddress, export);
        });
    }

    public CloudIdentityService CloudIdentity(string emailAddress, bool export)
    {
        var key = $"CloudIdentity-{emailAddress}-{(export ? "Export" : "Import")}".ToLowerInvariant();
        lock (Lock)
        {
            // Unlike the other locked getters, the lookup, build and add all happen inside the
            // lock. The built instance is returned directly, without a second dictionary read.
            if (_serviceCache.TryGetValue(key, out var cachedService))
            {
                return (CloudIdentityService)cachedService;
            }
            
            _logger.Debug("Creating CloudIdentityService with key: {ServiceName}", key);
            
            var service = GoogleServices.GetCloudIdentityService(
                _configuration,
                export ? _configuration.ExportGoogleServiceAccountEmail : _configuration.ImportGoogleServiceAccountEmail,
                GetCertificateToUse(_configuration, export), 
                emailAddress, 
                export);

            _serviceCache.TryAdd(key, service);
            return service;
        }
    }
    #endregion
    
    /// <summary>
    /// Returns a key file path that may be a JSON key rather than a certificate. The branches below
    /// are checked in order, and the first one that matches wins.
    /// </summary>
    private string GetCertificateToUse(Configuration configuration, bool export)
    {
        // Only the export side can take this branch. A Google Workspace export reads the Cloud
        // Storage authentication method, and any value other than certificate, not only JsonKey,
        // yields the JSON key path.
        if (configuration.MigrationPlatform == MigrationPlatformExport.GoogleWorkspace && export)
        {
            return configuration.GoogleCloudStorageAuthenticationMethodExport !=
                   GoogleAuthenticationMethod.ServiceAccounCertificate
                ? _configuration.GoogleCloudStorageJsonKeyPathExport
                : _configuration.GoogleCloudStoragePrivateKeyPathExport;
        }
        
        // A Takeout or Cloud Storage side that uses certificate authentication gets
        // the private key path for that side.
        if ((configuration.MigrationPlatform is MigrationPlatformExport.GoogleTakeout or MigrationPlatformExport.GoogleCloudStorage
             && configuration.GoogleCloudStorageAuthenticationMethodExport ==
             GoogleAuthenticationMethod.ServiceAccounCertificate) && export
            || (configuration.MigrationPlatformImport is MigrationPlatformImport.GoogleTakeout or MigrationPlatformImport.GoogleCloudStorage
                && _configuration.GoogleCloudStorageAuthenticationMethodImport ==
                GoogleAuthenticationMethod.ServiceAccounCertificate && !export))
        {
            // The condition above already fixed the side, so the flag here only picks between the
            // two private key paths. Because && binds tighter than ||, each half of that condition
            // is tied to its own side.
            return !export
                ? _configuration.GoogleCloudStoragePrivateKeyPathImport
                : _configuration.GoogleCloudStoragePrivateKeyPathExport;
        }
        
        // A Takeout or Cloud Storage side that uses JSON key authentication gets
        // the JSON key path for that side. If the method is neither certificate nor JSON key,
        // control falls through to the general settings.
        if ((configuration.MigrationPlatform is MigrationPlatformExport.GoogleTakeout or MigrationPlatformExport.GoogleCloudStorage
             && configuration.GoogleCloudStorageAuthenticationMethodExport == GoogleAuthenticationMethod.JsonKey) && export
            || (configuration.MigrationPlatformImport is MigrationPlatformImport.GoogleTakeout or MigrationPlatformImport.GoogleCloudStorage
                && _configuration.GoogleCloudStorageAuthenticationMethodImport == GoogleAuthenticationMethod.JsonKey && !export))
        {
            // E.g. an import side with import platform GoogleTakeout and import method JsonKey
            // returns GoogleCloudStorageJsonKeyPathImport.
            return !export
                ? _configuration.GoogleCloudStorageJsonKeyPathImport
                : _configuration.GoogleCloudStorageJsonKeyPathExport;
        }
        
        // Reached for every other platform, and for a Takeout or Cloud Storage side whose method
        // is neither certificate nor JSON key. From here on the general per-side authentication
        // method decides.
        if (configuration.GoogleExportAuthenticationMethod == GoogleAuthenticationMethod.ServiceAccounCertificate &&
            export ||
            _configuration.GoogleImportAuthenticationMethod == GoogleAuthenticationMethod.ServiceAccounCertificate &&
            !export)
        {
            return !export ? _configuration.ImportGoogleCertificatePath : _configuration.ExportGoogleCertificatePath;
        }
        
        // Any general method other than certificate lands on the JSON path for the side. E.g. an
        // import with GoogleImportAuthenticationMethod JsonKey returns ImportGoogleJsonPath.
        return !export ? _configuration.ImportGoogleJsonPath : _configuration.ExportGoogleJsonPath;
    }
}
