/*
 * Rejects a results request whose configuration id is Guid.Empty.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class ResultsRequestValidator : AbstractValidator<ResultsRequest>
{
    public ResultsRequestValidator()
    {
        RuleFor(r => r.ConfigurationId)
            .NotEmpty()
            .WithMessage("Configuration Id is required.");
    }
}
