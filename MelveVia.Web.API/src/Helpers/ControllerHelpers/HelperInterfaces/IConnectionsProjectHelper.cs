/*
 * Project lifecycle: listing projects with their connections, creating a project, adding or
 * removing source connections, fixing incomplete connections, renaming and marking a project
 * complete. It also covers archiving, restoring, permanent deletion and uploading a configuration.
 */
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using System.Threading.Tasks;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces
{
    public interface IConnectionsProjectHelper
    {
        ConnectionsProjectsResponse GetConnectionsProjectsListData(GetConnectionsProjectListDataRequest request);
        CreateProjectResponse CreateProject(CreateProjectRequest request);
        AddProjectSourceConnectionResponse AddProjectSourceConnection(AddProjectSourceConnectionRequest request);
        void RemoveProjectSourceConnection(RemoveProjectSourceConnectionRequest request);
        void DeleteProjectPermanently(DeleteProjectPermanentlyRequest request);
        void UpdateIncompleteProjectConnection(UpdateIncompleteProjectConnectionsRequest request);
        void MarkProjectAsCompleted(MarkProjectAsCompleteRequest request);
        void RenameProject(RenameProjectRequest request);
        IncompleteProjectConnectionsResponse GetIncompleteProjectConnections(System.Guid projectId);
        /// <summary>
        /// ArchiveProject is the only asynchronous member; RestoreProject takes the same request
        /// type but runs synchronously.
        /// </summary>
        Task ArchiveProject(ArchiveRestoreProjectRequest request);
        void RestoreProject(ArchiveRestoreProjectRequest request);
        UploadConfigurationConnectionsResponse UploadConfiguration(UploadConfigurationRequest request);
    }
}
