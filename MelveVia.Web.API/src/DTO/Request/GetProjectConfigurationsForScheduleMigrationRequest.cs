/*
 * Asks which project configurations can be scheduled for migration for a given configuration. The
 * validator rejects an omitted ConfigurationId with the IdRequired message.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class GetProjectConfigurationsForScheduleMigrationRequest
{
  [AuthorizationMap(Attributes.ParameterMap.ConfigurationId)]
  public Guid ConfigurationId { get; set; }
}

public class GetProjectConfigurationsForScheduleMigrationRequestValidator : AbstractValidator<GetProjectConfigurationsForScheduleMigrationRequest>
{
  public GetProjectConfigurationsForScheduleMigrationRequestValidator()
  {
    RuleFor(e => e.ConfigurationId).NotEmpty().WithMessage(Messages.Migrate.IdRequired);
  }
}
