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
/// Provides API endpoints for managing Dummy platform connection settings.
/// </summary>
/// <remarks>This controller is hidden from the public API Explorer and is intended for internal use. It enables
/// administrators with contributor access to create, retrieve, update, delete, and list Dummy platform connections.
/// All requests require appropriate authentication.</remarks>
[ApiExplorerSettings(IgnoreApi = true)]
public class DummyConnectionsController : PlatformConnectionControllerBase<DummySettingsParams, ConnectionDetailsDummyPlatformModel, DummyConnectionSettingsDto>
{
    /// <summary>
    /// Hidden from the API explorer by the class attribute. Apart from that, it behaves the same as
    /// the other plain platform controllers, with all endpoints inherited.
    /// </summary>
    public DummyConnectionsController(
        IPlatformConnectionService<DummySettingsParams, ConnectionDetailsDummyPlatformModel> platformConnectionService,
        IPlatformConnectionFilesManager platformConnectionFilesManager,
        IMappingService mappingService,
        IAuditManager auditManager)
        : base(platformConnectionService, platformConnectionFilesManager, mappingService, auditManager)
    {
    }
}
