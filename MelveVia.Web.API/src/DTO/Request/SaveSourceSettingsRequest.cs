/*
 * Defines the save-source-settings request and its validator, which requires a non-empty
 * configuration id and a non-null settings object.
 */
namespace MelveVia.Web.API.DTO.Request;

using MelveVia.Web.API.Attributes;
using FluentValidation;

public class SaveSourceSettingsRequest : ISettingsRequest
{
    /// <summary>
    /// Both attributes tag this id with the ConfigurationId parameter kind, one for authorization
    /// mapping and one for user-info provider mapping.
    /// </summary>
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    [UserInfoProviderMap(UserInfoProviderParameterType.ConfigurationId)]
    public Guid ConfigurationId { get; set; }

    /// <summary>
    /// Because this starts as a new object, the NotNull rule fails only when the property is
    /// explicitly set to null.
    /// </summary>
    public object SourceAdvancedSettings { get; set; } = new object();

    /// <summary>
    /// No rule covers this list, so an empty list passes validation.
    /// </summary>
    public IReadOnlyCollection<string> ResetSecrets { get; set; } = [];
}

public class SaveSourceSettingsRequestValidator : AbstractValidator<SaveSourceSettingsRequest>
{
    public SaveSourceSettingsRequestValidator()
    {
        RuleFor(e => e.ConfigurationId)
            .NotEmpty().WithMessage("ConfigurationId is required.");

        RuleFor(e => e.SourceAdvancedSettings)
            .NotNull().WithMessage("Settings is required.");
    }
}
