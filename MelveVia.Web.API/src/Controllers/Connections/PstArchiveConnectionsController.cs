/*
 * Serves the PST archive connection endpoints. It binds the generic base controller to the PST
 * archive params, details and DTO types, so create, get, update and file-size come from the base.
 * It adds one read-only endpoint that lists the text encodings the runtime reports. The
 * constructor hands its four injected services to the base, which throws ArgumentNullException for
 * any null one.
 */
using System.Text;

namespace MelveVia.Web.API.Controllers.Connections;

using DTO.Connections;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Mappers;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.Connections;
using ObbeNo.Domain.Connections.ParameterModels;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Domain.Interfaces;

public class
    PstArchiveConnectionsController : PlatformConnectionControllerBase<PstArchiveSettingsParams,
        ConnectionDetailsPstArchiveModel, PstArchiveConnectionSettingsDto>
{
    public PstArchiveConnectionsController(
        IPlatformConnectionService<PstArchiveSettingsParams, ConnectionDetailsPstArchiveModel>
            platformConnectionService, IPlatformConnectionFilesManager platformConnectionFilesManager,
        IMappingService mappingService, IAuditManager auditManager) : base(platformConnectionService,
        platformConnectionFilesManager, mappingService, auditManager)
    {
    }

    /// <summary>
    /// Get encodings
    /// </summary>
    /// <remarks>
    /// Returns a list of available text encodings that can be used when configuring PST archive connections.
    /// </remarks>
    /// <returns>A collection of encodings.</returns>
    /// <response code="200">Returns the collection of available encodings.</response>
    /// <response code="401">If the user is not authenticated.</response>
    [HttpGet("get-encodings")]
    [Microsoft.AspNetCore.Http.EndpointSummary("Get encodings")]
    [Microsoft.AspNetCore.Http.EndpointDescription("Returns a list of available text encodings that can be used when configuring PST archive connections.")]
    [ProducesResponseType(typeof(IEnumerable<NameValueStringPair>), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    public ActionResult<IEnumerable<NameValueStringPair>> GetEncodings()
    {
        // Sorting on the lower-cased name makes the order ignore case. Each encoding name fills
        // both Name and Value, so a client sends back the same string it shows. The list comes
        // from Encoding.GetEncodings, so its contents depend on the runtime.
        var encodings = Encoding.GetEncodings().OrderBy(info => info.Name.ToLowerInvariant())
                    .Select(info => new NameValueStringPair
                    {
                        Name = info.Name,
                        Value = info.Name,
                    });

        // The query is lazy: it runs when the response is serialized, not here.
        return Ok(encodings);
    }
}
