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
/// Provides API endpoints for managing mail archive platform connections.
/// </summary>
/// <remarks>This controller extends PlatformConnectionControllerBase to offer specialized connection management
/// for mail archive systems. Use this controller to create, retrieve, update, or delete mail archive connection
/// configurations as part of platform administration.</remarks>
public class MailArchiveConnectionsController : PlatformConnectionControllerBase<MailArchiveSettingsParams, ConnectionDetailsMailArchiveModel, MailArchiveConnectionSettingsDto>
{
    /// <summary>
    /// Mail archive connections add nothing to the base controller. All validation and persistence
    /// follow the shared connection workflow.
    /// </summary>
    public MailArchiveConnectionsController(IPlatformConnectionService<MailArchiveSettingsParams, ConnectionDetailsMailArchiveModel> platformConnectionService,
        IPlatformConnectionFilesManager platformConnectionFilesManager, IMappingService mappingService, IAuditManager auditManager)
        : base(platformConnectionService, platformConnectionFilesManager, mappingService, auditManager)
    {
    }
}
