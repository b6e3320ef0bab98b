/*
 * Binds the generic connection controller to the SharePoint params, details and DTO types.
 * SharePoint gets the shared create, get, update and file-size endpoints and adds none of its own.
 */
namespace MelveVia.Web.API.Controllers.Connections;

using DTO.Connections;
using Microsoft.AspNetCore.Mvc;
using Migrate.Common.Mappers;
using ObbeNo.Domain.Connections;
using ObbeNo.Domain.Connections.ParameterModels;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Domain.Interfaces;

/// <summary>
/// The primary constructor passes the four services straight to the base, which rejects nulls.
/// </summary>
public class SharepointConnectionsController(
    IPlatformConnectionService<SharepointSettingsParams, ConnectionDetailsSharePointModel>
        platformConnectionService, IPlatformConnectionFilesManager platformConnectionFilesManager,
    IMappingService mappingService, IAuditManager auditManager) : PlatformConnectionControllerBase<
    SharepointSettingsParams,
    ConnectionDetailsSharePointModel,
    SharepointConnectionSettingsDto>(platformConnectionService, platformConnectionFilesManager, mappingService, auditManager)
{ }
