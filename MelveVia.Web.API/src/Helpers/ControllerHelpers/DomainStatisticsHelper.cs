/*
 * Serves migration statistics for a project to API callers as response objects or CSV downloads.
 * Most public methods first resolve the project by id, which raises NotFoundException for an
 * unknown id, then map it to a domain string through the destination connection and query the
 * domain statistics repository with that domain. Rate figures come from a date range taken from
 * the project's first configuration, and portal figures are fetched with the project's license
 * key. Missing configuration, a non-positive byte rate or a missing license stop the request with
 * Conflict or BadRequest exceptions. The class holds no mutable state, only its injected services.
 */
using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Web.API.DTO;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Models.DomainStatistics;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.License;
using ObbeNo.Domain.Settings;
using Microsoft.Extensions.Options;
using MelveVia.Migrate.Migration.Core;
using Microsoft.AspNetCore.Http;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using MelveVia.Web.API.Helpers.Services;
using CsvHelper;
using ObbeNo.Domain.PortalStatistics;
using IConfigurationProvider = ObbeNo.Domain.Interfaces.IConfigurationProvider;

namespace MelveVia.Web.API.Helpers.ControllerHelpers
{
    /// <summary>
    /// Turns repository, configuration, license and portal data into response DTOs and CSV files
    /// for the statistics endpoints.
    /// </summary>
    public class DomainStatisticsHelper : IDomainStatisticsHelper
    {
        /// <summary>
        /// Injected services, set once in the constructor and only read afterwards.
        /// </summary>
        private readonly IProjectRepository _projectRepository;
        private readonly IProjectConnectionRepository _projectConnectionRepository;
        private readonly IDomainStatisticsRepository _domainStatisticsRepository;
        private readonly IConfigurationProvider _configurationProvider;
        private readonly IConfigurationRepository _configurationRepository;
        private readonly ILicenseManager _licenseManager;
        private readonly IOptions<ApplicationConfig> _applicationConfig;
        private readonly ICacheProvider _cacheProvider;
        private readonly IPortalStatisticsFetcher _portalStatisticsFetcher;
        private readonly IMappingService _mappingService;

        public DomainStatisticsHelper(
            IProjectRepository projectRepository, 
            IProjectConnectionRepository projectConnectionRepository, 
            IDomainStatisticsRepository domainStatisticsRepository, 
            IConfigurationProvider configurationProvider, 
            IConfigurationRepository configurationRepository, 
            ILicenseManager licenseManager, 
            IOptions<ApplicationConfig> applicationConfig, 
            ICacheProvider cacheProvider, 
            IPortalStatisticsFetcher portalStatisticsFetcher, 
            IMappingService mappingService)
        {
            // Each dependency is checked here, so a missing registration fails at construction
            // instead of at the first request.
            _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
            _projectConnectionRepository = projectConnectionRepository ?? throw new ArgumentNullException(nameof(projectConnectionRepository));
            _domainStatisticsRepository = domainStatisticsRepository ?? throw new ArgumentNullException(nameof(domainStatisticsRepository));
            _configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
            _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
            _applicationConfig = applicationConfig ?? throw new ArgumentNullException(nameof(applicationConfig));
            _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
            _portalStatisticsFetcher = portalStatisticsFetcher ?? throw new ArgumentNullException(nameof(portalStatisticsFetcher));
            _mappingService = mappingService ?? throw new ArgumentNullException(nameof(mappingService));
        }

        /// <summary>
        /// Estimates the seconds still needed to reach the requested total size and stores the
        /// estimate on the project before returning it.
        /// </summary>
        public CalculateMigrationTimeEstimateResponse CalculateMigrationTimeEstimate(
            CalculateMigrationTimeEstimateRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));

            var project = GetProject(request.ProjectId);
            var domain = GetDomain(project);
            // Per item type Count and Size totals for the domain; their Size sum is what has
            // already been migrated.
            var domainStatistics = _domainStatisticsRepository.GetProjectDetails(domain);

            var totalSize = domainStatistics.Statistics.Sum(x => x.Size);
            // The interval lookup can itself throw ConflictException when the project has no
            // configuration.
            var performanceStats = _domainStatisticsRepository.GetPerformanceStatsForDateRange(domain, GetMigrationPerformanceStatsInterval(request.ProjectId));
            var avgItemsPerSecond = performanceStats.AverageBytesSec;
            // A zero or negative rate would make the division below meaningless, so the request
            // ends here with a ConflictException.
            if (avgItemsPerSecond <= 0)
            {
                HandleNoPerformanceStatisticsAvailableException();
            }
            // Converts the estimate from GB to bytes with 1024-based units, for example 10 becomes
            // 10737418240.
            var estimateTotalDataSizeInBytes = request.EstimateTotalDataSizeInGb * 1024 * 1024 * 1024;
            // Remaining bytes divided by bytes per second, truncated. Example: estimate 10 GB,
            // 2147483648 bytes already migrated, rate 1048576 bytes/s gives 8589934592 / 1048576 =
            // 8192 seconds.
            long estimateTotalSecondsItems = (long)((estimateTotalDataSizeInBytes - totalSize)/avgItemsPerSecond);
            // When more data is already migrated than estimated the result is negative, so it is
            // clamped to zero rather than stored as a negative time.
            if (estimateTotalSecondsItems <= 0)
            {
                estimateTotalSecondsItems = 0;
            }
            // Saves the estimate before answering, so the returned value and the stored one match.
            _projectRepository.SetEstimate(request.ProjectId, estimateTotalSecondsItems);
            return new CalculateMigrationTimeEstimateResponse()
            {
                EstimatedTimeInSeconds = estimateTotalSecondsItems
            };
        }

        /// <summary>
        /// Returns one page of per-user totals; paging, filter and sort values go to the repository
        /// unchanged apart from the defaults in GetUserDomainStats.
        /// </summary>
        public GetUserDomainStatisticsResponse GetUserDomainStatistics(GetUserDomainStatisticsRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));
            // Called only for its NotFoundException on an unknown id; the result is discarded.
            GetProject(request.ProjectId);
            var userDomainStatistics = GetUserDomainStats(request.ProjectId, request.PageSize, request.PageNumber, request.Filter, request.SortColumn, request.SortDirection);
            // TotalRecordsCount comes from the repository, while FilteredRecordsCount is just the
            // number of items on the returned page. Size and SizeInBytes both receive the same
            // byte value.
            return new GetUserDomainStatisticsResponse()
            {
                TotalRecordsCount = userDomainStatistics.TotalCount,
                FilteredRecordsCount = userDomainStatistics.Items.Count,
                UserDomainStatistics = userDomainStatistics.Items.Select(us => new UserDomainStatisticsDto
                {
                    UserId = us.UserId,
                    Size = us.Size,
                    Count = us.Count,
                    DurationInMilliseconds = us.Duration,
                    SizeInBytes = us.Size,
                }).ToList()
            };
        }

        /// <summary>
        /// Returns one user's totals per item type, padded so every MessageType value appears.
        /// </summary>
        public GetDetailedUserDomainStatisticsResponse GetDetailedUserDomainStatistics(
            GetDetailedUserDomainStatisticsRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));
            // Existence check only; GetDetailedUserDomainStats loads the project again.
            GetProject(request.ProjectId);
            var userDomainStatistics = GetDetailedUserDomainStats(request.ProjectId, request.UserId);
            
            return new GetDetailedUserDomainStatisticsResponse
            {
                ItemTypeEntries = userDomainStatistics
            };
        }

        /// <summary>
        /// With a user id the CSV holds that user's per item type rows; without one it holds every
        /// user's totals in a single page. Both cases use the same download file name.
        /// </summary>
        public IResult DownloadDomainStatisticsReport(DownloadDomainStatisticsReportRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));
            
            byte[] bytes;
            if (request.UserId != null)
            {
                var stats = GetDetailedUserDomainStats(request.ProjectId, request.UserId);
                bytes = Services.CsvHelper.ConvertToCsvBytes(stats);
            }
            else
            {
                // int.MaxValue as page size with page 0 asks the repository for all rows at once;
                // filter and sort fall back to the defaults in GetUserDomainStats.
                var stats = GetUserDomainStats(request.ProjectId, int.MaxValue, 0);
                bytes = Services.CsvHelper.ConvertToCsvBytes(stats.Items);
            }
            return Results.File(bytes, "text/csv", "DetailedUserDomainStats.csv");
        }

        /// <summary>
        /// Builds a multi-section CSV summary for the project: a header block, size per status, the
        /// total item count and the count for every MessageType value.
        /// </summary>
        public IResult DownloadStatisticsReport(DownloadStatisticsReportRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));

            var project = GetProject(request.ProjectId);
            var domain = GetDomain(project);
            // Throws BadRequestException when the project has no license, before any statistics
            // are read.
            var licenseKey = GetLicenseKey(project);
            
            var migrationPerformanceStatsInterval = GetMigrationPerformanceStatsInterval(request.ProjectId);
            var performanceStats = _domainStatisticsRepository.GetPerformanceStatsForDateRange(domain, migrationPerformanceStatsInterval);
            var domainStatistics = _domainStatisticsRepository.GetProjectDetails(domain);
            var portalStatistics = _portalStatisticsFetcher.GetPortalStatistics(licenseKey);
            var totalItemsCount = domainStatistics.Statistics.Sum(x => x.Count);
            var totalItemsSize = domainStatistics.Statistics.Sum(x => x.Size);
            var totalTime = domainStatistics.Duration;
            // The StreamWriter is told to leave the memory stream open, so the buffer can still be
            // read after both writers are disposed at the end of the using block.
            using var memoryStream = new MemoryStream();
            using(var streamWriter = new StreamWriter(memoryStream, Encoding.UTF8, leaveOpen: true))
            using (var csvWriter = new CsvWriter(streamWriter, System.Globalization.CultureInfo.InvariantCulture, leaveOpen: false))
            { 
                csvWriter.WriteField("Project Migration Report");
                csvWriter.NextRecord();
                csvWriter.WriteField("Item Stats"); 
                csvWriter.WriteField("Performance Stats");
                csvWriter.WriteField("Time Stats");
                csvWriter.WriteField("Exceptions Stats");
                csvWriter.NextRecord();
                // Values on this row line up with the four header fields above by position.
                // Example: Count 50, MaxCount 200, PercentageCompletion 25 gives "50/200 (25.0%)".
                var itemStatsRecord = $"{portalStatistics.DomainInfo.Count}/{portalStatistics.DomainInfo.MaxCount} ({portalStatistics.DomainInfo.PercentageCompletion:F1}%)";
                var performanceStatsRecord = $"{portalStatistics.DomainInfo.ItemSuccessPercentage:F1}%";
                // Byte rate is shown in scaled units and item rate with one decimal, e.g. "1.5
                // MB/s; 12.3/s".
                var timeStatsRecord = $"{FormatBytes(performanceStats.AverageBytesSec)}/s; {performanceStats.AverageItemsSec:F1}/s";
                var totalDuration = FormatDuration(totalTime);
                csvWriter.WriteField(itemStatsRecord);
                csvWriter.WriteField(performanceStatsRecord);
                csvWriter.WriteField(timeStatsRecord);
                csvWriter.WriteField(totalDuration);
                csvWriter.NextRecord();
                // Two consecutive NextRecord calls leave an empty line between sections.
                csvWriter.NextRecord();
                csvWriter.WriteField("Product Item Status");
                csvWriter.NextRecord();
                // Only these four statuses appear in this section, in this fixed order.
                var messageTypes = new[] { MessageType.Ok, MessageType.Removing, MessageType.Warning, MessageType.Failed };
                var totalItems = FormatBytes(totalItemsSize);
                foreach (var messageType in messageTypes)
                {
                    // A status with no entry in the statistics is shown as 0 B against the overall
                    // size. Example: Ok size 1536 of 3072 bytes total gives "1.5 KB/3.0 KB".
                    var messageTypeEntry = domainStatistics.Statistics.FirstOrDefault(e => e.ItemType == (int)messageType);
                    var statusCount = messageTypeEntry?.Size ?? 0;
                    var statusCountStr = FormatBytes(statusCount);

                    csvWriter.WriteField(messageType.ToString());
                    csvWriter.WriteField($"{statusCountStr}/{totalItems}");
                    csvWriter.NextRecord();
                }
                
                csvWriter.NextRecord();
                csvWriter.NextRecord();
                csvWriter.WriteField("Total Products");
                csvWriter.NextRecord();
                csvWriter.WriteField($"{totalItemsCount}");
                csvWriter.NextRecord();
                csvWriter.NextRecord();
                csvWriter.WriteField("Detailed MessageType Status");
                csvWriter.NextRecord();
                csvWriter.WriteField("Status");
                csvWriter.WriteField("Total products count");
                csvWriter.NextRecord();

                // Unlike the section above, every value of MessageType gets a row here, with 0 for
                // types absent from the statistics.
                var allMessageTypes = Enum.GetValues(typeof(MessageType)).Cast<MessageType>();
                foreach (var messageType in allMessageTypes)
                {
                    var messageTypeEntry = domainStatistics.Statistics.FirstOrDefault(e => e.ItemType == (int)messageType);
                    var totalProducts = messageTypeEntry?.Count ?? 0;

                    csvWriter.WriteField(messageType.ToString());
                    csvWriter.WriteField(totalProducts);
                    csvWriter.NextRecord();
                }

                csvWriter.NextRecord();
                // Flushes buffered text into the memory stream; disposal at the end of the block
                // would flush as well.
                streamWriter.Flush();
            }

            // Read after the using block ends, once the writers are disposed and all output is in
            // the buffer.
            var fileBytes = memoryStream.ToArray();
            
            // Local server time to the minute, so two downloads within the same minute get the
            // same name.
            var name = $"ProjectDomainStats_{DateTime.Now.ToString("yyyy-MM-dd-HH-mm")}.csv";
            return Results.File(fileBytes, "text/csv", name);
        }

        /// <summary>
        /// Exports the repository's project level report rows, looked up by project id rather than
        /// by domain, as CSV after confirming the project exists.
        /// </summary>
        public IResult DownloadProjectLevelReport(DownloadProjectLevelReportRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));

            GetProject(request.ProjectId);
            var projectLevelReportEntries = _domainStatisticsRepository.GetProjectLevelReport(request.ProjectId).ToList();
            var bytes = Services.CsvHelper.ConvertToCsvBytes(projectLevelReportEntries);
            return Results.File(bytes, "text/csv", $"ProjectLevelStats_{DateTime.Now.ToString("yyyy-MM-dd-HH-mm")}.csv");
        }

        /// <summary>
        /// Collects everything the statistics view needs in one response: totals, rates, per item
        /// type figures padded to all MessageType values, time series, daily aggregates and mapped
        /// portal statistics.
        /// </summary>
        public GetDomainStatisticsResponse GetDomainStatistics(GetDomainStatisticsRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));
            
            var project = GetProject(request.ProjectId);
            var domain = GetDomain(project);
            var licenseKey = GetLicenseKey(project);

            var migrationPerformanceStatsInterval = GetMigrationPerformanceStatsInterval(request.ProjectId);
            // Average rates over the configured interval; unlike CalculateMigrationTimeEstimate, a
            // zero rate is passed through here instead of raising an error.
            var performanceStats = _domainStatisticsRepository.GetPerformanceStatsForDateRange(domain, migrationPerformanceStatsInterval);
            var dailyAggregatedPerformanceStats = _domainStatisticsRepository.GetAggregatedPerformanceStats(domain);
            var domainStatistics = _domainStatisticsRepository.GetProjectDetails(domain);
            var itemTypeStatistics = domainStatistics.Statistics.Select(i =>
                new ItemTypeDomainStatisticsDto
                {
                    ItemType = (MessageType)i.ItemType,
                    Count = i.Count,
                    Size = i.Size
                }).ToList();
            // Every MessageType value missing from the repository data is added with zero Count
            // and Size. Existing entries keep the repository's order and the added ones follow in
            // the order Enum.GetValues returns them.
            var messageTypes = Enum.GetValues(typeof(MessageType)).Cast<MessageType>().ToList();
            var messageTypesNotInStatistics = messageTypes.Except(itemTypeStatistics.Select(e => e.ItemType)).ToList();
            var defaultItemTypeStatistics = messageTypesNotInStatistics.Select(statistic => new ItemTypeDomainStatisticsDto
            {
                ItemType = statistic,
                Count = 0,
                Size = 0
            }).ToList();
            itemTypeStatistics = itemTypeStatistics.Concat(defaultItemTypeStatistics).ToList();


            // Time series bucketed by the span of the data; see GetCumulativeStats.
            var cumulativeStatistics =  GetCumulativeStats(domain);
            var rateStats = dailyAggregatedPerformanceStats.Select(s =>
                new ProjectAggregatedPerformanceStatsDto
                {
                    StatDate = s.StatDate,
                    Count = s.Count,
                    Size = s.Size
                }).ToList();

            var domainStatisticsDto = new DomainStatisticsDto
            {
                TotalItemsSizeBytes = domainStatistics.Statistics.Sum(x => x.Size),
                TotalItemsCount = domainStatistics.Statistics.Sum(x => x.Count),
                AverageItemsSec = performanceStats.AverageItemsSec,
                AverageBytesSec = performanceStats.AverageBytesSec,
                ItemTypeStats = itemTypeStatistics,
                CumulativeStats = cumulativeStatistics,
                RateStats = rateStats
            };

            // Portal figures come from an external fetch keyed by license key and are mapped to
            // the DTO by the mapping service.
            var portalStatistics = _portalStatisticsFetcher.GetPortalStatistics(licenseKey);
            var portalStatisticsDto = _mappingService.Map<PortalStatistics, PortalStatisticsDto>(portalStatistics);

            return new GetDomainStatisticsResponse()
            {
                DomainStatistics = domainStatisticsDto,
                PortalStatisticsDto = portalStatisticsDto,
                TotalDurationMilliseconds = domainStatistics.Duration
            };
        }

        /// <summary>
        /// Groups the domain's time series points into buckets sized to the total span and sums
        /// Count and Size per bucket, ordered by bucket start.
        /// </summary>
        private List<DomainCumulativePerformanceStatisticsDto> GetCumulativeStats(string domain)
        {
            var statsOverTime = _domainStatisticsRepository.GetStatsOverTime(domain);
            // An empty series returns an empty list; Min and Max below would throw on an empty
            // sequence.
            if (!statsOverTime.Any())
            {
                return [];
            }
            var minDate = statsOverTime.Min(x => x.Date);
            var maxDate = statsOverTime.Max(x => x.Date);
            // Whole days between first and last point; a span of 23 hours gives 0.
            var totalDays = (maxDate - minDate).Days;
            // Truncates a date to its bucket start: per minute under one day, per hour up to 7
            // days, per day up to 365 days, per month beyond. Example: with a 3 day span, points
            // at 10:15 and 10:40 on the same day both fall into the 10:00 bucket. The new DateTime
            // values have Kind Unspecified.
            DateTime roundToInterval(DateTime date)
            {
                if (totalDays < 1) return new(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0);
                if (totalDays <= 7) return new(date.Year, date.Month, date.Day, date.Hour, 0, 0);
                if (totalDays <= 365) return new(date.Year, date.Month, date.Day, 0, 0, 0);
                return new(date.Year, date.Month, 1);
            }
            var groupedStatsOverTime = statsOverTime
                .GroupBy(x => roundToInterval(x.Date))
                .OrderBy(g => g.Key)
                .Select(g => new ProjectDomainStatisticsOverTime
                {
                    Date = g.Key,
                    Count = g.Sum(x => x.Count),
                    Size = g.Sum(x => x.Size)
                })
                .ToList();

            return groupedStatsOverTime.Select(e =>
                new DomainCumulativePerformanceStatisticsDto
                {
                    Date = e.Date,
                    Count = e.Count,
                    Size = e.Size
                }).ToList();
        }

        /// <summary>
        /// Returns the key of the project's license; a missing license info value or key becomes
        /// BadRequestException, so callers never receive null.
        /// </summary>
        private string? GetLicenseKey(ProjectEntry project)
        {
            var licenseKey = _licenseManager.GetLicenseInfo(project.Id, false).Value?.Key;
            if (licenseKey == null)
            {
                throw new BadRequestException($"The is no license associated with project wit ID: {project.Id}");
            }

            return licenseKey;
        }

        /// <summary>
        /// Reads the stats interval from the first configuration the repository returns for the
        /// project, loaded through the configuration provider.
        /// </summary>
        private int GetMigrationPerformanceStatsInterval(Guid projectId)
        {
            var activeConfiguration = _configurationRepository.GetConfigurationsByProjectId(projectId, false).FirstOrDefault();
            if (activeConfiguration == null)
            {
                // The helper always throws, so the return below is never reached; it is there
                // because the method must return a value on every path.
                HandleNoPerformanceStatisticsAvailableException();
                return 0; 
            }

            var activeConfig = _configurationProvider.GetConfiguration(activeConfiguration.Id, false);
            return activeConfig.MigrationPerformanceStatsInterval;
        }

        /// <summary>
        /// Always throws ConflictException; it returns no value, which is why callers need their
        /// own return or fall-through after it.
        /// </summary>
        private void HandleNoPerformanceStatisticsAvailableException()
        {
            throw new ConflictException(
                $"`No performance statistics available. Please complete the configuration in the portal to enable migration performance statistics.");
        }

        /// <summary>
        /// Loads one user's rows for the domain and appends a zero row for each MessageType value
        /// the user has no row for. Repository rows are kept as they are; Distinct only serves to
        /// work out which types are missing.
        /// </summary>
        private List<UserDomainStatsItemTypeEntriesDto> GetDetailedUserDomainStats(Guid projectId, string userId)
        {
            List<UserDomainStatsItemTypeEntriesDto> details;
            var project = GetProject(projectId);
            var domain = GetDomain(project);
            
            var userDomainStatistics = _domainStatisticsRepository.GetDetails(domain, userId);
            var allItemTypes = Enum.GetValues(typeof(MessageType)).Cast<MessageType>().ToList();
            // Item types are compared as MessageType values, so an integer outside the enum never
            // matches and never removes a value from the missing list.
            var existingItemTypes = userDomainStatistics.Select(us => (MessageType)us.ItemType).Distinct().ToList();
            var missingItemTypes = allItemTypes.Except(existingItemTypes).ToList();
            
            details = userDomainStatistics.Select(us => 
                new UserDomainStatsItemTypeEntriesDto
                {
                    UserId = us.UserId,
                    ItemType = (MessageType)us.ItemType,
                    SizeByte = us.Size,
                    Count = us.Count
                }
            ).ToList();
                    
            // Padding rows use the requested userId, since no repository row exists to copy it
            // from.
            details = details.Concat(missingItemTypes.Select(missingType =>
                new UserDomainStatsItemTypeEntriesDto
                {
                    UserId = userId,
                    ItemType = missingType,
                    SizeByte = 0,
                    Count = 0
                }
            )).ToList();
            
            return details;
        }

        /// <summary>
        /// Defaults give a single page of all rows. The sort column falls back to Size, and any
        /// direction other than Desc, null included, is sent as ASC.
        /// </summary>
        private UsersDomainStatisticsModel GetUserDomainStats(Guid projectId, int pageSize = int.MaxValue,
            int pageNumberRequest = 0, string? filter = null, string? sortColumn = null, SortingDirection? sortDirection = null)
        {
            var project = GetProject(projectId);
            var domain = GetDomain(project);
            var userDomainStatistics = _domainStatisticsRepository.Get(domain, pageSize,
                pageNumberRequest, filter, sortColumn ?? "Size",
                sortDirection == SortingDirection.Desc ? "DESC" : "ASC");
            
            return userDomainStatistics;
        }

        /// <summary>
        /// The domain key for statistics queries comes from the project's destination connection.
        /// </summary>
        private string GetDomain(ProjectEntry project)
        {
            return _projectConnectionRepository.GetProjectDomainFromDestConnection(project.Id);
        }

        /// <summary>
        /// Central existence check: a null from the repository becomes NotFoundException with the
        /// id in the message.
        /// </summary>
        private ProjectEntry GetProject(Guid projectId)
        {
            var project = _projectRepository.GetById(projectId);
            if (project == null)
            {
                throw new NotFoundException($"The project with ID: {projectId} was not found.");
            }
            return project;
        }

        /// <summary>
        /// Scales bytes to the largest 1024-based unit whose value is at least 1, capped at PB,
        /// with one decimal. Example: 1536 gives floor(log1024 1536) = 1 and "1.5 KB".
        /// </summary>
        private static string FormatBytes(double bytes)
        {
            if (bytes <= 0) return "0 B";
            
            string[] units = {"B", "KB", "MB", "GB", "TB", "PB"};
            try
            {
                var unitIndex = (int)Math.Floor(Math.Log(bytes) / Math.Log(1024));
                // Values of 1024^6 bytes or more stay in PB, so the number can grow past 1024.
                unitIndex = Math.Min(unitIndex, units.Length - 1);
                var size = bytes / Math.Pow(1024, unitIndex);
                return $"{size:F1} {units[unitIndex]}";
            }
            catch
            {
              return "0 B";
            }
        }

        /// <summary>
        /// Writes days, hours and minutes, skipping zero parts; seconds are never shown. Example:
        /// 90061000 ms gives "1 day 1 hour 1 minute", and 9000000 ms gives "2 h 30 m".
        /// </summary>
        private static string FormatDuration(long milliseconds)
        {
            if (milliseconds <= 0) return "0s";
            
            var timeSpan = TimeSpan.FromMilliseconds(milliseconds);
            var result = new List<string>();
            
            if (timeSpan.Days > 0)
                result.Add($"{timeSpan.Days} {(timeSpan.Days == 1 ? "day" : "days")}");
    
            if (timeSpan.Hours > 0)
                result.Add($"{timeSpan.Hours} {(timeSpan.Hours == 1 ? "hour" : "h")}");
    
            if (timeSpan.Minutes > 0)
                result.Add($"{timeSpan.Minutes} {(timeSpan.Minutes == 1 ? "minute" : "m")}");
    
            // A positive duration under one minute adds no parts and gives an empty string, while
            // zero or less gives "0s".
            return string.Join(" ", result);
        }
    }
}
