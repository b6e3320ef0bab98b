/*
 * Carries what Google service-account authentication needs: email, scopes, the impersonated user,
 * key material, and migration settings. The configuration-based constructor chooses the key form
 * for the import or export side. When that side uses certificate authentication for the current
 * platform, it may load a certificate. Otherwise it reads a JSON private key. Certificate has a
 * private setter, so only that constructor fills it. ToString writes the descriptive properties as
 * JSON and leaves out the certificate and private key.
 */
using System.Security.Cryptography.X509Certificates;
using Google.GData.Client;
using Newtonsoft.Json;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Cache;
using MelveVia.Migrate.Migration.Core.ConfigSection;
using MelveVia.Migrate.Migration.Core.MaaS;
using MelveVia.Migrate.Migration.Google.Auth;

namespace MelveVia.Migrate.Migration.Google.Auth;

public class ServiceAccountCredentialArguments {
    private string serviceAccountEmail;
    private IEnumerable<string> scopes;
    private string userId;
    private X509Certificate2 certificate;
    private OAuth2TokenObtained notifier;
    private AuthenticationPlatformType authenticationPlatformType;
    private MaasSettings maasSettings;
    private IGoogleAccessTokenCache googleTokenHelper;
    private string privateKey;
    private AdminPermissionType adminPermissionType;
    private bool isExport;
    private Purpose purpose;

    public string ServiceAccountEmail {
        get => serviceAccountEmail;
        set => serviceAccountEmail = value;
    }

    public IEnumerable<string> Scopes {
        get => scopes;
        set => scopes = value;
    }

    public string UserId {
        get => userId;
        set => userId = value;
    }

    public X509Certificate2 Certificate {
        get => certificate;
        private set => certificate = value;
    }

    public OAuth2TokenObtained Notifier {
        get => notifier;
        set => notifier = value;
    }

    public AuthenticationPlatformType AuthenticationPlatformType {
        get => authenticationPlatformType;
        set => authenticationPlatformType = value;
    }

    public MaasSettings MaasSettings {
        get => maasSettings;
        set => maasSettings = value;
    }

    public IGoogleAccessTokenCache GoogleTokenHelper {
        get => googleTokenHelper;
        set => googleTokenHelper = value;
    }

    public string PrivateKey {
        get => privateKey;
        set => privateKey = value;
    }

    public AdminPermissionType AdminPermissionType {
        get => adminPermissionType;
        set => adminPermissionType = value;
    }

    public bool IsExport {
        get => isExport;
        set => isExport = value;
    }

    public Purpose Purpose {
        get => purpose;
        set => purpose = value;
    }

    /// <summary>
    /// Leaves every field at its default, so callers must set the properties they need.
    /// </summary>
    public ServiceAccountCredentialArguments() { }

    public ServiceAccountCredentialArguments(Configuration configuration, string certificatePath, bool isExport = false)
    {
        IsExport = isExport;
        // The flag decides which settings are checked. Import uses the import authentication
        // method and import platform, and export uses the export ones.
        if (!isExport)
        {
            // Because && binds tighter than ||, this reads as certificate auth on Drive or
            // Workspace, or certificate-based Cloud Storage auth on Cloud Storage.
            if (configuration.GoogleImportAuthenticationMethod == GoogleAuthenticationMethod.Certificate && (configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleDrive || configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleWorkspace) ||
                configuration.GoogleCloudStorageAuthenticationMethodImport == GoogleAuthenticationMethod.Certificate && configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleCloudStorage)
            {
                if (ShouldUseAsCertificateBasedConfiguration(configuration))
                {
                    Certificate = CertificateHelper.X509Certificate2(configuration, certificatePath, "notasecret", X509KeyStorageFlags.Exportable);
                }
                // Once a certificate method matches, the constructor returns here even when no
                // certificate was loaded. In that case neither Certificate nor PrivateKey is set.
                return;
            }
        }
        else
        {
            // On the export side, the Cloud Storage test covers the plain, backup and archive
            // platforms.
            if (configuration.GoogleExportAuthenticationMethod == GoogleAuthenticationMethod.Certificate && (configuration.MigrationPlatform == MigrationPlatformExport.GoogleWorkspace || configuration.MigrationPlatform == MigrationPlatformExport.GoogleDrive) ||
                configuration.GoogleCloudStorageAuthenticationMethodExport == GoogleAuthenticationMethod.Certificate && (configuration.MigrationPlatform == MigrationPlatformExport.GoogleCloudStorage || configuration.MigrationPlatform == MigrationPlatformExport.GoogleCloudStorageBackup || configuration.MigrationPlatform == MigrationPlatformExport.GoogleCloudStorageArchive))
            {
                if (ShouldUseAsCertificateBasedConfiguration(configuration))
                {
                    Certificate = CertificateHelper.X509Certificate2(configuration, certificatePath, "notasecret", X509KeyStorageFlags.Exportable);
                }
                return;
            }
        }

        // Reached for every platform or method that doesn't match a certificate case on the chosen
        // side.
        PrivateKey = GoogleJsonKeyHelper.GetJsonPrivateKey(configuration, certificatePath);
    }

    private static bool ShouldUseAsCertificateBasedConfiguration(Configuration configuration)
    {
        // This reads as (neither deprovisioning nor coop mode) or
        // MaasSettings.AuthBasedOnCertificate. Because of short-circuiting, MaasSettings is read
        // only in deprovisioning or coop mode. For example, coop mode with AuthBasedOnCertificate
        // false gives false.
        return !configuration.IsDeprovisioningMode && !configuration.IsCoop || configuration.MaasSettings.AuthBasedOnCertificate;
    }

    public override string ToString()
    {
        // Certificate and PrivateKey are left out of the anonymous object, so neither appears in
        // the string.
        return JsonConvert.SerializeObject(new
        {
            ServiceAccountEmail,
            Scopes,
            UserId,
            Notifier,
            AuthenticationPlatformType,
            MaasSettings,
            GoogleTokenHelper,
            AdminPermissionType,
            IsExport,
            Purpose
        });
    }
}
