/*
 * Archive operations: listing archive items for a configuration Guid, editing a label, deleting,
 * downloading a report as a FileStreamResult, and reading archived statistics and report info.
 * EditLabel and DeleteArchive report their outcome as a bool.
 */
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces
{
    public interface IArchiveHelper
    {
        List<ArchiveDto> GetArchiveItems(Guid configurationId);
        bool EditLabel(EditArchiveLabelRequest request);
        bool DeleteArchive(DeleteArchiveRequest request);
        FileStreamResult DownloadReport(ArchiveRequest request);
        GetArchivedStatisticsResponse GetArchivedStatistics(GetArchivedStatisticsRequest request);
        GetArchiveReportInfoResponse GetArchiveReportInfo(GetArchiveReportInfoRequest request);
    }
}
