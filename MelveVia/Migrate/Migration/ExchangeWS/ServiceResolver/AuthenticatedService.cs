using System.Net;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;
using Independentsoft.Exchange;
using RequestServerVersion = Independentsoft.Exchange.RequestServerVersion;

namespace MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver;

/// <summary>
///     The <see cref="AuthenticatedService" /> class contains all methods required to run the Exchange migration
/// </summary>
public partial class AuthenticatedService : Service, IAuthenticatedService
{
    /// <summary>
    ///     Authentication configuration class
    /// </summary>
    private readonly AuthenticatedServiceConfiguration _authenticationConfiguration;

    /// <summary>
    ///     Microsoft Token Manager
    /// </summary>
    private readonly IMicrosoftTokenManager _microsoftTokenManager;

    /// <summary>
    ///     Initializes a new instance of the <see cref="AuthenticatedService" /> class.
    /// </summary>
    public AuthenticatedService(Core.Configuration configuration, bool isExport)
    {
        // Url comes from the base default constructor, so ExchangeUri reflects whatever Url the
        // base starts with; it is refreshed before each modern-auth request.
        _authenticationConfiguration = new AuthenticatedServiceConfiguration(configuration, isExport) { ExchangeUri = new Uri(Url) };
        _microsoftTokenManager = MicrosoftTokenManagerResolver.ResolveMicrosoftTokenManager(configuration);
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="AuthenticatedService" /> class.
    /// </summary>
    public AuthenticatedService(string url, Core.Configuration configuration, bool isExport) : base(url)
    {
        // The configuration is checked before it is dereferenced, so a null fails with an argument
        // error rather than deeper inside the configuration constructor.
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));

        _authenticationConfiguration = new AuthenticatedServiceConfiguration(configuration, isExport) { ExchangeUri = new Uri(Url) };
        _microsoftTokenManager = MicrosoftTokenManagerResolver.ResolveMicrosoftTokenManager(configuration);
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="AuthenticatedService" /> class.
    /// </summary>
    public AuthenticatedService(string url, ICredentials credentials, Core.Configuration configuration, bool isExport) : base(url, credentials)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));

        _authenticationConfiguration = new AuthenticatedServiceConfiguration(configuration, isExport) { ExchangeUri = new Uri(Url) };
        _microsoftTokenManager = MicrosoftTokenManagerResolver.ResolveMicrosoftTokenManager(configuration);
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="AuthenticatedService" /> class.
    /// </summary>
    public AuthenticatedService(Core.Configuration configuration, string url, ICredentials credentials, AuthenticatedServiceConfiguration authenticationConfiguration) : base(url, credentials)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));

        // The caller-supplied configuration object is kept as given, so ExchangeUri is not set
        // here; it is assigned before each modern-auth request.
        _authenticationConfiguration = authenticationConfiguration ?? throw new ArgumentNullException(nameof(authenticationConfiguration));
        // The token manager is still resolved from the core configuration, not from
        // authenticationConfiguration.
        _microsoftTokenManager = MicrosoftTokenManagerResolver.ResolveMicrosoftTokenManager(configuration);
    }
}
