/*
 * Rejects a GetAllUserIdsRequest whose ConfigurationId is left empty, reporting "Invalid
 * configuration id".
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class GetAllUserIdsRequestValidator : AbstractValidator<GetAllUserIdsRequest>
{
    public GetAllUserIdsRequestValidator()
    {
        RuleFor(x => x.ConfigurationId).NotEmpty().WithMessage("Invalid configuration id");
    }
}
