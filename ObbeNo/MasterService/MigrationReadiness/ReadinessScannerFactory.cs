/*
 * Builds a ReadinessScanner for one batch configuration and results path. The factory is built
 * once with a domain-items collector factory and a localization provider. Each scanner it creates
 * gets those same two services, so a caller only supplies what differs per scan: the
 * configuration, the path and the cancellation token.
 */
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.MigrationReadiness.DomainItems;
using ObbeNo.Localization;

namespace ObbeNo.MasterService.MigrationReadiness;

public class ReadinessScannerFactory : IReadinessScannerFactory
{
    private readonly IDomainItemsCollectorFactory _domainItemsCollectorFactory;
    private readonly ILocalizationProvider _localizationProvider;

    public ReadinessScannerFactory(IDomainItemsCollectorFactory domainItemsCollectorFactory, ILocalizationProvider localizationProvider)
    {
        // Both services are checked once here, so Create never passes a null collaborator to a
        // scanner.
        _domainItemsCollectorFactory = domainItemsCollectorFactory ?? throw new ArgumentNullException(nameof(domainItemsCollectorFactory));
        _localizationProvider = localizationProvider ?? throw new ArgumentNullException(nameof(localizationProvider));
    }

    public ReadinessScanner Create(Configuration configuration, string resultsPath, CancellationToken token) =>
        new(configuration, resultsPath, _domainItemsCollectorFactory, _localizationProvider, token);
}
