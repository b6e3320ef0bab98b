/*
 * Carries the project to rename, mapped through AuthorizationMap, and the new name, which defaults
 * to empty.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class RenameProjectRequest
{
    [MelveVia.Web.API.Attributes.AuthorizationMap(MelveVia.Web.API.Attributes.ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; }

    public string NewName { get; set; } = string.Empty;
}
