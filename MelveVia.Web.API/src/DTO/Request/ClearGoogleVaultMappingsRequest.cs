/*
 * Request that holds a project Guid. Its FluentValidation validator rejects a ProjectId of
 * Guid.Empty, which is also the default when the property is never set.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class ClearGoogleVaultMappingsRequest
{
    [AuthorizationMap(ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; }
}

public class ClearGoogleVaultMappingsRequestValidator : AbstractValidator<ClearGoogleVaultMappingsRequest>
{
    public ClearGoogleVaultMappingsRequestValidator()
    {
        RuleFor(x => x.ProjectId).NotEmpty().WithMessage("ProjectId is required.");
    }
}
