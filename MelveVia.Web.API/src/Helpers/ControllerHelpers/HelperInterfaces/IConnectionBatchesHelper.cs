/*
 * Connection batch management. Create, update and copy each return a Guid, while delete and tag
 * updates return nothing. Only the project overview read is asynchronous.
 */
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using System;
using System.Threading.Tasks;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces
{
    public interface IConnectionBatchesHelper
    {
        Guid CreateConnectionBatch(CreateConnectionBatchRequest request);
        void DeleteConnectionBatch(DeleteConnectionBatchRequest request);
        Task<GetProjectBatchesOverviewResponse> GetProjectConnectionBatchesOverview(GetProjectConnectionBatchesOverviewRequest request);
        Guid UpdateConnectionBatch(UpdateConnectionBatchRequest request);
        Guid CopyToNewBatch(CopyToNewBatchRequest request);
        void UpdateConfigurationBatchTags(UpdateBatchTagsRequest request);
    }
}
