using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Domain.Connections;
using ObbeNo.Domain.Connections.ParameterModels;
using ObbeNo.Domain.Interfaces;

namespace MelveVia.Web.API.Controllers.Connections;

/// <summary>
/// Provides API endpoints for managing Google Vault platform connections.
/// </summary>
/// <remarks>The GoogleVaultConnectionsController inherits from GoogleConnectionsControllerBase and enables CRUD
/// operations for Google Vault connectivity.</remarks>
public class GoogleVaultConnectionsController : GoogleConnectionsControllerBase<GoogleVaultSettingsParams, ConnectionDetailsGoogleVaultModel, GoogleVaultConnectionSettingsDto>
{
    /// <summary>
    /// Google Vault adds nothing to the Google base controller, so its create and update rules
    /// match the other Google platforms.
    /// </summary>
    public GoogleVaultConnectionsController(IPlatformConnectionService<GoogleVaultSettingsParams, ConnectionDetailsGoogleVaultModel> platformConnectionService,
        IPlatformConnectionFilesManager platformConnectionFilesManager, IMappingService mappingService, IAuditManager auditManager)
        : base(platformConnectionService, platformConnectionFilesManager, mappingService, auditManager)
    {

    }
}
