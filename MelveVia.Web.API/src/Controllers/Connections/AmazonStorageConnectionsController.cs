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
/// Represents an API controller for managing Amazon Storage platform connection settings.
/// </summary>
/// <remarks>This controller provides endpoints to create, retrieve, update, delete, and list Amazon Storage
/// connection configurations. It inherits common functionality from PlatformConnectionControllerBase and is
/// specialized for Amazon Storage integrations. All endpoints require appropriate authorization and follow RESTful
/// conventions. Use this controller to programmatically manage Amazon Storage connection settings within the
/// application.</remarks>
public class AmazonStorageConnectionsController : PlatformConnectionControllerBase<AmazonStorageSettingsParams, ConnectionDetailsAmazonStorageModel, AmazonStorageConnectionSettingsDto>
{
    /// <summary>
    /// All create, read, update, delete and list behaviour comes from the base class. The generic
    /// arguments fix which settings parameters, stored details model and request DTO this
    /// controller uses, so changing one of them changes the shape of every endpoint it exposes.
    /// </summary>
    public AmazonStorageConnectionsController(
        IPlatformConnectionService<AmazonStorageSettingsParams, ConnectionDetailsAmazonStorageModel> platformConnectionService,
        IPlatformConnectionFilesManager platformConnectionFilesManager,
        IMappingService mappingService,
        IAuditManager auditManager)
        : base(platformConnectionService, platformConnectionFilesManager, mappingService, auditManager)
    {
    }
}
