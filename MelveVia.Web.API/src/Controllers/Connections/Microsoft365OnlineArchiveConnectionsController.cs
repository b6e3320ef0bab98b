/*
 * Binds the shared Microsoft 365 base controller to the online-archive settings parameters and
 * DTO, with plain ConnectionDetailsOfficeModel as the details type. Every endpoint and create or
 * update hook comes from the base.
 */
using ObbeNo.Common.User;
using ObbeNo.Domain.AzureActiveDirectory;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Domain.Connections;
using ObbeNo.Domain.Connections.ParameterModels;
using ObbeNo.Domain.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Migrate.Common.Mappers;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Mvc;
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Connections;

namespace MelveVia.Web.API.Controllers.Connections;

public class Microsoft365OnlineArchiveConnectionsController : Microsoft365ConnectionsControllerBase<
    Microsoft365OnlineArchiveSettingsParams,
    ConnectionDetailsOfficeModel,
    Microsoft365OnlineArchiveSettingsDto>
{
    /// <summary>
    /// Every dependency is forwarded unchanged. The base constructor rejects null values for the
    /// Azure AD service, browser events, user info provider and data-protection provider.
    /// </summary>
    public Microsoft365OnlineArchiveConnectionsController(
        IPlatformConnectionService<Microsoft365OnlineArchiveSettingsParams, ConnectionDetailsOfficeModel> platformConnectionService,
        IPlatformConnectionFilesManager platformConnectionFilesManager,
        IMappingService mappingService,
        IAuditManager auditManager,
        IAzureAdService azureAdService,
        IWebEventsToBrowser webEventsToBrowser,
        IUserInfoProvider userInfoProvider,
        IDataProtectionProvider dataProtectionProvider) : base(platformConnectionService, platformConnectionFilesManager, mappingService, auditManager, azureAdService, webEventsToBrowser, userInfoProvider, dataProtectionProvider)
    {
    }
}
