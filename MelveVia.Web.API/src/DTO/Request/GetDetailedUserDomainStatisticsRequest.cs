/*
 * Holds a project Guid and a user id string; UserId starts as an empty string rather than null
 * when it is not bound.
 */
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Request;

namespace MelveVia.Web.API.DTO.Request;

public class GetDetailedUserDomainStatisticsRequest
{
    [AuthorizationMap(ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; }
    public string UserId { get; set; } = string.Empty;

}
