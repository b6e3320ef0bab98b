/*
 * Resolves the SharePoint connection settings for one migration direction, choosing the Export or
 * import variant of each configuration value once in the constructor and exposing the results as
 * read-only properties. The constructor follows one of two paths. For on-premises it reads the
 * on-premises settings, builds network credentials and returns early. Otherwise it reads the admin
 * URL, admin account, Graph client and certificate data, and may also validate Migration API
 * storage. SharePointUrl, SharePointMyUrl and Tenant are recomputed on every read from the
 * resolved admin URL, hybrid flag and top-level domain.
 */
using System;
using System.Net;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.CustomExceptions;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

public class ConfigurationResolver : IConfigurationResolver
{
    /// <summary>
    /// Keeps the constructor argument exactly as passed. Unlike CheckIsSharePointTestShouldRun, it
    /// is never cleared for on-premises and cannot be set later. The URL getters read it to decide
    /// whether a missing hybrid URL throws.
    /// </summary>
    private readonly bool _checkIsSharePointTestShouldRun;
    /// <summary>
    /// The constructor never sets this field, so it stays null until a caller assigns
    /// ClientIdDelegated.
    /// </summary>
    private string? _clientIdDelegated;
    private readonly string? _azureAccountKey;
    private readonly string? _azureAccountName;
    private readonly SharePointMigrationApiStorage _sharePointMigrationApiAzureStorage;
    private readonly ICredentials? _credentials;
    private readonly string _topLevelDomain;
    private readonly bool _isModernAuthentication;
    private readonly int _sharePointRetryCount;
    private readonly int _sharePointTimeout;
    private readonly bool _isHybrid;
    private readonly string _sharePointAdminUrl;
    private readonly Core.Configuration _configuration;
    private readonly string _adminUserName;
    private readonly string _adminPassword;
    private readonly Direction _direction;
    private readonly bool _isSharePointOnPremise;
    private readonly ExchangeWSAuthenticationMethod _authenticationMethod;
    private readonly string _domain;
    private readonly string? _certificatePassword;
    private readonly string? _certificatePath;
    private readonly string? _clientId;
    private readonly bool _isSharePointMigrationApi;
    private readonly AzureEnvironment _azureEnvironment;
    /// <summary>
    /// Backing field for the settable CheckIsSharePointTestShouldRun property. It starts from the
    /// constructor argument, and the on-premises branch sets it to false.
    /// </summary>
    private bool _checkIsSharePointTestShouldRunValue;

    public ConfigurationResolver(Core.Configuration configuration, Direction direction, bool checkIsSharePointTestShouldRun = true)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        _direction = direction;
        _checkIsSharePointTestShouldRun = checkIsSharePointTestShouldRun;
        // Must be set before the Migration API check further down, which reads this property.
        CheckIsSharePointTestShouldRun = checkIsSharePointTestShouldRun;
        _configuration = configuration;
        _authenticationMethod = Direction == Direction.Export
            ? configuration.ExchangeWsAuthenticationMethodExport
            : configuration.ExchangeWsAuthenticationMethod;
        // Every other direction-based value below depends on Direction, so _direction has to be
        // assigned first.
        _isSharePointOnPremise = configuration.IsSharePointOnPremise(Direction == Direction.Export);
        _sharePointTimeout = Direction == Direction.Export
            ? configuration.SharePointTimeoutExport
            : configuration.SharePointTimeout;
        _sharePointRetryCount = Direction == Direction.Export
            ? configuration.SharePointRetryCountExport
            : configuration.SharePointRetryCount;
        _isModernAuthentication = Direction == Direction.Export
            ? configuration.IsModernAuthenticationExport()
            : configuration.IsModernAuthenticationImport();
        _isSharePointMigrationApi = Direction == Direction.Export
            ? configuration.SharePointOnlineMigrationApiExport
            : configuration.SharePointOnlineMigrationApi;
        _azureEnvironment = Direction == Direction.Export ? configuration.AzureEnvironmentExport : configuration.AzureEnvironment;;
        // The on-premises path reads only the ...Export on-premises settings, whatever the
        // direction. It overrides the timeout and retry count chosen above and leaves the Graph
        // client, certificate, hybrid, top-level domain and storage fields at their defaults.
        if (IsSharePointOnPremise)
        {
            CheckIsSharePointTestShouldRun = false;
            _adminUserName = configuration.SharePointOnPremiseAdminNameExport;
            _adminPassword = configuration.SharePointOnPremiseAdminPasswordExport;
            _domain = configuration.SharePointOnPremiseDomainNameExport;
            _sharePointTimeout = configuration.SharePointOnPremiseTimeoutExport;
            _sharePointRetryCount = configuration.SharePointOnPremiseRetryCountExport;
            _sharePointAdminUrl = configuration.SharePointOnPremiseCentralAdministrationUrlExport;
            // The credential is created before the emptiness checks, so an empty name, password or
            // domain throws only after it has been built.
            _credentials = new NetworkCredential(AdminUserName, AdminPassword, Domain);
            ThrowIf.Argument.IsEmpty(AdminUserName, "configData.AdminUserName");
            ThrowIf.Argument.IsEmpty(AdminPassword, "configData.AdminPassword");
            ThrowIf.Argument.IsEmpty(Domain, "configData.Domain");
            return;
        }

        // Storage settings are read only when the test flag is still true. With the flag off,
        // MigrationApiAzureStorage keeps its default value and no account check runs.
        if (IsSharePointMigrationApi && CheckIsSharePointTestShouldRun)
        {
            _sharePointMigrationApiAzureStorage = configuration.SharePointOnlineMigrationApiStorage;
            _azureAccountName = Direction == Direction.Export == true
                ? configuration.SharePointOnlineMigrationApiStorageAccountNameExport
                : configuration.SharePointOnlineMigrationApiStorageAccountName;
            _azureAccountKey = Direction == Direction.Export == true
                ? configuration.SharePointOnlineMigrationApiStorageAccountKeyExport
                : configuration.SharePointOnlineMigrationApiStorageAccountKey;
            if (MigrationApiAzureStorage == SharePointMigrationApiStorage.AzureStorage)
            {
                if (string.IsNullOrEmpty(AzureAccountName) || string.IsNullOrEmpty(AzureAccountKey))
                {
                    throw new ConfigurationCheckException("Inline Account and Key are required.");
                }
                
                // Only the Base64 format of the key is checked here. Convert.FromBase64String
                // throws FormatException on malformed input, and that exception is turned into a
                // configuration error.
                try
                {
                    Convert.FromBase64String(AzureAccountKey);
                }
                catch (FormatException)
                {
                    throw new ConfigurationCheckException($"The SharePoint Online second stage staging Storage Key is invalid");
                }
            }
        }

        
        _sharePointAdminUrl = Direction == Direction.Export == true
            ? configuration.SharePointAdminUrlExport?.Trim('/')
            : configuration.SharePointAdminUrl?.Trim('/');
        _adminUserName = Direction == Direction.Export == true
            ? configuration.ExchangeWsAdminNameExport
            : configuration.ExchangeWsAdminName;
        ThrowIf.Argument.IsEmpty(AdminUserName, "configData.AdminUserName");
        _adminPassword = Direction == Direction.Export == true ? configuration.ExchangeWsAdminPasswordExport : configuration.ExchangeWsAdminPassword;
        _domain = Direction == Direction.Export == true ? configuration.ExchangeWsDomainNameExport : configuration.ExchangeWsDomainName;
        ThrowIf.Argument.IsEmpty(Domain, "configData.Domain");
        _clientId = Direction == Direction.Export == true ? configuration.MicrosoftGraphClientIdExport : configuration.MicrosoftGraphClientId;
        _certificatePath = Direction == Direction.Export
            ? configuration.MicrosoftGraphPfxCertificatePathExport
            : configuration.MicrosoftGraphPfxCertificatePath;
        _certificatePassword =
            Direction == Direction.Export ? configuration.MicrosoftGraphPfxCertificatePasswordExport : configuration.MicrosoftGraphPfxCertificatePassword;
        _isHybrid = Direction == Direction.Export ? configuration.SharePointHybridExport : configuration.SharePointHybrid;
        // With the test flag on, the trimmed URL is replaced by the result of
        // GetCheckSharePointAdminUrl. Otherwise the trimmed value is kept as it is.
        _sharePointAdminUrl = checkIsSharePointTestShouldRun
            ? OneDriveHelper.GetCheckSharePointAdminUrl(Domain,
                IsHybrid, SharePointAdminUrl)
            : SharePointAdminUrl;
        // Hybrid setups take their site URLs straight from the configuration, so TopLevelDomain
        // stays null for them.
        if (!IsHybrid)
        {
            _topLevelDomain = OneDriveHelper.GetTopLevelDomainFromSharePointAdminUrl(SharePointAdminUrl);
        }

        // With certificate authentication, AdminPassword is never required. ClientId and
        // CertificatePath are required when the mode is neither deprovisioning nor co-op, or when
        // MaasSettings.AuthBasedOnCertificate is true. For example, co-op with no MaasSettings
        // skips both checks.
        if (AuthenticationMethod == ExchangeWSAuthenticationMethod.Certificate)
        {
            if (
                !(configuration.IsDeprovisioningMode || configuration.IsCoop) || configuration.MaasSettings?.AuthBasedOnCertificate == true)
            {
                ThrowIf.Argument.IsEmpty(ClientId, "configData.ClientId");
                ThrowIf.Argument.IsEmpty(CertificatePath, "configData.CertificatePath");
            }

            return;
        }
        // Every non-certificate method reaches this check, so a password is required for them.
        ThrowIf.Argument.IsEmpty(AdminPassword, "configData.AdminPassword");
    }

    public string? ClientIdDelegated
    {
        get => _clientIdDelegated;
        set => _clientIdDelegated = value;
    }

    public string? AzureAccountKey => _azureAccountKey;

    public string? AzureAccountName => _azureAccountName;

    public SharePointMigrationApiStorage MigrationApiAzureStorage => _sharePointMigrationApiAzureStorage;

    public ICredentials? Credentials => _credentials;

    public string? TopLevelDomain => _topLevelDomain;

    public bool IsModernAuthentication => _isModernAuthentication;

    public int RetryCount => _sharePointRetryCount;

    public int Timeout => _sharePointTimeout;

    public bool IsHybrid => _isHybrid;

    public string? SharePointAdminUrl => _sharePointAdminUrl;

    public Core.Configuration Configuration => _configuration;

    public string? AdminUserName => _adminUserName;

    public string? AdminPassword => _adminPassword;

    public Direction Direction => _direction;

    public bool IsSharePointOnPremise => _isSharePointOnPremise;

    public ExchangeWSAuthenticationMethod AuthenticationMethod => _authenticationMethod;

    public string Domain => _domain;

    public string? CertificatePassword => _certificatePassword;

    public string? CertificatePath => _certificatePath;

    public string? ClientId => _clientId;

    /// <summary>
    /// Checked in order: hybrid first, then on-premises, then the value built from the tenant. On
    /// the on-premises path IsHybrid stays false, so that branch is never shadowed.
    /// </summary>
    public string SharePointMyUrl
    {
        get
        {
            if (IsHybrid)
            {
                var sharePointMyUrl =
                    Direction == Direction.Export ? Configuration.SharePointMySitesUrlExport : Configuration.SharePointMySitesUrl;
                // A missing hybrid URL throws only if the resolver was built with the test flag
                // on. Otherwise a null or empty value is returned.
                if (_checkIsSharePointTestShouldRun && string.IsNullOrEmpty(sharePointMyUrl))
                {
                    throw new ConfigurationCheckException("The required Hybrid setting SharePointMyUrl has not been set.");
                }

                return sharePointMyUrl;
            }

            if (IsSharePointOnPremise)
            {
                return Configuration.SharePointOnPremiseMySiteUrlExport;
            }

            // Built from Tenant and TopLevelDomain. For example, tenant "abc" and top-level domain
            // "com" give ":443/abc-my.sharepoint.com". An empty admin URL gives an empty string.
            return string.IsNullOrEmpty(SharePointAdminUrl) ? string.Empty : @"" + @":443/" + Tenant + @"-my.sharepoint." + TopLevelDomain;
        }
    }

    public string SharePointUrl
    {
        get
        {
            if (IsHybrid)
            {
                var sharePointUrl = Direction == Direction.Export ? Configuration.SharePointTeamSiteUrlExport : Configuration.SharePointTeamSiteUrl;
                if (_checkIsSharePointTestShouldRun && string.IsNullOrEmpty(sharePointUrl))
                {
                    throw new ConfigurationCheckException("The required Hybrid setting SharePointUrl has not been set.");
                }

                return sharePointUrl;
            }

            if (IsSharePointOnPremise)
            {
                return Configuration.SharePointOnPremiseTeamSiteUrlExport;
            }

            // Same construction as SharePointMyUrl without "-my", so tenant "abc" and "com" give
            // ":443/abc.sharepoint.com".
            return string.IsNullOrEmpty(SharePointAdminUrl) ? string.Empty :  @"" + @":443/" + Tenant + @".sharepoint." + TopLevelDomain;
        }
    }

    /// <summary>
    /// Returns an empty string for on-premises, for an empty admin URL and for hybrid. Only a cloud
    /// admin URL is parsed, which throws UriFormatException if it is not absolute.
    /// </summary>
    public string Tenant
    {
        get
        {
            if (IsSharePointOnPremise)
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(SharePointAdminUrl))
            {
                return string.Empty;
            }

            if (IsHybrid)
            {
                return string.Empty;
            } 
            
            var uri = new Uri(SharePointAdminUrl);
            // Searches the host for the last "-admin", ignoring case. For host
            // "abc-admin.sharepoint.com" the index is 3, so Remove(3) leaves "abc", which is then
            // lowercased.
            var topLevelDomainPosition = uri.GetComponents(UriComponents.Host, UriFormat.UriEscaped).LastIndexOf("-admin", StringComparison.OrdinalIgnoreCase);
            if (topLevelDomainPosition != -1)
            {
                return uri.GetComponents(UriComponents.Host, UriFormat.UriEscaped).Remove(topLevelDomainPosition).ToLower();
            }

            // A host without "-admin" cannot yield a tenant name, so the getter throws instead of
            // returning a guess.
            throw new ArgumentException("Invalid SharePoint Admin Url " + SharePointAdminUrl, "sharePointUrl");
        }
    }

    public bool IsSharePointMigrationApi => _isSharePointMigrationApi;

    public AzureEnvironment AzureEnvironment => _azureEnvironment;

    /// <summary>
    /// Writable after construction. Only the constructor's Migration API check reads it; the URL
    /// getters use the separate readonly copy.
    /// </summary>
    public bool CheckIsSharePointTestShouldRun
    {
        get => _checkIsSharePointTestShouldRunValue;
        set => _checkIsSharePointTestShouldRunValue = value;
    }
}
