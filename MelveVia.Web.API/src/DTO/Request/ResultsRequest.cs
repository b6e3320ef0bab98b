/*
 * Names the configuration whose results are requested, mapped for authorization.
 */
using MelveVia.Web.API.Attributes;

namespace MelveVia.Web.API.DTO.Request;

public class ResultsRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
}
