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
/// Provides API endpoints for managing Google Workspace platform connections, including creation, update, and
/// retrieval.
/// </summary>
/// <remarks>The GoogleWorkspaceConnectionsController handles connection lifecycle operations for Google Workspace
/// integrations, inheriting the service account handling of GoogleConnectionsControllerBase.</remarks>
public class GoogleWorkspaceConnectionsController : GoogleConnectionsControllerBase<GoogleWorkspaceSettingsParams, ConnectionDetailsGoogleAppsModel, GoogleWorkspaceConnectionSettingsDto>
{
    /// <summary>
    /// The Workspace settings map onto ConnectionDetailsGoogleAppsModel. That type must implement
    /// IConnectionDetailsGoogleModel for the Google base constraints to hold.
    /// </summary>
    public GoogleWorkspaceConnectionsController(IPlatformConnectionService<GoogleWorkspaceSettingsParams, ConnectionDetailsGoogleAppsModel> platformConnectionService,
        IPlatformConnectionFilesManager platformConnectionFilesManager, IMappingService mappingService, IAuditManager auditManager)
        : base(platformConnectionService, platformConnectionFilesManager, mappingService, auditManager)
    {

    }
}
