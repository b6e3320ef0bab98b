using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Domain.Connections;
using ObbeNo.Domain.Connections.ParameterModels;
using ObbeNo.Domain.Interfaces;

namespace MelveVia.Web.API.Controllers.Connections;

/// <summary>
/// Provides API endpoints for managing Google Cloud platform connection settings.
/// </summary>
/// <remarks>This controller inherits from GoogleConnectionsControllerBase and is intended for tasks such as
/// creating, retrieving, updating, deleting, and listing Google Cloud connections. Use this controller to
/// manage Google Cloud connection configurations within the application.</remarks>
public class GoogleCloudConnectionsController : GoogleConnectionsControllerBase<GoogleCloudSettingsParams, ConnectionDetailsGoogleCloudStorageModel, GoogleCloudConnectionSettingsDto>
{
    /// <summary>
    /// Google Cloud relies on the Google base controller. Key file checks and the choice of service
    /// account email are decided by the authentication method in each request.
    /// </summary>
    public GoogleCloudConnectionsController(IPlatformConnectionService<GoogleCloudSettingsParams, ConnectionDetailsGoogleCloudStorageModel> platformConnectionService,
        IPlatformConnectionFilesManager platformConnectionFilesManager, IMappingService mappingService, IAuditManager auditManager)
        : base(platformConnectionService, platformConnectionFilesManager, mappingService, auditManager)
    {

    }
}
