/*
 * Converts a portal statistics domain object into its API DTO by copying the properties it lists
 * field for field. Map builds the top-level DTO by handing the two sub-objects to two static
 * helpers. MapDomainInfo copies the flat domain summary fields, and MapStats turns each nested
 * collection into a new list of DTO elements. No value is computed or filtered; the only work
 * beyond assignment is building those lists. The helpers keep no state, so one instance can be
 * reused for any number of calls.
 */
using System.Linq;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO;
using ObbeNo.Domain.PortalStatistics;

namespace MelveVia.Web.API.Mappers
{
    public class PortalStatisticsToPortalStatisticsDtoMapper : IMappingService<PortalStatistics, PortalStatisticsDto>
    {
        /// <summary>
        /// The source and its DomainInfo and Stats must be non-null. A null source or DomainInfo
        /// throws a NullReferenceException when its first member is read, and a null Stats fails
        /// the same way inside MapStats.
        /// </summary>
        public PortalStatisticsDto Map(PortalStatistics source)
        {
            return new PortalStatisticsDto
            {
                DomainInfo = MapDomainInfo(source.DomainInfo),
                Stats = MapStats(source.Stats)
            };
        }

        /// <summary>
        /// Each assignment pairs a property with the same-named one on the DTO, with no conversion
        /// or defaulting. A property added to DomainInfo is not exposed until a line is added here.
        /// </summary>
        private static DomainInfoDto MapDomainInfo(DomainInfo domainInfo)
        {
            return new DomainInfoDto
            {
                AverageItemsSec = domainInfo.AverageItemsSec,
                AverageKbSec = domainInfo.AverageKbSec,
                Count = domainInfo.Count,
                CountGoogle = domainInfo.CountGoogle,
                CountGoogleVault = domainInfo.CountGoogleVault,
                CountOffice365 = domainInfo.CountOffice365,
                CountDropbox = domainInfo.CountDropbox,
                CountExchangeOnlineArchive = domainInfo.CountExchangeOnlineArchive,
                CountAzureStorage = domainInfo.CountAzureStorage,
                CountAmazonStorage = domainInfo.CountAmazonStorage,
                CountGoogleCloudStorage = domainInfo.CountGoogleCloudStorage,
                CountAzureStorageSource = domainInfo.CountAzureStorageSource,
                CountAmazonStorageSource = domainInfo.CountAmazonStorageSource,
                CountGoogleCloudStorageSource = domainInfo.CountGoogleCloudStorageSource,
                Country = domainInfo.Country,
                Guid = domainInfo.Guid,
                Created = domainInfo.Created,
                DestinationTypes = domainInfo.DestinationTypes,
                FriendlyName = domainInfo.FriendlyName,
                ItemSuccessPercentage = domainInfo.ItemSuccessPercentage,
                LastMigration = domainInfo.LastMigration,
                MaxCount = domainInfo.MaxCount,
                Name = domainInfo.Name,
                PercentageCompletion = domainInfo.PercentageCompletion,
                SourceTypes = domainInfo.SourceTypes,
                UniqueTotalItems = domainInfo.UniqueTotalItems,
                UniqueTotalKb = domainInfo.UniqueTotalKb,
                CapSize = domainInfo.CapSize,
                CapEnabled = domainInfo.CapEnabled,
                CapOverride = domainInfo.CapOverride,
                Expires = domainInfo.Expires,
                Unlimited = domainInfo.Unlimited,
                Archive = domainInfo.Archive,
                Backup = domainInfo.Backup,
                ProgressStatsEnabled = domainInfo.ProgressStatsEnabled
            };
        }

        /// <summary>
        /// Each collection is projected with Select and then ToList, so the DTO holds finished
        /// lists in the source order rather than lazy queries that would re-read the source when
        /// enumerated later. An empty source collection gives an empty list. A null RangeCounts,
        /// SourcePlatforms, DestinationPlatforms, RawData or Addresses makes Select throw
        /// ArgumentNullException.
        /// </summary>
        private static StatsDto MapStats(Stats stats)
        {
            // Source and destination platforms share the PortalStatsPlatformDto shape, which
            // carries only Name and Count. The scalar dates and totals are copied as they are.
            var dto = new StatsDto
            {
                RangeCounts = stats.RangeCounts.Select(rc => new RangeCountDto
                {
                    Count = rc.Count,
                    GoCount = rc.GoCount,
                    StartDate = rc.StartDate,
                    EndDate = rc.EndDate
                }).ToList(),
                SourcePlatforms = stats.SourcePlatforms.Select(p => new PortalStatsPlatformDto
                {
                    Name = p.Name,
                    Count = p.Count
                }).ToList(),
                DestinationPlatforms = stats.DestinationPlatforms.Select(p => new PortalStatsPlatformDto
                {
                    Name = p.Name,
                    Count = p.Count
                }).ToList(),
                RawData = stats.RawData.Select(rd => new RawDataDto
                {
                    Count = rd.Count,
                    Domain = rd.Domain,
                    Reseller = rd.Reseller,
                    SourceTypes = rd.SourceTypes,
                    DestinationTypes = rd.DestinationTypes,
                    GoCount = rd.GoCount
                }).ToList(),
                FirstMigration = stats.FirstMigration,
                LastMigration = stats.LastMigration,
                Updated = stats.Updated,
                Addresses = stats.Addresses.Select(a => new AddressDto
                {
                    Location = a.Location,
                    IsoCountry = a.IsoCountry,
                    LatLong = a.LatLong,
                    Domains = a.Domains,
                    Count = a.Count,
                    Latitude = a.Latitude,
                    Longitude = a.Longitude
                }).ToList(),
                TotalCount = stats.TotalCount,
                TotalMigrationCount = stats.TotalMigrationCount,
                Days = stats.Days
            };

            return dto;
        }
    }

    
}
