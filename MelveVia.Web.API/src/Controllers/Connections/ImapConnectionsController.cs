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
/// Provides API endpoints for managing IMAP platform connections.
/// </summary>
/// <remarks>This controller inherits standard connection management behaviors from
/// PlatformConnectionControllerBase and is specialized for handling IMAP connection settings. It is intended for
/// administrative use and enables contributors to create, retrieve, update, and delete IMAP platform connections as
/// needed. All actions require appropriate authorization, and access is restricted to users with contributor
/// privileges.</remarks>
public class ImapConnectionsController : PlatformConnectionControllerBase<ImapSettingsParams, ConnectionDetailsImapModel, ImapConnectionSettingsDto>
{
    /// <summary>
    /// IMAP connections use the base controller unchanged. This controller adds no hooks, so file
    /// and credential handling follow the shared defaults.
    /// </summary>
    public ImapConnectionsController(
        IPlatformConnectionService<ImapSettingsParams, ConnectionDetailsImapModel> platformConnectionService,
        IPlatformConnectionFilesManager platformConnectionFilesManager,
        IMappingService mappingService,
        IAuditManager auditManager)
        : base(platformConnectionService, platformConnectionFilesManager, mappingService, auditManager)
    {
    }
}
