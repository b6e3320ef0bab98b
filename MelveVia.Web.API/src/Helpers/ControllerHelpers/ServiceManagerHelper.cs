/*
 * Serves the web API's service-manager operations: it lists registered migration services as a
 * filtered, sorted and paged view, and forwards start, stop, restart, upgrade and event-log
 * requests to a named machine over gRPC. Listing reads the master registry and the migration
 * services repository, then turns each entry into a DTO through BuildDto, which marks primary,
 * offline and outdated services. Each control call builds a new service-controller client from the
 * factory for the given machine and awaits one call on it.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using Microsoft.Extensions.Logging;
using ObbeNo.Common.Models;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace MelveVia.Web.API.Helpers.ControllerHelpers
{
    public class ServiceManagerHelper : HelperInterfaces.IServiceManagerHelper
    {
        private readonly ILogger<ServiceManagerHelper> _logger;
        private readonly IGrpcClientsFactory _grpcClientsFactory;
        private readonly IMigrationServicesRepository _migrationServicesRepository;
        private readonly IMasterRegistryRepository _masterRegistryRepository;

        /// <summary>
        /// Maps sort column names, ignoring case, to key selectors. "StateDisplay" sorts by the
        /// state's text rather than its enum value. A null or unknown column falls back to
        /// ServiceId in GetMigrationServices.
        /// </summary>
        private readonly Dictionary<string, Func<MigrationServiceDto, object?>> _sortColumnMap = new(StringComparer.OrdinalIgnoreCase)
        {
            { nameof(MigrationServiceDto.ServiceId), s => s.ServiceId },
            { "StateDisplay", s => s.State.ToString() },
            { nameof(MigrationServiceDto.Version), s => s.Version },
            { nameof(MigrationServiceDto.UpdatedOn), s => s.UpdatedOn },
        };

        public ServiceManagerHelper(
            ILogger<ServiceManagerHelper> logger,
            IGrpcClientsFactory grpcClientsFactory,
            IMigrationServicesRepository migrationServicesRepository,
            IMasterRegistryRepository masterRegistryRepository)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _grpcClientsFactory = grpcClientsFactory ?? throw new ArgumentNullException(nameof(grpcClientsFactory));
            _migrationServicesRepository = migrationServicesRepository ?? throw new ArgumentNullException(nameof(migrationServicesRepository));
            _masterRegistryRepository = masterRegistryRepository ?? throw new ArgumentNullException(nameof(masterRegistryRepository));
        }

        public GetMigrationServicesResponse GetMigrationServices(GetMigrationServicesRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));

            var masterConnection = _masterRegistryRepository.Get();
            // With no master registry entry the endpoint becomes an empty string before BuildDto
            // compares it with each ServiceId.
            var masterEndpoint = masterConnection?.MasterEndpoint ?? string.Empty;

            var registered = _migrationServicesRepository.GetAll().ToList();
            var appVersion = VersionHelper.GetAppVersion();

            var all = registered.Select(c => BuildDto(c, masterEndpoint, appVersion)).ToList();

            // The primary is taken from the unfiltered list, so it is returned even when the
            // filter or paging leaves it out; without one, an empty DTO is returned instead.
            var primaryService = all.FirstOrDefault(s => s.IsPrimary);

            // A null or empty filter keeps every service; otherwise ServiceId must contain the
            // filter, ignoring case, and services with a null id are dropped.
            var filtered = all.Where(s => string.IsNullOrEmpty(request.Filter)
                || (s.ServiceId != null && s.ServiceId.Contains(request.Filter, StringComparison.OrdinalIgnoreCase)))
                .ToList();

            var sortColumn = request.SortColumn ?? string.Empty;
            var keySelector = _sortColumnMap.TryGetValue(sortColumn, out var selector)
                ? selector
                : s => s.ServiceId;

            // Any direction other than Ascending sorts descending.
            filtered = (request.SortDirection == SortDirection.Ascending
                ? filtered.OrderBy(keySelector).ToList()
                : filtered.OrderByDescending(keySelector).ToList());

            // TotalCount counts the filtered items before paging, so the caller can work out the
            // page count.
            var totalCount = filtered.Count;
            // PageNumber is 1-based: page 3 with PageSize 20 skips 40 and takes items 41 to 60. A
            // PageNumber of 0 or less gives a negative skip, which Skip treats as zero.
            var skip = (request.PageNumber - 1) * request.PageSize;
            var pagedItems = filtered.Skip(skip).Take(request.PageSize).ToList();

            return new GetMigrationServicesResponse
            {
                TotalCount = totalCount,
                Items = pagedItems,
                PrimaryService = primaryService ?? new MigrationServiceDto(),
            };
        }

        public async Task StopMigrationService(string machineName)
        {
            ThrowIf.Argument.IsEmpty(machineName, nameof(machineName));

            _logger.LogInformation("Stopping service on {MachineName}...", machineName);

            // Each call builds a fresh client for the target machine; the other control methods
            // follow the same pattern.
            var client = _grpcClientsFactory.BuildServiceControllerClient(machineName);
            await client.Stop();
        }

        public async Task StartMigrationService(string machineName)
        {
            ThrowIf.Argument.IsEmpty(machineName, nameof(machineName));

            _logger.LogInformation("Starting service on {MachineName}...", machineName);

            var client = _grpcClientsFactory.BuildServiceControllerClient(machineName);
            await client.Start();
        }

        public async Task RestartMigrationService(string machineName)
        {
            ThrowIf.Argument.IsEmpty(machineName, nameof(machineName));

            _logger.LogInformation("Restarting service on {MachineName}...", machineName);

            var client = _grpcClientsFactory.BuildServiceControllerClient(machineName);
            await client.Restart();
        }

        public async Task<EventLogsPage> GetEventLogs(GetEventLogsRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));
            ThrowIf.Argument.IsEmpty(request.MachineName, nameof(request.MachineName));

            var client = _grpcClientsFactory.BuildServiceControllerClient(request.MachineName);
            // Paging is driven by the remote side: the caller passes back the token from the
            // previous page, along with a record limit and minimum level.
            return await client.GetEventLogs(request.NextPageToken, request.MaxRecords, request.MinLevel);
        }

        public async Task UpgradeMigrationService(string machineName)
        {
            ThrowIf.Argument.IsEmpty(machineName, nameof(machineName));

            var client = _grpcClientsFactory.BuildServiceControllerClient(machineName);
            // Sends the installer URL and this API's own version string to the remote service.
            await client.Upgrade(
                VersionHelper.BuildInstallerUrl(),
                VersionHelper.GetAppVersionString());
        }

        private MigrationServiceDto BuildDto(MigrationServiceEntry entry, string masterEndpoint, Version appVersion)
        {
            // An unparseable version leaves reportedVersion null, so RequiresUpgrade is false for
            // that service.
            Version.TryParse(entry.Version, out var reportedVersion);

            var isPrimary = entry.ServiceId.Compare(masterEndpoint, StringComparison.InvariantCultureIgnoreCase);

            // Offline is true when the state says so or the entry has not been updated for over
            // five minutes in UTC, e.g. UpdatedOn 12:00 seen at 12:06. RequiresUpgrade is never
            // set for the primary; for another service reporting 1.2.0 while the app is 1.3.0 it
            // is true.
            return new MigrationServiceDto
            {
                IsPrimary = entry.ServiceId.Compare(masterEndpoint, StringComparison.InvariantCultureIgnoreCase),
                ServiceId = entry.ServiceId,
                State = entry.State,
                UpdatedOn = entry.UpdatedOn,
                Version = entry.Version,
                Offline = entry.State == MigrationServiceState.Offline
                    || entry.UpdatedOn.AddMinutes(5) < DateTime.UtcNow,
                RequiresUpgrade = !isPrimary
                    && reportedVersion != null
                    && reportedVersion < appVersion,
            };
        }
    }
}
