/*
 * Rejects a request to clear Google Drive mappings when its project id is empty.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class ClearGoogleDriveMappingsRequestValidator : AbstractValidator<ClearGoogleDriveMappingsRequest>
{
    public ClearGoogleDriveMappingsRequestValidator()
    {
        RuleFor(x => x.ProjectId).NotEmpty().WithMessage("ProjectId is required.");
    }
}
