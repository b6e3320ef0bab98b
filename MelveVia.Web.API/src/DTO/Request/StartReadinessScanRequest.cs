/*
 * Holds only the configuration id, marked for authorization mapping, for starting a readiness
 * scan.
 */
namespace MelveVia.Web.API.DTO.Request;

using MelveVia.Web.API.Attributes;

public class StartReadinessScanRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
}
