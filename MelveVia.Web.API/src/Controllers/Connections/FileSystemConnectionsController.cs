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
/// Provides API endpoints for managing file system platform connections.
/// </summary>
/// <remarks>The FileSystemConnectionsController is intended for administrative use and enables creation,
/// retrieval, update, and deletion of file system connection settings within the platform. All actions require
/// appropriate authorization, and access is typically restricted to system contributors. This controller inherits
/// standard connection management behaviors from PlatformConnectionControllerBase. Use this controller to
/// programmatically manage file system connection configurations as part of platform administration
/// workflows.</remarks>
public class FileSystemConnectionsController : PlatformConnectionControllerBase<FileSystemSettingsParams, ConnectionDetailsFileSystemModel, FileSystemConnectionSettingsDto>
{
    /// <summary>
    /// File system connections use the shared base behaviour with no overrides. Any extra path
    /// validation would need a hook added here, as the Box controller does for its uploaded file.
    /// </summary>
    public FileSystemConnectionsController(
        IPlatformConnectionService<FileSystemSettingsParams, ConnectionDetailsFileSystemModel> platformConnectionService,
        IPlatformConnectionFilesManager platformConnectionFilesManager,
        IMappingService mappingService,
        IAuditManager auditManager)
        : base(platformConnectionService, platformConnectionFilesManager, mappingService, auditManager)
    {
    }
}
