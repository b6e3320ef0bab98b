/*
 * Domain statistics: time estimates, user domain statistics with a detailed variant, and overall
 * domain statistics. It also provides three report downloads.
 */
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using Microsoft.AspNetCore.Http;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces
{
    public interface IDomainStatisticsHelper
    {
        CalculateMigrationTimeEstimateResponse CalculateMigrationTimeEstimate(CalculateMigrationTimeEstimateRequest request);
        GetUserDomainStatisticsResponse GetUserDomainStatistics(GetUserDomainStatisticsRequest request);
        GetDetailedUserDomainStatisticsResponse GetDetailedUserDomainStatistics(GetDetailedUserDomainStatisticsRequest request);

        /// <summary>
        /// The three downloads return IResult from Microsoft.AspNetCore.Http, while the other
        /// members return typed response objects.
        /// </summary>
        IResult DownloadDomainStatisticsReport(DownloadDomainStatisticsReportRequest request);

        IResult DownloadStatisticsReport(DownloadStatisticsReportRequest request);

        IResult DownloadProjectLevelReport(DownloadProjectLevelReportRequest request);
        GetDomainStatisticsResponse GetDomainStatistics(GetDomainStatisticsRequest request);
    }
}
