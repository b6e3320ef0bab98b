/*
 * Validates a detailed user domain statistics request by requiring both ProjectId and UserId to be
 * non-empty.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class GetDetailedUserDomainStatisticsRequestValidator : AbstractValidator<GetDetailedUserDomainStatisticsRequest>
{
    public GetDetailedUserDomainStatisticsRequestValidator()
    {
        RuleFor(req => req.ProjectId)
            .NotEmpty()
            .WithMessage("ProjectId is required");
        // Each rule is checked on its own, so both messages can be reported together.
        RuleFor(req => req.UserId)
            .NotEmpty()
            .WithMessage("UserId is required");
    }
}
