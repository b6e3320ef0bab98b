/*
 * Environment scans per configuration: start, stop, domain-level initialization, history, current
 * scan data, a user-selection check per scan type, report download and report info.
 */
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using Microsoft.AspNetCore.Mvc;
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Threading.Tasks;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces
{
    public interface IEnvironmentScanHelper
    {
        Task StartScan(StartEnvironmentScanRequest request);
        Task StopScan(Guid configurationId);
        Task<EnvironmentScanResponse> InitializeDomainLevelScan(InitDomainEnvironmentScanRequest request);
        EnvironmentScanHistoryResponse GetScanHistoryData(Guid configurationId);
        /// <summary>
        /// The batchLevelScanInitialization flag chooses between batch-level and domain-level
        /// initialization.
        /// </summary>
        Task<EnvironmentScanResponse> GetScanData(Guid configurationId, bool batchLevelScanInitialization);
        bool AreUsersSelected(Guid configurationId, EnvironmentScanType scanType);
        /// <summary>
        /// reportPath is optional and defaults to null.
        /// </summary>
        Task<FileStreamResult> DownloadReport(Guid configurationId, string reportPath = null);
        Task<GetScanReportInfoResponse> GetScanReportInfo(GetScanReportInfoRequest request);
    }
}
