using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces
{
    /// <summary>
    /// Configuration copy, download and info.
    /// </summary>
    public interface IConfigurationHelper
    {
        /// <summary>
        /// Returns the id of the new copy.
        /// </summary>
        Task<Guid> CopyProjectConfiguration(CopyConfigurationRequest request);
        FileStreamResult DownloadConfiguration(DownloadConfigurationRequest request);

        /// <summary>
        /// Generates a spreadsheet option file of all the migration items corresponding to the connection batch.
        /// </summary>
        /// <param name="configuraionId">The configuration Id of the connection batch.</param>
        FileStreamResult DownloadMigrationItems(Guid configuraionId);
        Task<BatchConfigurationInfoResponse> GetBatchConfigInfo(Guid id);
    }
}
