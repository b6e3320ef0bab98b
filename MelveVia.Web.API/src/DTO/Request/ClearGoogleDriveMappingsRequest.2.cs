/*
 * Request body that holds only a project Guid, tagged by AuthorizationMap with
 * ParameterMap.ProjectId.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class ClearGoogleDriveMappingsRequest
{
    [AuthorizationMap(ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; }
}
