using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class ClearGoogleDriveMappingsRequest
{
    /// <summary>
    /// Authorization is resolved from this project id, so the caller must hold access to it.
    /// </summary>
    [AuthorizationMap(ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; }
}

public class ClearGoogleDriveMappingsRequestValidator : AbstractValidator<ClearGoogleDriveMappingsRequest>
{
    public ClearGoogleDriveMappingsRequestValidator()
    {
        // NotEmpty on a Guid rejects Guid.Empty, so a request that omits ProjectId fails here
        // instead of binding to all zeros.
        RuleFor(x => x.ProjectId).NotEmpty().WithMessage("ProjectId is required.");
    }
}
