/*
 * Exposes connection endpoints for one platform by closing the generic
 * PlatformConnectionControllerBase over its settings params, connection details model and settings
 * DTO. The class adds no members of its own.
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

public class OracleCommunicationsConnectionsController
    : PlatformConnectionControllerBase<OracleCommunicationsSettingsParams,
        ConnectionDetailsOracleCommunicationsModel,
        OracleCommunicationsSettingsDto>
{
    /// <summary>
    /// Takes the service typed to the same params and details pair as the base, and forwards it
    /// with the other three dependencies unchanged.
    /// </summary>
    public OracleCommunicationsConnectionsController(
        IPlatformConnectionService<OracleCommunicationsSettingsParams,
            ConnectionDetailsOracleCommunicationsModel> platformConnectionService,
        IPlatformConnectionFilesManager platformConnectionFilesManager,
        IMappingService mappingService, IAuditManager auditManager) : base(platformConnectionService,
        platformConnectionFilesManager, mappingService, auditManager)
    {
    }
}
