/*
 * Operations behind migration progress: statistics, start and stop, the summary, report generation
 * and download, per-item cancel and restart, bulk retry of failed items, page init settings, item
 * details and live report info. Most members are asynchronous.
 */
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using Microsoft.AspNetCore.Mvc;
using ObbeNo.DataAccess.Models;
using System;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;
using StartMigrationRequest = MelveVia.Web.API.DTO.Request.StartMigrationRequest;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces
{
    public interface IConnectionBatchesProgressHelper
    {
        Task<GetStatisticsResponse> GetStatistics(GetStatisticsRequest request);
        /// <summary>
        /// The using alias makes StartMigrationRequest the DTO.Request type here, even though
        /// MelveVia.Grpc.Common.Models is imported as well.
        /// </summary>
        Task StartMigration(StartMigrationRequest request);
        Task StopMigration(StopMigrationRequest request);
        Task<MigrationSummaryDto> GetMigrationSummaryResponse(GetMigrationSummaryRequest request);
        Task GenerateReport(GenerateReportRequest request);
        /// <summary>
        /// The file returned is selected by configuration, report type and migration id.
        /// </summary>
        FileStreamResult DownloadReport(Guid configurationId, ConfigurationReportType reportType, string migrationId);

        /// <summary>
        /// CancelMigrationItem and RestartMigrationItem act on one item each,
        /// RestartMigrationItemsByState acts on the items in a given state, and
        /// RetryFailedItemsBulk retries failed items in bulk.
        /// </summary>
        Task CancelMigrationItem(CancelMigrationItemRequest request);
        Task RestartMigrationItem(RestartMigrationItemRequest request);
        Task RestartMigrationItemsByState(RestartMigrationItemsByStateRequest request);
        Task RetryFailedItemsBulk(RetryFailedItemsBulkRequest request);

        GetProgressPageInitSettingsResponse GetProgressPageInitSettings(GetProgressPageInitSettingsRequest request);
        Task<GetMigrationItemDetailsResponse> GetMigrationItemDetails(GetMigrationItemDetailsRequest request);
        GetLiveReportInfoResponse GetLiveReportInfo(GetLiveReportInfoRequest request);
    }
}
