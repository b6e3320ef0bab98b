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
/// Provides API endpoints for managing Google Takeout platform connections.
/// </summary>
/// <remarks>This controller inherits from GoogleConnectionsControllerBase, enabling consistent handling of
/// Google service account connection settings. Use this controller to create, retrieve, update, or delete Google Takeout
/// connections, as well as to list all available connections. Intended for internal use within the platform's
/// connection management workflows.</remarks>
public class GoogleTakeoutConnectionsController : GoogleConnectionsControllerBase<GoogleTakeoutSettingsParams, ConnectionDetailsGoogleTakeoutModel, GoogleTakeoutConnectionSettingsDto>
{
    /// <summary>
    /// Google Takeout inherits all key-path checks and service account email resolution from the
    /// Google base controller. This controller only supplies the type arguments.
    /// </summary>
    public GoogleTakeoutConnectionsController(IPlatformConnectionService<GoogleTakeoutSettingsParams, ConnectionDetailsGoogleTakeoutModel> platformConnectionService,
        IPlatformConnectionFilesManager platformConnectionFilesManager, IMappingService mappingService, IAuditManager auditManager)
        : base(platformConnectionService, platformConnectionFilesManager, mappingService, auditManager)
    {
    }
}
