using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using MelveVia.Migrate.Migration.ExchangeWS.EnvironmentScan.MailScan.Email;
using MelveVia.Migrate.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders;
using MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver;
using NLog;

namespace MelveVia.Migrate.Migration.ExchangeWS.EnvironmentScan.MailScan;


/// <summary>
/// Enables creation of <see cref="IMailItemDiscoveryService{T}"/> instances.
/// </summary>
public class ExchangeMailDiscoveryServiceCreator : IMailDiscoveryServiceFactory
{
    /// <summary>
    /// Our lock instance.
    /// </summary>
    private static readonly object _lock = new();

    /// <summary>
    /// <see cref="Logger"/> instance.
    /// </summary>
    static readonly Logger Logger = LogManager.GetLogger(StringResolver.GetString(1588470837));

    /// <summary>
    /// The <see cref="ExchangeServiceResolver"/> instance.
    /// </summary>
    private ExchangeServiceResolver _serviceResolver;

    /// <summary>
    /// <see cref="ExchangeScanFolder"/> instances holding all public folders.
    /// </summary>
    private IGenericSqliteBackedDictionary<ExchangeScanFolder>? _publicFolders;

    /// <summary>
    /// Initializes a new instance of the <see cref="ExchangeMailDiscoveryServiceCreator"/> class.
    /// </summary>
    public ExchangeMailDiscoveryServiceCreator()
    {
    }


    /// <summary>
    /// Gets an initialized <see cref="ExchangeMailDiscoveryService"/> instance.
    /// </summary>
    /// <returns></returns>
    public IEmailDiscoveryService GetEmailDiscoveryService(Configuration configuration, ItemToScan user, IUserErrorTracker userErrorTracker, CancellationToken cancellationToken)
    {
        // The resolver is replaced on every call, and LoadPublicFolders relies on it having been
        // set first.
        _serviceResolver = new ExchangeServiceResolver(configuration, new ExchangeEndpointResolver(configuration), new ExchangeEndpointTester());

        if (user.ExportType == StringResolver.GetString(1588470787))
        {
            // Public folders are loaded before the user's service is resolved and are shared by
            // all later public-folder users.
            LoadPublicFolders(configuration, user);
        }

        var service = _serviceResolver.ResolveService(ExchangeServiceResolverArgs.FromConfigurationForUserExport(configuration, user));

        IGenericSqliteBackedDictionary<ExchangeScanFolder> folders = EnvironmentScanUtils.BuildBackedDictionary<ExchangeScanFolder>(configuration, user.ItemKey.ToString(),
            StringResolver.GetString(1588471024));

        //Handle publiic folders:
        if (user.ExportType == StringResolver.GetString(1588470787))
        {
            var publicFolderName = user.ExportUserName;

            Logger.Debug(StringResolver.GetString(1588470985), user.ExportUserName, publicFolderName);

            //Lookup and add our public folder instance:
            if (_publicFolders!.TryGetValue(publicFolderName, out var folder))
            {
                folders.Add(publicFolderName, folder);
            }
            else
            {
                // An unknown public folder is tracked as a fatal error for this user and null is
                // returned in place of a service, so callers must check for null.
                userErrorTracker.TrackError(user, StringResolver.GetString(1588471164), true);
                Logger.Warn(StringResolver.GetString(1588471118), user.ExportUserName);
                return null!;
            }
        }
        else
        {
            // Ordinary users replace the empty dictionary built above with the result of their own
            // folder scan.
            folders = FindUserFolders(configuration, service, user, userErrorTracker, cancellationToken);
        }

        return new ExchangeMailDiscoveryService(user, configuration, service, folders, userErrorTracker);
    }

    /// <summary>
    /// Loads the public folders.
    /// </summary>
    /// <param name="config">The config.</param>
    /// <param name="user">The user.</param>
    private void LoadPublicFolders(Configuration config, ItemToScan user)
    {
        // The lock ensures that concurrent creators load the shared static-lock-guarded public
        // folders only once; later calls return early.
        lock (_lock)
        {
            if (_publicFolders != null)
            {
                Logger.Trace(StringResolver.GetString(1588471040));
                return;
            }

            var serviceResolverArgs = ExchangeServiceResolverArgs.FromConfigurationForPublicFolderExport(config);

            var publicFolderService = new PublicFolderDiscoveryService(
                _serviceResolver.ResolveService(serviceResolverArgs), config, user, config.ExchangeWsPublicFolderUserNameExport);

            // When listing public folders is turned off, an empty dictionary is stored so that the
            // list is still non-null and is not loaded again; every public-folder user then fails
            // the lookup.
            _publicFolders = config.ExchangeWsIncludePublicFoldersListExport
                ? publicFolderService.Find()
                : EnvironmentScanUtils.BuildBackedDictionary<ExchangeScanFolder>(config, user.ItemKey.ToString(),
                    StringResolver.GetString(1588471255));
        }
    }

    /// <summary>
    /// Finds the user folders.
    /// </summary>
    /// <param name="config">The config.</param>
    /// <param name="service">Authenticated EWS service.</param>
    /// <param name="user">The user.</param>
    /// <param name="errorTracker">The error tracker.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns></returns>
    private IGenericSqliteBackedDictionary<ExchangeScanFolder> FindUserFolders(Configuration config, IAuthenticatedService service, ItemToScan user, IUserErrorTracker errorTracker, CancellationToken cancellationToken)
    {
        var scanner = new MailboxFolderDiscoveryService(user, config, service, errorTracker);
        return scanner.Find(cancellationToken);
    }
}
