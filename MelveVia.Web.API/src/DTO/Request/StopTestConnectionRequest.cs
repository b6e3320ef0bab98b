/*
 * Holds the string TestId of a connection test to stop. NotEmpty fails on null, "" and
 * whitespace-only IDs.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class StopTestConnectionRequest
{
    public string TestId { get; set; } = string.Empty;
}

public class StopTestConnectionRequestValidator : AbstractValidator<StopTestConnectionRequest>
{
    public StopTestConnectionRequestValidator()
    {
        RuleFor(x => x.TestId)
            .NotEmpty()
            .WithMessage("A valid test ID must be provided.");
    }
}
