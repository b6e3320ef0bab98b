/*
 * Requests the progress page's initial settings for one configuration, which is taken from the
 * route. The validator rejects an omitted id.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;
using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.DTO.Request;

public class GetProgressPageInitSettingsRequest
{
  /// <summary>
  /// Binds from the route value named projectConfigurationId, so the route template must use that
  /// name.
  /// </summary>
  [FromRoute(Name = "projectConfigurationId")]
  [AuthorizationMap(Attributes.ParameterMap.ConfigurationId)]
  public Guid ConfigurationId { get; set; }
}

public class GetProgressPageInitSettingsRequestValidator : AbstractValidator<GetProgressPageInitSettingsRequest>
{
  public GetProgressPageInitSettingsRequestValidator()
  {
    RuleFor(e => e.ConfigurationId).NotEmpty().WithMessage(Messages.Migrate.IdRequired);
  }
}
