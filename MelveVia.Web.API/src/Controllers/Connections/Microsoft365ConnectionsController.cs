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
/// Provides API endpoints for managing Microsoft 365 platform connections.
/// </summary>
/// <remarks>The Microsoft365ConnectionsController extends Microsoft365ConnectionsControllerBase to handle
/// Microsoft 365–specific connection configurations and management tasks.</remarks>
public class Microsoft365ConnectionsController : Microsoft365ConnectionsControllerBase<Microsoft365SettingsParams, ConnectionDetailsOfficeModel, Microsoft365ConnectionSettingsDto>
{
    /// <summary>
    /// The extra Azure AD, browser event, user info and data protection services are required only by
    /// Microsoft365ConnectionsControllerBase. They are passed straight through, and this class adds
    /// no behaviour of its own.
    /// </summary>
    public Microsoft365ConnectionsController(IPlatformConnectionService<Microsoft365SettingsParams, ConnectionDetailsOfficeModel> platformConnectionService,
        IPlatformConnectionFilesManager platformConnectionFilesManager, IMappingService mappingService, IAuditManager auditManager,
        ObbeNo.Domain.AzureActiveDirectory.IAzureAdService azureAdService, MelveVia.Grpc.Common.Interfaces.IWebEventsToBrowser webEventsToBrowser, ObbeNo.Common.User.IUserInfoProvider userInfoProvider,
        Microsoft.AspNetCore.DataProtection.IDataProtectionProvider dataProtectionProvider)
        : base(platformConnectionService, platformConnectionFilesManager, mappingService, auditManager, azureAdService, webEventsToBrowser, userInfoProvider, dataProtectionProvider)
    {
    }
}
