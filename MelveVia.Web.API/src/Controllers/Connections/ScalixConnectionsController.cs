/*
 * Gives Scalix its connection controller by fixing the base class's three type arguments to the
 * Scalix params, details model and settings DTO, with all behaviour inherited.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using Microsoft.AspNetCore.Mvc;
using ObbeNo.Domain.Connections;
using ObbeNo.Domain.Connections.ParameterModels;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Domain.Identity;
using ObbeNo.Domain.Interfaces;

namespace MelveVia.Web.API.Controllers.Connections;

public class ScalixConnectionsController : PlatformConnectionControllerBase<ScalixSettingsParams,
    ConnectionDetailsScalixModel, ScalixConnectionSettingsDto>
{
    /// <summary>
    /// Passes every injected dependency straight to the base constructor in the order it expects.
    /// </summary>
    public ScalixConnectionsController(
        IPlatformConnectionService<ScalixSettingsParams, ConnectionDetailsScalixModel> platformConnectionService,
        IPlatformConnectionFilesManager platformConnectionFilesManager, IMappingService mappingService,
        IAuditManager auditManager) : base(platformConnectionService, platformConnectionFilesManager, mappingService,
        auditManager)
    {
    }
}
