using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

/// <summary>
///     Represents a request to get a source/destination selected DTO (config with selected server connections) by
///     configuration id.
/// </summary>
public class GetSourceDestinationSelectedConfigurationRequest
{
    /// <summary>
    ///     Configuration id.
    /// </summary>
    [UserInfoProviderMap(UserInfoProviderParameterType.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
}

/// <summary>
///     Represents a validator for the '<see cref="GetSourceDestinationSelectedConfigurationRequest" />' model.
/// </summary>
public class GetSourceDestinationSelectedConfigurationRequestValidator : AbstractValidator<GetSourceDestinationSelectedConfigurationRequest>
{
    /// <summary>
    /// This request is mapped for the user info provider rather than an authorization check, but it
    /// still rejects Guid.Empty.
    /// </summary>
    public GetSourceDestinationSelectedConfigurationRequestValidator() =>
        RuleFor(dto => dto.ConfigurationId)
            .NotEmpty().WithMessage(ValidationConstants.IdIsRequired);
}
