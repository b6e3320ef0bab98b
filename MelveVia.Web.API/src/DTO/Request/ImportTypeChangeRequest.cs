/*
 * Carries a request to change a configuration's import type. It adds a configuration id and a
 * UserType to what BaseChangeRequest holds, and a nested FluentValidation validator checks both.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

#region

#endregion



public class ImportTypeChangeRequest : BaseChangeRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    [UserInfoProviderMap(UserInfoProviderParameterType.ConfigurationId)]
    public Guid ConfigurationId { get; set; }

    public UserType ImportType { get; set; }

    public class ImportTypeChangeRequestValidator : AbstractValidator<ImportTypeChangeRequest>
    {
        public ImportTypeChangeRequestValidator()
        {
            RuleFor(e => e.ConfigurationId).NotEmpty()
                .WithMessage("Configuration Id is required.");

            // IsInEnum rejects any number not defined in UserType, such as an out-of-range integer
            // cast to the enum.
            RuleFor(e => e.ImportType).IsInEnum()
                .WithMessage("Import type is required.");
        }
    }
}
