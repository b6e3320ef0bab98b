/*
 * Validates a request for a page of migration item details. Ids, enums and paging are always
 * checked, then either the slave id or the archive id, depending on IsArchive.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class GetMigrationItemDetailsRequestValidator : AbstractValidator<GetMigrationItemDetailsRequest>
{
  public GetMigrationItemDetailsRequestValidator()
  {
    RuleFor(e => e.ConfigurationId).NotEmpty().WithMessage(Messages.Migrate.IdRequired);
    RuleFor(e => e.UserId).NotEmpty().WithMessage(Messages.Migrate.UserIdRequired);
    RuleFor(e => e.MigrationItemStatus).IsInEnum().WithMessage(Messages.Migrate.MigrationItemStatusInvalid);
    RuleFor(e => e.MigrationType).IsInEnum().WithMessage(Messages.Migrate.MigrationTypeInvalid);
    // Pages are counted from 1.
    RuleFor(e => e.PageNumber).GreaterThanOrEqualTo(1).WithMessage(Messages.Migrate.PageNumberInvalid);
    RuleFor(e => e.PageSize).GreaterThan(0).WithMessage(Messages.Migrate.PageSizeInvalid);
    RuleFor(e => e.ParallelMigrationType).IsInEnum().WithMessage(Messages.Migrate.PageSizeInvalid);
      
    // The two conditions are opposites, so exactly one of these blocks applies. For example, an
    // archive request with an empty SlaveId passes when ArchiveId is 1 or more.
    When(e => !e.IsArchive, () =>
    {
      RuleFor(e => e.SlaveId).NotEmpty().WithMessage(Messages.Migrate.MigrationJobSlaveIdRequired);
    });

    When(e => e.IsArchive, () =>
    {
      RuleFor(e => e.ArchiveId).GreaterThanOrEqualTo(1).WithMessage(Messages.Migrate.ArchiveIdRequired);
    });  
  }
}
