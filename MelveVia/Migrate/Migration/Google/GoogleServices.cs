/*
 * Builds each Google API client from an initializer returned by GetInitializer. Each call passes
 * the configuration, the service account email, the user email, the key file path, the scopes
 * joined into one space-separated string, and the side. The seventh argument is true for every
 * client except storage without user access and chat as a bot. Only Drive adds a request
 * interceptor and a longer timeout, and only Storage can redirect its base address.
 * GoogleServiceFactory calls these static methods once per cache key, so what is set here lasts
 * for the life of a cached client.
 */
using System.Net.Http;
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

namespace MelveVia.Migrate.Migration.Google;

using System;
using MelveVia.Migrate.Migration.Core;

/// <summary>
/// The builders are static and need nothing from an instance; the primary constructor only forwards
/// the configuration to the base class.
/// </summary>
public class GoogleServices(Configuration configuration) : GoogleBaseService(configuration)
{
    /// <summary>
    /// Applied only to the Drive client; the other clients keep whatever timeout their initializer
    /// gives them.
    /// </summary>
    private static readonly TimeSpan HttpClientTimeout = TimeSpan.FromMinutes(30);
    
    public static DriveService GetDriveService(Configuration configuration, string serviceEmail, string certificatePath,string userEmail, bool isExport, AdminPermissionType adminPermission)
    {
        // The Drive and app-data scopes are joined with a space into one scope string. The
        // caller's admin permission passes through unchanged.
        var service = new DriveService(GetInitializer(configuration, serviceEmail, userEmail, certificatePath,
            $"{DriveService.Scope.Drive} {DriveService.Scope.DriveAppdata}", isExport, true, adminPermission));
        // The interceptor is attached to this client's message handler, so it runs on each request
        // the client executes.
        service.HttpClient.MessageHandler.AddExecuteInterceptor(new ExpansiveAccessInterceptor());
        // Set after construction on the client's HttpClient, so it covers every call made through
        // this instance.
        service.HttpClient.Timeout = HttpClientTimeout;
        return service;
    }

    public static CalendarService GetCalendarService(Configuration configuration, string serviceEmail, string certificatePath, string userEmail, bool isExport)
    {
        return new CalendarService(GetInitializer(configuration, serviceEmail, userEmail, certificatePath, CalendarService.Scope.Calendar, isExport, true, AdminPermissionType.NotRequired));
    }

    public static TasksService GetTasksService(Configuration configuration, string serviceEmail, string certificatePath, string userEmail, bool isExport)
    {
        // Calendar and Gmail pass NotRequired explicitly, while Tasks and most other builders
        // leave the admin permission argument to GetInitializer's default.
        return new TasksService(GetInitializer(configuration, serviceEmail, userEmail, certificatePath, TasksService.Scope.Tasks, isExport, true));
    }

    public static DirectoryService GetDirectoryService(Configuration configuration, string serviceEmail, string certificatePath, string userEmail, bool isExport)
    {
        // The only builder here that fixes AdminPermissionType.AccessAs. User and group directory
        // scopes are requested together.
        return new DirectoryService(GetInitializer(configuration, serviceEmail, userEmail, certificatePath, $"{DirectoryService.Scope.AdminDirectoryUser} {DirectoryService.Scope.AdminDirectoryGroup}", isExport, true, AdminPermissionType.AccessAs));
    }
    
    public static DirectoryService GetCalendarResourceService(Configuration configuration, string serviceEmail, string certificatePath, string userEmail, bool isExport)
    {
        return new DirectoryService(GetInitializer(configuration, serviceEmail, userEmail, certificatePath, DirectoryService.Scope.AdminDirectoryResourceCalendar, isExport, true));
    }

    public static GmailService GetGmailService(Configuration configuration, string serviceEmail, string certificatePath, string userEmail, bool isExport)
    {
        // The scopes come from GetMailScopes, which is given the configuration and the side.
        return new GmailService(GetInitializer(configuration, serviceEmail, userEmail, certificatePath, GetMailScopes(configuration, isExport), isExport, true, AdminPermissionType.NotRequired));
    }
    
    public static GmailService GetGmailSettingsService(Configuration configuration, string serviceEmail, string certificatePath, string userEmail, bool isExport, bool useGmailSettingsSharingScope)
    {
        // Either the sharing scope or the basic scope, never both; the factory caches the two
        // variants under separate keys.
        var scope = useGmailSettingsSharingScope
            ? GmailService.Scope.GmailSettingsSharing
            : GmailService.Scope.GmailSettingsBasic;

        return new GmailService(GetInitializer(configuration, serviceEmail, userEmail, certificatePath, scope, isExport, true));
    }

    public static StorageService GetStorageService(Configuration configuration, string serviceEmail, string certificatePath, string userEmail, bool isExport, bool accessStorageAsUser)
    {
        // User access asks for read-write storage; otherwise the cloud-platform scope is used. The
        // same flag is also passed as the seventh initializer argument.
        var scope = accessStorageAsUser ? StorageService.Scope.DevstorageReadWrite : StorageService.Scope.CloudPlatform;

        var initializer = GetInitializer(configuration, serviceEmail, userEmail, certificatePath, scope, isExport, accessStorageAsUser);
        // A Cloud Storage server on this machine (an emulator), as Google's storage clients find one.
        if (Environment.GetEnvironmentVariable("STORAGE_EMULATOR_HOST") is { Length: > 0 } emulator)
        {
            // Trailing slashes are trimmed so exactly one slash precedes storage/v1/. When the
            // variable is unset or empty, the initializer's base address is left as it is.
            initializer.BaseUri = emulator.TrimEnd('/') + "/storage/v1/";
        }
        return new StorageService(initializer);
    }
    
    public static VaultService GetVaultService(Configuration configuration, string serviceEmail, string certificatePath, string userEmail, bool isExport)
    {
        // Both the read-write and the read-only eDiscovery scopes are requested in one string.
        return new VaultService(GetInitializer(configuration, serviceEmail, userEmail, certificatePath, $"{VaultService.Scope.Ediscovery} {VaultService.Scope.EdiscoveryReadonly}", isExport, true));
    }

    public static LicensingService GetLicensingService(Configuration configuration, string serviceEmail, string certificatePath, string userEmail, bool isExport)
    {
        return new LicensingService(GetInitializer(configuration, serviceEmail, userEmail, certificatePath, LicensingService.Scope.AppsLicensing, isExport, true));
    }

    public static FormsService GetFormsService(Configuration configuration, string serviceEmail, string certificatePath, string userEmail, bool isExport)
    {
        // Forms is given the full Drive scope as a literal string.
        return new FormsService(GetInitializer(configuration, serviceEmail, userEmail, certificatePath, "https://www.googleapis.com/auth/drive", isExport, true));
    }
    
    public static DocsService GetDocsService(Configuration configuration, string serviceEmail, string certificatePath, string userEmail, bool isExport)
    {
        return new DocsService(GetInitializer(configuration, serviceEmail, userEmail, certificatePath, DocsService.Scope.Documents, isExport, true));
    }
    
    public static SheetsService GetSheetsService(Configuration configuration, string serviceEmail, string certificatePath, string userEmail, bool isExport)
    {
        return new SheetsService(GetInitializer(configuration, serviceEmail, userEmail, certificatePath, SheetsService.Scope.Spreadsheets, isExport, true));
    }
    
    public static SlidesService GetSlidesService(Configuration configuration, string serviceEmail, string certificatePath, string userEmail, bool isExport)
    {
        return new SlidesService(GetInitializer(configuration, serviceEmail, userEmail, certificatePath, SlidesService.Scope.Presentations, isExport, true));
    }

    public static PeopleServiceService GetPeopleService(Configuration configuration, string serviceEmail, string certificatePath, string userEmail, bool isExport)
    {
        // Contacts, other contacts and the directory are read through the one People client.
        return new PeopleServiceService(GetInitializer(configuration, serviceEmail, userEmail, certificatePath,
            "https://www.googleapis.com/auth/contacts https://www.googleapis.com/auth/contacts.other.readonly https://www.googleapis.com/auth/directory.readonly",
            isExport, true));
    }

    public static HangoutsChatService GetHangoutsService(Configuration configuration, string serviceEmail, string certificatePath, string userEmail, bool isExport, bool isBot, bool isImportMode, bool isAdmin)
    {
        // A bot acts as the service account itself; import mode writes history with the import
        // scope; an administrator also gets the admin scopes for spaces and members.
        string scope = isBot
            ? "https://www.googleapis.com/auth/chat.bot"
            : isImportMode
                ? "https://www.googleapis.com/auth/chat.import"
                : "https://www.googleapis.com/auth/chat.spaces https://www.googleapis.com/auth/chat.messages https://www.googleapis.com/auth/chat.memberships https://www.googleapis.com/auth/chat.messages.reactions";
        // Admin scopes are appended only for a non-bot caller. E.g. isBot false, isImportMode true
        // and isAdmin true give the import scope followed by the two admin scopes.
        if (isAdmin && !isBot)
        {
            scope += " https://www.googleapis.com/auth/chat.admin.spaces https://www.googleapis.com/auth/chat.admin.memberships";
        }

        // !isBot is passed as the seventh argument, so a bot client is the only chat client built
        // with false there.
        return new HangoutsChatService(GetInitializer(configuration, serviceEmail, userEmail, certificatePath, scope, isExport, !isBot));
    }

    public static CloudIdentityService GetCloudIdentityService(
        Configuration configuration,
        string serviceEmail,
        string certificatePath,
        string userEmail,
        bool isExport)
    {
        // Wir verwenden direkt den String-Scope für CloudIdentity Policies ReadOnly
        const string scope = "https://www.googleapis.com/auth/cloud-identity.policies.readonly";

        return new CloudIdentityService(GetInitializer(
            configuration,
            serviceEmail,
            userEmail,
            certificatePath,
            scope,
            isExport,
            true));
    }
}
