using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

/// <summary>
///     Represents a request to get the availability state of a service on a specific machine.
/// </summary>
public class GetServiceStateRequest
{
    /// <summary>
    ///     The name of the machine.
    /// </summary>
    public string MachineName { get; set; } = string.Empty;
}

/// <summary>
///     Represents a validator for a <see cref="GetServiceStateRequest" /> object.
/// </summary>
public class GetServiceStateRequestValidator : AbstractValidator<GetServiceStateRequest>
{
    public GetServiceStateRequestValidator()
    {
        // The empty-string default guarantees this rule fails when the field is omitted, rather
        // than the value being null.
        RuleFor(request => request.MachineName)
            .NotEmpty().WithMessage(ValidationConstants.ValueIsRequired);
    }
}
