/*
 * Requests a user import from a configuration's source, with an Overwrite flag, and its nested
 * validator checks only the configuration id.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

#region

#endregion



public class ImportUsersFromSourceRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    [UserInfoProviderMap(UserInfoProviderParameterType.ConfigurationId)]
    public Guid ConfigurationId { get; set; }

    public bool Overwrite { get; set; }

    public class ImportUsersFromSourceRequestValidator : AbstractValidator<ImportUsersFromSourceRequest>
    {
        public ImportUsersFromSourceRequestValidator()
        {
            // NotEmpty on a Guid fails only for Guid.Empty, so any other value passes.
            RuleFor(e => e.ConfigurationId).NotEmpty()
                .WithMessage("Configuration Id is required.");
        }
    }
}
