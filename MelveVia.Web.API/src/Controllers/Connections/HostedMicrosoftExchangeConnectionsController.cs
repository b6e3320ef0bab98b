using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Connections;
using MelveVia.Web.API.Helpers.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Domain.Connections;
using ObbeNo.Domain.Connections.ParameterModels;
using ObbeNo.Domain.Interfaces;

namespace MelveVia.Web.API.Controllers.Connections;

/// <summary>
/// Provides API endpoints for managing connections to Hosted Microsoft Exchange platforms.
/// </summary>
/// <remarks>The HostedMicrosoftExchangeConnectionsController inherits from
/// PlatformConnectionControllerBase and is specialized for handling connection configuration and retrieval for hosted
/// Microsoft Exchange environments. All public members require appropriate authorization and follow RESTful
/// conventions.</remarks>
public class HostedMicrosoftExchangeConnectionsController : PlatformConnectionControllerBase<HostedMicrosoftExchangeSettingsParams, ConnectionDetailsHostedExchangeModel, HostedMicrosoftExchangeSettingsDto>
{
    /// <summary>
    /// The standard connection endpoints are inherited. The only addition is a lookup that returns
    /// the known hosted Exchange providers.
    /// </summary>
    public HostedMicrosoftExchangeConnectionsController(IPlatformConnectionService<HostedMicrosoftExchangeSettingsParams, ConnectionDetailsHostedExchangeModel> platformConnectionService,
        IPlatformConnectionFilesManager platformConnectionFilesManager, IMappingService mappingService, IAuditManager auditManager)
        : base(platformConnectionService, platformConnectionFilesManager, mappingService, auditManager)
    {
    }

    /// <summary>
    /// This endpoint reads no connection data and takes no input. The same provider list is
    /// returned to every caller regardless of any stored connection.
    /// </summary>
    [HttpGet("get-providers")]
    [ProducesResponseType(typeof(IEnumerable<HostedExchangeProviderDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
    [EndpointSummary("Get providers")]
    [EndpointDescription("Returns a list of hosted Microsoft Exchange providers (e.g., GoDaddy, Rackspace) along with their supported Exchange platforms and preconfigured EWS/autodiscovery URLs.")]
    public ActionResult<IEnumerable<HostedExchangeProviderDto>> GetProviders()
    {
        // The list comes from a static helper, not from the connection service, so it does not
        // depend on stored connections.
        var providers = HostedExchangeProvidersHelper.GetHostedExchangeProviders();
        return Ok(providers);
    }
}
