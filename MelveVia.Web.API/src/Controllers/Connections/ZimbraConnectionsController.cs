/*
 * Binds the generic connection controller to ZimbraSettingsParams, ConnectionDetailsZimbaModel and
 * ZimbraConnectionSettingsDto. Zimbra gets only the shared create, get, update and file-size
 * endpoints.
 */
namespace MelveVia.Web.API.Controllers.Connections;

using DTO.Connections;
using Microsoft.AspNetCore.Mvc;
using MelveVia.Migrate.Common.Mappers;
using ObbeNo.Domain.Connections;
using ObbeNo.Domain.Connections.ParameterModels;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Domain.Interfaces;

/// <summary>
/// The class has no body, and its services go unchanged to the base constructor, which throws for
/// any null one.
/// </summary>
public class ZimbraConnectionsController(
    IPlatformConnectionService<ZimbraSettingsParams, ConnectionDetailsZimbaModel>
        platformConnectionService, IPlatformConnectionFilesManager platformConnectionFilesManager,
    IMappingService mappingService, IAuditManager auditManager) : PlatformConnectionControllerBase<
        ZimbraSettingsParams,
        ConnectionDetailsZimbaModel,
        ZimbraConnectionSettingsDto>(platformConnectionService, platformConnectionFilesManager, mappingService, auditManager);
