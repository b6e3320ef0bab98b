using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

/// <summary>
/// Represents a request to check whether importing users from the source is in progress.
/// </summary>
public class CheckIfImportUsersFromSourceAreInProgressRequest
{
    /// <summary>
    /// Gets or sets the unique identifier for the configuration.
    /// </summary>
    [Attributes.AuthorizationMap(Attributes.ParameterMap.ConfigurationId)]
    [Attributes.UserInfoProviderMap(Attributes.UserInfoProviderParameterType.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
}

/// <summary>
/// Class CheckIfImportUsersFromSourceAreInProgressRequestValidator.
/// </summary>
public class CheckIfImportUsersFromSourceAreInProgressRequestValidator :
    AbstractValidator<CheckIfImportUsersFromSourceAreInProgressRequest>
{
    /// <summary>
    /// Default Constructor.
    /// </summary>
    public CheckIfImportUsersFromSourceAreInProgressRequestValidator()
    {
        // The ID feeds both the authorization and user-info attribute mappings. Requiring a
        // non-empty Guid keeps Guid.Empty out of both lookups.
        RuleFor(x => x.ConfigurationId)
            .NotEmpty().WithMessage(ErrorMap.NotEmptyErr.Replace("$PROPERTY$", "ConfigurationId"));
    }
}
