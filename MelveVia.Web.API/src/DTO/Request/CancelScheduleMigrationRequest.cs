using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

/// <summary>
/// Represents a request to cancel a scheduled migration.
/// </summary>
public class CancelScheduleMigrationRequest
{
    /// <summary>
    /// Gets or sets the unique identifier for the configuration.
    /// </summary>
    [Attributes.AuthorizationMap(Attributes.ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
}

/// <summary>
/// Class CancelScheduleMigrationRequestValidator.
/// </summary>
public class CancelScheduleMigrationRequestValidator : AbstractValidator<CancelScheduleMigrationRequest>
{
    /// <summary>
    /// Default Constructor.
    /// </summary>
    public CancelScheduleMigrationRequestValidator()
    {
        // NotEmpty treats Guid.Empty as missing, so a body that omits ConfigurationId fails
        // validation.
        RuleFor(x => x.ConfigurationId)
            .NotEmpty().WithMessage(ErrorMap.NotEmptyErr.Replace("$PROPERTY$", "ConfigurationId"));
    }
}
