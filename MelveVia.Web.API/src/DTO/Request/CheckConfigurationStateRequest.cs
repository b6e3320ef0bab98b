using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

/// <summary>
/// Represents a request to check the state of a configuration.
/// </summary>
public class CheckConfigurationStateRequest
{
    /// <summary>
    /// Gets or sets the Guid of the configuration to check.
    /// </summary>
    [Attributes.AuthorizationMap(Attributes.ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
}

/// <summary>
/// Class CheckConfigurationStateRequestValidator.
/// </summary>
public class CheckConfigurationStateRequestValidator : AbstractValidator<CheckConfigurationStateRequest>
{
    /// <summary>
    /// Default Constructor.
    /// </summary>
    public CheckConfigurationStateRequestValidator()
    {
        // An omitted or all-zero configuration ID deserializes to Guid.Empty and fails this rule.
        RuleFor(x => x.ConfigurationId)
            .NotEmpty().WithMessage(ErrorMap.NotEmptyErr.Replace("$PROPERTY$", "ConfigurationId"));
    }
}
