using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Domain.Connections;
using ObbeNo.Domain.Connections.ParameterModels;
using ObbeNo.Domain.Interfaces;

namespace MelveVia.Web.API.Controllers.Connections;

/// <summary>
/// Provides API endpoints for managing Box platform connections, including creation, update, and related operations.
/// </summary>
/// <remarks>The BoxConnectionsController inherits from PlatformConnectionControllerBase and offers
/// Box-specific behaviors for connection management, such as validating and saving the Box JWT configuration file before
/// creating or updating a connection. All actions require appropriate authentication and contributor-level
/// authorization.</remarks>
public class BoxConnectionsController : PlatformConnectionControllerBase<BoxSettingsParams, ConnectionDetailsBoxModel, BoxConnectionSettingsDto>
{
    /// <summary>
    /// The Box connection keeps its JWT configuration file as an uploaded file path, which is why
    /// the create and update hooks below check the path before saving and then store the file.
    /// </summary>
    public BoxConnectionsController(IPlatformConnectionService<BoxSettingsParams, ConnectionDetailsBoxModel> platformConnectionService,
        IPlatformConnectionFilesManager platformConnectionFilesManager, IMappingService mappingService, IAuditManager auditManager)
        : base(platformConnectionService, platformConnectionFilesManager, mappingService, auditManager)
    {
    }

    /// <summary>
    /// This runs after the connection entry exists, so the uploaded JWT configuration file is saved
    /// against the stored entry rather than the raw request.
    /// </summary>
    protected override void OnAfterCreate(CreatePlatformConnectionRequest<BoxConnectionSettingsDto> request, PlatformConnectionUnencryptedEntry<ConnectionDetailsBoxModel> connectionEntry)
    {
        SaveUploadedFileFromPropertyInfo(connectionEntry, nameof(ConnectionDetailsBoxModel.JWTConfigurationFile));
    }

    /// <summary>
    /// Same as after create. It runs on every update, even when the file path is unchanged.
    /// </summary>
    protected override void OnAfterUpdate(UpdatePlatformConnectionRequest<BoxConnectionSettingsDto> request, PlatformConnectionUnencryptedEntry<ConnectionDetailsBoxModel> connectionEntry)
    {
        SaveUploadedFileFromPropertyInfo(connectionEntry, nameof(ConnectionDetailsBoxModel.JWTConfigurationFile));
    }

    protected override void OnBeforeCreate(CreatePlatformConnectionRequest<BoxConnectionSettingsDto> request)
    {
        // A create always carries a new file reference, so its path is checked without condition
        // before anything is stored.
        ValidateIfFilePathExists(request.Settings.JwtConfigurationFile);
    }

    protected override void OnBeforeUpdate(UpdatePlatformConnectionRequest<BoxConnectionSettingsDto> request)
    {
        // The stored connection is loaded only to compare file paths. A missing ID fails here with
        // NotFound before the base update runs.
        var connection = PlatformConnectionService.Get(request.Id) ?? throw new NotFoundException($"Connection with ID {request.Id} not found");
        // The path is rechecked only when it differs from the stored one. An unchanged path refers
        // to a file that was already saved, so checking it again is skipped.
        if (connection.Settings.JWTConfigurationFile != request.Settings.JwtConfigurationFile)
        {
            ValidateIfFilePathExists(request.Settings.JwtConfigurationFile);
        }
    }
}
