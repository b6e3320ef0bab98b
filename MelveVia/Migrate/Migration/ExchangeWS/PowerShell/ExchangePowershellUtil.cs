/*
 * Builds a new ExchangeManagementService for each call, bound to one domain, forwards the call to
 * the matching method on it, and disposes the service when the method returns. No session or
 * result is kept between calls. The only state held is the injected executer factory, which every
 * service instance receives. Five methods take the domain from configuration.ImportDomain; the
 * connection-params method takes it from its own domain argument.
 * CreateAzureAdApplicationDelegated passes its arguments to the service in a different order from
 * its own signature.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;
using MelveVia.Migrate.Migration.Core.PowerShell;

namespace MelveVia.Migrate.Migration.ExchangeWS.PowerShell;

/// <summary>
///     The <see cref="ExchangePowershellUtil" /> class is used to process user information
/// </summary>
public class ExchangePowershellUtil : IExchangePowershellUtil
{
    /// <summary>
    ///     Powershell for Exchange Management
    /// </summary>
    private readonly IPowerShellExecuterFactory _powerShellExecuterFactory;

    /// <summary>
    ///     Constructor for <see cref="ExchangePowershellUtil" />
    /// </summary>
    public ExchangePowershellUtil(IPowerShellExecuterFactory powerShellExecuterFactory)
    {
        // Rejecting a null factory at construction lets every later method pass it to the service
        // without checking it again.
        _powerShellExecuterFactory = powerShellExecuterFactory ?? throw new ArgumentNullException(nameof(powerShellExecuterFactory));
    }

    /// <inheritdoc />
    public AzureAppResult CreateAzureAdApplication(Core.Configuration configuration, bool isExport, string graphToken, string certificateFolder = null, string appName = null)
    {
        // The using declaration disposes the service only after the return statement has produced
        // its result. A null configuration throws NullReferenceException here, before any service
        // is created.
        using var exchangeManagementService = new ExchangeManagementService(configuration.ImportDomain, _powerShellExecuterFactory);

        // The service's result is returned as is; nothing is cached or changed on the way out.
        return exchangeManagementService.CreateAzureAdApplication(configuration, isExport, graphToken, certificateFolder, appName);
    }

    /// <inheritdoc />
    public AzureAppResultDelegated CreateAzureAdApplicationDelegated(string graphToken, bool isExport, Core.Configuration configuration, string redirectUris, string appName = null)
    {
        // This has the same per-call lifetime as the other methods: one service for this request,
        // disposed when the method exits.
        using var exchangeManagementService = new ExchangeManagementService(configuration.ImportDomain, _powerShellExecuterFactory);

        // The arguments are reordered here, because the service takes configuration first.
        // graphToken and redirectUris are both strings, so swapping them by mistake would still
        // compile.
        return exchangeManagementService.CreateAzureAdApplicationDelegated(configuration, graphToken, isExport, redirectUris, appName);
    }

    /// <inheritdoc />
    public AzureAppResult RemoveAzureAdApplication(Core.Configuration configuration, string appId, string appIdDelete, string tenantId, string clientSecret)
    {
        // configuration is used only to choose the domain; the removal itself is driven by the
        // four identifier and secret strings.
        using var exchangeManagementService = new ExchangeManagementService(configuration.ImportDomain, _powerShellExecuterFactory);

        return exchangeManagementService.RemoveAzureAdApplication(appId, appIdDelete, tenantId, clientSecret);
    }

    /// <inheritdoc />
    public CreateAzureApplicationScriptParams GenerateCreateAzureApplicationScriptParams(bool isExport, Core.Configuration configuration, string certificateFolder = null, string appName = null)
    {
        using var exchangeManagementService = new ExchangeManagementService(configuration.ImportDomain, _powerShellExecuterFactory);

        return exchangeManagementService.GenerateCreateAzureApplicationScriptParams(isExport, configuration, certificateFolder, appName);
    }

    /// <inheritdoc />
    public CreateAzureApplicationScriptForConnectionParams GenerateCreateAzureApplicationScriptForConnectionParams(Guid customerId, bool isSource, AzureEnvironment azureEnvironment, string domain, string certificateFolder = null, string appName = null)
    {
        // Unlike the other methods, the domain comes from the explicit argument, so no
        // Configuration object is needed.
        using var exchangeManagementService = new ExchangeManagementService(domain, _powerShellExecuterFactory);

        // The same domain value goes both to the constructor and to the method call.
        return exchangeManagementService.GenerateCreateAzureApplicationScriptForConnectionParams(customerId, isSource, azureEnvironment, domain, certificateFolder, appName);
    }

    /// <inheritdoc />
    public CreateAzureApplicationDelegatedScriptParams GenerateCreateAzureApplicationDelegatedScriptParams(bool isExport, Core.Configuration configuration, string redirectUris, string appName = null)
    {
        using var exchangeManagementService = new ExchangeManagementService(configuration.ImportDomain, _powerShellExecuterFactory);

        return exchangeManagementService.GenerateCreateAzureApplicationDelegatedScriptParams(isExport, configuration, redirectUris, appName);
    }
}
