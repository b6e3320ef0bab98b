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
/// Represents an API controller for managing Microsoft Azure Blob Storage connection settings.
/// </summary>
/// <remarks>This controller provides endpoints to create, retrieve, update, delete, and list Azure Blob Storage
/// connection configurations. It inherits common functionality from PlatformConnectionControllerBase and is
/// specialized for Azure Blob Storage integrations. All endpoints require appropriate authorization and contributor
/// scope. Use this controller to programmatically manage Azure Blob Storage connection settings within the
/// application.</remarks>
public class AzureStorageConnectionsController : PlatformConnectionControllerBase<AzureStorageSettingsParams, ConnectionDetailsAzureStorageModel, AzureStorageConnectionSettingsDto>
{
    /// <summary>
    /// This controller only binds the Azure Storage types to the shared base controller. Every
    /// endpoint, hook and validation step is inherited, so behaviour changes for this platform
    /// belong in an override added here.
    /// </summary>
    public AzureStorageConnectionsController(
        IPlatformConnectionService<AzureStorageSettingsParams, ConnectionDetailsAzureStorageModel> platformConnectionService,
        IPlatformConnectionFilesManager platformConnectionFilesManager,
        IMappingService mappingService,
        IAuditManager auditManager)
        : base(platformConnectionService, platformConnectionFilesManager, mappingService, auditManager)
    {
    }
}
