/*
 * Picks the Microsoft Graph connection settings for one migration direction from a shared
 * Configuration. Export reads the Export-suffixed values, and any other direction reads the plain
 * ones. All values are copied once in the constructor and exposed as read-only properties, except
 * ClientIdDelegated, which is settable.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;

namespace MelveVia.Migrate.Migration.Microsoft;

/// <summary>
///     Resolves the Microsoft Graph settings for a direction.
///     Export and import read different configuration values.
/// </summary>
public class GraphConfigurationResolver : IGraphConfigurationResolver
{
    private string _clientIdDelegated;
    private readonly string _clientSecretDelegated;
    private readonly int _microsoftGraphRetryCount;
    private readonly bool _isModernAuthentication;
    private readonly Configuration _configuration;
    private readonly string _adminUserName;
    private readonly Direction _direction;
    private readonly ExchangeWSAuthenticationMethod _authenticationMethod;
    private readonly string _domain;
    private readonly string _certificatePassword;
    private readonly string _certificatePath;
    private readonly string _clientId;
    private readonly int _microsoftGraphTimeout;
    private readonly int _microsoftGraphPageSize;
    private readonly AzureEnvironment _azureEnvironment;

    /// <param name="configuration">Settings from command line</param>
    /// <param name="direction"></param>
    public GraphConfigurationResolver(Configuration configuration, Direction direction)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));

        _configuration = configuration;
        // Every ternary in this constructor follows the same rule: Direction.Export takes the
        // Export-suffixed setting, and anything else takes the import setting.
        _authenticationMethod = direction == Direction.Export ? configuration.ExchangeWsAuthenticationMethodExport : configuration.ExchangeWsAuthenticationMethod;

        _direction = direction;
        _isModernAuthentication = direction == Direction.Export ? configuration.IsModernAuthenticationExport() : configuration.IsModernAuthenticationImport();
        _azureEnvironment = direction == Direction.Export ? configuration.AzureEnvironmentExport : configuration.AzureEnvironment;

        _adminUserName = direction == Direction.Export ? configuration.ExchangeWsAdminNameExport : configuration.ExchangeWsAdminName;

        // This check reads the property, which returns the field assigned just above. The
        // assignment must therefore come before the check.
        ThrowIf.Argument.IsEmpty(AdminUserName, nameof(AdminUserName));

        _domain = direction == Direction.Export ? configuration.ExchangeWsDomainNameExport : configuration.ExchangeWsDomainName;

        // Only the admin name and domain are checked here; the client id, certificate and timing
        // values are taken as they are.
        ThrowIf.Argument.IsEmpty(Domain, nameof(Domain));

        _clientId = direction == Direction.Export ? configuration.MicrosoftGraphClientIdExport : configuration.MicrosoftGraphClientId;
        // Unlike the other settings, the delegated client id does not depend on direction.
        _clientIdDelegated = configuration.MicrosoftGraphClientIdDelegated;
        _certificatePath = direction == Direction.Export ? configuration.MicrosoftGraphPfxCertificatePathExport : configuration.MicrosoftGraphPfxCertificatePath;
        _certificatePassword = direction == Direction.Export ? configuration.MicrosoftGraphPfxCertificatePasswordExport : configuration.MicrosoftGraphPfxCertificatePassword;
        // The delegated secret comes from the direction's MicrosoftGraphClientSecret setting.
        _clientSecretDelegated = direction == Direction.Export ? configuration.MicrosoftGraphClientSecretExport : configuration.MicrosoftGraphClientSecret;
        _microsoftGraphTimeout = direction == Direction.Export ? configuration.MicrosoftGraphTimeoutExport : configuration.MicrosoftGraphTimeout;
        _microsoftGraphPageSize = direction == Direction.Export ? configuration.MicrosoftGraphPageSizeExport : configuration.MicrosoftGraphPageSize;
        _microsoftGraphRetryCount = direction == Direction.Export ? configuration.MicrosoftGraphRetryCountExport : configuration.MicrosoftGraphRetryCount;
    }

    public string ClientIdDelegated
    {
        get => _clientIdDelegated;
        // This is the only property that can change after construction.
        set => _clientIdDelegated = value;
    }

    public string ClientSecretDelegated => _clientSecretDelegated;
    public int MicrosoftGraphRetryCount => _microsoftGraphRetryCount;
    public bool IsModernAuthentication => _isModernAuthentication;
    public Configuration Configuration => _configuration;
    public string AdminUserName => _adminUserName;
    public Direction Direction => _direction;
    public ExchangeWSAuthenticationMethod AuthenticationMethod => _authenticationMethod;
    public string Domain => _domain;
    public string CertificatePassword => _certificatePassword;
    public string CertificatePath => _certificatePath;
    public string ClientId => _clientId;
    public int MicrosoftGraphTimeout => _microsoftGraphTimeout;
    public int MicrosoftGraphPageSize => _microsoftGraphPageSize;
    public AzureEnvironment AzureEnvironment => _azureEnvironment;
}
