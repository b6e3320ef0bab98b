/*
 * Carries a single project id, tagged with AuthorizationMap for authorization.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class ClearGoogleDriveMappingsRequest
{
    [Attributes.AuthorizationMap(Attributes.ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; }
}
