using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

/// <summary>
///     This class represents the request to retrieve settings from the secondary service.
/// </summary>
public class GetSecondaryServiceSettingsRequest
{
    /// <summary>
    ///     Gets or sets the name of the machine.
    /// </summary>
    public string MachineName { get; set; } = string.Empty;
}

/// <summary>
///     Represents a validator for the <see cref="GetSecondaryServiceSettingsRequest" /> request.
/// </summary>
public class GetSecondaryServiceSettingsRequestValidator : AbstractValidator<GetSecondaryServiceSettingsRequest>
{
    /// <summary>
    /// NotEmpty also rejects a whitespace-only machine name, not just the empty default.
    /// </summary>
    public GetSecondaryServiceSettingsRequestValidator()
    {
        RuleFor(dto => dto.MachineName)
            .NotEmpty().WithMessage(ValidationConstants.ValueIsRequired);
    }
}
