/*
 * Serves the remote-connection endpoints. It lists the secondary migration servers known to the
 * primary migration service, with filtering, sorting and paging done in memory, and reports the
 * batches a given server is processing. Log downloads build a results/logs gRPC client for the
 * named machine and return a zip result whose callback has that client write into the supplied
 * stream. Project, configuration, platform-connection and customer data come from repositories
 * scoped to the current user's customer. Most public methods log failures and turn them into
 * BadRequestException, while gRPC failures on the primary service become
 * PrimaryServiceUnavailableException.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Common;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using ActionResult = Microsoft.AspNetCore.Mvc.ActionResult;
using Grpc.Core;
using Microsoft.AspNetCore.Mvc;
using ObbeNo.Common.Models;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Repositories.Interfaces;
using System.Globalization;
using System.Text;

namespace MelveVia.Web.API.Helpers.ControllerHelpers;

public class RemoteConnectionHelper(ILogger<RemoteConnectionHelper> logger, IGrpcClientsFactory grpcClientsFactory, IProjectRepository projectRepo, IUserInfoProvider userInfoProvider,
        IConfigurationRepository configRepo, IPlatformConnectionRepository platformConnectionRepository, ICustomerRepository customerRepository, IToolsService toolsService) : IRemoteConnectionHelper
{
    /// <summary>
    /// The primary-service client is built once, when the helper is constructed, and shared by
    /// GetRemoteConnections and GetSecondaryServiceState.
    /// </summary>
    private readonly IPrimaryMigrationServiceClient _primaryMigrationServiceClient = grpcClientsFactory.BuildPrimaryMigrationServiceClient();
    private readonly IToolsService _toolsService = toolsService ?? throw new ArgumentNullException(nameof(toolsService));

    /// <summary>
    /// Maps lower-cased DTO property names, such as "machinename" or "numberofrunningtasks", to
    /// sort key selectors. GetRemoteConnections lower-cases the requested column before the lookup,
    /// so matching ignores case. Uptime sorts by its parsed duration rather than its display text.
    /// </summary>
    private readonly Dictionary<string, Func<RemoteConnectionDto, object>> _sortMap = new()
    {
        { nameof(RemoteConnectionDto.MachineName).ToLower(), x => x.MachineName },
        { nameof(RemoteConnectionDto.Uptime).ToLower(), x => UptimeSortKey(x.Uptime) },
        { nameof(RemoteConnectionDto.LastMigrationStartTimeUtc).ToLower(), x => x.LastMigrationStartTimeUtc },
        { nameof(RemoteConnectionDto.NumberOfRunningTasks).ToLower(), x => x.NumberOfRunningTasks },
        { nameof(RemoteConnectionDto.Status).ToLower(), x => x.Status },
        { nameof(RemoteConnectionDto.Version).ToLower(), x => x.Version },
        { nameof(RemoteConnectionDto.PendingOperation).ToLower(), x => x.PendingOperation }
    };
    
    public async Task<GetRemoteConnectionsResponse> GetRemoteConnections(GetRemoteConnectionsRequest request)
    {
        // The null check sits outside the try, so an argument error reaches the caller unchanged
        // instead of becoming a BadRequestException.
        ThrowIf.Argument.IsNull(request, nameof(request));

        try
        {
            var connectedRemoteServers = await _primaryMigrationServiceClient.GetConnectedServers();

            // ConvertToDto trims machine names before filtering, so the case-insensitive substring
            // filter only sees the part after the last '@'. A null or empty filter keeps every
            // server.
            var remoteConnections = connectedRemoteServers.Select(ConvertToDto).Where(x => string.IsNullOrEmpty(request.Filter) 
                        || (x.MachineName != null && x.MachineName.Contains(request.Filter, StringComparison.OrdinalIgnoreCase))).ToList();

            // A null SortColumn throws here and ends up as a BadRequestException through the
            // general catch. Unknown columns fall back to sorting by uptime.
            var key = request.SortColumn.ToLower();
            var sortKeySelector = _sortMap.ContainsKey(key) ? _sortMap[key] : _ => UptimeSortKey(_.Uptime);

            // Any direction other than Asc sorts descending.
            remoteConnections = (request.SortDirection == SortDirection.Asc
                    ? remoteConnections.OrderBy(sortKeySelector)
                    : remoteConnections.OrderByDescending(sortKeySelector)).ToList();

            // The total is taken after filtering but before paging, so it counts the whole
            // filtered set rather than one page.
            var totalCount = remoteConnections.Count;
            // PageNumber is 1-based: page 3 with PageSize 20 skips 40 items and takes the next 20.
            // Page 0 gives a negative skip, which Skip treats as zero.
            var skip = (request.PageNumber - 1) * request.PageSize;
            remoteConnections = remoteConnections.Skip(skip).Take(request.PageSize).ToList();

            return new GetRemoteConnectionsResponse { TotalCount = totalCount, Items = remoteConnections };
        }
        catch (RpcException e)
        {
            // Any gRPC failure from the primary service is reported as that service being
            // unavailable, distinct from all other errors.
            logger.LogError(e, Messages.FailedToFetchRemoteConnections);
            throw new PrimaryServiceUnavailableException(Messages.RemotePrimaryServerIsUnavailable);
        }
        catch (Exception e)
        {
            logger.LogError(e, e.Message);
            throw new BadRequestException(Messages.SomethingWentWrong);
        }
    }

    public ProjectBatchesResponse GetProjectBatches()
    {
        try
        {
            var response = new ProjectBatchesResponse();

            // Only non-archived projects of the current user's customer are listed, ordered by
            // domain. Each becomes a dropdown item whose value is the project id.
            projectRepo.GetProjectsByCustomerIdWithConfigurations(userInfoProvider.CurrentUser.CustomerId).Where(p => !p.IsArchived).OrderBy(x => x.Domain).ToList()
                .ForEach(project => response.Projects.Add(new DropdownItemDto { Text = project.Domain, Value = project.Id.ToString() }));

            if (response.Projects.Count > 0)
            {
                // The first item's value is always a Guid string built above. Configuration
                // batches are loaded only for that first project; with no projects, both lists
                // stay empty.
                if (Guid.TryParse(response.Projects.First()?.Value, out var projectId))
                {
                    response.ConfigBatches.AddRange(GetConfigBatches(projectId));
                }
            }

            return response;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, ex.Message);
            throw new BadRequestException(Messages.SomethingWentWrong);
        }
    }

    public List<DropdownItemDto> GetConfigBatches(Guid projectId)
    {
        // An empty Guid is rejected before the repository call. This check is outside the try, so
        // it is not converted into a BadRequestException.
        ThrowIf.Argument.IsEmpty(projectId, nameof(projectId));

        try
        {
            return configRepo.GetConfigurationsByProjectId(projectId)
                .OrderBy(x => x.Name)
                .Select(config => new DropdownItemDto { Text = config.Name, Value = config.Id.ToString() })
                .ToList();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, ex.Message);
            throw new BadRequestException(Messages.SomethingWentWrong);
        }
    }

    public Task<ActionResult> DownloadLogs(LogType type, string machineName, Guid? configurationId = default)
    {
        ThrowIf.Argument.IsEmpty(machineName, nameof(machineName));
        ThrowIf.Argument.IsNull(type, nameof(type));

        try
        {
            var customer = userInfoProvider.CurrentUser;

            // LogType is tested as a bit flag. Any request that includes ConfigurationLogs must
            // carry a non-empty configuration id; otherwise a ConflictException is thrown, logged
            // by the catch below and rethrown unchanged.
            if ((type & LogType.ConfigurationLogs) == LogType.ConfigurationLogs && configurationId.GetValueOrDefault() == Guid.Empty)
            {
                throw new ConflictException(Messages.PleaseProvideValidConfigId);
            }

            var client = grpcClientsFactory.BuildResultsLogsServiceClient(machineName);

            // The configuration id is always sent as a string. When it is absent,
            // GetValueOrDefault supplies Guid.Empty.
            var parameters = new GetLogsParameters { LogType = type, ConfigurationId = configurationId.GetValueOrDefault().ToString(), CustomerId = customer.CustomerId };

            // Without an id the lookup runs with Guid.Empty. A configuration that is not found
            // leaves the name empty.
            var config = configRepo.GetShortInfo(configurationId ?? Guid.Empty);
            var configurationName = config?.Name ?? string.Empty;

            // Plain application logs are requested without application or configuration name.
            // Every other log type uses the configuration id as ApplicationName.
            if (type != LogType.ApplicationLogs)
            {
                parameters.ApplicationName = configurationId.GetValueOrDefault().ToString();
                parameters.ConfigurationName = configurationName;
            }

            // The download name is the machine, then the configuration name when one is known,
            // then the web server's local time formatted as year_month_day-hour_minute_second.
            var fileName = string.IsNullOrEmpty(configurationName)
                ? $"{machineName}_{DateTime.Now:yyyy_MM_dd-HH_mm_ss}.zip" 
                : $"{machineName}_{configurationName}_{DateTime.Now:yyyy_MM_dd-HH_mm_ss}.zip";

            // Nothing is downloaded here. The callback stores the output stream in the shared
            // parameters object and lets the client write the zip into it once invoked.
            return Task.FromResult<ActionResult>(new StreamedFileResult(fileName, "application/zip", async (stream) =>
            {
                parameters.Stream = stream;
                await client.DownloadAsync(parameters);
            }));
        }
        catch (Exception ex)
        {
            logger.LogError(ex, ex.Message);
            throw;
        }
    }


    public Task<ActionResult> DownloadUserTraceLogs(string machineName, string exportUserId, Guid configurationId, bool parallelMigrationMode, ParallelMigrationType parallelMigrationType)
    {
        ThrowIf.Argument.IsEmpty(machineName, nameof(machineName));
        ThrowIf.Argument.IsEmpty(exportUserId, nameof(exportUserId));
        ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));
        ThrowIf.Argument.IsNull(parallelMigrationMode, nameof(parallelMigrationMode));
        ThrowIf.Argument.IsNull(parallelMigrationType, nameof(parallelMigrationType));

        try
        {
            // A configuration that is not found makes the property reads below throw. That error
            // is logged and rethrown unchanged.
            var config = configRepo.GetShortInfo(configurationId);

            var client = grpcClientsFactory.BuildResultsLogsServiceClient(machineName);

            // The export user's logs are addressed by configuration id, used for both
            // ApplicationName and ConfigurationId, together with the export user id and the
            // parallel migration settings.
            var parameters = new GetLogsParameters { LogType = LogType.ExportUserLogs, ApplicationName = config.ConfigurationId.ToString(), 
                ConfigurationId = config.ConfigurationId.ToString(), ConfigurationName = config.Name, CustomerId = userInfoProvider.CurrentUser.CustomerId, 
                ExportUserName = exportUserId, ParallelMigrationMode = parallelMigrationMode, ParallelMigrationType = parallelMigrationType };

            // Unlike DownloadLogs, this method always puts the configuration name into the file
            // name.
            var fileName = $"{machineName}_{config.Name}_{DateTime.Now:yyyy_MM_dd-HH_mm_ss}.zip";

            return Task.FromResult<ActionResult>(new StreamedFileResult(fileName, "application/zip", async stream =>
            {
                parameters.Stream = stream;
                await client.DownloadAsync(parameters);
            }));
        }
        catch (Exception ex)
        {
            logger.LogError(ex, ex.Message);
            throw;
        }
    }

    public FileStreamResult DownloadRdc(string machineName)
    {
        try
        {
            var ms = new MemoryStream();
            // The writer uses UTF-16 and leaveOpen. Disposing it therefore keeps the MemoryStream
            // open, which the FileStreamResult still has to read.
            using (var writer = new StreamWriter(ms, Encoding.Unicode, 4096, leaveOpen: true))
            {
                // The file holds two remote desktop settings: the target address taken from
                // machineName and a gateway usage setting.
                writer.WriteLine(@"full address:s:" + machineName);
                writer.WriteLine(@"gatewayusagemethod:i:5");
                writer.Flush();
            }
            // Rewinding is required; without it the result would start reading at the end and send
            // an empty file.
            ms.Position = 0;

            // The result takes over the MemoryStream; this method does not dispose it.
            var fileName = machineName + "_MelveVia_RDP.rdc";
            var result = new FileStreamResult(ms, "application/x-rdp")
            {
                FileDownloadName = fileName
            };

            return result;
        }
        catch (Exception e)
        {
            logger.LogError(e, e.Message);
            throw;
        }
    }

    public async Task<SecondaryServiceStateResponse> GetSecondaryServiceState(string machineName)
    {
        ThrowIf.Argument.IsEmpty(machineName, nameof(machineName));

        try
        {
            // An RpcException from this call maps to PrimaryServiceUnavailableException in the
            // catch below.
            var stateResult = await _primaryMigrationServiceClient.GetSecondaryServiceState(machineName);

            // ServiceId echoes the requested machine name rather than a value returned by the
            // primary service.
            var response = new SecondaryServiceStateResponse { IsPrimary = stateResult.IsPrimary, ProcessingBatches = [], ServiceId = machineName };

            // State keys are configuration ids. Keys that do not parse as a Guid are skipped, and
            // each parsed key yields one processing batch enriched with project and connection
            // details from the repository.
            foreach (var entry in stateResult.State)
            {
                if (Guid.TryParse(entry.Key, out var configId))
                {
                    var configInfo = configRepo.GetProjectConnectionBatchWizardEntry(configId);

                    // The source and destination platform ids are cast to the export and import
                    // platform enums respectively to produce their names. Each state item becomes
                    // a ProcessingItemDto.
                    response.ProcessingBatches.Add(new ProcessingBatchDto
                    {
                        Id = configId,
                        Name = configInfo.BatchName,
                        ProjectName = configInfo.ProjectName,
                        SourceConnection = new ConnectionDto
                        {
                            Id = configInfo.SourceConnectionId,
                            Domain = configInfo.SourceDomain,
                            Name = configInfo.SourceConnectionName,
                            PlatformId = configInfo.SourcePlatform,
                            PlatformName = ((MigrationPlatformExport)configInfo.SourcePlatform).ToString(),
                            TestStatus = configInfo.SourceTestStatus
                        },
                        DestConnection = new ConnectionDto
                        {
                            Id = configInfo.DestinationConnectionId,
                            Domain = configInfo.DestinationDomain,
                            Name = configInfo.DestinationConnectionName,
                            PlatformId = configInfo.DestinationPlatform,
                            PlatformName = ((MigrationPlatformImport)configInfo.DestinationPlatform).ToString(),
                            TestStatus = configInfo.DestinationTestStatus
                        },
                        ProcessingItems = entry.Value.Select(x => new ProcessingItemDto
                        {
                            Id = x.Id,
                            StartTimeUtc = x.StartTimeUtc,
                            ActiveProcessWorkers = x.ActiveProcessWorkers
                        }).ToList()
                    });
                }
            }

            return response;
        }
        catch (RpcException e)
        {
            logger.LogError(e, Messages.FailedToFetchRemoteConnections);
            throw new PrimaryServiceUnavailableException(Messages.RemotePrimaryServerIsUnavailable);
        }
        catch (Exception e)
        {
            logger.LogError(e, e.Message);
            throw new BadRequestException(Messages.SomethingWentWrong);
        }
    }
    
    public CloudLoggingConnectionResponse GetCentralisedLoggingConnection()
    {
        try
        {
            var customerId = userInfoProvider.CurrentUser.CustomerId;
            var allConnections = platformConnectionRepository.GetByCustomerId(customerId);

            var platformConnectionsList = new List<ConnectionDto>();

            // Only centralised-logging connections of the current customer are kept, ordered by
            // platform and then by name.
            var platformConnections = allConnections.Where(m => m.ConnectionType == PlatformConnectionType.CentralisedLogging).OrderBy(a => a.Platform).ThenBy(b => b.Name);

            if (platformConnections.Any())
            {
                foreach (var platformConnection in platformConnections)
                {
                    platformConnectionsList.Add(new ConnectionDto
                    {
                        Id = platformConnection.Id,
                        Name = platformConnection.Name,
                        Domain = platformConnection.Domain,
                        PlatformId = platformConnection.Platform,
                        PlatformName = platformConnection.ConnectionType == PlatformConnectionType.Source ? ((MigrationPlatformExport)platformConnection.Platform).ToString() : ((MigrationPlatformImport)platformConnection.Platform).ToString()!,
                        TestStatus = platformConnection.TestStatus
                    });
                }
            }

            // When more than one such connection exists, the last one in that order is deleted
            // from the repository, though it stays in the in-memory list. The response carries
            // only the first entry, or null when there are none.
            if (platformConnectionsList.Count() > 1)
            {
                var id = platformConnectionsList.Last().Id;
                logger.LogTrace("Customer Id:{customerId} has more than 1 connection. Connections are Ids:{id}", customerId, id);
                platformConnectionRepository.Delete(platformConnectionsList.Last().Id);
            }

            // Cloud logging counts as enabled whenever the customer has a non-empty
            // CloudLoggingUrl, independent of whether a connection entry was found.
            var customer = customerRepository.GetById(customerId);

            var cloudLoggingConnectionResponse = new CloudLoggingConnectionResponse()
            {
                PlatformConnectionEntry = platformConnectionsList.FirstOrDefault(),
                CloudLoggingEnabled = !string.IsNullOrEmpty(customer.CloudLoggingUrl),
                CloudLoggingUrl = customer.CloudLoggingUrl
            };

            return cloudLoggingConnectionResponse;

        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Running Centralised Logging Connection get exception");
            throw new BadRequestException(Messages.SomethingWentWrong);
        }
    }

    public void DeleteCentralisedLoggingConnection(int connectionId)
    {
        try
        {
            // Zero is treated as no id given and is rejected before any lookup.
            if (connectionId == 0)
            {
                throw new CentralisedLoggingException("Connection id cannot be null in Delete Centralised Logging Connection.");
            }

            // The lookup is limited to the current customer's connections, so an id belonging to
            // another customer is handled as not found.
            var connection = platformConnectionRepository.GetByCustomerId(userInfoProvider.CurrentUser.CustomerId)
                .FirstOrDefault(c => c.Id == connectionId);

            if (connection == null)
            {
                const string message = "Connection to delete is null/does not exist in Delete Centralised Logging Connection.";

                logger.LogWarning(message);
                throw new CentralisedLoggingException(message);
            }

            // Only centralised-logging connections may be deleted through this method. Other types
            // are refused with a CentralisedLoggingException.
            if (connection.ConnectionType != PlatformConnectionType.CentralisedLogging)
            {
                var message = $"Current connection is not 'export'. Connection type : {connection.ConnectionType.ToString()}";
                logger.LogWarning(message);
                throw new CentralisedLoggingException(message);
            }
            
            platformConnectionRepository.Delete(connectionId);

            // After the connection is removed, the repository call with the current customer id
            // runs. The CloudLoggingUrl of the customer object it returns is then cleared.
            var customer = customerRepository.DeleteCloudLoggingConnectionsByProjectId(userInfoProvider.CurrentUser.CustomerId);
            customer.CloudLoggingUrl = null;

        }
        catch (CentralisedLoggingException)
        {
            // CentralisedLoggingException passes through as is, so its specific message reaches
            // the caller. Every other failure becomes a generic BadRequestException.
            throw;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Delete Centralised Logging Connection");
            throw new BadRequestException(Messages.SomethingWentWrong);
        }
    }

    public CloudLoggingConnectionResponse EnableCentralisedLogging(bool enabled)
    {
        try
        {
            // The request is scoped to the current user's customer. The tools service performs the
            // change, and the URL it returns decides the reported state.
            var request = new EnableCentralisedLoggingRequest { CustomerId = userInfoProvider.CurrentUser.CustomerId, Enabled = enabled };
            var result = _toolsService.EnableCentralisedLogging(request);

            // The response carries no connection entry, only the URL and an enabled flag that is
            // true exactly when that URL is non-empty.
            var response = new CloudLoggingConnectionResponse
            {
                CloudLoggingEnabled = !string.IsNullOrEmpty(result.CloudLoggingUrl),
                CloudLoggingUrl = result.CloudLoggingUrl
            };

            return response;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Enabling Centralised Logging get exception");
            throw new BadRequestException(Messages.SomethingWentWrong);
        }
    }

    
    
    /// <summary>
    /// Turns the display text produced by ConvertToDto back into a TimeSpan so sorting follows
    /// duration. As text, "03h 05m" sorts after "01d 00h 00m"; as a duration it sorts before. Text
    /// that fits neither pattern sorts as zero.
    /// </summary>
    private static object UptimeSortKey(string uptime)
    {
        return TimeSpan.TryParseExact(uptime, new[] { @"d\d\ hh\h\ mm\m", @"hh\h\ mm\m" }, CultureInfo.InvariantCulture, out var result)
            ? result
            : TimeSpan.Zero;
    }

    private RemoteConnectionDto ConvertToDto(ActiveSecondaryServiceData value)
    {
        var dto = new RemoteConnectionDto
        {
            MachineName = value.MachineName.Split('@').Last(),
            LastMigrationStartTimeUtc = value.LastMigrationStartTimeUtc.ToLocalTime(),
            NumberOfRunningTasks = value.RunningMigrationsCount,
            ActiveProcessWorkers = value.ActiveProcessWorkers,
            Status = value.Status,
            Version = value.Version,
            PendingOperation = value.PendingOperation
        };

        // Uptime runs from the service's StartTime to the current UTC time. Days are shown only
        // once a full day has passed: 1 day 2 hours 5 minutes gives "01d 02h 05m", while 2 hours 5
        // minutes gives "02h 05m".
        var uptime = DateTime.UtcNow - value.StartTime;
        dto.Uptime = uptime.Days > 0 ? uptime.ToString(@"dd\d\ hh\h\ mm\m") : uptime.ToString(@"hh\h\ mm\m");

        return dto;
    }
}
