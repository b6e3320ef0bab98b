using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using MelveVia.Web.API.DTO.Request;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Domain.Connections;
using ObbeNo.Domain.Connections.ParameterModels;
using ObbeNo.Domain.Interfaces;

namespace MelveVia.Web.API.Controllers.Connections;

/// <summary>
/// Provides API endpoints for managing Microsoft Exchange platform connections.
/// </summary>
/// <remarks>This controller inherits standard CRUD behaviors from
/// PlatformConnectionControllerBase and is specialized for Microsoft Exchange connection settings. It enables
/// administrators with contributor access to create, retrieve, update, delete, and list Microsoft Exchange connections
/// within the MelveVia platform. All actions require appropriate authorization and input validation as described on each
/// action.</remarks>
public class ExchangeConnectionsController : PlatformConnectionControllerBase<ExchangeSettingsParams, ConnectionDetailsExchangeModel, ExchangeConnectionSettingsDto>
{
    /// <summary>
    /// This controller only maps the Exchange settings, details and DTO types onto the base
    /// controller. It adds no hooks, so validation and storage are entirely the shared behaviour.
    /// </summary>
    public ExchangeConnectionsController(
        IPlatformConnectionService<ExchangeSettingsParams, ConnectionDetailsExchangeModel> platformConnectionService,
        IPlatformConnectionFilesManager platformConnectionFilesManager,
        IMappingService mappingService,
        IAuditManager auditManager)
        : base(platformConnectionService, platformConnectionFilesManager, mappingService, auditManager)
    {
    }
}
