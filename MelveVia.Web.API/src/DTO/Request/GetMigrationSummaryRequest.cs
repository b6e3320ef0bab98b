/*
 * Asks for one configuration's migration summary, optionally limited to an archive. The validator
 * rejects an omitted ConfigurationId.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class GetMigrationSummaryRequest
{
  [AuthorizationMap(Attributes.ParameterMap.ConfigurationId)]
  public Guid ConfigurationId { get; set; }

  /// <summary>
  /// Null means no archive was given.
  /// </summary>
  public int? ArchiveId { get; set; }
}

public class GetMigrationSummaryRequestValidator : AbstractValidator<GetMigrationSummaryRequest>
{
  public GetMigrationSummaryRequestValidator()
  {
    RuleFor(e => e.ConfigurationId).NotEmpty().WithMessage(Messages.Migrate.IdRequired);
  }
}
